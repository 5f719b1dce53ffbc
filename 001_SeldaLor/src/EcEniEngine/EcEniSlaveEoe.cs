/*
 * Wraps the EoE data of one EcEniSlave: a settings record and a read-only list of init commands.
 * Create builds the wrapper and adds the EEoe feature only when the slave's ESI header has an Eoe
 * section. Read copies that section into the slave's EoeData.Settings and rebuilds
 * EoeData.InitCmds from the mailbox configuration. Write copies a settings object back into the
 * header and marks the ENI document changed.
 */
namespace EcEniEngine
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Net;
    using App.Engine.Codec;
    using App.Engine.Models;
    using Slaves.Core;
    using Topology;
    using InternalError = EcResources.Logger.InternalError;
    using ResourceStrings = SeldaLor.AppStrings.ResourceStrings;

    public class EcEniSlaveEoe
    {
        /// <summary>
        /// Owning slave; Read and Write reach the ESI header, the configuration and the ENI
        /// document through its slave context.
        /// </summary>
        private readonly EcEniSlave _slave;
        public EoeSettings Settings { get; private set; }
        public ReadOnlyCollection<InitCmd> InitCmds { get; set; }

        /// <summary>
        /// Private so that instances come only from Create; starts with an empty read-only
        /// init-command list and a settings object whose reference-typed members stay null until
        /// Read fills them.
        /// </summary>
        private EcEniSlaveEoe(EcEniSlave slave)
        {
            _slave = slave;
            List<InitCmd> initCmds = new List<InitCmd>();
            InitCmds = initCmds.AsReadOnly();
            Settings = new EoeSettings();
        }

        public static EcEniSlaveEoe Create(EcEniSlave slave)
        {
            // Returns null when AssertArgument reports the failed null check on the slave.
            if (InternalError.AssertArgument(slave != null, ResourceStrings.JD()))
            {
                return null;
            }

            var eoeData = new EcEniSlaveEoe(slave);

            // A slave without a header or Eoe section still gets an empty wrapper, just without
            // the EEoe feature flag.
            if (!(slave.GetSlaveContext().EsiInfo.Header != null))
            {
                return eoeData;
            }

            if (!(slave.GetSlaveContext().EsiInfo.Header.Eoe != null))
            {
                return eoeData;
            }

            slave.Features.Add(EcEniSlave.EFeature.EEoe);

            return eoeData;
        }

        public void Read()
        {
            // Fills the settings held by _slave.EoeData rather than this object's own Settings.
            // Header.Eoe is dereferenced without checks, so callers must ensure both exist, as
            // they do when Create added EEoe.
            var eoeSettings = _slave.EoeData.Settings;
            eoeSettings.MacAddress = _slave.GetSlaveContext().EsiInfo.Header.Eoe.MacAddress;
            eoeSettings.UserdefinedMacAddress = _slave.GetSlaveContext().EsiInfo.Header.Eoe.UserdefinedMacAddress;
            eoeSettings.TimeStampSupported = _slave.GetSlaveContext().EsiInfo.Header.Eoe.TimeStampSupported;
            eoeSettings.VirtualSwitchPortEnabled = _slave.GetSlaveContext().EsiInfo.Header.Eoe.VirtualSwitchPortEnabled;
            eoeSettings.DnsName = _slave.GetSlaveContext().EsiInfo.Header.Eoe.DnsName;
            eoeSettings.IpAddressAssigned = _slave.GetSlaveContext().EsiInfo.Header.Eoe.IpAddressAssigned;
            eoeSettings.EoESetIpRequest = _slave.GetSlaveContext().EsiInfo.Header.Eoe.EoESetIpRequest;
            eoeSettings.IpAddress = _slave.GetSlaveContext().EsiInfo.Header.Eoe.IpAddress;
            eoeSettings.SubnetMask = _slave.GetSlaveContext().EsiInfo.Header.Eoe.SubnetMask;
            eoeSettings.DefaultGateway = _slave.GetSlaveContext().EsiInfo.Header.Eoe.DefaultGateway;
            eoeSettings.DnsServerIpAddress = _slave.GetSlaveContext().EsiInfo.Header.Eoe.DnsServerIpAddress;

            // Only when the MAC address is not user-defined is the slave's configured address
            // passed to Encode together with the settings' MAC byte array.
            if (!eoeSettings.UserdefinedMacAddress)
            {
                TransitionKind.Encode(
                    _slave.GetSlaveContext().Configuration.Address,
                    eoeSettings.MacAddress
                );
            }

            // With no init-command list in the mailbox EoE configuration, the previous InitCmds
            // stay in place; otherwise they are replaced entirely, so an empty list clears them.
            if (_slave.GetSlaveContext().Configuration.GetMailbox().GetEoe().GetInitCmds() != null)
            {
                List<InitCmd> initCmds = new List<InitCmd>();

                foreach (EoeCommandWrapper initCmdCfgData in _slave.GetSlaveContext().Configuration.GetMailbox().GetEoe().GetInitCmds())
                {
                    // Wrappers without a command payload are skipped instead of producing an empty
                    // InitCmd.
                    if (!(initCmdCfgData.Data != null))
                    {
                        continue;
                    }

                    EoeCommand cmd = initCmdCfgData.Data;
                    InitCmd initCmd = new InitCmd
                    {
                        Fixed = cmd.Flagged(),
                        Data = cmd.Address(),
                        Comment = cmd.GetTitle()
                    };

                    // Each page of the command is cast to ETransition and appended in the
                    // command's page order.
                    foreach (BlockKind transition in cmd.GetPages())
                    {
                        initCmd.Transition.Add((EcEniSlaveInitCmd.ETransition)transition);
                    }

                    initCmds.Add(initCmd);
                }

                _slave.EoeData.InitCmds = initCmds.AsReadOnly();
            }
        }

        public bool Write(EoeSettings eoe)
        {
            // Without an ESI header nothing is written and false is returned; the Eoe section
            // itself is assumed to exist.
            if (_slave.GetSlaveContext().EsiInfo.Header == null)
            {
                return false;
            }

            // Copies byte by byte into the header's existing MAC array, with the length taken from
            // the source: a 6-byte source overwrites indices 0 to 5, so the target must be at
            // least that long.
            for (var i = 0; i < eoe.MacAddress.Length; i++)
            {
                _slave.GetSlaveContext().EsiInfo.Header.Eoe.MacAddress[i] = eoe.MacAddress[i];
            }

            _slave.GetSlaveContext().EsiInfo.Header.Eoe.UserdefinedMacAddress = eoe.UserdefinedMacAddress;
            _slave.GetSlaveContext().EsiInfo.Header.Eoe.TimeStampSupported = eoe.TimeStampSupported;
            _slave.GetSlaveContext().EsiInfo.Header.Eoe.VirtualSwitchPortEnabled = eoe.VirtualSwitchPortEnabled;
            _slave.GetSlaveContext().EsiInfo.Header.Eoe.DnsName = eoe.DnsName;
            _slave.GetSlaveContext().EsiInfo.Header.Eoe.IpAddressAssigned = eoe.IpAddressAssigned;
            _slave.GetSlaveContext().EsiInfo.Header.Eoe.EoESetIpRequest = eoe.EoESetIpRequest;
            _slave.GetSlaveContext().EsiInfo.Header.Eoe.IpAddress = eoe.IpAddress;
            _slave.GetSlaveContext().EsiInfo.Header.Eoe.SubnetMask = eoe.SubnetMask;
            _slave.GetSlaveContext().EsiInfo.Header.Eoe.DefaultGateway = eoe.DefaultGateway;
            _slave.GetSlaveContext().EsiInfo.Header.Eoe.DnsServerIpAddress = eoe.DnsServerIpAddress;

            // The document is flagged as changed only after every field has been copied.
            _slave.GetEniDocument().SetChanged();

            return true;
        }

        /// <summary>
        /// Adapts a read-only InitCmd collection to EcListHelper's indexed list interface; Get
        /// throws for any index outside 0 to Size() - 1.
        /// </summary>
        public class ItemListInitCmd : EcListHelper.IItemList
        {
            private readonly ReadOnlyCollection<EcEniSlaveEoe.InitCmd> _list;

            public ItemListInitCmd(ReadOnlyCollection<EcEniSlaveEoe.InitCmd> list)
            {
                // Throws ArgumentNullException whenever AssertListArgument reports a problem with
                // the list.
                if (InternalError.AssertListArgument(list, ResourceStrings.aEw()))
                {
                    throw new ArgumentNullException(ResourceStrings.aAr());
                }

                this._list = list;
            }

            public EcListHelper.IItem Get(int idx)
            {
                return this._list[idx];
            }

            public int Size()
            {
                return this._list.Count;
            }
        }

        public class InitCmd : EcEniSlaveInitCmd
        {
            public bool Fixed { get; set; }

            /// <summary>
            /// A non-empty comment alone serves as the label; otherwise the base label of
            /// transitions, hex data and comment is used.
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
                // Appends the Fixed flag's text to the base hash value, so two commands that
                // differ only in Fixed hash different input strings.
                return (ResourceStrings.N() + base.ToHashItem() + Fixed.ToString()).GetHashCode();
            }
        }

        public class EoeSettings
        {
            public bool IpAddressAssigned { get; set; }
            public bool VirtualMacAddressAssigned { get; set; }
            public bool TimeStampSupported { get; set; }
            public bool VirtualSwitchPortEnabled { get; set; }
            public bool EoESetIpRequest { get; set; }
            public bool UserdefinedMacAddress { get; set; }
            public byte[] MacAddress { get; set; }
            public IPAddress IpAddress { get; set; }
            public IPAddress SubnetMask { get; set; }
            public IPAddress DefaultGateway { get; set; }
            public IPAddress DnsServerIpAddress { get; set; }
            public string DnsName { get; set; }
        }

        /// <summary>
        /// Numeric frame-type codes; EUnknown (-1) lies outside the listed codes.
        /// </summary>
        public enum EEoeFrameType
        {
            EUnknown = -1,

            EFragmentRequest = 0x0,
            ETimestampResponse = 0x1,

            // ReSharper disable once InconsistentNaming
            EIpParameterRequest = 0x2,
            ESetMacAddressFilterRequest = 0x4
        }
    }
}
