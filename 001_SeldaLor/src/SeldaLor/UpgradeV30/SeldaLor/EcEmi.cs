/*
 * Holds one EMI profile: name, description, read-only flag, optional 16x14 image bytes, language
 * and sort ids, a hash, and a dictionary of named property groups. The constructor always creates
 * seven default groups with default property values. ReadXml only fills groups that already exist,
 * so these defaults decide which groups a loaded file can affect. Save(Stream) builds the XML in
 * memory and passes it to EniFileWriter.CompressFile for the target stream, and Load(Stream) reads
 * XML back through XPath. BuildHash and Clone both rely on this same Save/Load path.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using App.Ethercat.Configuration;
using EcEniEngine;
using EcResources;
using Topology;
using Logger = EcResources.Logger;

namespace SeldaLor.UpgradeV30.SeldaLor {
    public class EcEmi {
        /// <summary>
        /// These names are the keys of the groups dictionary and the name attribute written for
        /// each group element. ReadXml matches file groups against them, so renaming one makes a
        /// file's group with the old name be skipped.
        /// </summary>
        public const string MasterGrpName = "Master";
        public const string LocalSystemGrpName = "LocalSystem";
        public const string RemoteSystemGrpName = "RemoteSystem";
        public const string OfflineDiagnosisGrpName = "OfflineDiagnosis";
        public const string DcGrpName = "DC";
        public const string FeaturesGrpName = "Features";
        public const string ParamsGrpName = "Params";


        public byte[] ImageData16X14 { get; set; }
        public string Name { get; set; }
        public string FileName { get; set; }
        public string Description { get; set; }
        public bool ReadOnly { get; set; }
        public int LanguageId { get; set; }
        public int SortId { get; set; }
        public string Hash { get; set; }
        /// <summary>
        /// Keyed by group name; AddGroup sets each group's Name to its key so the two stay equal.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, EcEmiGroup> groups;

        /// <summary>
        /// Returns the live dictionary, so callers that change it change this EMI's groups
        /// directly.
        /// </summary>
        internal System.Collections.Generic.Dictionary<string, EcEmiGroup> GetGroups() {
            return groups;
        }

        /// <summary>
        /// Each accessor goes through GetGroup, which returns null if its key is no longer in the
        /// dictionary.
        /// </summary>
        public EcEmiGroup MasterGrp {
            get { return GetGroup(MasterGrpName); }
        }

        public EcEmiGroup LocalSystemGrp {
            get { return GetGroup(LocalSystemGrpName); }
        }

        public EcEmiGroup RemoteSystemGrp {
            get { return GetGroup(RemoteSystemGrpName); }
        }

        public EcEmiGroup OfflineDiagnosisGrp {
            get { return GetGroup(OfflineDiagnosisGrpName); }
        }

        public EcEmiGroup DcGrp {
            get { return GetGroup(DcGrpName); }
        }

        public EcEmiGroup FeaturesGrp {
            get { return GetGroup(FeaturesGrpName); }
        }

        public EcEmiGroup ParamsGrp {
            get { return GetGroup(ParamsGrpName); }
        }

        /// <summary>
        /// LanguageId and SortId stay 0 and FileName stays null until set or read from a file.
        /// </summary>
        public EcEmi() {
            groups = new System.Collections.Generic.Dictionary<string, EcEmiGroup>();

            ImageData16X14 = null;

            Name = EcResources.Resources.EMI_DEFAULT_NAME;
            Description = EcResources.Resources.EMI_DEFAULT_DESCRIPTION;
            ReadOnly = false;
            Hash = String.Empty;

            CreateDefaultGroups();
        }

        /// <summary>
        /// Hashes the serialized EMI with Hash blanked and the image removed, then puts both values
        /// back. The stored hash therefore never feeds into its own value: an EMI whose Hash is
        /// "AB" is hashed as if Hash were empty. Its image bytes do not count either. The result is
        /// EcHash.Compute over the bytes Save writes, turned into a hex string, or null for a null
        /// EMI.
        /// </summary>
        public static string BuildHash(EcEmi emi) {
            if (Logger.InternalError.AssertArgument(emi != null,
                "The EMI parameter can not be null to build the EMI hash")) {
                return null;
            }

            using (var ms = new MemoryStream()) {
                var hash = emi.Hash;
                emi.Hash = String.Empty;

                var imageData = emi.ImageData16X14;
                emi.ImageData16X14 = null;

                // Save writes the compressed form, so the hash covers the compressed bytes rather
                // than the raw XML.
                emi.Save(ms);

                emi.ImageData16X14 = imageData;
                emi.Hash = hash;

                return ValueConverter.ToHexString(EcHash.Compute(ms.ToArray()));
            }
        }

        /// <summary>
        /// Returns null for a null or empty name, or for a name that is not a key.
        /// </summary>
        private EcEmiGroup GetGroup(string groupName) {
            if (Logger.InternalError.AssertArgument(!string.IsNullOrEmpty(groupName),
                "El nombre del grupo parametro no puede ser null o vacio")) {
                return null;
            }

            if (Logger.InternalError.AssertArgument(groups.ContainsKey(groupName),
                "No se contiene el grupo de nombre pasado por parametro")) {
                return null;
            }

            return groups[groupName];
        }


        /// <summary>
        /// Adds groups in the order Master, Features, LocalSystem, RemoteSystem, OfflineDiagnosis,
        /// DC, Params. Features is created hidden. OfflineDiagnosis and Params start empty, and
        /// Params is the only group that EcEmiGroup.ReadXml lets grow from a file's contents.
        /// AddProperty uses Dictionary.Add, so two property names in one group that resolve to the
        /// same string would throw here and fail the constructor.
        /// </summary>
        private void CreateDefaultGroups() {
            var mastergrp = new EcEmiGroup {Visible = true};
            mastergrp.AddProperty(EcEmiProperty.EPropertyName.LocalSyncEnable.ToStr(),
                new EcEmiProperty {Visible = true});
            mastergrp.AddProperty(EcEmiProperty.EPropertyName.CycleTime.ToStr(),
                new EcEmiProperty {Visible = true, Value = "1000"});
            mastergrp.AddProperty(EcEmiProperty.EPropertyName.WatchDog.ToStr(),
                new EcEmiProperty {Value = "false"});
            mastergrp.AddProperty(EcEmiProperty.EPropertyName.RtClockEnable.ToStr(),
                new EcEmiProperty {Visible = false, Value = "1000"});
            mastergrp.AddProperty(EcEmiProperty.EPropertyName.BacnetClockEnable.ToStr(),
                new EcEmiProperty {Value = "false"});
            mastergrp.AddProperty(EcEmiProperty.EPropertyName.BacnetMasterMac.ToStr(),
                new EcEmiProperty {DataType = EcEmiProperty.EDataType.EUint32, Visible = false, Value = "0"});
            mastergrp.AddProperty(EcEmiProperty.EPropertyName.BacnetMasterInstance.ToStr(),
                new EcEmiProperty {DataType = EcEmiProperty.EDataType.EUint32, Visible = true, Value = "518"});
            mastergrp.AddProperty(EcEmiProperty.EPropertyName.BacnetMasterPort.ToStr(),
                new EcEmiProperty {DataType = EcEmiProperty.EDataType.EUint32, Value = "0"});
            mastergrp.AddProperty(EcEmiProperty.EPropertyName.BacnetMasterNetNumber.ToStr(),
                new EcEmiProperty {DataType = EcEmiProperty.EDataType.EUint32, Value = "6"});
            mastergrp.AddProperty(EcEmiProperty.EPropertyName.BacnetEthBroadcastEnable.ToStr(),
                new EcEmiProperty {DataType = EcEmiProperty.EDataType.EBoolean, Value = "true"});
            mastergrp.AddProperty(EcEmiProperty.EPropertyName.BacnetMstpMaster.ToStr(),
                new EcEmiProperty {DataType = EcEmiProperty.EDataType.EBoolean, Value = "false"});
            mastergrp.AddProperty(EcEmiProperty.EPropertyName.MasterTcpIp.ToStr(),
                new EcEmiProperty {DataType = EcEmiProperty.EDataType.EBoolean, Value = "true"});
            mastergrp.AddProperty(EcEmiProperty.EPropertyName.DhcpEnable.ToStr(),
                new EcEmiProperty {DataType = EcEmiProperty.EDataType.EBoolean, Value = "false"});
            mastergrp.AddProperty(EcEmiProperty.EPropertyName.DhcpMaster.ToStr(),
                new EcEmiProperty {DataType = EcEmiProperty.EDataType.EUint32, Value = "0"});
            mastergrp.AddProperty(EcEmiProperty.EPropertyName.DhcpType.ToStr(),
                new EcEmiProperty {DataType = EcEmiProperty.EDataType.EUint32, Value = "0"});
            mastergrp.AddProperty(EcEmiProperty.EPropertyName.DhcpProtocol.ToStr(),
                new EcEmiProperty {DataType = EcEmiProperty.EDataType.EUint32, Value = "0"});
            mastergrp.AddProperty(EcEmiProperty.EPropertyName.SntpEnable.ToStr(),
                new EcEmiProperty {DataType = EcEmiProperty.EDataType.EBoolean, Value = "false"});
            mastergrp.AddProperty(EcEmiProperty.EPropertyName.SnmpEnable.ToStr(),
                new EcEmiProperty {DataType = EcEmiProperty.EDataType.EBoolean, Value = "false"});
            // Further master unit data the old device reads (EcDevice, EcCfgDevice, EcSlave,
            // EcSlaveCfgVariables, EcConfiguration).
            mastergrp.AddProperty(AppStrings.ResourceStrings.UserDefinedNameKey(), new EcEmiProperty {Value = ""});
            mastergrp.AddProperty(AppStrings.ResourceStrings.StationAddressKey(),
                new EcEmiProperty {DataType = EcEmiProperty.EDataType.EUint32, Value = "0"});
            mastergrp.AddProperty(AppStrings.ResourceStrings.StationAddressCountKey(),
                new EcEmiProperty {DataType = EcEmiProperty.EDataType.EUint32, Value = "0"});
            mastergrp.AddProperty(AppStrings.ResourceStrings.OperatingModesCapabilityKey(), new EcEmiProperty {Value = ""});
            mastergrp.AddProperty(AppStrings.ResourceStrings.ParameterDevicesKey(), new EcEmiProperty {Value = ""});
            mastergrp.AddProperty("Frequency", new EcEmiProperty {DataType = EcEmiProperty.EDataType.EUint32, Value = "0"});
            mastergrp.AddProperty("CycleFrequency", new EcEmiProperty {Value = ""});
            mastergrp.AddProperty("SpecialInitCmdRetries", new EcEmiProperty {Value = ""});
            mastergrp.AddProperty(AppStrings.ResourceStrings.GB(),
                new EcEmiProperty {DataType = EcEmiProperty.EDataType.EBoolean, Value = "false"});
            // All master properties must be added before this call; later lookups go through the
            // dictionary key.
            AddGroup(MasterGrpName, mastergrp);

            var featuresGrp = new EcEmiGroup {Visible = false};
            featuresGrp.AddProperty(AppStrings.ResourceStrings.NetworkInterfaceAccessKey(),
                new EcEmiProperty {DataType = EcEmiProperty.EDataType.EBoolean, Value = "false"});
            featuresGrp.AddProperty(AppStrings.ResourceStrings.gj(),
                new EcEmiProperty {DataType = EcEmiProperty.EDataType.EBoolean, Value = "false"});
            featuresGrp.AddProperty(EcEmiProperty.EPropertyName.BacnetModbusSlaveEnable.ToStr(),
                new EcEmiProperty {DataType = EcEmiProperty.EDataType.EBoolean, Value = "true"});
            featuresGrp.AddProperty(EcEmiProperty.EPropertyName.CCModbusEnable.ToStr(),
                new EcEmiProperty {DataType = EcEmiProperty.EDataType.EBoolean, Value = "true"});
            featuresGrp.AddProperty(EcEmiProperty.EPropertyName.CoDeSysOpcServerEnable.ToStr(),
                new EcEmiProperty {DataType = EcEmiProperty.EDataType.EBoolean, Value = "true"});
            featuresGrp.AddProperty(EcEmiProperty.EPropertyName.CoDeSysRtsEnable.ToStr(),
                new EcEmiProperty {DataType = EcEmiProperty.EDataType.EBoolean, Value = "true"});
            featuresGrp.AddProperty(EcEmiProperty.EPropertyName.CoDeSysWebEnable.ToStr(),
                new EcEmiProperty {DataType = EcEmiProperty.EDataType.EBoolean, Value = "true"});
            featuresGrp.AddProperty(EcEmiProperty.EPropertyName.OverrideOnlyAdmin.ToStr(),
                new EcEmiProperty {DataType = EcEmiProperty.EDataType.EBoolean, Visible = false, Value = "false"});
            featuresGrp.AddProperty(EcEmiProperty.EPropertyName.WebEnable.ToStr(),
                new EcEmiProperty {Visible = true, DataType = EcEmiProperty.EDataType.EBoolean, Value = "false"});
            featuresGrp.AddProperty(EcEmiProperty.EPropertyName.WebLoginEnable.ToStr(),
                new EcEmiProperty {DataType = EcEmiProperty.EDataType.EBoolean, Value = "false"});
            featuresGrp.AddProperty(EcEmiProperty.EPropertyName.RemoteSystemEnable.ToStr(),
                new EcEmiProperty {DataType = EcEmiProperty.EDataType.EBoolean, Value = "true"});
            featuresGrp.AddProperty(EcEmiProperty.EPropertyName.RemoteSystemEmail.ToStr(),
                new EcEmiProperty {DataType = EcEmiProperty.EDataType.EBoolean, Value = "false"});

            AddGroup(FeaturesGrpName, featuresGrp);

            var localsystemGrp = new EcEmiGroup {Visible = true};
            localsystemGrp.AddProperty(EcEmiProperty.EPropertyName.EcmpPort.ToStr(),
                new EcEmiProperty {DataType = EcEmiProperty.EDataType.EUint32, Visible = true});
            // Added without a DataType, so it keeps whatever default EcEmiProperty gives.
            localsystemGrp.AddProperty("SelectedNetworkAdapter", new EcEmiProperty {Value = ""});
            AddGroup(LocalSystemGrpName, localsystemGrp);

            var remotesystemGrp = new EcEmiGroup {Visible = true};
            remotesystemGrp.AddProperty(EcEmiProperty.EPropertyName.DnsServer.ToStr(),
                new EcEmiProperty {Visible = true, Value = "0.0.0.0"});
            remotesystemGrp.AddProperty(EcEmiProperty.EPropertyName.RSCIPort.ToStr(),
                new EcEmiProperty {DataType = EcEmiProperty.EDataType.EUint32, Visible = true, Value = "3063"});
            remotesystemGrp.AddProperty(EcEmiProperty.EPropertyName.AutomaticUploadPeriod.ToStr(),
                new EcEmiProperty {DataType = EcEmiProperty.EDataType.EUint32, Visible = true, Value = "0"});
            AddGroup(RemoteSystemGrpName, remotesystemGrp);

            var offlinediagnosisGrp = new EcEmiGroup {Visible = true};
            AddGroup(OfflineDiagnosisGrpName, offlinediagnosisGrp);

            var dcGrp = new EcEmiGroup {Visible = true};
            // These three DC properties use literal names instead of EPropertyName values, and
            // files must use the same spelling to match.
            dcGrp.AddProperty("DcMode", new EcEmiProperty {DataType = EcEmiProperty.EDataType.EUint32, Value = "0"});
            dcGrp.AddProperty("ContinuousRuntimeMeasuring", new EcEmiProperty {DataType = EcEmiProperty.EDataType.EBoolean, Value = "false"});
            dcGrp.AddProperty("SyncWindowMonitorEnabled", new EcEmiProperty {DataType = EcEmiProperty.EDataType.EBoolean, Value = "false"});
            dcGrp.AddProperty(EcEmiProperty.EPropertyName.DCSyncOffset.ToStr(),
                new EcEmiProperty {DataType = EcEmiProperty.EDataType.EUint32, Visible = true});
            dcGrp.AddProperty(EcEmiProperty.EPropertyName.DCAutoCreate.ToStr(),
                new EcEmiProperty {DataType = EcEmiProperty.EDataType.EBoolean, Visible = true});
            dcGrp.AddProperty(EcEmiProperty.EPropertyName.DCSupported.ToStr(),
                new EcEmiProperty {DataType = EcEmiProperty.EDataType.EBoolean, Value = "false"});
            dcGrp.AddProperty(EcEmiProperty.EPropertyName.DCHighResolution.ToStr(),
                new EcEmiProperty {DataType = EcEmiProperty.EDataType.EBoolean, Visible = true});
            dcGrp.AddProperty(EcEmiProperty.EPropertyName.DCUserDefineDistribution.ToStr(),
                new EcEmiProperty {DataType = EcEmiProperty.EDataType.EBoolean, Value = "true"});
            AddGroup(DcGrpName, dcGrp);

            var paramGrp = new EcEmiGroup {Visible = true};
            AddGroup(ParamsGrpName, paramGrp);
        }

        /// <summary>
        /// Sets the group's Name to the key before adding it. Dictionary.Add throws on an existing
        /// key, so adding one of the seven default names again raises ArgumentException.
        /// </summary>
        internal void AddGroup(string groupName, EcEmiGroup group) {
            if (Logger.InternalError.AssertArgument(!((group == null) || (groupName == null)),
                "group and groupName parameters cannot be null in the AddGroup method")) {
                return;
            }

            @group.Name = groupName;
            groups.Add(@group.Name, @group);
        }

        /// <summary>
        /// The target stream comes from the data IO layer by Name. Any exception is logged and not
        /// rethrown, so callers get no failure signal.
        /// </summary>
        public void Save() {
            try {
                using (var fileStream = EngineSession.GetDataIo().CreateEmi(Name)) {
                    Save(fileStream);
                }
            } catch (Exception e) {
                Logger.LogManager.GlobalLogger.LogException(
                    EcResources.Resources.EMI_SAVE_ERROR + Description + ".", e);
            }
        }

        /// <summary>
        /// FileMode.Create overwrites an existing file. An empty or null path returns without
        /// writing, and errors are logged rather than thrown.
        /// </summary>
        public void Export(string fileName) {
            if (Logger.InternalError.AssertArgument(!string.IsNullOrEmpty(fileName), null)) {
                return;
            }

            try {
                using (var fileStream = System.IO.File.Open(fileName, FileMode.Create, FileAccess.Write)) {
                    Save(fileStream);
                }
            } catch (Exception e) {
                Logger.LogManager.GlobalLogger.LogException(
                    EcResources.Resources.EMI_EXPORT_ERROR + Description + @".", e);
            }
        }


        /// <summary>
        /// The XML is built in a separate memory stream and then handed to CompressFile. The output
        /// stream is written to but neither closed nor rewound here.
        /// </summary>
        public void Save(Stream stream) {
            var memStream = new MemoryStream();
            var writersetting = new XmlWriterSettings {Indent = true, IndentChars = "\t"};

            using (var xmlWriter = XmlWriter.Create(memStream, writersetting)) {
                xmlWriter.WriteStartDocument();

                WriteXml(xmlWriter);

                xmlWriter.WriteEndDocument();
                // Flush pushes the writer's buffered text into memStream before compression reads
                // it.
                xmlWriter.Flush();

                // The writer leaves the position at the end. Without rewinding, CompressFile would
                // start reading at the end of the stream.
                memStream.Position = 0;
                EniFileWriter.CompressFile(memStream, stream);
            }
        }

        /// <summary>
        /// Writes the EMI element with its scalar fields in a fixed order, then one group element
        /// per dictionary entry. ReadOnly is written via bool.ToString, that is "True" or "False",
        /// and read back with ValueConvert.
        /// </summary>
        internal void WriteXml(XmlWriter xmlWriter) {
            if (Logger.InternalError.AssertArgument(xmlWriter != null, null)) {
                return;
            }

            xmlWriter.WriteStartElement(EcResources.Resources.XML_EMI_NAME);
            xmlWriter.WriteAttributeString(EcResources.Resources.XML_XMLNS_FIELD,
                EcResources.Resources.XML_EMI_SCHEMA_URI);

            xmlWriter.WriteElementString(EcResources.Resources.XML_NAME_FIELD, Name);
            xmlWriter.WriteElementString(EcResources.Resources.XML_DESCRIPTION_FIELD, Description);
            xmlWriter.WriteElementString(EcResources.Resources.XML_IS_READONLY_FILE_FIELD, ReadOnly.ToString());
            // When there is no image the element is omitted, and ReadXml then leaves
            // ImageData16X14 as it was.
            if (ImageData16X14 != null) {
                xmlWriter.WriteElementString(EcResources.Resources.XML_IMAGEDATA_FIELD, EniFileWriter.GetHexString(ImageData16X14));
            }
            xmlWriter.WriteElementString(EcResources.Resources.XML_LANGUAGE_ID, LanguageId.ToString());
            xmlWriter.WriteElementString(EcResources.Resources.XML_SORTID_FIELD, SortId.ToString());
            xmlWriter.WriteElementString(EcResources.Resources.XML_HASH_FIELD, Hash);

            foreach (var group in groups) {
                group.Value.WriteXml(xmlWriter, group.Key);
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Each scalar field is replaced only when its element exists, so missing elements keep the
        /// current values (constructor defaults on a new instance). Groups are matched by their
        /// name attribute; unnamed or unknown groups are skipped and no new groups are ever
        /// created.
        /// </summary>
        internal void ReadXml(XPathNavigator navigator) {
            if (Logger.InternalError.AssertArgument((navigator != null), "navigator cannot be null in the Read method.")) {
                return;
            }

            XPathNavigator internalnavigator = navigator.SelectSingleNode(EcResources.Resources.XML_NAME_FIELD);

            if (internalnavigator != null) {
                Name = internalnavigator.Value;
            }

            internalnavigator = navigator.SelectSingleNode(EcResources.Resources.XML_DESCRIPTION_FIELD);

            if (internalnavigator != null) {
                Description = internalnavigator.Value;
            }

            internalnavigator = navigator.SelectSingleNode(EcResources.Resources.XML_IS_READONLY_FILE_FIELD);

            if (internalnavigator != null) {
                ReadOnly = EniFileWriter.ValueConvert(internalnavigator.Value);
            }

            internalnavigator = navigator.SelectSingleNode(EcResources.Resources.XML_IMAGEDATA_FIELD);
            if (internalnavigator != null) {
                ImageData16X14 = EniFileWriter.StringHexaToByteArray(internalnavigator.Value);
            }

            internalnavigator = navigator.SelectSingleNode(EcResources.Resources.XML_LANGUAGE_ID);

            if (internalnavigator != null) {
                // A result of int.MaxValue is treated as a failed parse, so LanguageId keeps its
                // previous value.
                var result = EniFileWriter.ParseEnum(internalnavigator.Value, null, null);
                if (result != int.MaxValue) {
                    LanguageId = result;
                }
            }

            internalnavigator = navigator.SelectSingleNode(EcResources.Resources.XML_SORTID_FIELD);
            if (internalnavigator != null) {
                var result = EniFileWriter.ParseEnum(internalnavigator.Value, null, null);
                if (result != int.MaxValue) {
                    SortId = result;
                }
            }

            internalnavigator = navigator.SelectSingleNode(EcResources.Resources.XML_HASH_FIELD);
            if (internalnavigator != null) {
                Hash = internalnavigator.Value;
            }

            // The path is evaluated relative to the EMI element passed in, so only its direct
            // group children are visited.
            var nodeiterator = navigator.Select(EcResources.Resources.XML_GROUP_NAME);

            while (nodeiterator.MoveNext()) {
                var name = nodeiterator.Current.GetAttribute(EcResources.Resources.XML_NAME_FIELD, String.Empty);

                if (string.IsNullOrEmpty(name)) {
                    continue;
                }

                if (groups.ContainsKey(name)) {
                    groups[name].ReadXml(nodeiterator.Current);
                }
            }
        }

        /// <summary>
        /// The name is passed to the data IO layer to open the stream. Any exception is logged, and
        /// the instance keeps whatever was read before the failure.
        /// </summary>
        public void Load(string emiName) {
            try {
                var fileStream = EngineSession.GetDataIo().GetReadEmiStream(emiName);

                Load(fileStream);

                EngineSession.GetDataIo().ReleaseStream(fileStream);
            }
            catch (Exception e) {
                Logger.LogManager.GlobalLogger.LogException(EcResources.Resources.EMI_LOAD_ERROR + emiName + ".", e);
            }
        }

        /// <summary>
        /// DTD processing is ignored and no XmlResolver is set, so the reader neither processes a
        /// DTD nor fetches external resources.
        /// </summary>
        public void Load(Stream stream) {
            if (Logger.InternalError.AssertArgument(stream != null, EcResources.Resources.RK_CORE_ECINVALIDPARAM)) {
                return;
            }

            var readerSettings = new XmlReaderSettings {DtdProcessing = DtdProcessing.Ignore, XmlResolver = null};
            using (var reader = XmlReader.Create(stream, readerSettings)) {
                var doc = new XPathDocument(reader);
                var nav = doc.CreateNavigator();

                // If the root EMI element is absent, SelectSingleNode returns null. ReadXml then
                // returns after its assert and leaves the instance unchanged.
                ReadXml(nav.SelectSingleNode(EcResources.Resources.XML_EMI_NAME));
            }
        }

        /// <summary>
        /// Makes a deep copy by saving into memory and loading into a fresh EcEmi, so groups and
        /// properties are not shared. FileName is not serialized, so it stays null on the copy. The
        /// copy's Hash is cleared, and VerifyEmi treats an empty hash as passing. A failing Load is
        /// logged and null is returned, but an exception from Save reaches the caller.
        /// </summary>
        public EcEmi Clone() {
            var emi = new EcEmi();
            using (var m = new MemoryStream()) {
                Save(m);
                m.Position = 0;
                try {
                    emi.Load(m);
                    emi.Hash = String.Empty;
                    return emi;
                } catch (Exception e) {
                    Logger.LogManager.GlobalLogger.LogException("EcEmi.Clone ", e);
                }
            }

            return null;
        }
    }
}
