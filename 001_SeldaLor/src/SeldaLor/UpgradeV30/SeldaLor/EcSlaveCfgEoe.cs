/*
 * Keeps the EtherCAT-over-Ethernet (EoE) settings and init-command list of one slave in sync with
 * the EoE data of that slave's ENI slave. Create builds the object and runs Read, which fills
 * Settings from the ENI settings and merges the ENI init commands into InitCmds through
 * EcListHelper.Update, using InitCmdItemList and InitCmdListModifier. Write goes the other way for
 * settings only: it copies Settings into the ENI settings, saves them, raises tab-change
 * notifications and updates slave dependencies. The shared base EcSlaveCfgInitCmd provides the
 * transition list, data, comment and the text and hash forms that list merging works with, plus
 * the two-letter transition codes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Serialization;
using App.Engine.Codec;
using EcEniEngine;
using EcResources;
using EcWrapperDotNet;
using Topology;
using Logger = EcResources.Logger;

namespace SeldaLor.UpgradeV30.SeldaLor
{
    /// <summary>
    /// EoE slave config.
    /// </summary>
    public class EcSlaveCfgEoe
    {
        /// <summary>
        /// Supplies the ENI slave, the feature check, the device event notifier and the slave
        /// address used when the MAC address is not user-defined.
        /// </summary>
        private readonly EcSlave _slave;
        /// <summary>
        /// Bound once, at construction, to whatever GetEniSlave returned then; later merges in Read
        /// use this same pairing.
        /// </summary>
        private readonly InitCmdListModifier _eoeItemListModifier;

        #region Properties

        /// <summary>
        /// Common settings.
        /// </summary>
        public EoeSettings Settings { get; private set; }

        /// <summary>
        /// Initialization commands.
        /// </summary>
        public List<InitCmd> InitCmds { get; set; }

        #endregion

        #region Constructor and smart constructor

        /// <summary>
        /// InitCmds starts as an empty list rather than null, so the first Read called from Create
        /// takes the merge branch, not the rebuild branch.
        /// </summary>
        private EcSlaveCfgEoe(EcSlave slave)
        {
            _slave = slave;
            // The modifier constructor throws when the assertion helper reports a null ENI slave,
            // so a slave without ENI data makes construction, and therefore Create, fail with an
            // exception.
            _eoeItemListModifier = new InitCmdListModifier(slave, slave.GetEniSlave());
            InitCmds = new List<InitCmd>();
            Settings = new EoeSettings();
        }

        /// <summary>
        /// Creates EcSlaveCfgEoe object from EcEniSlave.
        /// </summary>
        /// <returns>New object or null.</returns>
        public static EcSlaveCfgEoe Create(EcSlave slave)
        {
            // The guard returns null when the assertion helper reports the check as failed; no
            // object is built in that case.
            if (Logger.InternalError.AssertArgument(slave != null, "slave is null."))
            {
                return null;
            }

            EcSlaveCfgEoe result = new EcSlaveCfgEoe(slave);

            // Reading right away means callers get Settings and InitCmds already filled from the
            // ENI data.
            result.Read();

            return result;
        }

        #endregion


        /// <summary>
        /// Reads xml data.
        /// </summary>
        public void Read()
        {
            // Read from xml

            EoeSettings settings = Settings;

            //--------------------------------------------------------------------------------------
            // EoE tab

            if (_slave.GetEniSlave() == null ||
                !_slave.SupportsFeature(EcEniSlave.EFeature.EEoe))
            {
                // Leaving here keeps Settings at its defaults (false flags, null strings and MAC)
                // and leaves InitCmds as it was.
                return;
            }

            // The existing Settings instance is filled in place, so anyone already holding a
            // reference to it sees the new values.
            CopySettingsFromEni(_slave, _slave.GetEniSlave().EoeData.Settings, settings);

            //--------------------------------------------------------------------------------------
            // Initial commands

            if (InitCmds == null)
            {
                // Reached only when a caller has set InitCmds to null; the list is then rebuilt
                // from scratch in ENI order.
                List<InitCmd> initCmds = new List<InitCmd>();
                foreach (EcEniSlaveEoe.InitCmd initCmd in _slave.GetEniSlave().EoeData.InitCmds)
                {
                    InitCmd eoeInitCmd = new InitCmd { Fixed = initCmd.Fixed, Data = initCmd.Data, Comment = initCmd.Comment };
                    foreach (EcEniSlaveInitCmd.ETransition value in initCmd.Transition)
                    {
                        // The cast keeps the numeric value, so it relies on both transition enums
                        // using the same numbering; a value with no named member here shows as
                        // "??" in GetName.
                        eoeInitCmd.Transition.Add((EcSlaveCfgInitCmd.ETransition)value);
                    }
                    initCmds.Add(eoeInitCmd);
                }

                InitCmds = initCmds;
            }
            else
            {
                // InitCmdItemList wraps the InitCmds list itself, so every change the merge makes
                // lands directly in InitCmds; the modifier only lets changes flow from the ENI
                // list to the local one.
                EcListHelper.Update(_eoeItemListModifier, new EcEniSlaveEoe.ItemListInitCmd(_slave.GetEniSlave().EoeData.InitCmds), new InitCmdItemList(InitCmds));
            }
        }


        /// <summary>
        /// Writes xml data.
        /// </summary>
        /// <param name="eoe">New eoe settings (can be null).</param>
        /// <param name="skipUpdateDependencies">Indicate if avoid check for updating any subsequent dependent checksums.</param>
        /// <returns>True if writing was successful.</returns>
        public bool Write(EoeSettings eoe = null, bool skipUpdateDependencies = false)
        {
            // New settings
            if (eoe != null)
                Settings = eoe;

            // Modify xml document
            CopySettingsToEni(Settings, _slave.GetEniSlave().EoeData.Settings);

            // Write XML file
            _slave.GetEniSlave().EoeData.Write(_slave.GetEniSlave().EoeData.Settings);

            // Notify
            _slave.Device.GetEventNotifier().Notify(NotificationCode.EOnEoeTabChanged, null);
            // Both the EoE tab and the init-command tab notifications are raised on every write,
            // after the ENI settings have been saved.
            _slave.Device.GetEventNotifier().Notify(NotificationCode.EOnInitCmdTabChanged, null);

            // We want to inform the user that the slave file checksums will change as a result of the modifications
            _slave.UpdateSlaveDependencies(skipUpdateDependencies);

            // This is the only return, so the result is always true; failures from the calls above
            // surface as exceptions instead.
            return true;
        }


        /// <summary>
        /// Checks whether two settings objects differ.
        /// </summary>
        public static bool SettingsChanged(EoeSettings settings1, EoeSettings settings2)
        {
            // True means the two objects differ; the comparison is delegated to
            // EcListHelper.PropertiesEquals and negated.
            return !EcListHelper.PropertiesEquals(settings1, settings2);
        }


        /// <summary>
        /// Creates settings from the EoE data of an ENI slave.
        /// </summary>
        internal static EoeSettings LoadSettings(EcSlave slave, EcEniSlave eniSlave)
        {
            // Only eniSlave is checked; slave is passed on and used only when the MAC address is
            // not user-defined.
            if (Logger.InternalError.AssertArgument(eniSlave != null, "eniSlave is null."))
            {
                return null;
            }

            // A fresh object, independent of any instance's Settings property, so the caller can
            // compare it with SettingsChanged without touching live data.
            EoeSettings settings = new EoeSettings();
            CopySettingsFromEni(slave, eniSlave.EoeData.Settings, settings);
            return settings;
        }


        /// <summary>
        /// Copies settings into the ENI EoE settings.
        /// </summary>
        internal static void CopySettingsToEni(EoeSettings settings, EcEniSlaveEoe.EoeSettings eniSettings)
        {
            // Both arguments are checked before any assignment, so a null argument leaves the ENI
            // settings unchanged rather than half-written.
            if (Logger.InternalError.AssertArgument(settings != null, "eoe is null."))
            {
                return;
            }

            if (Logger.InternalError.AssertArgument(eniSettings != null, "eniEoe is null."))
            {
                return;
            }

            // VirtualMacAddressAssigned has no counterpart in either copy method, so it is neither
            // written to nor read from the ENI settings.
            eniSettings.MacAddress = settings.MacAddress;
            eniSettings.UserdefinedMacAddress = settings.UserdefinedMacAddress;
            eniSettings.TimeStampSupported = settings.TimeStampSupported;
            eniSettings.VirtualSwitchPortEnabled = settings.VirtualSwitchPortEnabled;
            eniSettings.DnsName = settings.DnsName;
            eniSettings.IpAddressAssigned = settings.IpAddressAssigned;
            eniSettings.EoESetIpRequest = settings.EoESetIpRequest;
            eniSettings.IpAddress = string.IsNullOrEmpty(settings.IpAddress) ? null : IPAddress.Parse(settings.IpAddress);
            eniSettings.SubnetMask = string.IsNullOrEmpty(settings.SubnetMask) ? null : IPAddress.Parse(settings.SubnetMask);
            eniSettings.DefaultGateway = string.IsNullOrEmpty(settings.DefaultGateway) ? null : IPAddress.Parse(settings.DefaultGateway);
            eniSettings.DnsServerIpAddress = string.IsNullOrEmpty(settings.DnsServerIpAddress) ? null : IPAddress.Parse(settings.DnsServerIpAddress);
        }


        /// <summary>
        /// Copies the ENI EoE settings into settings.
        /// </summary>
        internal static void CopySettingsFromEni(EcSlave slave, EcEniSlaveEoe.EoeSettings eniSettings, EoeSettings settings)
        {
            // As in CopySettingsToEni, both checks happen before any field is touched.
            if (Logger.InternalError.AssertArgument(eniSettings != null, "eoe is null."))
            {
                return;
            }

            if (Logger.InternalError.AssertArgument(settings != null, "settings is null."))
            {
                return;
            }

            // Mirrors CopySettingsToEni field for field, so a write followed by a read restores
            // the same values for these properties.
            settings.MacAddress = eniSettings.MacAddress;
            settings.UserdefinedMacAddress = eniSettings.UserdefinedMacAddress;
            settings.TimeStampSupported = eniSettings.TimeStampSupported;
            settings.VirtualSwitchPortEnabled = eniSettings.VirtualSwitchPortEnabled;
            settings.DnsName = eniSettings.DnsName;
            settings.IpAddressAssigned = eniSettings.IpAddressAssigned;
            settings.EoESetIpRequest = eniSettings.EoESetIpRequest;
            // A null address becomes an empty string, never null; together with CopySettingsToEni
            // this round-trips, e.g. "" goes to null and back to "".
            settings.IpAddress = eniSettings.IpAddress != null ? eniSettings.IpAddress.ToString() : String.Empty;
            settings.SubnetMask = eniSettings.SubnetMask != null ? eniSettings.SubnetMask.ToString() : String.Empty;
            settings.DefaultGateway = eniSettings.DefaultGateway != null ? eniSettings.DefaultGateway.ToString() : String.Empty;
            settings.DnsServerIpAddress = eniSettings.DnsServerIpAddress != null ? eniSettings.DnsServerIpAddress.ToString() : String.Empty;

            // The Encode call is made only for MAC addresses that are not user-defined; its return
            // value is not used, so any effect comes through its arguments.
            if (!settings.UserdefinedMacAddress)
            {
                TransitionKind.Encode(slave.Address, settings.MacAddress);
            }
        }


        #region Class EOE settings

        /// <summary>
        /// Class EoE settings.
        /// </summary>
        public class EoeSettings
        {
            /// <summary>
            /// All flags start false in a new instance; the doc comments' "default unchecked"
            /// refers to this.
            /// </summary>
            private bool _ipAddressAssigned;
            private bool _virtualMacAssigned;
            private bool _timeStampSupported;
            private bool _virtualSwitchPortEnabled;
            private bool _eoeSetIpRequest;
            private bool _userdefinedMacAddress;
            /// <summary>
            /// Null until copied from the ENI settings.
            /// </summary>
            private byte[] _macAddress;
            /// <summary>
            /// The string fields are null in a new instance but empty after CopySettingsFromEni;
            /// CopySettingsToEni treats both the same, as no address.
            /// </summary>
            private string _ipAddress;
            private string _subnetMask;
            private string _defaultGateway;
            private string _dnsServerIpAddress;
            private string _dnsName;


            //----------------------------------------------------------------------------------------
            // MAC Address configuration

            /// <summary>
            /// IP address is not assigned (default unchecked).
            /// </summary>
            public bool IpAddressAssigned
            {
                // Copied to and from the ENI IpAddressAssigned value.
                get { return _ipAddressAssigned; }
                set { _ipAddressAssigned = value; }
            }

            /// <summary>
            /// MAC address is not assigned (default unchecked).
            /// </summary>
            public bool VirtualMacAddressAssigned
            {
                // Exists only in this class; neither copy method transfers it.
                get { return _virtualMacAssigned; }
                set { _virtualMacAssigned = value; }
            }

            //----------------------------------------------------------------------------------------
            // General configuration

            /// <summary>
            /// Time stamp supported (default unchecked).
            /// </summary>
            public bool TimeStampSupported
            {
                get { return _timeStampSupported; }
                set { _timeStampSupported = value; }
            }

            /// <summary>
            /// Virtual switch port enabled (default unchecked).
            /// </summary>
            public bool VirtualSwitchPortEnabled
            {
                get { return _virtualSwitchPortEnabled; }
                set { _virtualSwitchPortEnabled = value; }
            }

            /// <summary>
            /// EOe set IP request (default unchecked).
            /// </summary>
            public bool EoESetIpRequest
            {
                // Mapped to the ENI EoESetIpRequest value in both directions.
                get { return _eoeSetIpRequest; }
                set { _eoeSetIpRequest = value; }
            }

            /// <summary>
            /// Userdefined MAC address (default unchecked).
            /// </summary>
            public bool UserdefinedMacAddress
            {
                // Decides whether CopySettingsFromEni calls TransitionKind.Encode on the MAC
                // address after copying.
                get { return _userdefinedMacAddress; }
                set { _userdefinedMacAddress = value; }
            }

            //----------------------------------------------------------------------------------------
            // Mapping

            /// <summary>
            /// MAC address.
            /// </summary>
            public byte[] MacAddress
            {
                get { return _macAddress; }
                set { _macAddress = value; }
            }

            /// <summary>
            /// IP address.
            /// </summary>
            public string IpAddress
            {
                // Held as text; on Write it must be empty or parseable by IPAddress.Parse.
                get { return _ipAddress; }
                set { _ipAddress = value; }
            }

            /// <summary>
            /// Subnet mask.
            /// </summary>
            public string SubnetMask
            {
                get { return _subnetMask; }
                set { _subnetMask = value; }
            }

            /// <summary>
            /// Default gateway.
            /// </summary>
            public string DefaultGateway
            {
                get { return _defaultGateway; }
                set { _defaultGateway = value; }
            }

            /// <summary>
            /// DNS server IP address.
            /// </summary>
            public string DnsServerIpAddress
            {
                get { return _dnsServerIpAddress; }
                set { _dnsServerIpAddress = value; }
            }

            /// <summary>
            /// DNS name.
            /// </summary>
            public string DnsName
            {
                get { return _dnsName; }
                set { _dnsName = value; }
            }


            /// <summary>
            /// Constructor.
            /// </summary>
            public EoeSettings()
            {
            }
        }

        #endregion

        #region Class slave cfg init cmd

        /// <summary>
        /// This class represents the initial command in the EtherCAT slave configuration.
        /// </summary>
        /// <seealso cref="EcSlaveCfg">EcSlaveCfg</seealso>
        [XmlType("EoeInitCmd")]
        public class InitCmd : EcSlaveCfgInitCmd
        {
            /// <summary>
            /// Defaults to false; taken from the ENI command's Fixed value when commands are
            /// converted or edited.
            /// </summary>
            private bool _fixed;

            /// <summary>
            /// Flag that determines if the command list should be used as-is.
            /// Fixed has priority over manual initiated commands.
            /// </summary>
            public bool Fixed
            {
                get { return _fixed; }
                set { _fixed = value; }
            }

            /// <summary>
            /// A non-empty comment replaces the base "transitions,data,comment" form entirely.
            /// </summary>
            public override string ToListItem()
            {
                if (!string.IsNullOrEmpty(Comment))
                {
                    return Comment;
                }
                return base.ToListItem();
            }

            /// <summary>
            /// Adds Fixed to the base hash through text, e.g. a base hash of 12345 with Fixed true
            /// hashes the string "12345True", so two commands differing only in Fixed get different
            /// inputs.
            /// </summary>
            public override int ToHashItem()
            {
                return (String.Empty + base.ToHashItem() + Fixed.ToString()).GetHashCode();
            }
        }
        #endregion

        /// <summary>
        /// Class EoE init cmd EcEcListHelper.IItemList
        /// 
        /// The implementation of init cmd list.
        /// </summary>
        internal class InitCmdItemList : EcListHelper.IItemList
        {
            /// <summary>
            /// The list given to the constructor, not a copy; all methods below change the caller's
            /// list directly.
            /// </summary>
            private readonly List<InitCmd> _initCmds;

            /// <summary>
            /// Throws instead of returning when the list assertion helper reports a problem with
            /// the argument.
            /// </summary>
            public InitCmdItemList(List<InitCmd> initCmds)
            {
                // Asserts
                if (Logger.InternalError.AssertListArgument(initCmds, "initCmds is null."))
                {
                    throw new ArgumentNullException("initCmds");
                }

                _initCmds = initCmds;
            }

            /// <summary>
            /// Plain list indexing, so an index outside 0..Size()-1 throws
            /// ArgumentOutOfRangeException.
            /// </summary>
            public EcListHelper.IItem Get(int i)
            {
                return _initCmds[i];
            }

            public int Size()
            {
                return _initCmds.Count;
            }

            public void Clear()
            {
                _initCmds.Clear();
            }

            public void AddRange(IEnumerable<InitCmd> initCmds)
            {
                _initCmds.AddRange(initCmds);
            }

            public void Add(InitCmd initCmd)
            {
                _initCmds.Add(initCmd);
            }

            public void Remove(InitCmd initCmd)
            {
                // Neither class overrides Equals, so removal matches by reference and drops only
                // that exact instance, first occurrence.
                _initCmds.Remove(initCmd);
            }
        }

        /// <summary>
        /// EoE init cmd item list modifier.
        /// </summary>
        internal class InitCmdListModifier : EcListHelper.IItemListModifier
        {
            /// <summary>
            /// Stored on construction but not read by any method of this class.
            /// </summary>
            private readonly EcSlave _slave;
            private readonly EcEniSlave _eni;

            /// <summary>
            /// Both arguments must be non-null as judged by the assertion helper; otherwise an
            /// ArgumentNullException is thrown.
            /// </summary>
            public InitCmdListModifier(EcSlave slave, EcEniSlave eni)
            {
                // Asserts
                if (Logger.InternalError.AssertArgument(slave != null, "slave is null."))
                {
                    throw new ArgumentNullException("slave");
                }

                if (Logger.InternalError.AssertArgument(eni != null, "eni is null."))
                {
                    throw new ArgumentNullException("eni");
                }

                _slave = slave;
                _eni = eni;
            }


            /// <summary>
            /// Adding only works in one direction: an ENI command is converted into a new local
            /// InitCmd and appended to the local list.
            /// </summary>
            public bool AddListItem(EcListHelper.IItemList ls, EcListHelper.IItem i)
            {
                // Local commands are never added, whichever list is given, so nothing is ever
                // written back to the ENI list.
                if (i is InitCmd)
                {
                    return false;
                }

                if (ls is InitCmdItemList && i is EcEniSlaveEoe.InitCmd)
                {
                    InitCmdItemList initCmds = ls as InitCmdItemList;
                    EcEniSlaveEoe.InitCmd initCmd = i as EcEniSlaveEoe.InitCmd;

                    if (initCmds != null && initCmd != null)
                    {
                        // Same conversion as in Read's rebuild branch; Fixed, Data and Comment are
                        // taken over and each transition is cast by value.
                        InitCmd eoeInitCmd = new InitCmd { Fixed = initCmd.Fixed, Data = initCmd.Data, Comment = initCmd.Comment };
                        foreach (EcEniSlaveInitCmd.ETransition value in initCmd.Transition)
                        {
                            eoeInitCmd.Transition.Add((EcSlaveCfgInitCmd.ETransition)value);
                        }

                        initCmds.Add(eoeInitCmd);
                        return true;
                    }
                }

                // Any other pairing of list and item types is refused with false.
                return false;
            }


            /// <summary>
            /// item1 is the source and item2 the target; only ENI-to-local edits are applied.
            /// </summary>
            public bool EditListItem(EcListHelper.IItem item1, EcListHelper.IItem item2)
            {
                // Edits that would change an ENI command from a local one are refused.
                if (item1 is InitCmd && item2 is EcEniSlaveEoe.InitCmd)
                {
                    return false;
                }

                if (item1 is EcEniSlaveEoe.InitCmd && item2 is InitCmd)
                {
                    EcEniSlaveEoe.InitCmd initCmd1 = item1 as EcEniSlaveEoe.InitCmd;
                    InitCmd initCmd2 = item2 as InitCmd;

                    if (initCmd1 != null && initCmd2 != null)
                    {
                        initCmd2.Fixed = initCmd1.Fixed;
                        initCmd2.Comment = initCmd1.Comment;

                        initCmd2.Data = initCmd1.Data;
                        initCmd2.Comment = initCmd1.Comment;

                        // Clearing first makes the target's transitions match the source exactly
                        // rather than appending to old ones.
                        initCmd2.Transition.Clear();
                        foreach (EcEniSlaveInitCmd.ETransition value in initCmd1.Transition)
                        {
                            initCmd2.Transition.Add((EcSlaveCfgInitCmd.ETransition)value);
                        }
                        return true;
                    }
                }

                return false;
            }


            /// <summary>
            /// Removal is allowed only from the local list; ENI commands are never removed.
            /// </summary>
            public bool RemoveListItem(EcListHelper.IItemList ls, EcListHelper.IItem i)
            {
                if (ls is EcEniSlaveEoe.ItemListInitCmd && i is EcEniSlaveEoe.InitCmd)
                {
                    return false;
                }

                if (ls is InitCmdItemList && i is InitCmd)
                {
                    InitCmdItemList cmds = ls as InitCmdItemList;
                    InitCmd cmd = i as InitCmd;

                    if (cmds != null && cmd != null)
                    {
                        cmds.Remove(cmd);
                        return true;
                    }
                }

                return false;
            }


            /// <summary>
            /// Two items count as equal when EcListHelper.PropertiesEquals finds their properties
            /// equal, regardless of their concrete types.
            /// </summary>
            public bool EqualsListItem(EcListHelper.IItem i1, EcListHelper.IItem i2)
            {
                return EcListHelper.PropertiesEquals(i1, i2);
            }


            /// <summary>
            /// Replaces the whole local list with the given items in order; the ENI list is left as
            /// it is.
            /// </summary>
            public bool UpdateListItems(EcListHelper.IItem[] its, EcListHelper.IItemList ls)
            {
                if (ls is EcEniSlaveEoe.ItemListInitCmd)
                {
                    return false;
                }

                if (ls is InitCmdItemList)
                {
                    InitCmdItemList initCmds = ls as InitCmdItemList;

                    if (initCmds != null)
                    {
                        initCmds.Clear();
                        // Each element is cast with "as", so any element that is not an InitCmd is
                        // added as a null entry.
                        initCmds.AddRange(its.Select(t => t as InitCmd));
                        return true;
                    }
                }

                return false;
            }

        }
    }

    /// <summary>
    /// Ec slave cfg initial command.
    /// </summary>
    public class EcSlaveCfgInitCmd : EcListHelper.IItem
    {
        /// <summary>
        /// Set to an empty list by the constructor; the public setter may replace it, even with
        /// null.
        /// </summary>
        private List<ETransition> _transitions;
        private byte[] _data;
        private String _comment;

        /// <summary>
        /// Ec slave cfg initial command constructor.
        /// </summary>
        public EcSlaveCfgInitCmd()
        {
            // Starting with an empty list lets callers add transitions without a null check.
            Transition = new List<ETransition>();
        }

        /// <summary>
        /// Transition(s) in which the command should be sent.
        /// </summary>
        public List<ETransition> Transition
        {
            get { return _transitions; }
            set { _transitions = value; }
        }

        /// <summary>
        /// Data that should be written over PDI instance.
        /// </summary>
        public byte[] Data
        {
            get { return _data; }
            set { _data = value; }
        }

        /// <summary>
        /// Comment field.
        /// </summary>
        public String Comment
        {
            get { return _comment; }
            set { _comment = value; }
        }

        /// <summary>
        /// The base name is empty, so ToString falls back to Comment alone unless a subclass
        /// overrides this.
        /// </summary>
        public virtual string GenerateName()
        {
            return String.Empty;
        }

        /// <summary>
        /// Builds a string of two-letter codes in list order, e.g. [InitToPreOp, PreOpToSafeOp]
        /// gives "IPPS", an empty list gives "" and null gives null.
        /// </summary>
        public static string TransitionToStr(List<ETransition> transition)
        {
            if (transition == null)
                return null;

            string result = transition.Aggregate(String.Empty, (current, v) => current + ETransitionHelper.GetName(v));

            return result;
        }

        public virtual string ToListItem()
        {
            // Fields are comma-separated with the data as hex text, e.g. transitions IP and PS
            // with comment "x" give "IPPS,<hex of Data>,x"; a null or empty comment leaves a
            // trailing comma.
            string result = String.Empty + TransitionToStr(Transition) + @"," + Topology.ValueConverter.ToHexString(Data) + @"," + (String.IsNullOrEmpty(Comment) ? "" : Comment);
            return result;
        }

        public virtual int ToHashItem()
        {
            // Same parts as ToListItem but joined without separators before hashing.
            string s = String.Empty + TransitionToStr(Transition) + Topology.ValueConverter.ToHexString(Data) + (String.IsNullOrEmpty(Comment) ? "" : Comment);
            return s.GetHashCode();
        }

        public override string ToString()
        {
            // A non-empty name is returned alone or followed by ", " and the comment; otherwise
            // the comment is returned as is.
            string s = GenerateName();
            if (!String.IsNullOrEmpty(s))
            {
                if (String.IsNullOrEmpty(Comment))
                {
                    return s;
                }
                else
                {
                    return s + @", " + Comment;
                }
            }

            // Returns null when both the generated name and Comment are empty or null.
            return Comment;
        }

        /// <summary>
        /// Provides transition conversion services between human readable
        /// form and programmatic form.
        /// </summary>
        public class ETransitionHelper
        {
            /// <summary>
            /// Maps each named transition to a two-letter code of its start and end state; EUndef
            /// and any unnamed value give "??".
            /// </summary>
            public static string GetName(ETransition input)
            {
                switch (input)
                {
                    case ETransition.InitToPreOp: return "IP";
                    case ETransition.PreOpToSafeOp: return "PS";
                    case ETransition.PreOpToInit: return "PI";
                    case ETransition.SafeOpToPreOp: return "SP";
                    case ETransition.SafeOpToOp: return "SO";
                    case ETransition.SafeOpToInit: return "SI";
                    case ETransition.OpToSafeOp: return "OS";
                    case ETransition.OpToPreOp: return "OP";
                    case ETransition.OpToInit: return "OI";
                    case ETransition.InitToBoot: return "IB";
                    case ETransition.BootToInit: return "BI";
                    case ETransition.InitToInit: return "II";
                    case ETransition.PreOpToPreOp: return "PP";
                    case ETransition.SafeOpToSafeOp: return "SS";
                    case ETransition.EUndef:
                    default:
                        return "??";
                }
            }

            /// <summary>
            /// Inverse of GetName for the fourteen named codes; matching is exact and
            /// case-sensitive, so "ip" or "??" give EUndef.
            /// </summary>
            public static ETransition Parse(string value)
            {
                switch (value)
                {
                    case "IP": return ETransition.InitToPreOp;
                    case "PS": return ETransition.PreOpToSafeOp;
                    case "PI": return ETransition.PreOpToInit;
                    case "SP": return ETransition.SafeOpToPreOp;
                    case "SO": return ETransition.SafeOpToOp;
                    case "SI": return ETransition.SafeOpToInit;
                    case "OS": return ETransition.OpToSafeOp;
                    case "OP": return ETransition.OpToPreOp;
                    case "OI": return ETransition.OpToInit;
                    case "IB": return ETransition.InitToBoot;
                    case "BI": return ETransition.BootToInit;
                    case "II": return ETransition.InitToInit;
                    case "PP": return ETransition.PreOpToPreOp;
                    case "SS": return ETransition.SafeOpToSafeOp;
                    default:
                        return ETransition.EUndef;
                }
            }
        }

        /// <summary>
        /// Explicit numbers fix each protocol kind's value.
        /// </summary>
        public enum EType
        {
            ECoe = 0,
            EAoe = 1,
            EFoe = 2,
            EEoe = 3,
        }

        /// <summary>
        /// The numbers are explicit because init commands are converted between this enum and the
        /// ENI enum by numeric cast.
        /// </summary>
        public enum ETransition
        {
            EUndef = 0,
            InitToPreOp = 1,
            PreOpToSafeOp = 2,
            PreOpToInit = 3,
            SafeOpToPreOp = 4,
            SafeOpToOp = 5,
            SafeOpToInit = 6,
            OpToSafeOp = 7,
            OpToPreOp = 8,
            OpToInit = 9,
            InitToBoot = 10,
            BootToInit = 11,
            InitToInit = 12,
            PreOpToPreOp = 13,
            SafeOpToSafeOp = 14,
        }
    }
}
