/*
 * Turns every device description in the loaded ESI content, held in the class field etherCatInfo,
 * into an EcEsiConfigSlave bound to the given config device, and returns them as an array in
 * document order. For each device the method walks the XML sections in a fixed order (identity,
 * type attributes, Info, sync units, profiles, FMMUs, sync managers, PDOs, mailbox, slots,
 * modules, DC, ESC, EEPROM). Hex text goes through EcXmlUtility, and nested parts go to converter
 * helpers of this partial class. A missing optional element leaves the matching property
 * unassigned. An attribute with a "Specified" flag becomes a nullable value that is null when the
 * flag is false. etherCatInfo must be loaded before the call.
 */
using System;
using System.Collections.Generic;
using EcEniEngine;
using EcEniEngine.Xml.Esi;
using EcEniEngine.Xsd.Generated;
using EcResources.Logger;

namespace EniImport
{
    internal partial class EsiXsdConverter
    {
        /// <summary>
        /// Creates array with EcEsiConfigSlave objects from the devices of the loaded ESI content
        /// </summary>
        /// <returns>list of EcEsiConfigSlave objects</returns>
        public EcEsiConfigSlave[] BuildSlaves(EcEsiConfigDevice device)
        {
            #region Sanity Check

            // If AssertArgument returns true for either check, the method returns null rather than
            // an empty array, so callers must treat null apart from a zero-length result.
            if (InternalError.AssertArgument(device != null))
            {
                return null;
            }

            // etherCatInfo is a field, not a parameter. Vendor, Descriptions and InfoReference are
            // all read from it below, so it must already hold parsed ESI content.
            if (InternalError.AssertArgument(etherCatInfo != null))
            {
                return null;
            }

            #endregion // Sanity Check

            // One slave is produced per entry of Descriptions.Devices, and the entries are added
            // in document order.
            var slaveList = new List<EcEsiConfigSlave>();
            // 1:N
            foreach (EtherCATInfoDescriptionsDevice ecSlaveInfoSlave in etherCatInfo.Descriptions.Devices)
            {
                #region Parse Slaves and Info...

                // Every slave is created with the same device argument, so all slaves in the
                // returned array share that config device.
                EcEsiConfigSlave slave = new EcEsiConfigSlave(device);

                /* Id */
                slave.Id.VendorId = EcXmlUtility.ParseHexUInt32(etherCatInfo.Vendor.Id);// Info/Vendor/Id
                // Vendor id and name come from the file-level Vendor element, not from the device,
                // so every slave built in this loop carries the same vendor identity and ESI file
                // name.
                slave.Id.VendorName = ConvertNamesToText(etherCatInfo.Vendor.Name); // Info/Vendor/Name

                /* Information */
                slave.Information.Type = ecSlaveInfoSlave.Type.Value; // Attribute
                // Name is converted from the XML name elements with ConvertNamesToText, the same
                // helper used for URL, Sci name and module names.
                slave.Information.Name = ConvertNamesToText(ecSlaveInfoSlave.Name);  // Info/Name

                #region Attributes

                slave.Id.EsiFileName = etherCatInfo.Vendor.FileName;
                slave.Information.Physics = ecSlaveInfoSlave.Physics;
                if (ecSlaveInfoSlave.Type != null)
                {
                    // Check Value Inside
                    slave.Information.ProductCode = (uint)((ecSlaveInfoSlave.Type.ProductCode != null) ? EcXmlUtility.ParseHexUInt32(ecSlaveInfoSlave.Type.ProductCode) : 0);
                    // RevisionNo becomes null when the attribute is absent, while ProductCode and
                    // SerialNo fall back to 0. A missing revision can therefore be told apart from
                    // revision 0, but a missing product code cannot be told apart from code 0.
                    slave.Information.RevisionNo = (ecSlaveInfoSlave.Type.RevisionNo != null) ? EcXmlUtility.ParseHexUInt32(ecSlaveInfoSlave.Type.RevisionNo) : (uint?)null;
                    slave.Information.SerialNo = (uint)((ecSlaveInfoSlave.Type.SerialNo != null) ? EcXmlUtility.ParseHexUInt32(ecSlaveInfoSlave.Type.SerialNo) : 0);
                    // Only the enum member Item1 gives true; any other member of
                    // DeviceTypeTypeCheckProductCode gives false. CheckSerialNo below follows the
                    // same rule.
                    slave.Information.CheckProductCode = ecSlaveInfoSlave.Type.CheckProductCode == DeviceTypeTypeCheckProductCode.Item1; // true if 1 false if 0
                    // Unlike the two boolean checks around it, the revision check is not compared
                    // with Item1. It is mapped by ToVersionCheckType, so it can carry more than
                    // two states.
                    slave.Information.CheckRevisionNo = ToVersionCheckType(ecSlaveInfoSlave.Type.CheckRevisionNo);
                    slave.Information.CheckSerialNo = ecSlaveInfoSlave.Type.CheckSerialNo == DeviceTypeTypeCheckSerialNo.Item1;
                    // ModulePdoGroup is copied with a cast to uint; the same cast is applied to
                    // each module's ModulePdoGroup further down.
                    slave.Information.ModulePdoGroup = (uint)ecSlaveInfoSlave.Type.ModulePdoGroup;
                    slave.Information.UseLrdLwr = ecSlaveInfoSlave.Type.UseLrdLwr;
                    slave.Information.Type = ecSlaveInfoSlave.Type.Value;
                    slave.Information.Name = ConvertNamesToText(ecSlaveInfoSlave.Name);
                    slave.Information.Url = ConvertNamesToText(ecSlaveInfoSlave.URL);
                }
                 
                // Item is the payload of an XSD choice. Icon bytes are taken only when the chosen
                // element is Image16x14; any other choice, or no item, leaves IconAsBytes null.
                slave.Information.IconAsBytes = (ecSlaveInfoSlave.Item != null && ecSlaveInfoSlave.ItemElementName == ItemChoiceType6.Image16x14)
                    ? (byte[])ecSlaveInfoSlave.Item
                    : null;

                // IsSci is set only here, so it stays at its default when the Sci element is
                // absent.
                if (ecSlaveInfoSlave.Sci != null)
                {
                    slave.Information.IsSci = true;
                    slave.Information.SciName = ConvertNamesToText(ecSlaveInfoSlave.Sci.Name);
                }

                // Subdevices are appended in document order. Each unspecified or missing attribute
                // becomes null rather than 0, so absent values stay distinguishable.
                if (ecSlaveInfoSlave.SubDevice != null)
                {
                    // 1:N
                    foreach (DeviceTypeSubDevice subDevice in ecSlaveInfoSlave.SubDevice)
                    {
                        var item = new EcEsiInfoSubDevice
                        {
                            PreviousDevice = (subDevice.PreviousDeviceSpecified) ? (uint?)subDevice.PreviousDevice : null,
                            ProductCode = (subDevice.ProductCode != null) ? EcXmlUtility.ParseHexUInt32(subDevice.ProductCode) : (uint?)null,
                            RevisionNo = (subDevice.RevisionNo != null) ? EcXmlUtility.ParseHexUInt32(subDevice.RevisionNo) : (uint?)null,
                            PreviousPortNo = (subDevice.PreviousPortNoSpecified) ? (uint?)subDevice.PreviousPortNo : null
                        };
                        slave.Information.SubDevices.Add(item);
                    }
                }
                // Invisible is copied unconditionally from the device element.
                slave.Information.Invisible = ecSlaveInfoSlave.Invisible; 
                
                // The text is parsed as hex, like the fields around it. Empty text is skipped
                // here.
                if (!string.IsNullOrEmpty(ecSlaveInfoSlave.Crc32))
                {
                    slave.Information.Crc32 = EcXmlUtility.ParseHexUInt32(ecSlaveInfoSlave.Crc32);
                }

                #endregion // Attributes
                #region Info

                // The EcEsiInfo object is filled in full before it is attached, and it is attached
                // only when the Info element exists. Without Info, slave.Information.Info is never
                // assigned here.
                if (ecSlaveInfoSlave.Info != null)
                {
                    var info = new EcEsiInfo();                                                   

                    #region Electrical

                    if (ecSlaveInfoSlave.Info.Electrical != null)
                    {
                        info.EbusCurrent = ecSlaveInfoSlave.Info.Electrical.EBusCurrent;

                        #region EtherCatp

                        // The mere presence of EtherCATp marks support and seeds wire and voltage
                        // values that come from constants, not from the file. The values read from
                        // the Up and Us sections are then applied on top.
                        if (ecSlaveInfoSlave.Info.Electrical.EtherCATp != null)
                        {
                            info.EtherCatpSupported = true;
                            info.WireGauge = 22.0;
                            info.WireLength = 1.0;
                            info.UserVoltageUs = 24.0;
                            info.UserVoltageUp = 24.0;
                            info.LoadUs = 0.0;
                            info.LoadUp = 0.0;

                            #region Up

                            // Device.Up and Device.Us are read directly, while Current and
                            // PowerSupply are tested for null. An EtherCATp element is therefore
                            // expected to carry Device with both Up and Us.
                            info.MinVoltageUp = ecSlaveInfoSlave.Info.Electrical.EtherCATp.Device.Up.MinVoltage;
                            info.PowerSupplyUp = ecSlaveInfoSlave.Info.Electrical.EtherCATp.Device.Up.PowerSupply;
                            info.CurrentUp = (ecSlaveInfoSlave.Info.Electrical.EtherCATp.Device.Up.Current != null) ? ecSlaveInfoSlave.Info.Electrical.EtherCATp.Device.Up.Current.Value : 0;
                            // When Current is absent, CurrentUp becomes 0 and CurrentTypeUp
                            // becomes None together, so the value and its type stay consistent.
                            // The Us side follows the same rule.
                            info.CurrentTypeUp = (ecSlaveInfoSlave.Info.Electrical.EtherCATp.Device.Up.Current != null) ? ToEsiCurrentType(ecSlaveInfoSlave.Info.Electrical.EtherCATp.Device.Up.Current.Type) : EcEsiInfoSlave.CurrentTypes.None;
                            // The maximum current comes from the separate PowerSupply section, not
                            // from Device, and falls back to 0 when that section is absent.
                            info.MaxCurrentUp = (ecSlaveInfoSlave.Info.Electrical.EtherCATp.PowerSupply != null) ? ecSlaveInfoSlave.Info.Electrical.EtherCATp.PowerSupply.Up.MaxCurrent : 0;
                            // UpLoadEnable is true exactly when the External child exists; its
                            // content is not read.
                            info.UpLoadEnable = ecSlaveInfoSlave.Info.Electrical.EtherCATp.Device.Up.External != null;


                            #endregion // Up
                            #region Us

                            // The Us side mirrors the Up side: minimum voltage and power-supply
                            // flag come straight from Device.Us.
                            info.MinVoltageUs = ecSlaveInfoSlave.Info.Electrical.EtherCATp.Device.Us.MinVoltage;
                            info.PowerSupplyUs = ecSlaveInfoSlave.Info.Electrical.EtherCATp.Device.Us.PowerSupply;

                            if (info.PowerSupplyUs)
                            {
                                info.WireGauge = 22.0;
                            }

                            info.CurrentUs = (ecSlaveInfoSlave.Info.Electrical.EtherCATp.Device.Us.Current != null) ? ecSlaveInfoSlave.Info.Electrical.EtherCATp.Device.Us.Current.Value : 0;
                            info.CurrentTypeUs = (ecSlaveInfoSlave.Info.Electrical.EtherCATp.Device.Us.Current != null) ? ToEsiCurrentType(ecSlaveInfoSlave.Info.Electrical.EtherCATp.Device.Us.Current.Type) : EcEsiInfoSlave.CurrentTypes.None;
                            info.MaxCurrentUs = (ecSlaveInfoSlave.Info.Electrical.EtherCATp.PowerSupply != null) ? ecSlaveInfoSlave.Info.Electrical.EtherCATp.PowerSupply.Us.MaxCurrent : 0;
                            // UsLoadEnable follows the same presence rule as UpLoadEnable: true
                            // only when Device.Us.External exists.
                            info.UsLoadEnable = ecSlaveInfoSlave.Info.Electrical.EtherCATp.Device.Us.External != null;

                            #endregion // Us

                        } // EtherCATp != null

                        #endregion // EtherCatp

                    } // Electrical

                    #endregion

                    #region StateMachine

                    // StateMachine is created whenever the element exists, but its Timeout object
                    // is created only when a Timeout child is present. Consumers may find
                    // StateMachine set with Timeout still unassigned.
                    if (ecSlaveInfoSlave.Info.StateMachine != null)
                    {
                        info.StateMachine = new EcEsiInfoStateMachine();

                        if (ecSlaveInfoSlave.Info.StateMachine.Timeout != null)
                        {
                            info.StateMachine.Timeout = new EcEsiInfoStateMachineTimeout();

                            // Each of the four timeouts is cast to uint as it is copied.
                            info.StateMachine.Timeout.PreopTimeout =
                                (uint)ecSlaveInfoSlave.Info.StateMachine.Timeout.PreopTimeout;

                            info.StateMachine.Timeout.SafeopOpTimeout =
                                (uint)ecSlaveInfoSlave.Info.StateMachine.Timeout.SafeopOpTimeout;

                            info.StateMachine.Timeout.BackToInitTimeout =
                                (uint)ecSlaveInfoSlave.Info.StateMachine.Timeout.BackToInitTimeout;

                            info.StateMachine.Timeout.BackToSafeopTimeout =
                                (uint)ecSlaveInfoSlave.Info.StateMachine.Timeout.BackToSafeopTimeout;
                        }
                    }

                    #endregion // StateMachine

                    #region Slave Port

                    // Available ESC ports (array index defines ESC port number, array member defines bit5:4 of registers 0x0 and 0x1: 00b=not implemented)
                    if (ecSlaveInfoSlave.Info.Port != null)
                    {
                        // Ports are built into a local list and appended with AddRange, so
                        // info.Ports receives them in document order.
                        var ports = new List<EcEsiInfoSlave.Port>();
                        foreach (InfoTypePort port in ecSlaveInfoSlave.Info.Port)
                        {
                            // The port type is turned into text by PortTypeToString, and the label
                            // is copied unchanged.
                            var pt = new EcEsiInfoSlave.Port
                            {
                                Type = PortTypeToString(port.Type),
                                Label = port.Label
                            };
                            // EtherCATp current and resistance values are set only when the port
                            // has an EtherCATp child; Up and Us are then both read without further
                            // null checks.
                            if (port.EtherCATp != null)
                            {
                                pt.MaxCurrentUp = port.EtherCATp.Up.MaxCurrent;
                                pt.MaxCurrentUs = port.EtherCATp.Us.MaxCurrent;

                                pt.ResistanceUp = port.EtherCATp.Up.Resistance;
                                pt.ResistanceUs = port.EtherCATp.Us.Resistance;
                            }
                            ports.Add(pt);
                        }
                        info.Ports.AddRange(ports);
                    }

                    #endregion // Slave Port

                    #region Vendor Specific

                    if (ecSlaveInfoSlave.Info.VendorSpecific != null)
                    {
                        // Info-level vendor data is stored as an XML document through
                        // ToXmlDocument. The device-level VendorSpecific below is stored
                        // separately on slave.Information.
                        info.VendorSpecific = ToXmlDocument(ecSlaveInfoSlave.Info.VendorSpecific, true);
                    }

                    #endregion // Vendor Specific

                    #region Attributes

                    // The parsed 32-bit value is narrowed to ushort, so the identification address
                    // must fit in 16 bits. A missing attribute gives null rather than 0.
                    info.IdentificationAdo = (ecSlaveInfoSlave.Info.IdentificationAdo != null)
                        ? (ushort)EcXmlUtility.ParseHexUInt32(ecSlaveInfoSlave.Info.IdentificationAdo)
                        : (ushort?)null;
                    info.IdentificationReg134 = ecSlaveInfoSlave.Info.IdentificationReg134;

                    #endregion // Attributes

                    #region Mailbox Timeout

                    // These timeouts are taken only when both Info.Mailbox and its Timeout exist.
                    // This Info mailbox is distinct from the device-level Mailbox handled further
                    // down.
                    if (ecSlaveInfoSlave.Info.Mailbox != null && ecSlaveInfoSlave.Info.Mailbox.Timeout != null)
                    {
                        info.MailboxRequestTimeout = ecSlaveInfoSlave.Info.Mailbox.Timeout.RequestTimeout;
                        info.MailboxResponseTimeout = ecSlaveInfoSlave.Info.Mailbox.Timeout.ResponseTimeout;
                    }

                    #endregion // Mailbox Timeout

                    slave.Information.Info = info;
                }

                #endregion // Info

                #region Sync Units

                if (ecSlaveInfoSlave.Su != null)
                {
                    // 1:N
                    foreach (DeviceTypeSU su in ecSlaveInfoSlave.Su)
                    {
                        // Each sync unit is given slave.Information as its owner. The SeparateSu
                        // and SeparateFrame flags are null unless their Specified flags are set.
                        var syncUnit = new EcEsiInfoSyncUnit(slave.Information)
                        {
                            SeparateSu = (su.SeparateSuSpecified) ? (bool?)su.SeparateSu : null,
                            SeparateFrame = (su.SeparateFrameSpecified) ? (bool?)su.SeparateFrame : null,
                            Content = su.Value
                        };
                        slave.Information.SyncUnits.Add(syncUnit);
                    }
                }

                #endregion // Sync Units

                #region Vendor Specific

                // Device-level vendor data goes to slave.Information.VendorSpecific, not to the
                // Info object built above.
                if (ecSlaveInfoSlave.VendorSpecific != null)
                {
                    slave.Information.VendorSpecific = ToXmlDocument(ecSlaveInfoSlave.VendorSpecific, true);
                }

                #endregion // Vendor Specific

                #region Profile

                if (ecSlaveInfoSlave.Profile != null)
                {
                    foreach (DeviceTypeProfile profile in ecSlaveInfoSlave.Profile)
                    {
                        // Each profile is converted by BuildProfile and appended in document
                        // order.
                        slave.Information.Profiles.Add(BuildProfile(profile));
                    }
                }

                #endregion // Profile

                #region Fmmu

                if (ecSlaveInfoSlave.Fmmu != null)
                {
                    foreach (DeviceTypeFmmu fmmuItem in ecSlaveInfoSlave.Fmmu)
                    {
                        // The FMMU type is parsed from the element text. Sm and Su become null
                        // when their attributes are not specified, so a missing reference is not
                        // read as 0.
                        var fmmu = new EcEsiInfoFmmu
                        {
                            Type = ParseFmmuType(fmmuItem.Value),
                            Sm = (fmmuItem.SmSpecified) ? (uint?)fmmuItem.Sm : null,
                            Su = (fmmuItem.SuSpecified) ? (uint?)fmmuItem.Su : null
                        };
                        slave.Information.Fmmus.Add(fmmu);
                    }
                }

                #endregion // Fmmu

                #region Sync Manager

                if (ecSlaveInfoSlave.Sm != null)
                {
                    foreach (DeviceTypeSM smItem in ecSlaveInfoSlave.Sm)
                    {
                        // Sizes are null when absent, StartAddress is 0 when null or empty, and
                        // Enable is null when empty. ControlByte is parsed without any check and
                        // narrowed to byte, so it must fit in 8 bits.
                        var syncManager = new EcEsiInfoSyncManager
                        {
                            Type = ParseSyncManagerType(smItem.Value),
                            DefaultSize = (smItem.DefaultSize != null) ? EcXmlUtility.ParseHexUInt32(smItem.DefaultSize) : (uint?)null,
                            MinSize = (smItem.MinSize != null) ? EcXmlUtility.ParseHexUInt32(smItem.MinSize) : (uint?)null,
                            MaxSize = (smItem.MaxSize != null) ? EcXmlUtility.ParseHexUInt32(smItem.MaxSize) : (uint?)null,
                            Virtual = (smItem.VirtualSpecified) ? (bool?)smItem.Virtual : null,
                            StartAddress = (uint)(!string.IsNullOrEmpty(smItem.StartAddress) ? EcXmlUtility.ParseHexUInt32(smItem.StartAddress) : 0),
                            ControlByte = (byte)EcXmlUtility.ParseHexUInt32(smItem.ControlByte),
                            Enable = string.IsNullOrEmpty(smItem.Enable) ? (bool?)null : EcXmlUtility.ParseBoolean(smItem.Enable),
                            OpOnly = smItem.OpOnly
                        };
                        slave.Information.SyncManagers.Add(syncManager);
                    }
                }

                #endregion // Sync Manager

                #region Pdo

                // RxPdo entries are converted as Output PDOs and TxPdo entries as Input PDOs. Each
                // goes through ConvertXsdToPdo, the same helper used for module PDOs below.
                if (ecSlaveInfoSlave.RxPdo != null)
                {
                    foreach (PdoType pdo in ecSlaveInfoSlave.RxPdo)
                    {
                        slave.Information.OutputPdos.Add(ConvertXsdToPdo(pdo, EcEsiPdoType.Output));
                    }
                }

                if (ecSlaveInfoSlave.TxPdo != null)
                {
                    foreach (PdoType pdo in ecSlaveInfoSlave.TxPdo)
                    {
                        slave.Information.InputPdos.Add(ConvertXsdToPdo(pdo, EcEsiPdoType.Input));
                    }
                }

                #endregion // Pdo

                #region Mailbox

                if (ecSlaveInfoSlave.Mailbox != null)
                {
                    // DataLinkLayer is either true or null, never false: a false attribute is
                    // stored as null.
                    slave.Information.Mailbox = new EcEsiInfoMailbox(slave)
                    {
                        DataLinkLayer = (ecSlaveInfoSlave.Mailbox.DataLinkLayer) ? (bool?)true : null
                    };

                    if (ecSlaveInfoSlave.Mailbox.AoE != null)
                    {
                        // Each mailbox protocol object is created with the slave as owner and only
                        // when its element exists. Init commands are converted by a
                        // protocol-specific helper.
                        slave.Information.Mailbox.Aoe = new EcEsiInfoMailboxAoe(slave)
                        {
                            AdsRouter = ecSlaveInfoSlave.Mailbox.AoE.AdsRouter,
                            GenerateOwnNetId = ecSlaveInfoSlave.Mailbox.AoE.GenerateOwnNetId,
                            InitializeOwnNetId = ecSlaveInfoSlave.Mailbox.AoE.InitializeOwnNetId,
                            AoEInitCommands = AoeInitCommandsToEsi(ecSlaveInfoSlave.Mailbox.AoE.InitCmd)
                        };
                    }

                    if (ecSlaveInfoSlave.Mailbox.EoE != null)
                    {
                        slave.Information.Mailbox.Eoe = new EcEsiInfoMailboxEoe(slave)
                        {
                            IpAddressAssigned = ecSlaveInfoSlave.Mailbox.EoE.IP,
                            VirtualMacAddressAssigned = ecSlaveInfoSlave.Mailbox.EoE.MAC,
                            TimeStampSupported = ecSlaveInfoSlave.Mailbox.EoE.TimeStamp,
                            EoEInitCommands = EoeInitCommandsToEsi(ecSlaveInfoSlave.Mailbox.EoE.InitCmd)
                        };
                    }

                    if (ecSlaveInfoSlave.Mailbox.CoE != null)
                    {
                        // Each CoE flag with a Specified counterpart becomes null when
                        // unspecified. SdoUploadWithMaxLength, TimeDistribution and EdsFile are
                        // copied as they are.
                        var coe = ecSlaveInfoSlave.Mailbox.CoE;
                        slave.Information.Mailbox.Coe = new EcEsiInfoMailboxCoe(slave)
                        {
                            SdoInfo = (coe.SdoInfoSpecified) ? (bool?)coe.SdoInfo : null,
                            PdoAssign = (coe.PdoAssignSpecified) ? (bool?)coe.PdoAssign : null,
                            PdoConfig = (coe.PdoConfigSpecified) ? (bool?)coe.PdoConfig : null,
                            PdoUpload = (coe.PdoUploadSpecified) ? (bool?)coe.PdoUpload : null,
                            CompleteAccess = (coe.CompleteAccessSpecified) ? (bool?)coe.CompleteAccess : null,
                            SegmentedSdo = (coe.SegmentedSdoSpecified) ? (bool?)coe.SegmentedSdo : null,
                            DiagHistory = (coe.DiagHistorySpecified) ? (bool?)coe.DiagHistory : null,
                            SdoUploadWithMaxLength = coe.SdoUploadWithMaxLength,
                            TimeDistribution = coe.TimeDistribution,
                            EdsFile = coe.EdsFile,
                            CoEInitCommands = CoeInitCommandsToEsi(coe.InitCmd)
                        };
                    }

                    if (ecSlaveInfoSlave.Mailbox.SoE != null)
                    {
                        // ChannelCount is cast to uint, and SoE init commands are converted like
                        // the other protocols.
                        slave.Information.Mailbox.Soe = new EcEsiInfoMailboxSoe(slave)
                        {
                            ChannelCount = (uint)ecSlaveInfoSlave.Mailbox.SoE.ChannelCount,
                            SoEInitCommands = SoeInitCommandsToEsi(ecSlaveInfoSlave.Mailbox.SoE.InitCmd)
                        };
                    }

                    if (ecSlaveInfoSlave.Mailbox.FoE != null)
                    {
                        // For FoE and VoE only the presence of the element is recorded; no
                        // attributes are read.
                        slave.Information.Mailbox.Foe = new EcEsiInfoMailboxFoe(slave);
                    }

                    if (ecSlaveInfoSlave.Mailbox.VoE != null)
                    {
                        slave.Information.Mailbox.Voe = new EcEsiInfoMailboxVoe(slave);
                    }
                }

                #endregion // Mailbox

                #region Slots

                if (ecSlaveInfoSlave.Slots != null)
                {
                    // The slot list is created before its items because ImportSlots receives
                    // slave.Information.Slots as the parent of the slots it builds.
                    slave.Information.Slots = new EcEsiInfoSlotList
                    {
                        MaxSlotCount = EcXmlUtility.ParseHexUInt32B(ecSlaveInfoSlave.Slots.MaxSlotCount),
                        MaxSlotGroupCount = EcXmlUtility.ParseHexUInt32B(ecSlaveInfoSlave.Slots.MaxSlotGroupCount),
                        SlotPdoIncrement = EcXmlUtility.ParseHexUInt32(ecSlaveInfoSlave.Slots.SlotPdoIncrement),
                        SlotGroupPdoIncrement = EcXmlUtility.ParseHexUInt32(ecSlaveInfoSlave.Slots.SlotGroupPdoIncrement),
                        SlotIndexIncrement = EcXmlUtility.ParseHexUInt32(ecSlaveInfoSlave.Slots.SlotIndexIncrement),
                        SlotGroupIndexIncrement = EcXmlUtility.ParseHexUInt32(ecSlaveInfoSlave.Slots.SlotGroupIndexIncrement),
                        DownloadModuleIdentList = ecSlaveInfoSlave.Slots.DownloadModuleIdentList,
                        DownloadModuleAddressList = (ecSlaveInfoSlave.Slots.DownloadModuleAddressListSpecified) ? (bool?)ecSlaveInfoSlave.Slots.DownloadModuleAddressList : null,
                        DownloadModuleListTransition = ParseTransition(ecSlaveInfoSlave.Slots.DownloadModuleListTransition),
                        SlotGroupDataList = ToSlotGroupDataList(ecSlaveInfoSlave.Slots.SlotGroupData),
                        ModulePdoGroupList = ToPdoGroupList(ecSlaveInfoSlave.Slots.ModulePdoGroup)
                    };
                    // Imported slots are appended after the list's settings are in place, keeping
                    // document order.
                    slave.Information.Slots.Items.AddRange(ImportSlots(ecSlaveInfoSlave.Slots.Slot, slave.Information.Slots));
                }

                #endregion // Slots

                #region Modules

                // InfoReference is file-level, so every slave gets its own InfoReferenceList with
                // one entry per referenced file name, each with no items yet.
                if (etherCatInfo.InfoReference != null)
                {
                    slave.Information.InfoReferenceList = new EcEsiInfoReferenceList();
                    foreach (string infoReference in etherCatInfo.InfoReference)
                    {
                        slave.Information.InfoReferenceList.Add(new EcEsiInfoModuleTypeList((string)null) { ModulesFilename = infoReference });
                    }
                }

                // The same file-level Modules are processed again for every slave, so each slave
                // receives its own copies of all matching module types. They are attached only if
                // InfoReferenceList is non-null at this point.
                if (etherCatInfo.Descriptions.Modules != null && slave.Information.InfoReferenceList != null)
                {
                    // With an empty reference list, a single list with a null file name is added.
                    // By the rule below, a null name matches every module, so all modules land in
                    // that one list.
                    if (slave.Information.InfoReferenceList.Count == 0)
                    {
                        slave.Information.InfoReferenceList.Add(new EcEsiInfoModuleTypeList((string)null));
                    }

                    foreach (EcEsiInfoModuleTypeList moduleList in slave.Information.InfoReferenceList)
                    {
                        foreach (EtherCATInfoDescriptionsModule module in etherCatInfo.Descriptions.Modules)
                        {
                            // A module joins a list if either file name is null or empty, or if
                            // the names are equal under ordinal Equals. Example: lists "A.xml" and
                            // "B.xml"; a module named "A.xml" goes only to the first, while a
                            // module with no file name goes to both.
                            if (string.IsNullOrEmpty(module.ModulesFilename) ||
                                string.IsNullOrEmpty(moduleList.ModulesFilename) ||
                                module.ModulesFilename.Equals(moduleList.ModulesFilename))
                            {
                                // A new EcEsiInfoModuleType owned by moduleList is created for
                                // each match. A module matched by two lists becomes two separate
                                // objects.
                                var moduleType = new EcEsiInfoModuleType(moduleList)
                                {
                                    Crc32 = EcXmlUtility.ParseHexUInt32B(module.Crc32),
                                    ModuleIdent = EcXmlUtility.ParseHexUInt32(module.Type.ModuleIdent),
                                    ModuleClass = module.Type.ModuleClass,
                                    Type = module.Type.Value,
                                    ModulePdoGroup = (uint)module.Type.ModulePdoGroup,
                                    SraParameterSupported = (module.Type.SRA_ParameterSupportedSpecified) ? (bool?)module.Type.SRA_ParameterSupported : null,
                                    Name = ConvertNamesToText(module.Name),
                                    CoEInitCommands = ToInitCommands(module.Mailbox),
                                    Profile = ConvertProfile(module.Profile),
                                    DcOpModeName = module.DcOpModeName,
                                    ImageData16X14 = AsByteArray(module.Item)
                                };

                                // RxPdo, TxPdo and SafetyParaMapping lists are created only when
                                // the module has those elements, so a missing section stays
                                // unassigned rather than empty. PDO directions match the
                                // device-level mapping.
                                if (module.RxPdo != null)
                                {
                                    moduleType.RxPdo = new List<EcEsiInfoPdo>();
                                    foreach (PdoType pdo in module.RxPdo)
                                    {
                                        moduleType.RxPdo.Add(ConvertXsdToPdo(pdo, EcEsiPdoType.Output));
                                    }
                                }

                                if (module.TxPdo != null)
                                {
                                    moduleType.TxPdo = new List<EcEsiInfoPdo>();
                                    foreach (PdoType pdo in module.TxPdo)
                                    {
                                        moduleType.TxPdo.Add(ConvertXsdToPdo(pdo, EcEsiPdoType.Input));
                                    }
                                }

                                if (module.SafetyParaMapping != null)
                                {
                                    moduleType.SafetyParaMapping = new List<EcEsiInfoPdo>();
                                    foreach (PdoType pdo in module.SafetyParaMapping)
                                    {
                                        // Safety parameter mappings also go through
                                        // ConvertXsdToPdo, tagged with their own SafetyParaMapping
                                        // PDO type.
                                        moduleType.SafetyParaMapping.Add(ConvertXsdToPdo(pdo, EcEsiPdoType.SafetyParaMapping));
                                    }
                                }

                                moduleList.Items.Add(moduleType);
                            }
                        }
                    }
                }

                #endregion // Modules

                #region Dc

                if (ecSlaveInfoSlave.Dc != null)
                {
                    // Dc is created before its operation modes because ImportDcOpModes receives
                    // the new Dc as their owner. PotentialRefClock is null when unspecified.
                    slave.Information.Dc = new EcEsiInfoDc(slave.Information)
                    {
                        ExternalRefClock = ecSlaveInfoSlave.Dc.ExternalRefClock,
                        PotentialRefClock = (ecSlaveInfoSlave.Dc.PotentialReferenceClockSpecified) ? (bool?)ecSlaveInfoSlave.Dc.PotentialReferenceClock : null,
                        TimeLoopControlOnly = ecSlaveInfoSlave.Dc.TimeLoopControlOnly,
                        Unknown64Bit = ecSlaveInfoSlave.Dc.Unknown64Bit,
                        UnknownFrmw = ecSlaveInfoSlave.Dc.UnknownFRMW
                    };
                    slave.Information.Dc.OpModes = ImportDcOpModes(ecSlaveInfoSlave.Dc.OpMode, slave.Information.Dc);
                }

                #endregion // Dc

                #region Esc

                if (ecSlaveInfoSlave.ESC != null)
                {
                    slave.Information.Esc = new EcEsiEsc();
                    // Registers 0x0400, 0x0410 and 0x0420 fill the watchdog fields. Each is null
                    // when its attribute is absent.
                    slave.Information.Esc.WatchdogMultiplier = (ecSlaveInfoSlave.ESC.Reg0400 != null) ? EcXmlUtility.ParseHexUInt32(ecSlaveInfoSlave.ESC.Reg0400) : (uint?)null;
                    slave.Information.Esc.PdiWatchdog = (ecSlaveInfoSlave.ESC.Reg0410 != null) ? EcXmlUtility.ParseHexUInt32(ecSlaveInfoSlave.ESC.Reg0410) : (uint?)null;
                    slave.Information.Esc.SmWatchdog = (ecSlaveInfoSlave.ESC.Reg0420 != null) ? EcXmlUtility.ParseHexUInt32(ecSlaveInfoSlave.ESC.Reg0420) : (uint?)null;
                }

                #endregion // Esc

                #region Eeprom

                if (ecSlaveInfoSlave.Eeprom != null)
                {
                    // ImportEeprom receives slave.Information, so the EEPROM data is built with
                    // access to the slave information filled above.
                    slave.Information.Eeprom = ImportEeprom(ecSlaveInfoSlave.Eeprom, slave.Information);
                }

                #endregion // Eeprom

                // The slave is added only after all of its sections are filled, so the returned
                // array holds complete slaves in device order.
                slaveList.Add(slave);

                #endregion // Parse Slaves and Info...
            }

            return slaveList.ToArray();
        }
    }
}
