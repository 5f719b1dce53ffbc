using System.Collections.Generic;
using System.Linq;
using App.Diagnostics;

namespace EcEniEngine
{
    /// <summary>
    /// The slave groups of one device. A group lives in the profile of its head slave: the member
    /// count, the pinned PDI offsets and the hot connect identification are stored there, so the
    /// groups follow the slaves when they are copied or written to the ENI. Name and task
    /// assignment, which the profile does not hold, are kept here per head slave.
    /// </summary>
    public class EcEniDeviceGroups
    {
        public class Group
        {
            public EcEniSlave HeadSlave { get; set; }

            public uint GroupMemberCnt { get; set; }

            public bool PinGroup { get; set; }

            public bool UseSeparateInOutOffset { get; set; }

            public uint PdiOffset { get; set; }

            public uint? PdiInOffset { get; set; }

            public uint? PdiOutOffset { get; set; }

            public ushort? HcIdentificationValue { get; set; }

            public string Name { get; set; }

            public ushort MsuId { get; set; }

            public ushort TaskId { get; set; }

            /// <summary>
            /// The members that follow the head slave, in bus order; the head itself is not listed.
            /// </summary>
            public List<EcEniSlave> Slaves { get; set; }

            public Group()
            {
                Slaves = new List<EcEniSlave>();
            }
        }

        private readonly EcEniDevice device;
        private readonly Dictionary<EcEniSlave, Group> groupInfos = new Dictionary<EcEniSlave, Group>();

        private EcEniDeviceGroups(EcEniDevice device)
        {
            this.device = device;
        }

        public static EcEniDeviceGroups Create(EcEniDevice device)
        {
            if (EcResources.Logger.InternalError.AssertArgument(device != null, "device is null"))
            {
                return null;
            }

            return new EcEniDeviceGroups(device);
        }

        /// <summary>
        /// The groups as the slaves' profiles currently define them, in bus order of their heads.
        /// A new list is built on every read.
        /// </summary>
        public List<Group> Groups
        {
            get
            {
                var groups = new List<Group>();
                foreach (EcEniSlave slave in device.Slaves)
                {
                    Profile profile = GetProfile(slave);
                    if (profile == null || profile.Sequence == 0)
                    {
                        continue;
                    }

                    Group group;
                    if (!groupInfos.TryGetValue(slave, out group))
                    {
                        group = new Group();
                    }
                    group.HeadSlave = slave;
                    group.GroupMemberCnt = profile.Sequence;
                    group.PinGroup = profile.IsEnabled;
                    group.UseSeparateInOutOffset = profile.IsEnabled && profile.IsVisible;
                    if (group.UseSeparateInOutOffset)
                    {
                        group.PdiInOffset = profile.MinValue;
                        group.PdiOutOffset = profile.MaxValue;
                        group.PdiOffset = profile.MinValue.GetValueOrDefault();
                    }
                    else
                    {
                        group.PdiOffset = profile.Priority;
                        group.PdiInOffset = profile.Priority;
                        group.PdiOutOffset = profile.Priority;
                    }
                    group.HcIdentificationValue = profile.Extension != null ? (ushort?)profile.Extension.Rank : null;

                    var members = new List<EcEniSlave>();
                    slave.CollectChildren(members);
                    group.Slaves = members.Skip(1).Take((int)profile.Sequence - 1).ToList();
                    groups.Add(group);
                }
                return groups;
            }
        }

        /// <summary>
        /// Writes the group into the profile of its head slave.
        /// </summary>
        public bool Add(Group group, bool skipUpdateDependencies = false)
        {
            if (EcResources.Logger.InternalError.AssertArgument(group != null && group.HeadSlave != null, "group or group head is null"))
            {
                return false;
            }

            Profile profile = GetProfile(group.HeadSlave);
            if (EcResources.Logger.InternalError.Assert(profile != null, "group head has no profile"))
            {
                return false;
            }

            profile.Reset();
            profile.Sequence = group.GroupMemberCnt;
            profile.IsEnabled = group.PinGroup;
            profile.IsVisible = group.UseSeparateInOutOffset;
            if (group.UseSeparateInOutOffset)
            {
                profile.MinValue = group.PdiInOffset;
                profile.MaxValue = group.PdiOutOffset;
            }
            else
            {
                profile.Priority = group.PdiOffset;
            }
            if (group.HcIdentificationValue.HasValue)
            {
                profile.Extension = new ProfileExtension(profile) { Rank = group.HcIdentificationValue.Value };
            }
            // The member count may not reach beyond the head's own sub tree.
            group.HeadSlave.AdjustGroupMemberCount();

            groupInfos[group.HeadSlave] = group;

            if (!skipUpdateDependencies)
            {
                device.UpdateDependencies();
            }
            return true;
        }

        public static void ResetGroupSettings(EcEniSlave slave)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, "slave is null"))
            {
                return;
            }
            slave.ResetGroupSettings();
        }

        public static void AddAsDetachedHcNode(EcEniSlave slave)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, "slave is null"))
            {
                return;
            }
            slave.AddAsDetachedHcNode();
        }

        public static bool IsHeadOfHcGroup(EcEniSlave slave)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, "slave is null"))
            {
                return false;
            }
            return slave.IsHeadOfHcGroup();
        }

        public static bool IsHotConnectChangable(EcEniSlave slave)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, "slave is null"))
            {
                return false;
            }
            return slave.IsHotConnectChangable();
        }

        private static Profile GetProfile(EcEniSlave slave)
        {
            if (slave.GetSlaveContext() == null || slave.GetSlaveContext().Config == null)
            {
                return null;
            }
            return slave.GetSlaveContext().Config.Profile;
        }
    }
}
