/*
 * Keeps an editable copy of a slave's EoE settings and EoE init commands next to the ENI data the
 * slave holds, and moves values between the two. Create builds the object and then calls Read,
 * which copies settings from the ENI side into the local EoeSettings and merges the ENI init
 * commands into the local list through EcListHelper.Update, guided by the nested Modifier. Write
 * pushes the local settings the other way, stores them in the ENI EoE data, raises two tab-change
 * notifications and updates the slave's dependencies. IP values are text on the local side and
 * IPAddress objects on the ENI side, with empty text standing for no address.
 */
namespace SeldaLor
{
    using EcEniEngine;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;

    public class EcSlaveCfgEoe
    {
        private readonly EcSlave m_Slave;
        /// <summary>
        /// One modifier instance is reused for every Read; it holds no state of its own, so reuse
        /// is harmless.
        /// </summary>
        private readonly Modifier m_Modifier;
        private EoeSettings m_Settings;
        private List<InitCmd> m_InitCmds;

        /// <summary>
        /// Private so that construction goes through Create, which always follows it with Read.
        /// </summary>
        private EcSlaveCfgEoe(EcSlave slave)
        {
            m_Slave = slave;
            m_Modifier = new Modifier();

            // create new settings in all cases to overwrite existing settings
            InitCmds = new List<InitCmd>();
            Settings = new EoeSettings();
        }

        /// <summary>
        /// The setter is private; only the constructor and Write replace the object, and Write's
        /// replacement means callers holding the old reference no longer see later changes.
        /// </summary>
        public EoeSettings Settings
        {
            get { return m_Settings; }
            private set { m_Settings = value; }
        }

        public List<InitCmd> InitCmds
        {
            get { return m_InitCmds; }
            set { m_InitCmds = value; }
        }

        /// <summary>
        /// When AssertArgument returns true for a missing slave, null is returned instead of an
        /// object, so callers must check the result.
        /// </summary>
        public static EcSlaveCfgEoe Create(EcSlave slave)
        {
            if (EcResources.Logger.InternalError.AssertArgument((slave != null), EcResources.Resources.EttcE1453))
            {
                return null;
            }

            EcSlaveCfgEoe eoe = new EcSlaveCfgEoe(slave);

            eoe.Read();

            return eoe;
        }

        /// <summary>
        /// Fills Settings in place rather than replacing it, so any reference obtained from
        /// Settings earlier sees the new values.
        /// </summary>
        public void Read()
        {
            EoeSettings settings = Settings;

            // only modify settings if slave supports EoE
            if (m_Slave.EniSlave == null || !m_Slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EEoe))
            {
                // Without ENI data or EoE support, both Settings and InitCmds are left exactly as
                // they were.
                return;
            }

            // update settings in all cases to overwrite existing settings
            CopySettingsFromEni(m_Slave, m_Slave.EniSlave.EoeData.Settings, settings);

            // update init commands
            if (InitCmds == null)
            {
                // With no local list yet, every ENI init command is converted one by one into a
                // new local InitCmd, copying Fixed, Data, Comment and each transition.
                List<InitCmd> initCmds = new List<InitCmd>();

                foreach (EcEniSlaveEoe.InitCmd initCmdOrigin in m_Slave.EniSlave.EoeData.InitCmds)
                {
                    InitCmd initCmd = new InitCmd()
                    {
                        Fixed = initCmdOrigin.Fixed,
                        Data = initCmdOrigin.Data,
                        Comment = initCmdOrigin.Comment
                    };

                    foreach (EcEniSlaveInitCmd.ETransition transition in initCmdOrigin.Transition)
                    {
                        // The transition is cast between the two enum types by its numeric value,
                        // so both enums must keep matching values.
                        initCmd.Transition.Add((EcSlaveCfgInitCmd.ETransition)transition);
                    }
                    initCmds.Add(initCmd);
                }
                InitCmds = initCmds;

            }
            else
            {
                // With an existing list, the ENI list is the source and the local list the target;
                // the Modifier only accepts changes that land on the local list, so the ENI
                // commands are never altered here.
                EcListHelper.Update(
                    m_Modifier,
                    new EcEniSlaveEoe.ItemListInitCmd(m_Slave.EniSlave.EoeData.InitCmds),
                    new ItemListInitCmd(InitCmds));
            }
        }

        /// <summary>
        /// Passing eoe replaces Settings before the copy; passing null writes whatever Settings
        /// currently holds. The result is true whenever the method returns.
        /// </summary>
        public bool Write(EoeSettings eoe = null, bool skipUpdateDependencies = false)
        {
            if (eoe != null)
            {
                Settings = eoe;
            }

            // The ENI settings object is filled first and then handed back to EoeData.Write, so
            // the ENI side receives the converted IPAddress values, not the local strings.
            CopySettingsToEni(Settings, m_Slave.EniSlave.EoeData.Settings);
            m_Slave.EniSlave.EoeData.Write(m_Slave.EniSlave.EoeData.Settings);

            m_Slave.Device.Notifier.Add(NotificationCode.EOnEoeTabChanged, null);
            m_Slave.Device.Notifier.Add(NotificationCode.EOnInitCmdTabChanged, null);
            // Runs after both notifications are queued, and skipUpdateDependencies is passed
            // through unchanged.
            m_Slave.UpdateSlaveDependencies(skipUpdateDependencies);
            return true;
        }

        /// <summary>
        /// True when any property differs, as the negation of the property-wise comparison in
        /// EcListHelper.
        /// </summary>
        public static bool SettingsChanged(EoeSettings settings1, EoeSettings settings2)
        {
            return !EcListHelper.PropertiesEquals(settings1, settings2);
        }

        /// <summary>
        /// Builds a fresh settings object from the given ENI slave without touching any
        /// EcSlaveCfgEoe; slave is used only for its Address when the MAC address is not
        /// user-defined.
        /// </summary>
        public static EoeSettings CreateSettings(EcSlave slave, EcEniSlave eniSlave)
        {
            if (EcResources.Logger.InternalError.AssertArgument((eniSlave != null), EcResources.Resources.EttcE1454))
            {
                return null;
            }

            EoeSettings settings = new EoeSettings();

            CopySettingsFromEni(slave, eniSlave.EoeData.Settings, settings);

            return settings;
        }

        internal static void CopySettingsToEni(EoeSettings src, EcEniEngine.EcEniSlaveEoe.EoeSettings dst)
        {
            if (EcResources.Logger.InternalError.AssertArgument((src != null), EcResources.Resources.EttcE1455))
            {
                return;
            }
            if (EcResources.Logger.InternalError.AssertArgument((dst != null), EcResources.Resources.EttcE1456))
            {
                return;
            }

            dst.MacAddress = src.MacAddress;
            dst.UserdefinedMacAddress = src.UserdefinedMacAddress;
            dst.TimeStampSupported = src.TimeStampSupported;
            dst.VirtualSwitchPortEnabled = src.VirtualSwitchPortEnabled;
            dst.DnsName = src.DnsName;
            dst.IpAddressAssigned = src.IpAddressAssigned;
            dst.EoESetIpRequest = src.EoESetIpRequest;
            dst.IpAddress = (String.IsNullOrEmpty(src.IpAddress) ? null : System.Net.IPAddress.Parse(src.IpAddress));
            dst.SubnetMask = (String.IsNullOrEmpty(src.SubnetMask) ? null : System.Net.IPAddress.Parse(src.SubnetMask));
            dst.DefaultGateway = (String.IsNullOrEmpty(src.DefaultGateway) ? null : System.Net.IPAddress.Parse(src.DefaultGateway));
            dst.DnsServerIpAddress = (String.IsNullOrEmpty(src.DnsServerIpAddress) ? null : System.Net.IPAddress.Parse(src.DnsServerIpAddress));
        }

        internal static void CopySettingsFromEni(EcSlave slave, EcEniEngine.EcEniSlaveEoe.EoeSettings src, EoeSettings dst)
        {
            if (EcResources.Logger.InternalError.AssertArgument((src != null), EcResources.Resources.EttcE1455))
            {
                return;
            }
            if (EcResources.Logger.InternalError.AssertArgument((dst != null), EcResources.Resources.EttcE1457))
            {
                return;
            }

            // The byte array is assigned by reference, so after this line both settings objects
            // share the same MAC array.
            dst.MacAddress = src.MacAddress;
            dst.UserdefinedMacAddress = src.UserdefinedMacAddress;
            dst.TimeStampSupported = src.TimeStampSupported;
            dst.VirtualSwitchPortEnabled = src.VirtualSwitchPortEnabled;
            dst.DnsName = src.DnsName;
            dst.IpAddressAssigned = src.IpAddressAssigned;
            dst.EoESetIpRequest = src.EoESetIpRequest;
            dst.IpAddress = (src.IpAddress != null ? src.IpAddress.ToString() : "");
            dst.SubnetMask = (src.SubnetMask != null ? src.SubnetMask.ToString() : "");
            dst.DefaultGateway = (src.DefaultGateway != null ? src.DefaultGateway.ToString() : "");
            dst.DnsServerIpAddress = (src.DnsServerIpAddress != null ? src.DnsServerIpAddress.ToString() : "");

            // if user has not changed mac address, always update it
            if (!dst.UserdefinedMacAddress)
            {
                //Generate MAC address out of physical address
                EcEoEHelper.GenerateDefaultMacAddress(slave.Address, dst.MacAddress);
            }
        }

        /// <summary>
        /// Implements IItemList interface for EoE initial commands
        /// </summary>
        public class ItemListInitCmd : EcListHelper.IItemList
        {
            /// <summary>
            /// Wraps the caller's list without copying it, so every change made through this
            /// wrapper lands directly in that list, for example InitCmds.
            /// </summary>
            private readonly List<InitCmd> m_List;

            public ItemListInitCmd(List<InitCmd> list)
            {
                // When AssertListArgument returns true the wrapper cannot be built, and an
                // ArgumentNullException is thrown instead of storing the list.
                if (EcResources.Logger.InternalError.AssertListArgument(list, EcResources.Resources.EttcE1458))
                {
                    throw new ArgumentNullException(EcResources.Resources.EttcE1459);
                }
                m_List = list;
            }

            public EcListHelper.IItem Get(int idx)
            {
                return m_List[idx];
            }

            public int Size()
            {
                return m_List.Count;
            }

            public void Clear()
            {
                m_List.Clear();
            }

            public void Add(InitCmd initCmd)
            {
                m_List.Add(initCmd);
            }

            public void AddRange(IEnumerable<InitCmd> initCmd)
            {
                m_List.AddRange(initCmd);
            }

            public void Remove(InitCmd initCmd)
            {
                m_List.Remove(initCmd);
            }
        }

        /// <summary>
        /// Implements IItemListModifier interface for eEni initial commands
        /// </summary>
        public class Modifier : EcListHelper.IItemListModifier
        {
            /// <summary>
            /// Each method answers true only for changes aimed at the local list and false for
            /// anything aimed at the ENI side or for unknown types, which keeps the merge one-way
            /// from ENI to local.
            /// </summary>
            public bool AddListItem(EcListHelper.IItemList items, EcListHelper.IItem item)
            {
                // A local command is never added anywhere by this modifier, whatever list is
                // given.
                if (item is InitCmd)
                {
                    return false;
                }
                if (items is ItemListInitCmd && item is EcEniSlaveEoe.InitCmd)
                {
                    ItemListInitCmd dst = items as ItemListInitCmd;
                    EcEniSlaveEoe.InitCmd src = item as EcEniSlaveEoe.InitCmd;
                    // Conversion mirrors the one in Read: Fixed, Data and Comment are copied and
                    // each transition is cast by value.
                    InitCmd initCmd = new InitCmd()
                    {
                        Fixed = src.Fixed,
                        Data = src.Data,
                        Comment = src.Comment
                    };

                    foreach (EcEniSlaveInitCmd.ETransition transition in src.Transition)
                    {
                        initCmd.Transition.Add((EcSlaveCfgInitCmd.ETransition)transition);
                    }

                    dst.Add(initCmd);
                    return true;
                }
                return false;
            }

            public bool EditListItem(EcListHelper.IItem src, EcListHelper.IItem dst)
            {
                // Copying a local command back onto an ENI command is refused.
                if (src is InitCmd && dst is EcEniSlaveEoe.InitCmd)
                {
                    return false;
                }
                if (src is EcEniSlaveEoe.InitCmd && dst is InitCmd)
                {
                    EcEniSlaveEoe.InitCmd from = src as EcEniSlaveEoe.InitCmd;
                    InitCmd to = dst as InitCmd;

                    to.Fixed = from.Fixed;
                    to.Comment = from.Comment;
                    to.Data = from.Data;
                    to.Comment = from.Comment;
                    // Transitions are cleared before the copy so the local command ends up with
                    // exactly the ENI command's transitions, not a union of old and new.
                    to.Transition.Clear();

                    foreach (EcEniSlaveInitCmd.ETransition transition in from.Transition)
                    {
                        to.Transition.Add((EcSlaveCfgInitCmd.ETransition)transition);
                    }
                    return true;
                }
                return false;
            }

            public bool RemoveListItem(EcListHelper.IItemList items, EcListHelper.IItem item)
            {
                if (items is EcEniSlaveEoe.ItemListInitCmd && item is EcEniSlaveEoe.InitCmd)
                {
                    return false;
                }
                if (items is ItemListInitCmd && item is InitCmd)
                {
                    ItemListInitCmd list = items as ItemListInitCmd;
                    InitCmd initCmd = item as InitCmd;

                    list.Remove(initCmd);
                    return true;
                }
                return false;
            }

            public bool EqualsListItem(EcListHelper.IItem src, EcListHelper.IItem dst)
            {
                return EcListHelper.PropertiesEquals(src, dst);
            }

            /// <summary>
            /// Replaces the whole local list with the given items; an element that is not an
            /// InitCmd is added as null because of the as cast.
            /// </summary>
            public bool UpdateListItems(EcListHelper.IItem[] src, EcListHelper.IItemList dst)
            {
                if (dst is EcEniSlaveEoe.ItemListInitCmd)
                {
                    return false;
                }
                if (dst is ItemListInitCmd)
                {
                    ItemListInitCmd list = dst as ItemListInitCmd;
                    list.Clear();
                    list.AddRange(
                        from item in src
                        select item as InitCmd);
                    return true;
                }
                return false;
            }
        }

        [XmlType("EoeInitCmd")]
        public class InitCmd : EcSlaveCfgInitCmd
        {
            private bool m_Fix;

            public bool Fixed
            {
                get { return m_Fix; }
                set { m_Fix = value; }
            }

            /// <summary>
            /// The comment, when present, is shown as the list text; otherwise the base class text
            /// is used.
            /// </summary>
            public override string ToListItem()
            {
                if (!String.IsNullOrEmpty(Comment))
                {
                    return Comment;
                }
                return base.ToListItem();
            }

            public override int ToHashItem()
            {
                // Builds a string from the base hash and Fixed before hashing, so two commands
                // that differ only in Fixed get different strings: base hash 42 with Fixed true
                // gives "42True", with false "42False".
                return ("" + base.ToHashItem() + Fixed).GetHashCode();
            }
        }

        /// <summary>
        /// Local form of the EoE settings: IP values are kept as text, empty meaning none, and the
        /// MAC address as a byte array shared with the ENI settings after each copy.
        /// </summary>
        public class EoeSettings
        {
            private bool m_IpAddrAssigned;
            /// <summary>
            /// VirtualMacAddressAssigned is not touched by either copy method, so it keeps whatever
            /// value was set on this object.
            /// </summary>
            private bool m_VirtMacAddrAssigned;
            private bool m_TimeStampSupported;
            private bool m_VirtSwitchPortEnabled;
            private bool m_EoESetIpRequest;
            private bool m_UserdefinedMacAddress;
            private byte[] m_MacAddress;
            private string m_IpAddress;
            private string m_SubnetMask;
            private string m_DefaultGateway;
            private string m_DnsServerIpAddress;
            private string m_DnsName;

            public bool IpAddressAssigned
            {
                get { return m_IpAddrAssigned; }
                set { m_IpAddrAssigned = value; }
            }

            public bool VirtualMacAddressAssigned
            {
                get { return m_VirtMacAddrAssigned; }
                set { m_VirtMacAddrAssigned = value; }
            }

            public bool TimeStampSupported
            {
                get { return m_TimeStampSupported; }
                set { m_TimeStampSupported = value; }
            }

            public bool VirtualSwitchPortEnabled
            {
                get { return m_VirtSwitchPortEnabled; }
                set { m_VirtSwitchPortEnabled = value; }
            }

            public bool EoESetIpRequest
            {
                get { return m_EoESetIpRequest; }
                set { m_EoESetIpRequest = value; }
            }

            public bool UserdefinedMacAddress
            {
                get { return m_UserdefinedMacAddress; }
                set { m_UserdefinedMacAddress = value; }
            }
            public byte[] MacAddress
            {
                get { return m_MacAddress; }
                set { m_MacAddress = value; }
            }

            public string IpAddress
            {
                get { return m_IpAddress; }
                set { m_IpAddress = value; }
            }

            public string SubnetMask
            {
                get { return m_SubnetMask; }
                set { m_SubnetMask = value; }
            }

            public string DefaultGateway
            {
                get { return m_DefaultGateway; }
                set { m_DefaultGateway = value; }
            }

            public string DnsServerIpAddress
            {
                get { return m_DnsServerIpAddress; }
                set { m_DnsServerIpAddress = value; }
            }

            public string DnsName
            {
                get { return m_DnsName; }
                set { m_DnsName = value; }
            }
        };
    }
}
