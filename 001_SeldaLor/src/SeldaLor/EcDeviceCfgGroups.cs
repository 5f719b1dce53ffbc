/*
 * Keeps one device's list of slave groups and keeps the device's cyclic-task sync-unit pairs,
 * notifications and tree in step with it. Each group names its slaves by unique id, and its first
 * member is treated as the head. Add, Remove, Update and ClearGroups change the list, optionally
 * rebuild the pairs that map each member slave's sync units to the group's MsuId, post a
 * notification, and then call the device's UpdateDependencies unless told to skip it. Lookup
 * helpers find groups by exact membership, by head or by any membership; the static helpers reach
 * the groups through slave.Device.GroupsData instead of an instance. Detach and attach turn the
 * head slave's tree entry into an EHcSlave entry hung off the device, and later reconnect the
 * group's slaves below chosen parent ports.
 */
namespace SeldaLor
{
    using EcEniEngine;
    using EcResources;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Logger = EcResources.Logger;

    /// <summary>
    /// Instances are built only through the static Create factory, which binds each one to a single
    /// device for its lifetime.
    /// </summary>
    public class EcDeviceCfgGroups
    {
        private readonly EcDevice _device;
        /// <summary>
        /// Backing list for Groups, kept in insertion order; Add derives default group names from
        /// its count.
        /// </summary>
        private List<Group> _groups;

        private EcDeviceCfgGroups(EcDevice device)
        {
            _device = device;
            Groups = new List<Group>();
        }

        public List<Group> Groups { get => _groups; set => _groups = value; }

        /// <summary>
        /// Returns null when the AssertArgument guard on the device reports true; otherwise returns
        /// an object with an empty group list.
        /// </summary>
        public static EcDeviceCfgGroups Create(EcDevice device)
        {
            if (Logger.InternalError.AssertArgument(device != null, "EcDeviceCfgGroups.Create(): device is null!"))
            {
                return null;
            }

            return new EcDeviceCfgGroups(device);
        }

        /// <summary>
        /// Yields true for an empty list. IsMemberOfGroup checks the groups of each slave's own
        /// device, so membership is judged there rather than only in this instance's list.
        /// </summary>
        public bool CanCreate(List<EcSlave> slaves)
        {
            // Check if no disabled slave is selected
            if (slaves.Any(slave => slave.IsDisabled))
            {
                return false;
            }

            // Check if no slave is already a member of a group
            if (slaves.Any(slave => IsMemberOfGroup(slave)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Remarks: See details of Add(Group group, ...)
        /// </summary>
        /// <param name="slaves"></param>
        /// <param name="updateMsus"></param>
        /// <param name="skipUpdateDependencies">if true skips updating dependencies of device objects</param>
        /// <returns></returns>
        public bool Create(List<EcSlave> slaves, bool updateMsus = true, bool skipUpdateDependencies = false)
        {
            // Members keep the order of the given list, so the first slave becomes the head used
            // by the head lookups and HC tree operations. CanCreate is not called here, so callers
            // must check it first.
            Group group = new Group();

            foreach (EcSlave slave in slaves)
            {
                group.Members.Add(slave.UniqueId);
            }

            return Add(group, updateMsus, skipUpdateDependencies);
        }

        /// <summary>
        ///  Remarks: This method is used within config file parsing and necessitates therefore an indication whether
        ///  cyclic task data must be updated. In general, in case of status errors or in order to avoid recursive calls
        ///  skipUpdateDependencies() must be used!
        /// </summary>
        /// <param name="group"></param>
        /// <param name="updateMsus"></param>
        /// <param name="skipUpdateDependencies">if true skips updating dependencies of device objects</param>
        /// <returns></returns>
        public bool Add(Group group, bool updateMsus = true, bool skipUpdateDependencies = false)
        {
            // With updateMsus false, as used while parsing config, Name and MsuId are kept as
            // given and no sync-unit pairs are touched.
            if (updateMsus)
            {
                // Init if name is empty
                if (string.IsNullOrEmpty(group.Name))
                {
                    // The default name is the group count before the add, e.g. with three groups
                    // already present the new one is named "3".
                    group.Name = $@"{Groups.Count}";
                }

                // Generate MSU ID if zero
                if (group.MsuId == 0)
                {
                    // A zero MsuId counts as unassigned, and a fresh id is taken from the device's
                    // cyclic-task data.
                    group.MsuId = _device.CyclicTasksData.GenerateMsuId();
                }

                // Add mapping for msu -> pdi-size
                if (!skipUpdateDependencies)
                {
                    // Dropping the pairs that already point at these slaves' addresses first keeps
                    // a re-added or edited group from leaving duplicate pairs; Update uses the
                    // same two-step order.
                    RemoveMsuMapping(group);
                    UpdateMsuMapping(group);
                }
            }

            // Add group to internal list
            Groups.Add(group);

            // The notification is posted after the list insert, so listeners already find the
            // group in Groups.
            _device.Notifier.Add(NotificationCode.EOnAddGroup, group);

            if (!skipUpdateDependencies)
            {
                _device.UpdateDependencies();
            }

            // Add never rejects a group; overlapping members and repeated groups are not checked
            // here.
            return true;
        }

        /// <summary>
        /// A group whose member ids no longer resolve to any slave can always be removed. Otherwise
        /// removal is refused when a member is disabled or when the group is an HC group whose head
        /// entry is already detached.
        /// </summary>
        public bool CanRemove(Group group)
        {
            List<EcSlave> slaves = GroupToSlaves(group);

            if (slaves.Count == 0)
            {
                return true;
            }

            // Check if no disabled slave is selected
            if (slaves.Any(slave => slave.IsDisabled))
            {
                return false;
            }

            // Check if no detached HC group shall be removed
            if (group.HcIdentificationValue != null && IsHeadOfDetachedHcGroup(slaves[0]))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Remarks: See details of Add(Group group, ...)
        /// </summary>
        /// <param name="group"></param>
        /// <param name="updateMsus"></param>
        /// <param name="skipUpdateDependencies">if true skips updating dependencies of device objects</param>
        /// <returns></returns>
        public bool Remove(Group group, bool updateMsus = true, bool skipUpdateDependencies = false)
        {
            // Returns false without changing anything when CanRemove refuses, so the list, the
            // pairs and the notifications stay untouched.
            if (!CanRemove(group))
            {
                return false;
            }

            if (updateMsus)
            {
                 RemoveMsuMapping(group);
                 // The pairs are written back right away with a true last argument;
                 // UpdateMsuMapping writes with false.
                 _device.CyclicTasksData.Write(_device.CyclicTasksData.MasterSyncUnits, _device.CyclicTasksData.SyncUnitPairs, true);
            }

            // Remove group from internal list
            Groups.Remove(group);

            _device.Notifier.Add(NotificationCode.EOnRemoveGroup, group);

            if (!skipUpdateDependencies)
            {
                _device.UpdateDependencies();
            }

            return true;
        }

        public bool ClearGroups()
        {
            // Iterates over an array copy because Remove deletes from Groups, and changing a List
            // during its own enumeration throws. Passing updateMsus false leaves the sync-unit
            // pairs in place, and groups refused by CanRemove stay in the list even though the
            // method still returns true.
            foreach (Group group in Groups.ToArray())
            {
                // skip updating dependencies because it takes pretty long and needs to be done only once!
                Remove(group, false, true);
            }

            _device.UpdateDependencies();

            return true;
        }

        /// <summary>
        /// Unlike Add and Remove, this always runs UpdateDependencies and has no skip flag.
        /// </summary>
        public bool Update(Group group, bool updateMsus = true)
        {
            if (updateMsus)
            {
                RemoveMsuMapping(group);
                UpdateMsuMapping(group);
            }

            _device.Notifier.Add(NotificationCode.EOnEditGroup, group);

            _device.UpdateDependencies();

            return true;
        }

        /// <summary>
        /// Remove pair for each pair that inludes at least one slave of the given group
        /// </summary>
        /// <param name="group"></param>
        private void RemoveMsuMapping(Group group)
        {
            // Pairs are matched by slave address rather than by MsuId, so pairs of these slaves
            // that point at any sync unit are dropped.
            List<EcSlave> slaves = GroupToSlaves(group);

            // Nothing to be done if group is empty
            if (slaves.Count == 0)
            {
                return;
            }

            // The cross join of slaves and pairs is materialized with ToList before removal, so
            // the pair list is not changed while it is enumerated. Example: slaves at addresses
            // 1001 and 1002 with pairs for 1001 SU0, 1001 SU1 and 1003 SU0 leave only the 1003
            // pair.
            foreach (EcDeviceCfgCyclicTasks.SyncUnitPair pair in slaves
                .SelectMany(slave => _device.CyclicTasksData.SyncUnitPairs, (slave, pair) => new { slave, pair })
                .Where(sp => sp.slave.Address == sp.pair.SlaveAddress)
                .Select(sp => sp.pair).ToList())
            {
                _device.CyclicTasksData.SyncUnitPairs.Remove(pair);
            }
        }

        /// <summary>
        /// Add pair for each slave SU of the given group
        /// </summary>
        /// <param name="group"></param>
        private void UpdateMsuMapping(Group group)
        {
            // Creates one pair per sync unit of each resolved member slave. Example: a slave with
            // two sync units yields pairs with SlaveSu 0 and 1, both pointing at the group's
            // MsuId.
            List<EcSlave> slaves = GroupToSlaves(group);

            // Nothing to be done if group is empty
            if (slaves.Count == 0)
            {
                return;
            }

            foreach (EcSlave slave in slaves)
            {
                foreach (EcSlaveCfgPdo.SyncUnit slaveSyncUnit in slave.PdosData.SyncUnits)
                {
                    EcDeviceCfgCyclicTasks.SyncUnitPair pair = new EcDeviceCfgCyclicTasks.SyncUnitPair
                    {
                        SlaveAddress = slave.Address,
                        SlaveSu = slave.PdosData.SyncUnits.IndexOf(slaveSyncUnit),
                        SyncUnit = group.MsuId
                    };

                    _device.CyclicTasksData.SyncUnitPairs.Add(pair);
                }
            }

            // Writes once, after all pairs are added; an empty group returns early above and
            // writes nothing.
            _device.CyclicTasksData.Write(_device.CyclicTasksData.MasterSyncUnits, _device.CyclicTasksData.SyncUnitPairs, false);
        }

        /// <summary>
        /// Looks for an exact set match: the number of members found among the slaves must equal
        /// both the member count and the slave count. Example: group {5,6} with slaves 5 and 6
        /// gives 2 == 2 == 2 and matches; with slaves 5, 6 and 7 it gives 2 != 3 and does not.
        /// </summary>
        public Group GetGroupBySlaves(List<EcSlave> slaves)
        {
            foreach (Group group in Groups)
            {
                int nbrMatches = 0;

                foreach (uint member in group.Members)
                {
                    if (slaves.Any(slave => slave.UniqueId == member))
                    {
                        nbrMatches++;
                    }
                }

                if (nbrMatches == group.Members.Count && nbrMatches == slaves.Count)
                {
                    return group;
                }
            }

            return null;
        }

        // return group if slave is the first member of it
        public Group GetGroupByHeadSlave(EcSlave headSlave)
        {
            // Returns the first group whose first member is the slave; empty groups are skipped so
            // Members[0] is never read on them.
            foreach (Group group in Groups)
            {
                if (group.Members.Count == 0)
                {
                    continue;
                }

                if (group.Members[0] == headSlave.UniqueId)
                {
                    return group;
                }
            }

            return null;
        }

        // return group member if member slave is part of any group
        public Group GetGroupByMemberSlave(EcSlave memberSlave)
        {
            // Returns the first group in list order that contains the slave anywhere in Members.
            foreach (Group group in Groups)
            {
                if (group.Members.Count == 0)
                {
                    continue;
                }

                if (group.Members.Any(member => member == memberSlave.UniqueId))
                {
                    return group;
                }
            }

            return null;
        }

        public Group GetGroupBySlavesOrHeadSlave(List<EcSlave> slaves)
        {
            // The early return matters because GetGroupBySlaves with an empty list would match the
            // first empty group, since 0 == 0 == 0.
            if (slaves.Count == 0)
            {
                return null;
            }

            Group groupBySlaves = GetGroupBySlaves(slaves);

            if (groupBySlaves != null)
            {
                return groupBySlaves;
            }

            // Falls back to the head lookup only when exactly one of the slaves heads a group, and
            // then uses that head slave.
            if (slaves.Count(IsHeadOfGroup) != 1)
            {
                return null;
            }

            // Example: for slaves A, B and C, where only B heads a group, B's group is returned
            // even if A and C are not its members.
            return GetGroupByHeadSlave(slaves.First(IsHeadOfGroup));
        }

        /// <summary>
        /// Keeps member order and drops ids with no matching slave on the device, so the result can
        /// be shorter than Members.
        /// </summary>
        public List<EcSlave> GroupToSlaves(Group group)
        {
            return group.Members.Select(GetSlaveByUniqueId).Where(slave => slave != null).ToList();
        }

        /// <summary>
        /// Expects at least one member, since Members[0] is read without a check; returns null when
        /// no device slave has the head id.
        /// </summary>
        public EcSlave GetHeadSlaveOfGroup(Group group)
        {
            return _device.Slaves.FirstOrDefault(slave => slave.UniqueId == group.Members[0]);
        }

        /// <summary>
        /// True when the head id is the source of an EHcSlave tree entry, which is the state
        /// DetachHcGroup leaves behind.
        /// </summary>
        public bool IsFloatingHcGroup(Group group)
        {
            foreach (EcTree.IEntry entry in _device.Tree.Entries.Where(entry => entry.Type == EcTree.EntryType.EHcSlave).ToList())
            {
                if (entry.Src.UniqueId == group.Members[0])
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsHcGroup(Group group)
        {
            return group.HcIdentificationValue != 0;
        }

        /// <summary>
        /// Mirrors the early checks of DetachHcGroup, but does not run the connected-slave check
        /// that DetachHcGroup applies.
        /// </summary>
        public bool CanDetachHcGroup(Group group)
        {
            if (group.HcIdentificationValue == null)
            {
                return false;
            }

            // first slave is first member of group (hc head slave)
            EcSlave hcHeadSlave = _device.Slaves.FirstOrDefault(slave => slave.UniqueId == group.Members[0]);

            if (hcHeadSlave == null)
            {
                return false;
            }

            EcTree.IEntry hcHeadEntry = _device.Tree.Entries.FirstOrDefault(entry => entry.Src == hcHeadSlave);

            if (hcHeadEntry == null)
            {
                return false;
            }

            // Check if hc slave in tree is already of type EHcSlave
            if (hcHeadEntry.Type == EcTree.EntryType.EHcSlave)
            {
                return false;
            }

            return true;
        }

        public bool DetachHcGroup(Group group)
        {
            // The error code is cleared first, so a caller reading it after a false result sees
            // only this call's error; only the connected-slave case sets one.
            _device.Tree.ClearLastErrCode();

            if (group.HcIdentificationValue == null)
            {
                return false;
            }

            if (IsSlaveConnectedToHcGroup(group))
            {
                _device.Tree.SetLastErrCode(ETreeOpErrCode.ESlaveConnectedToHcGroup);
                return false;
            }

            // first slave is first member of group (hc head slave)
            EcSlave hcHeadSlave = _device.Slaves.FirstOrDefault(slave => slave.UniqueId == group.Members[0]);

            if (hcHeadSlave == null)
            {
                return false;
            }

            EcTree.IEntry hcHeadEntry = _device.Tree.Entries.FirstOrDefault(entry => entry.Src == hcHeadSlave);

            if (hcHeadEntry == null)
            {
                return false;
            }

            // Check if hc slave in tree is already of type EHcSlave
            if (hcHeadEntry.Type == EcTree.EntryType.EHcSlave)
            {
                return false;
            }

            EcTree.Entry newEntry = _device.Tree.GetEntry(hcHeadEntry);

            // Transform to hc-slave entry
            newEntry.TypeDataAsUintArray = new[]
            {
                _device.Tree.GenNextGroupId(EcTree.EntryType.EHcSlave),
                hcHeadEntry.Dst.UniqueId,
                hcHeadEntry.TypeDataAsUint,
            };

            newEntry.Type = EcTree.EntryType.EHcSlave;
            // Pointing the entry at the device hangs the head entry directly off the device
            // instead of its former parent.
            newEntry.Dst = _device;

            _device.Notifier.Add(NotificationCode.EOnEditGroup, group);

            _device.UpdateDependencies();

            // The recorded command carries the addresses of the group's slaves that still exist.
            EcTestScriptManager.Rec(EcTestScriptManager.EcCmd.EDetachHcGroup, () => new object[]
                {
                    EcTestScriptManager.ConvertList(GroupToSlaves(group).Select(slave => slave.Address)),
                }
            );

            return true;
        }

        public bool CanAttachHcGroup(Group group)
        {
            if (group.HcIdentificationValue == null)
            {
                return false;
            }

            // first slave is first member of group (hc head slave)
            EcSlave hcHeadSlave = _device.Slaves.FirstOrDefault(slave => slave.UniqueId == group.Members[0]);

            if (hcHeadSlave == null)
            {
                return false;
            }

            EcTree.IEntry hcHeadEntry = _device.Tree.Entries.FirstOrDefault(entry => entry.Src == hcHeadSlave);

            if (hcHeadEntry == null)
            {
                return false;
            }

            // Check if hc slave in tree is of type EHcSlave
            if (hcHeadEntry.Type != EcTree.EntryType.EHcSlave)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A null parentSlave detaches the group's slaves from the tree and reports success without
        /// reconnecting them.
        /// </summary>
        public bool AttachHcGroup(Group group, EcTreeDevice parentSlave, EcSlave.SlavePort.PortName parentPort, EcTreeDevice parentSlave2, EcSlave.SlavePort.PortName parentPort2)
        {
            _device.Tree.ClearLastErrCode();

            if (group.HcIdentificationValue == null)
            {
                return false;
            }

            if (IsSlaveConnectedToHcGroup(group))
            {
                _device.Tree.SetLastErrCode(ETreeOpErrCode.ESlaveConnectedToHcGroup);
                return false;
            }

            // first slave is first member of group (hc head slave)
            EcSlave hcHeadSlave = _device.Slaves.FirstOrDefault(slave => slave.UniqueId == group.Members[0]);

            if (hcHeadSlave == null)
            {
                return false;
            }

            EcTree.IEntry hcHeadEntry = _device.Tree.Entries.FirstOrDefault(entry => entry.Src == hcHeadSlave);

            if (hcHeadEntry == null)
            {
                return false;
            }

            // Check if hc slave in tree is of type EHcSlave
            if (hcHeadEntry.Type != EcTree.EntryType.EHcSlave)
            {
                return false;
            }

            // Same member-to-slave resolution as GroupToSlaves, with member order kept.
            List<EcSlave> slavesToDisconnect = group.Members.Select(GetSlaveByUniqueId).Where(slave => slave != null).ToList();

            // The snapshot is taken before DisconnectSlaves changes the live tree. On a later
            // failure it is put back with the live tree's error code copied over, so the tree
            // returns to its state before the call while the error stays readable.
            EcTree tree = _device.Tree.Clone() as EcTree;

            if (tree == null)
            {
                return false;
            }

            // disconnect all hc related slaves first
            EcTree hcSlavesTree = _device.Tree.DisconnectSlaves(slavesToDisconnect, false, EcSlave.SlavePort.PortName.EPortUndef, EcTree.EntryType.EUnknown);

            // DisconnectSlaves returns the detached subtree, or null on failure.
            if (hcSlavesTree == null)
            {
                tree.SetLastErrCode(_device.Tree.LastOpErrCode);
                _device.Tree = tree;
                return false;
            }

            // The subtree is connected below the first parent port and, when given, the second
            // parent and port.
            if (parentSlave != null && !_device.Tree.ConnectSubTree(parentSlave, hcSlavesTree, parentPort, parentSlave2, parentPort2))
            {
                tree.SetLastErrCode(_device.Tree.LastOpErrCode);
                _device.Tree = tree;
                return false;
            }

            _device.Notifier.Add(NotificationCode.EOnEditGroup, group);

            _device.UpdateDependencies();

            // For the record, a parent that is not an EcSlave is written as a fixed name instead
            // of an address.
            EcTestScriptManager.Rec(EcTestScriptManager.EcCmd.EAttachHcGroup, () => new object[]
                {
                    EcTestScriptManager.ConvertList(slavesToDisconnect.Select(slave => slave.Address)),
                    parentSlave is EcSlave ? ((EcSlave)parentSlave).Address.ToString() : EcEniEngineDefaults.DefaultMasterNameCapital,
                    EcSlave.SlavePort.GetPortShortName(parentPort),
                    parentSlave2 is EcSlave ? ((EcSlave)parentSlave2).Address.ToString() : "m",
                    EcSlave.SlavePort.GetPortShortName(parentPort2),
                }
            );

            return true;
        }

        // True if any slave of the group is connected below an HC slave
        private bool IsSlaveConnectedToHcGroup(Group group)
        {
            // Groups that fail IsHcGroup or have no resolvable slaves are reported as not
            // connected.
            if (!IsHcGroup(group))
            {
                return false;
            }

            List<EcSlave> hcGroupSlaves = GroupToSlaves(group);

            if (hcGroupSlaves.Count == 0)
            {
                return false;
            }

            // Check if any non hc slave is connected under any hc slave
            foreach (EcSlave slave in _device.Slaves.Where(slave => !IsMemberOfHcGroup(slave)).ToList())
            {
                EcTreeDevice slaveParent = _device.Tree.GetParentSlave(slave);

                if (slaveParent == null)
                {
                    continue;
                }

                if (hcGroupSlaves.Any(hcSlave => hcSlave == slaveParent))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True only when the slave heads a group with an HcIdentificationValue and its own tree
        /// entry is already of type EHcSlave.
        /// </summary>
        public bool IsHeadOfDetachedHcGroup(EcSlave headSlave)
        {
            if (Logger.InternalError.AssertArgument(headSlave != null, "EcDeviceCfgGroups.IsHeadOfHcGroup(): headSlave is null!"))
            {
                return false;
            }

            Group group = GetGroupByHeadSlave(headSlave);

            if (group == null)
            {
                return false;
            }

            if (group.HcIdentificationValue == null)
            {
                return false;
            }

            EcTree.IEntry headEntry = _device.Tree.Entries.FirstOrDefault(entry => entry.Src == headSlave);

            if (headEntry == null)
            {
                return false;
            }

            return headEntry.Type == EcTree.EntryType.EHcSlave;
        }

        /// <summary>
        /// Static, so it reads the groups of the slave's own device instead of any instance's list.
        /// </summary>
        public static bool IsMemberOfGroup(EcSlave slave)
        {
            if (Logger.InternalError.AssertArgument(slave != null, "EcDeviceCfgGroups.IsMemberOfGroup(): slave is null!"))
            {
                return false;
            }

            foreach (Group group in slave.Device.GroupsData.Groups)
            {
                if (group.Members.Any(member => member == slave.UniqueId))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A group counts as HC here whenever HcIdentificationValue has a value, zero included.
        /// </summary>
        public static bool IsMemberOfHcGroup(EcSlave slave)
        {
            if (Logger.InternalError.AssertArgument(slave != null, "EcDeviceCfgGroups.IsMemberOfHcGroup(): slave is null!"))
            {
                return false;
            }

            foreach (Group group in slave.Device.GroupsData.Groups)
            {
                if (group.Members.Any(member => member == slave.UniqueId))
                {
                    if (group.HcIdentificationValue != null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public static bool IsHeadOfGroup(EcSlave slave)
        {
            if (Logger.InternalError.AssertArgument(slave != null, "EcDeviceCfgGroups.IsHeadOfGroup(): slave is null!"))
            {
                return false;
            }

            // Reads Members[0] of every group without the empty check used by GetGroupByHeadSlave,
            // so it expects no group in the list to be empty.
            return slave.Device.GroupsData.Groups.FirstOrDefault(group => group.Members[0] == slave.UniqueId) != null;
        }

        public static bool IsHeadOfHcGroup(EcSlave slave)
        {
            if (Logger.InternalError.AssertArgument(slave != null, "EcDeviceCfgGroups.IsHeadOfHcGroup(): slave is null!"))
            {
                return false;
            }

            Group group = slave.Device.GroupsData.Groups.FirstOrDefault(entry => entry.Members[0] == slave.UniqueId);

            return group != null && @group.HcIdentificationValue != null;
        }

        public static bool IsHeadOfSingleGroup(EcSlave slave)
        {
            if (Logger.InternalError.AssertArgument(slave != null, "EcDeviceCfgGroups.IsHeadOfSingleGroup(): slave is null!"))
            {
                return false;
            }

            // True when the slave heads a group that has exactly one member.
            Group group = slave.Device.GroupsData.Groups.FirstOrDefault(entry => entry.Members[0] == slave.UniqueId);

            return group != null && group.Members.Count == 1;
        }

        public static bool IsLastOfGroup(EcSlave slave)
        {
            if (Logger.InternalError.AssertArgument(slave != null, "EcDeviceCfgGroups.IsLastOfGroup(): slave is null!"))
            {
                return false;
            }

            // Both checks test for the last member; a one-member group's slave is its head and its
            // last member at once.
            foreach (Group group in slave.Device.GroupsData.Groups)
            {
                // Slave is one and only member of the group
                if (group.Members.Count == 1 && group.Members[0] == slave.UniqueId)
                {
                    return true;
                }

                // Slave is last member of the group
                if (group.Members.Count > 1 && group.Members[group.Members.Count - 1] == slave.UniqueId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Remarks: If slave is head of a group, the slave itself
        /// is returned
        /// </summary>
        /// <param name="slave"></param>
        /// <returns></returns>
        public static EcSlave GetHeadOfGroup(EcSlave slave)
        {
            // Uses the first group that contains the slave. It returns null when the slave is in
            // no group or when the head id has no slave on the device.
            if (Logger.InternalError.AssertArgument(slave != null, "EcDeviceCfgGroups.GetHeadOfGroup(): slave is null!"))
            {
                return null;
            }

            foreach (Group group in slave.Device.GroupsData.Groups)
            {
                if (group.Members.Any(member => member == slave.UniqueId))
                {
                    // Head slave of group -> get first member of group
                    return slave.Device.Slaves.FirstOrDefault(sl => sl.UniqueId == group.Members[0]);
                }
            }

            return null;
        }

        /// <summary>
        /// Linear search over the device's slaves; returns null when no slave has the id.
        /// </summary>
        private EcSlave GetSlaveByUniqueId(uint uniqueId)
        {
            return _device.Slaves.FirstOrDefault(slave => slave.UniqueId == uniqueId);
        }

        /// <summary>
        /// Members holds unique slave ids in order, and the first one is the group head. This class
        /// reads or sets Members, Name, MsuId and HcIdentificationValue; the remaining properties
        /// are plain auto-properties.
        /// </summary>
        public class Group
        {
            public Group()
            {
                Members = new List<uint>();
            }

            public List<uint> Members { get; set; }

            public bool PinGroup { get; set; }

            public uint PdiInOffset { get; set; }

            public uint PdiOutOffset { get; set; }

            /// <summary>
            /// Null marks a non-HC group for most checks here.
            /// </summary>
            public ushort? HcIdentificationValue { get; set; }

            /// <summary>
            /// Zero means unassigned; Add then generates an id when updateMsus is true.
            /// </summary>
            public ushort MsuId { get; set; }

            public ushort TaskId { get; set; }

            public string Name { get; set; }
        }
    }
}
