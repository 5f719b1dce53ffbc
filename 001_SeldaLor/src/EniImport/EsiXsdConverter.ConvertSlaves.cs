/*
 * Builds an EtherCATInfo object tree from an array of configured slaves and stores it in the
 * converter's etherCatInfo field, replacing whatever that field held before. Each slave's
 * Information becomes one device description. Nested parts such as profiles, PDOs, mailbox init
 * commands, slots, DC op modes, EEPROM and vendor-specific XML are handed to helper methods of the
 * same partial class. The finished devices are collected in a list and attached to
 * Descriptions.Devices only after the loop. Vendor, InfoReference and the module list sit on the
 * shared document object rather than on a device. Optional source values become null, or a default
 * plus a false Specified flag, so that they stay out of the serialized XML.
 */
namespace EniImport
{
    using System.Collections.Generic;
    using System.Linq;
    using EcEniEngine;
    using EcEniEngine.Xml.Esi;
    using ENI = EcEniEngine.Xsd.Generated;

    internal partial class EsiXsdConverter
    {
        /// <summary>
        /// Convert all slaves in configuration to a newly created EtherCATInfo description
        /// </summary>
        /// <param name="slaves">Slaves collection.</param>
        public void ConvertSlaves(EcEsiConfigSlave[] slaves, bool noRuntimeIgnoredObj)
        {
            // When the list assertion returns true, the method leaves before anything is built.
            // The etherCatInfo field then keeps the result of any earlier call, so callers must
            // not read it as a fresh result.
            if (EcResources.Logger.InternalError.AssertListArgument(slaves, Localization.Messages.jS()))
                return;

            // The field is replaced here rather than cleared, so references taken from an earlier
            // result still point to the old tree. Groups is set to an empty array even though no
            // group entries are added, while each device below still receives a GroupType value.
            etherCatInfo = new ENI.EtherCATInfo()
            {
                Descriptions = new ENI.EtherCATInfoDescriptions() { Groups = new ENI.EtherCATInfoDescriptionsGroup[]{} }
            };

            // Devices are gathered in a list in input order and turned into an array only once,
            // after the loop (see the end of the method).
            var devices = new List<ENI.EtherCATInfoDescriptionsDevice>();

            // The loop runs once per slave, and each pass produces exactly one device entry. The
            // input has passed the assertion above, so an empty array yields a document with an
            // empty Devices array.
            foreach (var slave in slaves)
            {
                // add InfoReference
                if (slave.Information.InfoReferenceList != null)
                {
                    // Only the file names are kept here; the module items inside each list entry
                    // are read again later, in the modules step.
                    var infoReferenceList = new List<string>();
                    // The declared element type makes foreach cast each entry to
                    // EcEsiInfoModuleTypeList, so an entry of another type would throw
                    // InvalidCastException.
                    foreach (EcEsiInfoModuleTypeList e in slave.Information.InfoReferenceList)
                    {
                        infoReferenceList.Add(e.ModulesFilename);
                    }

                    // This is a document-level property assigned inside the per-slave loop. With
                    // two slaves that both carry reference lists, the second slave's file names
                    // replace the first's instead of being merged.
                    etherCatInfo.InfoReference = infoReferenceList.ToArray();
                }

                // Vendor is also document-level and is rebuilt for every slave, so the final
                // document carries the id, name and ESI file name of the last slave in the array.
                // VendorId is written through ToString, which gives decimal text, not the hex form
                // used for product codes below.
                etherCatInfo.Vendor = new ENI.EtherCATInfoVendor()
                                 {
                                     Id = slave.Id.VendorId.ToString(),
                                     Name = ConvertTextToNames(slave.Id.VendorName),
                                     FileName = slave.Id.EsiFileName,
                                 };

                // The identity block handles missing values in three ways. A null RevisionNo is
                // written as the hex form of 0. A SerialNo of 0 becomes null, so that attribute is
                // left out entirely. The two boolean check flags map to EQ or NONE, while
                // CheckRevisionNo goes through ToRevisionNo. For example, SerialNo 0 with
                // CheckSerialNo true produces no SerialNo value but CheckSerialNo EQ.
                // ModulePdoGroup is cast to int.
                var deviceType = new ENI.EtherCATInfoDescriptionsDevice()
                    {
                        Name = ConvertTextToNames(slave.Information.Name),
                        URL = ConvertTextToNames(slave.Information.Url),
                        Physics = slave.Information.Physics,
                        GroupType = Localization.Messages.N(),
                        Type = new ENI.DeviceTypeType()
                               {
                                   ProductCode = EcXmlUtility.ToHexDec(slave.Information.ProductCode),
                                   RevisionNo = EcXmlUtility.ToHexDec(slave.Information.RevisionNo ?? 0),
                                   SerialNo = slave.Information.SerialNo == 0
                                                  ? null
                                                  : EcXmlUtility.ToHexDec(slave.Information.SerialNo),
                                   CheckProductCode = slave.Information.CheckProductCode
                                                  ? ENI.DeviceTypeTypeCheckProductCode.EQ
                                                  : ENI.DeviceTypeTypeCheckProductCode.NONE,
                                   CheckRevisionNo = ToRevisionNo(slave.Information.CheckRevisionNo),
                                   CheckSerialNo = slave.Information.CheckSerialNo
                                                  ? ENI.DeviceTypeTypeCheckSerialNo.EQ
                                                  : ENI.DeviceTypeTypeCheckSerialNo.NONE,
                                   Value = slave.Information.Type,
                                   ModulePdoGroup = (int)slave.Information.ModulePdoGroup,
                                   UseLrdLwr = slave.Information.UseLrdLwr
                               },
                    };

                // SCI info
                if (slave.Information.IsSci)
                {
                    // The Sci element is only created when IsSci is set. Its name goes through the
                    // same ConvertTextToNames mapping as the device name and URL.
                    deviceType.Sci = new ENI.DeviceTypeSci() {Name = ConvertTextToNames(slave.Information.SciName)};
                }

                // Sub devices
                if (slave.Information.SubDevices != null)
                {
                    // Sub-devices are only emitted when the source list is non-null. An empty but
                    // non-null list still yields an empty array, not null.
                    var subDevices = new List<ENI.DeviceTypeSubDevice>();

                    foreach (var subDevice in slave.Information.SubDevices)
                    {
                        // PreviousDevice and PreviousPortNo follow the Specified pattern, so the 0
                        // written for a missing value is not serialized. ProductCode and
                        // RevisionNo have no Specified flag and use null instead. For example, a
                        // sub-device with only RevisionNo 2 gets a hex RevisionNo, a null
                        // ProductCode and both Specified flags false.
                        var s = new ENI.DeviceTypeSubDevice()
                                {
                                    PreviousDeviceSpecified = subDevice.PreviousDevice.HasValue,
                                    PreviousDevice = subDevice.PreviousDevice.HasValue ? (int) subDevice.PreviousDevice.Value : 0,
                                    ProductCode = subDevice.ProductCode.HasValue ? EcXmlUtility.ToHexDec(subDevice.ProductCode.Value) : null,
                                    RevisionNo = subDevice.RevisionNo.HasValue ? EcXmlUtility.ToHexDec(subDevice.RevisionNo.Value) : null,
                                    PreviousPortNoSpecified = subDevice.PreviousPortNo.HasValue,
                                    PreviousPortNo = subDevice.PreviousPortNo.HasValue ? (int) subDevice.PreviousPortNo.Value : 0,
                                };
                        
                        // Sub-devices keep the order of the source collection.
                        subDevices.Add(s);
                    }

                    // The array replaces any SubDevice value on the fresh device object.
                    deviceType.SubDevice = subDevices.ToArray();
                }

                // Item is a choice member, so the raw icon bytes only mean something together with
                // the ItemElementName set on the next line. The two assignments must stay paired.
                deviceType.Item = slave.Information.IconAsBytes;
                // This selects the ImageData16x14 element for the bytes in Item. It is set even
                // when IconAsBytes is null.
                deviceType.ItemElementName = ENI.ItemChoiceType6.ImageData16x14;

                // Invisible is copied as is, with no Specified flag involved here.
                deviceType.Invisible = slave.Information.Invisible;

                // Crc32 is optional. It is only written when the source has a value, otherwise the
                // generated property is left at its default.
                if (slave.Information.Crc32.HasValue)
                {
                    // ToString on the nullable gives the plain decimal text of the underlying
                    // value.
                    deviceType.Crc32 = slave.Information.Crc32.ToString();
                }

                // The whole Info subtree is skipped when the source Info is null. In that case
                // Electrical, StateMachine, Port, Mailbox timeouts and identification are not set.
                if (slave.Information.Info != null)
                {
                    // A fresh InfoType is created first, because every sub-step below writes into
                    // it. Even an Info with no optional data therefore produces an empty Info
                    // element.
                    deviceType.Info = new ENI.InfoType();

                    // ebus current
                    if (slave.Information.Info.EbusCurrent.HasValue)
                    {
                        // Electrical is created here only for an e-bus current. The EtherCATp step
                        // below reuses this object rather than replacing it.
                        deviceType.Info.Electrical = new ENI.InfoTypeElectrical()
                        {
                            EBusCurrent = slave.Information.Info.EbusCurrent.Value,
                        };
                    }

                    // EtherCATp
                    if (slave.Information.Info.EtherCatpSupported)
                    {
                        // This null check keeps an EBusCurrent set just above; replacing
                        // Electrical unconditionally would drop it.
                        if (deviceType.Info.Electrical == null)
                        {
                            // This covers slaves that support EtherCATp but report no e-bus
                            // current.
                            deviceType.Info.Electrical = new ENI.InfoTypeElectrical();
                        }

                        // The Up and Us supply branches are filled the same way. The double-valued
                        // voltages and currents are narrowed to float, and each current type is
                        // mapped through ToXsdLoadType. These values are written whenever
                        // EtherCATp is supported, even if the source leaves them at their
                        // defaults.
                        deviceType.Info.Electrical.EtherCATp = new ENI.InfoTypeElectricalEtherCATp()
                        {
                            Device = new ENI.InfoTypeElectricalEtherCATpDevice()
                            {
                                Up = new ENI.InfoTypeElectricalEtherCATpDeviceUP()
                                {
                                    MinVoltage = (float) slave.Information.Info.MinVoltageUp,
                                    PowerSupply = slave.Information.Info.PowerSupplyUp,
                                    Current = new ENI.InfoTypeElectricalEtherCATpDeviceUPCurrent()
                                    {
                                        Value = (float) slave.Information.Info.CurrentUp,
                                        Type = ToXsdLoadType(slave.Information.Info.CurrentTypeUp),
                                    }
                                },
                                Us = new ENI.InfoTypeElectricalEtherCATpDeviceUS()
                                {
                                    MinVoltage = (float) slave.Information.Info.MinVoltageUs,
                                    PowerSupply = slave.Information.Info.PowerSupplyUs,
                                    Current = new ENI.InfoTypeElectricalEtherCATpDeviceUSCurrent()
                                    {
                                        Value = (float) slave.Information.Info.CurrentUs,
                                        Type = ToXsdLoadType(slave.Information.Info.CurrentTypeUs),
                                    }
                                }
                            }
                        };

                        // The Up branch was assigned just above, so the null test only matters if
                        // that construction changes. The External array depends solely on
                        // UpLoadEnable.
                        if (slave.Information.Info.UpLoadEnable && 
                            deviceType.Info.Electrical.EtherCATp.Device.Up != null)
                        {
                            // This allocates a one-element array whose single element stays null.
                            // What gets serialized for it depends on the generated type.
                            deviceType.Info.Electrical.EtherCATp.Device.Up.External = new ENI.InfoTypeElectricalEtherCATpDeviceUPChannel[1];
                        }

                        // This mirrors the Up case for the Us branch, controlled by UsLoadEnable.
                        if (slave.Information.Info.UsLoadEnable && 
                            deviceType.Info.Electrical.EtherCATp.Device.Us != null)
                        {
                            // Like the Up branch, this is a one-element array with a null element.
                            deviceType.Info.Electrical.EtherCATp.Device.Us.External = new ENI.InfoTypeElectricalEtherCATpDeviceUSChannel[1];
                        }

                        // The power-supply limits are written for both branches next to the device
                        // figures. Each MaxCurrent is narrowed to float.
                        deviceType.Info.Electrical.EtherCATp.PowerSupply = new ENI.InfoTypeElectricalEtherCATpPowerSupply()
                        {
                            Up = new ENI.InfoTypeElectricalEtherCATpPowerSupplyUP()
                            {
                                MaxCurrent = (float) slave.Information.Info.MaxCurrentUp
                            },
                            Us = new ENI.InfoTypeElectricalEtherCATpPowerSupplyUS()
                            {
                                MaxCurrent = (float) slave.Information.Info.MaxCurrentUs
                            }
                        };
                    }

                    // StateMachine
                    if (slave.Information.Info.StateMachine != null)
                    {
                        // The StateMachine element is created whenever the source has one, even
                        // when its Timeout is null. That case yields a StateMachine element with
                        // no Timeout.
                        deviceType.Info.StateMachine = new ENI.InfoTypeStateMachine();
                        // Timeout is optional inside the state machine, so the four timeouts are
                        // only written together when it exists.
                        if (slave.Information.Info.StateMachine.Timeout != null)
                        {
                            // All four timeouts are cast to int. The source values are therefore
                            // expected to fit in the int range.
                            deviceType.Info.StateMachine.Timeout =
                                new ENI.InfoTypeStateMachineTimeout()
                                    {
                                        PreopTimeout = (int) slave.Information.Info.StateMachine.Timeout.PreopTimeout,
                                        SafeopOpTimeout =
                                            (int) slave.Information.Info.StateMachine.Timeout.SafeopOpTimeout,
                                        BackToInitTimeout =
                                            (int) slave.Information.Info.StateMachine.Timeout.BackToInitTimeout,
                                        BackToSafeopTimeout =
                                            (int) slave.Information.Info.StateMachine.Timeout.BackToSafeopTimeout,
                                    };
                        }

                    }

                    // Ports
                    if (slave.Information.Info.Ports != null)
                    {
                        // Ports are emitted only when the source list is non-null and keep their
                        // source order.
                        var ports = new List<ENI.InfoTypePort>();

                        // Each source port maps to exactly one InfoTypePort.
                        foreach (var port in slave.Information.Info.Ports)
                        {
                            // The port type is parsed from the source value by ParsePortType, and
                            // the EtherCATp sub-element is built from the whole port by
                            // ToXsdPortEtherCat. The label is copied unchanged.
                            var p = new ENI.InfoTypePort
                                    {
                                        Type = ParsePortType(port.Type),
                                        Label = port.Label,
                                        EtherCATp = ToXsdPortEtherCat(port)
                                    };

                            // Ports are appended in iteration order, so their position in the
                            // output matches the input.
                            ports.Add(p);
                        }

                        // The collected ports are attached as an array.
                        deviceType.Info.Port = ports.ToArray();
                    }

                    // Vendor Specific Tags
                    if (slave.Information.Info.VendorSpecific != null)
                    {
                        // The vendor-specific XML under Info is converted by FromXmlDocument. The
                        // caller's noRuntimeIgnoredObj flag is passed through, and the last
                        // argument is true. The device-level vendor-specific block below is
                        // converted the same way.
                        deviceType.Info.VendorSpecific = FromXmlDocument(
                            slave.Information.Info.VendorSpecific, noRuntimeIgnoredObj, true);
                    }

                    // Identification
                    deviceType.Info.IdentificationAdo =
                        slave.Information.Info.IdentificationAdo.HasValue
                            ? EcXmlUtility.ToHexDec((uint) slave.Information.Info.IdentificationAdo.Value)
                            : null;
                    // The ADO above becomes hex text or null. The Reg134 value is copied directly.
                    deviceType.Info.IdentificationReg134 = slave.Information.Info.IdentificationReg134;

                    // Mailbox
                    if (slave.Information.Info.MailboxRequestTimeout != null ||
                        slave.Information.Info.MailboxResponseTimeout != null)
                    {
                        // The timeout element is created when at least one timeout is present, and
                        // the missing one falls back to a fixed default: 100 for the request and
                        // 1000 for the response. For example, a slave with only a response timeout
                        // of 2000 gets RequestTimeout 100 and ResponseTimeout 2000. If neither is
                        // set, no Mailbox element is written under Info.
                        deviceType.Info.Mailbox = new ENI.InfoTypeMailbox()
                                                  {
                                                      Timeout = new ENI.InfoTypeMailboxTimeout()
                                                                {
                                                                    RequestTimeout =
                                                                        slave.Information.Info.
                                                                            MailboxRequestTimeout.HasValue
                                                                            ? slave.Information.Info.
                                                                                  MailboxRequestTimeout.Value
                                                                            : 100,
                                                                    ResponseTimeout =
                                                                        slave.Information.Info.
                                                                            MailboxResponseTimeout.HasValue
                                                                            ? slave.Information.Info.
                                                                                  MailboxResponseTimeout.Value
                                                                            : 1000,
                                                                },
                                                  };
                    }
                }

                // Sync units
                if (slave.Information.SyncUnits != null)
                {
                    // This list holds the sync-unit entries, despite its name. It is only built
                    // when SyncUnits is non-null.
                    var suCycleExponent = new List<ENI.DeviceTypeSU>();

                    // Each source sync unit becomes one DeviceTypeSU in source order.
                    foreach (var r in slave.Information.SyncUnits)
                    {
                        // SeparateSu and SeparateFrame use the Specified pattern, so their false
                        // defaults stay out of the output when the source value is null. The
                        // content goes into the element's text Value.
                        var s = new ENI.DeviceTypeSU
                                {
                                    SeparateSu = r.SeparateSu.HasValue ? r.SeparateSu.Value : false,
                                    SeparateSuSpecified = r.SeparateSu.HasValue,
                                    SeparateFrame = r.SeparateFrame.HasValue ? r.SeparateFrame.Value : false,
                                    SeparateFrameSpecified = r.SeparateFrame.HasValue,
                                    Value = r.Content
                                };

                        // Entries keep their source order.
                        suCycleExponent.Add(s);
                    }

                    // The sync units are attached as the device's Su array.
                    deviceType.Su = suCycleExponent.ToArray();
                }

                // Vendor Specific
                if (slave.Information.VendorSpecific != null)
                {
                    // This is the device-level vendor-specific block, converted with the same
                    // FromXmlDocument flags as the one inside Info.
                    deviceType.VendorSpecific = FromXmlDocument(
                        slave.Information.VendorSpecific, noRuntimeIgnoredObj, true);
                }

                // Profiles
                var profiles = new List<ENI.DeviceTypeProfile>();

                // Profiles, Fmmus, SyncManagers, OutputPdos and InputPdos are enumerated without
                // null checks. A slave whose Information leaves any of them null makes this method
                // throw NullReferenceException.
                foreach (var p in slave.Information.Profiles)
                {
                    // An empty profile object is created first, because WriteProfileXml fills the
                    // instance passed to it rather than returning one.
                    var pinfo = new ENI.DeviceTypeProfile();
                    // This call must run before the add below, so the list only receives profiles
                    // that have been filled in.
                    this.WriteProfileXml(p, pinfo);
                    // Profiles are added in source order.
                    profiles.Add(pinfo);
                }

                // An empty source list yields an empty array, not null.
                deviceType.Profile = profiles.ToArray();

                // FMMUs, SMs
                var fmmus = new List<ENI.DeviceTypeFmmu>();
                // Each FMMU is converted separately and keeps its source order.
                foreach (var fmmu in slave.Information.Fmmus)
                {
                    // The FMMU type is turned into element text by FmmuTypeToName. Sm and Su
                    // follow the Specified pattern, so an unset value is written as 0 but not
                    // serialized. For example, Sm 2 with no Su gives Sm 2, SmSpecified true and
                    // SuSpecified false.
                    var rfmmu = new ENI.DeviceTypeFmmu
                                {
                                    Value = FmmuTypeToName(fmmu.Type),
                                    SmSpecified = fmmu.Sm.HasValue,
                                    Sm = fmmu.Sm.HasValue ? (int) fmmu.Sm : 0,
                                    SuSpecified = fmmu.Su.HasValue,
                                    Su = fmmu.Su.HasValue ? (int) fmmu.Su : 0,
                                };
                    // FMMUs are added in source order, so the output matches the input.
                    fmmus.Add(rfmmu);
                }

                // Like profiles, the FMMU array is set even when it is empty.
                deviceType.Fmmu = fmmus.ToArray();


                // The sync manager list is collected the same way as FMMUs.
                var sms = new List<ENI.DeviceTypeSM>();

                // Each sync manager becomes one DeviceTypeSM.
                foreach (var sm in slave.Information.SyncManagers)
                {
                    // Sizes are written as decimal text or null when absent. A StartAddress of 0
                    // is treated as absent and becomes null; other addresses become hex text.
                    // Enable has three states: null stays null, true uses Messages.T() and false
                    // uses Messages.S(). ControlByte is always written, as decimal text.
                    var rs = new ENI.DeviceTypeSM
                             {
                                 Value = SyncManagerTypeToName(sm.Type),
                                 DefaultSize = sm.DefaultSize != null ? sm.DefaultSize.Value.ToString() : null,
                                 MinSize = sm.MinSize != null ? sm.MinSize.Value.ToString() : null,
                                 MaxSize = sm.MaxSize != null ? sm.MaxSize.Value.ToString() : null,
                                 VirtualSpecified = sm.Virtual.HasValue,
                                 Virtual = sm.Virtual.HasValue ? sm.Virtual.Value : false,
                                 StartAddress =
                                     sm.StartAddress == 0 ? null : EcXmlUtility.ToHexDec(sm.StartAddress),
                                 Enable = sm.Enable == null ? null : sm.Enable == true ? Localization.Messages.T() : Localization.Messages.S(),
                                 ControlByte = sm.ControlByte.ToString(),
                                 OpOnly = sm.OpOnly ,
                             };

                    // Sync managers are added in source order.
                    sms.Add(rs);
                }

                // The sync manager array is set even when it is empty.
                deviceType.Sm = sms.ToArray();

                // PDO
                deviceType.RxPdo = slave.Information.OutputPdos.Select(ConvertPdoToXsd).ToArray();
                // Output PDOs become RxPdo and input PDOs become TxPdo; note the swap. Both go
                // through ConvertPdoToXsd in source order, and the module PDOs below reuse the
                // same converter.
                deviceType.TxPdo = slave.Information.InputPdos.Select(ConvertPdoToXsd).ToArray();

                // Mailbox
                if (slave.Information.Mailbox != null)
                {
                    // The device mailbox is built only when the source has one. DataLinkLayer
                    // defaults to false when unset, with no Specified flag.
                    deviceType.Mailbox = new ENI.DeviceTypeMailbox()
                                         {
                                             DataLinkLayer = slave.Information.Mailbox.DataLinkLayer.HasValue
                                                                 ? slave.Information.Mailbox.DataLinkLayer.Value
                                                                 : false,
                                         };

                    // AoE
                    if (slave.Information.Mailbox.Aoe != null)
                    {
                        // AoE flags are copied directly. Its init commands are converted by
                        // AoeInitCommandsToXsd.
                        deviceType.Mailbox.AoE = new ENI.DeviceTypeMailboxAoE()
                                                 {
                                                     AdsRouter = slave.Information.Mailbox.Aoe.AdsRouter,
                                                     GenerateOwnNetId = slave.Information.Mailbox.Aoe.GenerateOwnNetId,
                                                     InitializeOwnNetId =
                                                         slave.Information.Mailbox.Aoe.InitializeOwnNetId,
                                                     InitCmd =
                                                         this.AoeInitCommandsToXsd(slave.Information.Mailbox.Aoe.AoEInitCommands),
                                                 };
                    }

                    // EoE
                    if (slave.Information.Mailbox.Eoe != null)
                    {
                        // The EoE IP, MAC and timestamp capabilities are copied as booleans. Its
                        // init commands go through EoeInitCommandsToXsd.
                        deviceType.Mailbox.EoE = new ENI.DeviceTypeMailboxEoE()
                                                 {
                                                     IP = slave.Information.Mailbox.Eoe.IpAddressAssigned,
                                                     MAC = slave.Information.Mailbox.Eoe.VirtualMacAddressAssigned,
                                                     TimeStamp = slave.Information.Mailbox.Eoe.TimeStampSupported,
                                                     InitCmd =
                                                         this.EoeInitCommandsToXsd(slave.Information.Mailbox.Eoe.EoEInitCommands),
                                                 };
                    }

                    // CoE
                    if (slave.Information.Mailbox.Coe != null)
                    {
                        // Each optional CoE flag is written as a value/Specified pair, with false
                        // as the placeholder when the source is null. SdoUploadWithMaxLength,
                        // TimeDistribution and EdsFile are copied without such a flag. The init
                        // commands are converted by CoeInitCommandsToXsd.
                        deviceType.Mailbox.CoE = new ENI.DeviceTypeMailboxCoE()
                                                 {
                                                     SdoInfoSpecified = slave.Information.Mailbox.Coe.SdoInfo != null,
                                                     SdoInfo =
                                                         slave.Information.Mailbox.Coe.SdoInfo == null
                                                             ? false
                                                             : slave.Information.Mailbox.Coe.SdoInfo.Value,

                                                     PdoAssignSpecified =
                                                         slave.Information.Mailbox.Coe.PdoAssign != null,
                                                     PdoAssign =
                                                         slave.Information.Mailbox.Coe.PdoAssign == null
                                                             ? false
                                                             : slave.Information.Mailbox.Coe.PdoAssign.Value,

                                                     PdoConfigSpecified =
                                                         slave.Information.Mailbox.Coe.PdoConfig != null,
                                                     PdoConfig =
                                                         slave.Information.Mailbox.Coe.PdoConfig == null
                                                             ? false
                                                             : slave.Information.Mailbox.Coe.PdoConfig.Value,

                                                     PdoUploadSpecified =
                                                         slave.Information.Mailbox.Coe.PdoUpload != null,
                                                     PdoUpload =
                                                         slave.Information.Mailbox.Coe.PdoUpload == null
                                                             ? false
                                                             : slave.Information.Mailbox.Coe.PdoUpload.Value,

                                                     CompleteAccessSpecified =
                                                         slave.Information.Mailbox.Coe.CompleteAccess != null,
                                                     CompleteAccess =
                                                         slave.Information.Mailbox.Coe.CompleteAccess == null
                                                             ? false
                                                             : slave.Information.Mailbox.Coe.CompleteAccess.Value,

                                                     DiagHistorySpecified =
                                                         slave.Information.Mailbox.Coe.DiagHistory != null,
                                                     DiagHistory =
                                                         slave.Information.Mailbox.Coe.DiagHistory == null
                                                             ? false
                                                             : slave.Information.Mailbox.Coe.DiagHistory.Value,

                                                     SdoUploadWithMaxLength =
                                                         slave.Information.Mailbox.Coe.SdoUploadWithMaxLength,
                                                     TimeDistribution = slave.Information.Mailbox.Coe.TimeDistribution,
                                                     EdsFile = slave.Information.Mailbox.Coe.EdsFile,

                                                     SegmentedSdoSpecified =
                                                         slave.Information.Mailbox.Coe.SegmentedSdo != null,
                                                     SegmentedSdo =
                                                         slave.Information.Mailbox.Coe.SegmentedSdo == null
                                                             ? false
                                                             : slave.Information.Mailbox.Coe.SegmentedSdo.Value,

                                                     InitCmd =
                                                         this.CoeInitCommandsToXsd(slave.Information.Mailbox.Coe.CoEInitCommands),
                                                 };
                    }

                    // SoE
                    if (slave.Information.Mailbox.Soe != null)
                    {
                        // The SoE channel count is cast to int. Its init commands are converted
                        // separately.
                        deviceType.Mailbox.SoE = new ENI.DeviceTypeMailboxSoE()
                                                 {
                                                     ChannelCount = (int) slave.Information.Mailbox.Soe.ChannelCount,
                                                     InitCmd =
                                                         this.SoeInitCommandsToXsd(slave.Information.Mailbox.Soe.SoEInitCommands),
                                                 };
                    }

                    // FoE
                    if (slave.Information.Mailbox.Foe != null)
                    {
                        // FoE carries no data here. An empty element is created purely to mark
                        // that the slave supports it.
                        deviceType.Mailbox.FoE = new ENI.DeviceTypeMailboxFoE();
                    }

                    // VoE
                    if (slave.Information.Mailbox.Voe != null)
                    {
                        // VoE is handled the same way as FoE: an empty element that only signals
                        // presence.
                        deviceType.Mailbox.VoE = new ENI.DeviceTypeMailboxVoE();
                    }
                }

                // Slots
                if (slave.Information.Slots != null)
                {
                    // The nullable slot counts become text or null. The four increments are always
                    // written as text. The module download list flag follows the Specified
                    // pattern, and the transition is formatted by TransitionToString. Slot
                    // entries, slot group data and module PDO groups are built by their own
                    // helpers.
                    deviceType.Slots = new ENI.DeviceTypeSlots()
                    {
                        MaxSlotCount = slave.Information.Slots.MaxSlotCount != null ? slave.Information.Slots.MaxSlotCount.ToString() : null,
                        MaxSlotGroupCount =
                            slave.Information.Slots.MaxSlotGroupCount != null
                                ? slave.Information.Slots.MaxSlotGroupCount.ToString()
                                : null,
                        SlotPdoIncrement = slave.Information.Slots.SlotPdoIncrement.ToString(),
                        SlotGroupPdoIncrement = slave.Information.Slots.SlotGroupPdoIncrement.ToString(),
                        SlotIndexIncrement = slave.Information.Slots.SlotIndexIncrement.ToString(),
                        SlotGroupIndexIncrement = slave.Information.Slots.SlotGroupIndexIncrement.ToString(),
                        DownloadModuleIdentList = slave.Information.Slots.DownloadModuleIdentList,
                        DownloadModuleAddressList =
                            slave.Information.Slots.DownloadModuleAddressList == null
                                ? false : slave.Information.Slots.DownloadModuleAddressList.Value,
                        DownloadModuleAddressListSpecified = slave.Information.Slots.DownloadModuleAddressList != null,
                        DownloadModuleListTransition =
                            this.TransitionToString(slave.Information.Slots.DownloadModuleListTransition),
                        Slot = this.ExportSlots(slave.Information.Slots),
                        SlotGroupData = this.SlotGroupDataToXsd(slave.Information.Slots.SlotGroupDataList),
                        ModulePdoGroup = this.ModulePdoGroupsToXsd(slave.Information.Slots.ModulePdoGroupList),
                    };
                }

                // Modules
                if (slave.Information.ModulesCache != null)
                {
                    // ModulesCache only decides whether this step runs. The modules themselves are
                    // read from InfoReferenceList.
                    var modules = new List<ENI.EtherCATInfoDescriptionsModule>();

                    // The cast requires InfoReferenceList to be a List of EcEsiInfoModuleTypeList;
                    // any other runtime type throws InvalidCastException. Each entry supplies a
                    // file name and its module items.
                    foreach (EcEsiInfoModuleTypeList ModulesByFile in (List<EcEsiInfoModuleTypeList>)slave.Information.InfoReferenceList)
                    {
                        // Modules from all referenced files are flattened into one list, grouped
                        // by file in reference order.
                        foreach (var rec in ModulesByFile.Items)
                        {
                            // The braces after this line only group the property assignments and
                            // add no extra scope.
                            var module = new ENI.EtherCATInfoDescriptionsModule();
                            {
                                // Each module records which referenced file it came from.
                                module.ModulesFilename = ModulesByFile.ModulesFilename;
                                // A missing CRC becomes null rather than an empty string.
                                module.Crc32 = rec.Crc32.HasValue ? rec.Crc32.Value.ToString() : null;
                                // ModuleIdent is written as decimal text through ToString, and
                                // ModulePdoGroup is cast to int. SRA_ParameterSupported follows
                                // the Specified pattern with false as the placeholder.
                                module.Type = new ENI.ModuleTypeType()
                                              {
                                                  Value = rec.Type,
                                                  ModuleIdent = rec.ModuleIdent.ToString(),
                                                  ModuleClass = rec.ModuleClass,
                                                  ModulePdoGroup = (int) rec.ModulePdoGroup,
                                                  SRA_ParameterSupportedSpecified =
                                                      rec.SraParameterSupported != null,
                                                  SRA_ParameterSupported =
                                                      rec.SraParameterSupported == null
                                                          ? false
                                                          : rec.SraParameterSupported.Value,
                                              };
                                // Module names go through the same ConvertTextToNames mapping as
                                // device names.
                                module.Name = ConvertTextToNames(rec.Name);
                                // Module PDO lists stay null when the source list is null. This
                                // differs from the device PDOs, which would throw in that case.
                                module.RxPdo = rec.RxPdo != null ? rec.RxPdo.Select(ConvertPdoToXsd).ToArray() : null;
                                module.TxPdo = rec.TxPdo != null ? rec.TxPdo.Select(ConvertPdoToXsd).ToArray() : null;
                                // Safety parameter mappings are converted with the same PDO
                                // converter as RxPdo and TxPdo.
                                module.SafetyParaMapping = rec.SafetyParaMapping != null
                                                               ? rec.SafetyParaMapping.Select(ConvertPdoToXsd).ToArray()
                                                               : null;
                                // The module mailbox is built only from the module's CoE init
                                // commands.
                                module.Mailbox = this.ModuleMailboxToXsd(rec.CoEInitCommands);
                                // The module profile is converted by ToProfileType instead of the
                                // WriteProfileXml path used for devices.
                                module.Profile = this.ToProfileType(rec.Profile);
                                // The DC op mode name is copied as is.
                                module.DcOpModeName = rec.DcOpModeName;
                                // Unlike the device icon, no ItemElementName is set for this Item
                                // here.
                                module.Item = rec.ImageData16X14;
                            }
                            // Modules are appended in file order, then item order.
                            modules.Add(module);
                        }
                    }

                    // An empty list is stored as null so that no Modules element is written. The
                    // property is document-level, so the last slave that reaches this step decides
                    // its value.
                    etherCatInfo.Descriptions.Modules = modules.Count > 0 ? modules.ToArray() : null;
                }

                // DC
                if (slave.Information.Dc != null)
                {
                    // The nullable DC flags default to false. Only PotentialReferenceClock gets a
                    // Specified flag; TimeLoopControlOnly is written as false when unset. The op
                    // modes are converted by ConvertEniOpModesToXml.
                    deviceType.Dc = new ENI.DeviceTypeDC()
                                    {
                                        ExternalRefClock = slave.Information.Dc.ExternalRefClock,
                                        PotentialReferenceClockSpecified = slave.Information.Dc.PotentialRefClock != null,
                                        PotentialReferenceClock = slave.Information.Dc.PotentialRefClock == null
                                                                      ? false
                                                                      : slave.Information.Dc.PotentialRefClock.Value,
                                        TimeLoopControlOnly =
                                            slave.Information.Dc.TimeLoopControlOnly == null
                                                ? false
                                                : slave.Information.Dc.TimeLoopControlOnly.Value,
                                        Unknown64Bit = slave.Information.Dc.Unknown64Bit,
                                        UnknownFRMW = slave.Information.Dc.UnknownFrmw,
                                        OpMode = this.ConvertEniOpModesToXml(slave.Information.Dc.OpModes)
                                    };
                }

                // ESC
                if (slave.Information.Esc != null)
                {
                    // Each watchdog setting is written as decimal text, or null when the source
                    // value is null, so unset registers are left out.
                    deviceType.ESC = new ENI.DeviceTypeESC()
                                     {
                                         Reg0400 = slave.Information.Esc.WatchdogMultiplier == null
                                                       ? null
                                                       : slave.Information.Esc.WatchdogMultiplier.Value.ToString(),

                                         Reg0410 = slave.Information.Esc.PdiWatchdog == null
                                                       ? null
                                                       : slave.Information.Esc.PdiWatchdog.Value.ToString(),

                                         Reg0420 = slave.Information.Esc.SmWatchdog == null
                                                       ? null
                                                       : slave.Information.Esc.SmWatchdog.Value.ToString(),
                                     };
                }

                // EEPROM
                if (slave.Information.Eeprom != null)
                {
                    // EEPROM conversion is handed to ToXsdEeprom and only happens when the source
                    // has EEPROM data.
                    deviceType.Eeprom = ToXsdEeprom(slave.Information.Eeprom);
                }

                // The device is added only after every section has been filled, so a failure
                // partway leaves it out of the list. Because etherCatInfo was already replaced,
                // the field then still holds a partial document.
                devices.Add(deviceType);
            }

            // Devices are attached only here, after the loop. If the loop throws,
            // Descriptions.Devices stays unset while the vendor and module values already written
            // remain.
            etherCatInfo.Descriptions.Devices = devices.ToArray();
        }
    }
}
