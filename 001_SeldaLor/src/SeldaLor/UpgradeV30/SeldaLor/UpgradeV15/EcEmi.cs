using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Diagnostics.CodeAnalysis;
using EcEniEngine;
using EcResources;
using EcResources.Logger;
using Topology;

namespace SeldaLor.UpgradeV30.SeldaLor.UpgradeV15
{
    #region EcEmi
    /// <summary>
    /// Represents the Environment Module Interface (EMI) between the ENI engine and anything else (i.e. SCE), that modifies ENI settings.
    /// </summary>
    /// <remarks>
    /// The encoded environment module interface of this class holds all variables groups that are used to configure the ENI engine.
    /// This class provides Load() and Save() functions to dump and restore all its settings.
    /// </remarks>
    public class EcEmi
    {
        #region constants
        // it is important to normalize all strings which are supposed to have the same value.
        public const string MasterGrpName = "Master";
        public const string LocalSystemGrpName = "LocalSystem";
        public const string RemoteSystemGrpName = "RemoteSystem";
        public const string DcGrpName = "DC";
        public const string FeaturesGrpName = "Features";
        public const string ParamsGrpName = "Params";
        #endregion constants

        #region fields
        /// <summary>
        /// Image data for class representation.
        /// </summary>
        private byte[] m_imageData16X14;

        /// <summary>
        /// Name.
        /// </summary>
        private string m_name;

        /// <summary>
        /// FileName.
        /// </summary>
        private string m_fileName;

        /// <summary>
        /// Description.
        /// </summary>
        private string m_description;

        /// <summary>
        /// ReadOnly EMI
        /// </summary>
        private bool m_readOnly;

        /// <summary>
        /// Language Id.
        /// </summary>
        private int m_languageId;

        /// <summary>
        /// Sort Id.
        /// </summary>
        private int m_sortId;

        /// <summary>
        /// Hash SHA1 of EMI data.
        /// </summary>
        private string m_hash;

        /// <summary>
        /// Collection of variable groups.
        /// </summary>
        private Dictionary<string, EcEmiGroup> m_groups;
        #endregion fields

        #region properties
        /// <summary>
        /// Gets/sets the image data for class representation
        /// </summary>
        /// <remarks>
        /// The class representation is used in the windows tree view control
        /// </remarks>
        public byte[] ImageData16X14
        {
            set { this.m_imageData16X14 = value; }
            get { return this.m_imageData16X14; }
        }
        
        /// <summary>
        /// Gets/sets Name.
        /// </summary>
        public string Name
        {
            set { this.m_name = value; }
            get { return this.m_name; }
        }

        /// <summary>
        /// Gets/sets FileName.
        /// </summary>
        public string FileName
        {
            set { this.m_fileName = value; }
            get { return this.m_fileName; }
        }

        /// <summary>
        /// Gets or sets whether this EMI is an ReadOnly/EMI
        /// </summary>
        public bool ReadOnly
        {
            get { return m_readOnly; }
            set { m_readOnly = value; }
        }

        /// <summary>
        /// Gets/sets Description.
        /// </summary>
        public string Description
        {
            set { this.m_description = value; }
            get { return this.m_description; }
        }

        /// <summary>
        /// Gets/sets languageId in EMI.
        /// </summary>
        public int LanguageId
        {
            get { return this.m_languageId; }
            set { this.m_languageId = value; }
        }

        /// <summary>
        /// Gets or sets SortId in EMI.
        /// </summary>
        public int SortId
        {
            get { return this.m_sortId; }
            set { this.m_sortId = value; }
        }

        /// <summary>
        /// Gets/sets Hash of EMI data.
        /// </summary>
        public string Hash
        {
            get { return this.m_hash; }
            set { this.m_hash = value; }
        }

        /// <summary>
        /// Gets the collection of variable groups.
        /// </summary>
        internal Dictionary<string, EcEmiGroup> GetGroups()
        {
            return m_groups;
        }

        /// <summary>
        /// Gets the specific group variables used for the ENI engine master.
        /// </summary>
        public EcEmiGroup MasterGrp { get { return GetGroup(MasterGrpName); } }

        /// <summary>
        /// Gets the specific group variables used for the ENI engine settings for this device.
        /// </summary>
        public EcEmiGroup LocalSystemGrp { get { return GetGroup(LocalSystemGrpName); } }

        /// <summary>
        /// Gets the specific group variables used for the ENI engine settings for a remote device.
        /// </summary>
        public EcEmiGroup RemoteSystemGrp { get { return GetGroup(RemoteSystemGrpName); } }

        /// <summary>
        /// Gets the specific group variables used for the device certificate settings; Tightly linking 
        /// with the device certifcate input page.
        /// </summary>
        public EcEmiGroup DcGrp { get { return GetGroup(DcGrpName); } }

        /// <summary>
        /// Gets the specific group variables used for the ENI engine features.
        /// </summary>
        public EcEmiGroup FeaturesGrp { get { return GetGroup(FeaturesGrpName); } }

        /// <summary>
        /// Gets the specific group variables used for the ENI engine parameters.
        /// </summary>
        public EcEmiGroup ParamsGrp { get { return GetGroup(ParamsGrpName); } }
        #endregion properties

        /// <summary>
        /// Initializes a new instance of the EcEmi class.
        /// </summary>
        public EcEmi()
        {
            m_groups = new Dictionary<string, EcEmiGroup>();
            ImageData16X14 = null;
            Name = CmStringResources.DefaultEmiName;
            Description = CmStringResources.DefaultEmiDescription;
            ReadOnly = false;
            Hash = string.Empty;

            // Defaults must be built in the constructor because ReadXml only updates groups that
            // already exist.
            setupDefaultValues();
        }

        /// <summary>
        /// Builds the hash of the given EMI.
        /// </summary>
        /// <returns></returns>
        public static string BuildHash(EcEmi emi)
        {
            if (InternalError.AssertArgument(emi != null, "emi is null"))
            {
                return null;
            }

            // BuildHash writes the whole EMI and hashes the bytes, so the result covers every
            // group and property; two EMIs with the same settings give the same hash only while
            // groups and properties are written in the same order.
            using (MemoryStream stream = new MemoryStream())
            {
                // temporary clear Hash and ImageData16X14
                string hash = emi.Hash;
                // Hash and image are blanked before writing so that the stored hash never feeds
                // into its own computation and a changed icon does not change the fingerprint.
                emi.Hash = string.Empty;
                byte[] imageData = emi.ImageData16X14;
                emi.ImageData16X14 = null;

                // write EMI without removed hash and ImageData16X14 to stream
                emi.WriteToStream(stream);

                // reinsert hash and ImageData16X14
                emi.ImageData16X14 = imageData;
                emi.Hash = hash;

                // The hash is taken over the compressed bytes, so the fingerprint also depends on
                // the output of EniFileWriter.Compress, not only on the XML text.
                return ValueConverter.ToHexString(EcHash.Compute(stream.ToArray()));
            }
        }

        /// <summary>
        /// Functions returns a group of variables.
        /// </summary>
        /// <param name="grpName">Group name to select</param>
        /// <returns></returns>
        private EcEmiGroup GetGroup(string grpName)
        {
            if (InternalError.AssertArgument(!string.IsNullOrEmpty(grpName), "group name is null or empty"))
            {
                return null;
            }

            // Returns null when the group is missing; the typed group properties therefore return
            // null rather than throwing.
            if (InternalError.AssertArgument(m_groups.ContainsKey(grpName), "group not found"))
            {
                return null;
            }

            return m_groups[grpName];
        }

        /// <summary>
        /// Set all default values for EMI.
        /// </summary>
        private void setupDefaultValues()
        {
            #region EmiMaster
            EcEmiGroup grp = new EcEmiGroup { Visible = true };
            grp.AddProperty("ecPrePackage", new EcEmiProperty() { Visible = true });
            grp.AddProperty("ecProductNumber", new EcEmiProperty() { Visible = true, Value = "0xCAFE" });
            grp.AddProperty("ecProtocolVersion", new EcEmiProperty() { Value = "0xFF" });
            grp.AddProperty("ecUpperLayerControlLimit", new EcEmiProperty() {DataType = EcEmiProperty.EDataType.EUint32, Visible = true, Value = "0"});
            grp.AddProperty("ecPortPriorityLevels", new EcEmiProperty() { DataType = EcEmiProperty.EDataType.EUint32, Value = "1" });
            grp.AddProperty("ecPortStatisticsIntervall", new EcEmiProperty() { DataType = EcEmiProperty.EDataType.EUint32, Value = "4" });
            grp.AddProperty("ecUseEi", new EcEmiProperty() { DataType = EcEmiProperty.EDataType.EBoolean, Value = Boolean.TrueString });
            grp.AddProperty("ecUseEiForPortStatistics", new EcEmiProperty() { DataType = EcEmiProperty.EDataType.EBoolean, Value = Boolean.FalseString });
            grp.AddProperty("ecIncludeEiInRedPackets", new EcEmiProperty() { DataType = EcEmiProperty.EDataType.EBoolean, Value = Boolean.TrueString });
            grp.AddProperty("ecUsePpmSync", new EcEmiProperty() { DataType = EcEmiProperty.EDataType.EBoolean, Value = Boolean.FalseString });
            grp.AddProperty("ecPpmPhaseError", new EcEmiProperty() { DataType = EcEmiProperty.EDataType.EUint32, Value = "0" });
            grp.AddProperty("ecUseRedBoxOperatingMode", new EcEmiProperty() { DataType = EcEmiProperty.EDataType.EUint32, Value = "0" });
            grp.AddProperty("ecRedBoxInterExPorts", new EcEmiProperty() { DataType = EcEmiProperty.EDataType.EUint32, Value = "0" });

            this.AddGroup(MasterGrpName, grp);
            #endregion EmiMaster

            #region EmiFeatures
            grp = new EcEmiGroup { Visible = false };
            grp.AddProperty("ecUseDetailedTopology", new EcEmiProperty() { DataType = EcEmiProperty.EDataType.EBoolean, Visible = true, Value = Boolean.TrueString });
            grp.AddProperty("ecUseLldpPortNumber", new EcEmiProperty() { DataType = EcEmiProperty.EDataType.EBoolean, Visible = true, Value = Boolean.TrueString });
            grp.AddProperty("ecLldpRpEnable", new EcEmiProperty() { DataType = EcEmiProperty.EDataType.EBoolean, Visible = false, Value = Boolean.FalseString });
            grp.AddProperty("ecUseAlarmSupervision", new EcEmiProperty() { Visible = true, DataType = EcEmiProperty.EDataType.EBoolean, Value = Boolean.FalseString });
            grp.AddProperty("ecLldp_ReadWriteAccess", new EcEmiProperty() { DataType = EcEmiProperty.EDataType.EBoolean, Value = Boolean.FalseString });
            grp.AddProperty("ecUseManagementInterface", new EcEmiProperty() { DataType = EcEmiProperty.EDataType.EBoolean, Value = Boolean.TrueString });
            grp.AddProperty("ecLldp_TestMode", new EcEmiProperty() { DataType = EcEmiProperty.EDataType.EBoolean, Value = Boolean.FalseString });

            this.AddGroup(FeaturesGrpName, grp);
            #endregion EmiFeatures

            #region EmiLocalSystem
            grp = new EcEmiGroup { Visible = true };
            grp.AddProperty("ecProdTypeNo", new EcEmiProperty() { DataType = EcEmiProperty.EDataType.EUint32, Visible = true });
            this.AddGroup(LocalSystemGrpName, grp);
            #endregion EmiLocalSystem

            #region EmiRemoteSystem
            grp = new EcEmiGroup { Visible = true };
            grp.AddProperty("ecPortNumber", new EcEmiProperty { Visible = true, Value = "" });
            grp.AddProperty("ecPortNumberLLDP", new EcEmiProperty() { DataType = EcEmiProperty.EDataType.EUint32, Visible = true, Value = "0" });
            grp.AddProperty("ecPortState", new EcEmiProperty() { DataType = EcEmiProperty.EDataType.EUint32, Visible = true, Value = "0" });
            this.AddGroup(RemoteSystemGrpName, grp);
            #endregion EmiRemoteSystem

            #region DCGroup
            grp = new EcEmiGroup { Visible = true };

            grp.AddProperty("ecUseDeviceCertificates", new EcEmiProperty {DataType = EcEmiProperty.EDataType.EUint32, Visible = true});
            grp.AddProperty("ecDeviceCertificatePath", new EcEmiProperty {DataType = EcEmiProperty.EDataType.EBoolean, Visible = true});
            grp.AddProperty("ecDeviceCertificateCaPath", new EcEmiProperty { DataType = EcEmiProperty.EDataType.EBoolean, Visible = true });
            grp.AddProperty("ecIedKeyStorageType", new EcEmiProperty { DataType = EcEmiProperty.EDataType.EBoolean, Value = Boolean.TrueString });

            this.AddGroup(DcGrpName, grp);
            #endregion

            #region EmiParam
            grp = new EcEmiGroup { Visible = true };
            this.AddGroup(ParamsGrpName, grp);
            #endregion EmiParam
        }

        /// <summary>
        /// Internal functions adds a new group with the specified name to the EMI.
        /// </summary>
        /// <param name="grpName">Name of the group to add.</param>
        /// <param name="grp">Group instance to add.</param>
        internal void AddGroup(string grpName, EcEmiGroup grp)
        {
            if (InternalError.AssertArgument((grp != null) && (grpName != null), "group or group name is null"))
            {
                return;
            }

            grp.Name = grpName;
            // Dictionary.Add throws on a duplicate name, so each group name can be added only
            // once; setupDefaultValues relies on the six names being distinct.
            m_groups.Add(grp.Name, grp);
        }

        /// <summary>
        /// Exports EMI to internal EMI stream.
        /// </summary>
        public void Save()
        {
            try
            {
                // Errors while creating or writing the stream are logged and swallowed, so a
                // failed Save leaves no sign to the caller.
                using (Stream s = DeviceSource.DataIo.CreateEmi(Name))
                {
                    WriteToStream(s);
                }
            }
            catch (Exception e)
            {
                LogManager.GlobalLogger.LogException(CmStringResources.CannotSaveEmi + Description + CmStringResources.ExceptionDescription, e);
            }
        }

        /// <summary>
        /// Exports EMI as an encoded stream (a standalone file).
        /// </summary>
        /// <param name="fileName">Filename.</param>
        public void Export(string fileName)
        {
            if (InternalError.AssertArgument(!string.IsNullOrEmpty(fileName), null))
            {
                return;
            }

            try
            {
                // FileMode.Create truncates an existing file, so a failure during writing can
                // leave a partial file behind.
                using (Stream fs = File.Open(fileName, FileMode.Create, FileAccess.Write))
                {
                    WriteToStream(fs);
                }
            }
            catch (Exception e)
            {
                LogManager.GlobalLogger.LogException(CmStringResources.CannotExportEmi + Description + CmStringResources.ExceptionDescription, e);
            }
        }

        /// <summary>
        /// Exports EMI as a stream.
        /// </summary>
        /// <param name="s">Output stream.</param>
        internal void WriteToStream(Stream s)
        {
            // The XML is built in memory first because compression needs the complete document;
            // Position is reset so Compress reads it from the start.
            MemoryStream ms = new MemoryStream();
            using (XmlWriter writer = XmlWriter.Create(ms, new XmlWriterSettings() { Indent = true, IndentChars = "  " }))
            {
                writer.WriteStartDocument();
                WriteXml(writer);
                writer.WriteEndDocument();
                writer.Flush();

                // The writer is flushed before rewinding, otherwise buffered XML would be missing
                // from the compressed output.
                ms.Position = 0;
                EniFileWriter.Compress(ms, s);
            }
        }

        /// <summary>
        /// Exports EMI to xml file.
        /// </summary>
        /// <param name="writer">XmlDocument</param>
        internal void WriteXml(XmlWriter writer)
        {
            if (InternalError.AssertArgument(writer != null, null))
            {
                return;
            }

            // Save EMI members to encoded xml file
            writer.WriteStartElement(CmStringResources.XmlTEmi);
            writer.WriteAttributeString(CmStringResources.XmlTxVersion, CmStringResources.XmlValue4);

            writer.WriteElementString(CmStringResources.XmlTName, Name);
            writer.WriteElementString(CmStringResources.XmlTDescription, Description);
            writer.WriteElementString(CmStringResources.XmlTEmiReadOnly, ReadOnly.ToString());
            // The image element is written only when data is present; on load a missing element
            // leaves the current image unchanged.
            if (ImageData16X14 != null)
            {
                writer.WriteElementString(CmStringResources.XmlTImageData16x14, EniFileWriter.DataToHex(ImageData16X14));
            }
            
            writer.WriteElementString(CmStringResources.XmlTLanguageId, LanguageId.ToString());
            writer.WriteElementString(CmStringResources.XmlTSortId, SortId.ToString());
            writer.WriteElementString(CmStringResources.XmlTHash, Hash);

            // Save all data of released EMI to encoded xml file
            foreach (KeyValuePair<string, EcEmiGroup> pair in m_groups)
            {
                // Groups are written in dictionary order; BuildHash depends on this order staying
                // the same between runs.
                pair.Value.WriteXml(writer, pair.Key);
            }

            // EMI end
            writer.WriteEndElement();
        }

        /// <summary>
        /// Imports EMI to internal EMI stream.
        /// </summary>
        /// <param name="navigator">XML navigator</param>
        internal void ReadXml(XPathNavigator navigator)
        {
            if (InternalError.AssertArgument(navigator != null, "EMI navigator is null"))
            {
                return;
            }

            // EMI default settings:
            XPathNavigator navigatorTemp = navigator.SelectSingleNode(CmStringResources.XmlTName);
            if (navigatorTemp != null)
            {
                Name = navigatorTemp.Value;
            }

            navigatorTemp = navigator.SelectSingleNode(CmStringResources.XmlTDescription);
            if (navigatorTemp != null)
            {
                Description = navigatorTemp.Value;
            }

            navigatorTemp = navigator.SelectSingleNode(CmStringResources.XmlTEmiReadOnly);
            if (navigatorTemp != null)
            {
                ReadOnly = EniFileWriter.ParseBool(navigatorTemp.Value);
            }

            navigatorTemp = navigator.SelectSingleNode(CmStringResources.XmlTImageData16x14);
            if (navigatorTemp != null)
            {
                ImageData16X14 = EniFileWriter.HexToData(navigatorTemp.Value);
            }

            navigatorTemp = navigator.SelectSingleNode(CmStringResources.XmlTLanguageId);
            if (navigatorTemp != null)
            {
                int id = EniFileWriter.ParseInt(navigatorTemp.Value, null, null);
                // Int32.MaxValue is treated as a parse failure, so a stored value of exactly
                // Int32.MaxValue is also ignored and the current id is kept.
                if (id != Int32.MaxValue)
                {
                    LanguageId = id;
                }
            }

            navigatorTemp = navigator.SelectSingleNode(CmStringResources.XmlTSortId);
            if (navigatorTemp != null)
            {
                int id = EniFileWriter.ParseInt(navigatorTemp.Value, null, null);
                if (id != Int32.MaxValue)
                {
                    SortId = id;
                }
            }

            navigatorTemp = navigator.SelectSingleNode(CmStringResources.XmlTHash);
            if (navigatorTemp != null)
            {
                Hash = navigatorTemp.Value;
            }

            // enumerate all EMI variable groups
            XPathNodeIterator tmp = navigator.Select(CmStringResources.XmlTGroup);
            while (tmp.MoveNext())
            {
                // get variable group name and check whether the EMI definition is valid or not.
                string grpName = tmp.Current.GetAttribute(CmStringResources.XmlTName, String.Empty);
                // Groups that are not created by setupDefaultValues are ignored, so a file can
                // never add a group; it can only update the six known ones.
                if (!String.IsNullOrEmpty(grpName) && m_groups.ContainsKey(grpName))
                {
                    m_groups[grpName].ReadXml(tmp.Current);
                }
            }
        }

        /// <summary>
        /// Imports EMI from local EMI stream.
        /// </summary>
        public void Load(string emiName)
        {
            try
            {
                // ReleaseStream is skipped when Load throws, because the release is inside the try
                // and not in a finally block.
                Stream strm = DeviceSource.DataIo.GetReadEmiStream(emiName);
                Load(strm);
                DeviceSource.DataIo.ReleaseStream(strm);
            }
            catch (Exception e)
            {
                LogManager.GlobalLogger.LogException(CmStringResources.CannotLoadEmi + emiName + CmStringResources.ExceptionDescription, e);
            }
        }

        /// <summary>
        /// Imports EMI from given stream.
        /// </summary>
        public void Load(Stream stream)
        {
            if (InternalError.AssertArgument(stream != null, "Argument ee"))
            {
                return;
            }

            // DTDs are ignored and no resolver is set, so loading never fetches external entities
            // referenced by the file.
            using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings() { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
            {
                XPathDocument doc = new XPathDocument(reader);
                // If the document has no EMI root element the navigator is null, ReadXml asserts
                // and returns, and this instance keeps its current settings.
                ReadXml(doc.CreateNavigator().SelectSingleNode(CmStringResources.XmlTEmi));
            }
        }

        /// <summary>
        /// This method is used to get a cloned instance of an EMI, 
        /// so that no side-effects of sce instance can happen when editing.
        /// </summary>
        /// <returns></returns>
        public EcEmi Clone()
        {
            // The copy is made by writing and reading back, so anything not written by WriteXml,
            // such as FileName, keeps the constructor default in the clone.
            EcEmi emi = new EcEmi();
            using (Stream strm = new MemoryStream())
            {
                WriteToStream(strm);

                try
                {
                    strm.Position = 0;
                    emi.Load(strm);
                    // The clone's hash is cleared so that it counts as unfingerprinted; callers
                    // rebuild it with BuildHash when needed.
                    emi.Hash = string.Empty;
                    return emi;
                }
                catch (Exception e)
                {
                    LogManager.GlobalLogger.LogException("ENEXCE ENI7: cannot clone EMI", e);
                }
            }

            // Null is returned only when loading the written bytes throws; an exception from
            // WriteToStream is not caught here and reaches the caller.
            return null;
        }
    }
    #endregion EcEmi

    #region EcEmiGroup
    /// <summary>
    /// Represents a group of EMI variables.
    /// </summary>
    public class EcEmiGroup
    {
        #region fields
        private string m_name;
        private bool m_visible;
        private bool m_fixed;
        private Dictionary<string, EcEmiProperty> m_properties;
        #endregion fields

        #region properties

        /// <summary>
        /// Gets/sets name of the group variable
        /// </summary>
        public string Name
        {
            set { m_name = value; }
            get { return m_name; }
        }

        /// <summary>
        /// Gets/sets whether the variable shall be visible or not
        /// </summary>
        public bool Visible
        {
            set { m_visible = value; }
            get { return m_visible; }
        }

        /// <summary>
        /// Gets/sets whether the variable shall be not editable by the user
        /// </summary>
        public bool Fixed
        {
            set { m_fixed = value; }
            get { return m_fixed; }
        }

        /// <summary>
        /// Gets/sets the collection of properties which are part of this group
        /// </summary>
        public Dictionary<string, EcEmiProperty> Properties
        {
            get { return m_properties; }
            private set { m_properties = value; }
        }

        /// <summary>
        /// Gets value of a dedicated EMI property.
        /// </summary>
        public EcEmiProperty this[string propertyName]
        {
            get
            {
                try
                {
                    // A missing name throws KeyNotFoundException, which is caught and logged; the
                    // caller then gets null instead of an exception.
                    return Properties[propertyName];
                }
                catch (Exception)
                {
                    LogManager.GlobalLogger.LogWarn(string.Format(CmStringResources.ErrorMessageEmiPropertyNotFound, propertyName));
                }

                return null;
            }
        }
        #endregion properties

        /// <summary>
        /// Initializes a new instance of the EcEmiGroup class.
        /// </summary>
        public EcEmiGroup()
        {
            Properties = new Dictionary<string, EcEmiProperty>();
        }

        /// <summary>
        /// This method is used to get a cloned instance of an emi group, so that no side-effects can happen when editing this instance
        /// </summary>
        /// <returns></returns>
        internal EcEmiGroup DeepCopy()
        {
            // MemberwiseClone copies Name, Visible and Fixed; the property dictionary is then
            // replaced so that the copy does not share it with the original.
            EcEmiGroup grp = (EcEmiGroup)MemberwiseClone();
            grp.Properties = new Dictionary<string, EcEmiProperty>();
            foreach (KeyValuePair<string, EcEmiProperty> pair in Properties)
            {
                // Each property is copied with MemberwiseClone; all its fields are strings, bools
                // or an enum, so edits to the copy do not reach the original.
                grp.Properties.Add(pair.Key, pair.Value.ShallowCopy());
            }

            return grp;
        }

        /// <summary>
        /// Adds a variable to the group
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="property"></param>
        public void AddProperty(string propertyName, EcEmiProperty property)
        {
            if (InternalError.AssertArgument((property != null) && (propertyName != null), "property or property name is null"))
            {
                return;
            }

            property.Name = propertyName;
            // Adding a name that already exists throws from Dictionary.Add; the name is also
            // stored on the property so it matches the key.
            Properties.Add(property.Name, property);
        }

        /// <summary>
        /// Stores all branches from current group object to xml file
        /// </summary>
        internal void WriteXml(XmlWriter writer, string name)
        {
            if (InternalError.AssertArgument(writer != null, "writer is null"))
            {
                return;
            }

            // Set current group object
            writer.WriteStartElement(CmStringResources.XmlTGroup);
            writer.WriteAttributeString(CmStringResources.XmlTName, name);
            EniFileWriter.WriteAttribute(writer, CmStringResources.XmlGVisible, new bool?(m_visible));
            EniFileWriter.WriteAttribute(writer, CmStringResources.XmlGFixed, new bool?(m_fixed));

            // Set all variable objects for current group object
            foreach (KeyValuePair<string, EcEmiProperty> pair in Properties)
            {
                pair.Value.WriteXml(writer, pair.Key);
            }

            // Close current group object
            writer.WriteEndElement();
        }

        /// <summary>
        /// Fills all variable objects for current group object with xml data
        /// </summary>
        internal void ReadXml(XPathNavigator navigator)
        {
            if (InternalError.AssertArgument(navigator != null, "group navigator is null"))
            {
                return;
            }

            string value = navigator.GetAttribute(CmStringResources.XmlGVisible, String.Empty);
            // A missing attribute is passed on as an empty string, so the result for absent
            // Visible or Fixed depends on how ParseBool treats empty input.
            Visible = EniFileWriter.ParseBool(value);

            value = navigator.GetAttribute(CmStringResources.XmlGFixed, String.Empty);
            Fixed = EniFileWriter.ParseBool(value);

            // Fill all variable objects for current group object with xml data
            XPathNodeIterator tmp = navigator.Select(CmStringResources.XmlTProperty);
            while (tmp.MoveNext())
            {
                string propertyName = tmp.Current.GetAttribute(CmStringResources.XmlTName, String.Empty);
                if (!string.IsNullOrEmpty(propertyName))
                {
                    if (!Properties.ContainsKey(propertyName))
                    {
                        // If xml file contains variables which are not contained in EMI settings try to insert (ParamsGroup only)
                        if (!Name.Equals(EcEmi.ParamsGrpName))
                        {
                            // Only the Params group accepts property names it does not already
                            // know; in every other group an unknown entry in the file is dropped.
                            continue;
                        }
                        
                        // Create unknown(!) variable to store unknown parameter settings
                        Properties.Add(propertyName, new EcEmiProperty());
                    }

                    // Set values of unknown or specific variable
                    Properties[propertyName].ReadXml(tmp.Current, propertyName);
                }
            }
        }
    }
    #endregion EcEmiGroup

    #region EcEmiProperty
    /// <summary>
    /// Represents a EMI variable.
    /// </summary>
    public class EcEmiProperty
    {
        #region enums
        public enum EObject { EMin, EMax, EValue }

        /// <summary>
        /// The numeric order of these members is shared with the GUI, so members must not be
        /// reordered or inserted.
        /// </summary>
        public enum EDataType
        {
            // !!! Warning: This enum must always correlate with GUI !!!
            EString,    // String    Data type
            EBoolean,   // Boolean   Data type
            EUint32     // Uint32    Data type
        }
        #endregion enums

        #region fields
        private string m_description;
        private string m_name;
        private bool m_visible;
        private bool m_fixed;
        private bool m_default;
        private string m_min;
        private string m_max;
        private string m_value;
        private EDataType m_dataType;
        #endregion fields

        #region properties
        public string Description
        {
            get { return this.m_description; }
            set { this.m_description = value; }
        }

        public string Name
        {
            get { return this.m_name; }
            set { this.m_name = value; }
        }

        public bool Visible
        {
            get { return this.m_visible; }
            set { this.m_visible = value; }
        }

        public bool Fixed
        {
            get { return this.m_fixed; }
            set { this.m_fixed = value; }
        }

        public bool Default
        {
            get { return this.m_default; }
            set { this.m_default = value; }
        }

        public string Min
        {
            get { return this.m_min; }
            set { this.m_min = value; }
        }

        public string Max
        {
            get { return this.m_max; }
            set { this.m_max = value; }
        }

        public string Value
        {
            get { return this.m_value; }
            set { this.m_value = value; }
        }

        public EDataType DataType
        {
            get { return m_dataType; }
            set { m_dataType = value; }
        }
        #endregion properties

        /// <summary>
        /// Initializes a new instance of the EcEmiProperty class.
        /// </summary>
        public EcEmiProperty()
        {
            Min = String.Empty;
            Max = String.Empty;
            Value = String.Empty;
            Name = String.Empty;
            Description = String.Empty;
        }

        /// <summary>
        /// This method is used to get a cloned instance of an emi property, so that no side-effects can happen when editing this instance
        /// </summary>
        /// <returns></returns>
        internal EcEmiProperty ShallowCopy()
        {
            return (EcEmiProperty)this.MemberwiseClone();
        }

        /// <summary>
        /// Gets value, min or max as string.
        /// </summary>
        private string GetValueString(EcEmiProperty.EObject obj)
        {
            // An enum value outside the three cases yields an empty string.
            string result = String.Empty;
            switch (obj)
            {
                case EObject.EValue:
                    result = Value;
                    break;
                case EObject.EMin:
                    result = Min;
                    break;
                case EObject.EMax:
                    result = Max;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Gets current emi property as boolean.
        /// </summary>
        public bool GetAsBoolean(EObject obj)
        {
            string strValue = GetValueString(obj);
            bool boolValue;
            if (Boolean.TryParse(strValue, out boolValue))
            {
                return boolValue;
            }

            // When the text is not True or False, only the two alias tokens count as true; every
            // other string, including empty, reads as false.
            return strValue.Equals(AliasTokenResources.ValueTrue) || strValue.Equals(AliasTokenResources.ValueOne);
        }

        /// <summary>
        /// Gets current emi property as uint.
        /// </summary>
        public uint GetAsUint32(EObject obj)
        {
            // Boolean properties map to 0 or 1 so that numeric callers can read them like flags.
            if (DataType == EDataType.EBoolean)
            {
                return GetAsBoolean(obj) == false ? 0u : 1u;
            }

            uint result;
            // Text that does not parse as a uint, such as an empty value or a hex string like
            // "0xFF", reads as 0.
            return UInt32.TryParse(GetValueString(obj), out result) ? result : 0u;
        }

        /// <summary>
        /// Gets value of selected emi as real(!) data type.
        /// </summary>
        public object Get(EObject obj)
        {
            switch (DataType)
            {
                case EDataType.EBoolean: return GetAsBoolean(obj);
                case EDataType.EUint32:  return GetAsUint32(obj);
                default:                 return GetValueString(obj);
            }
        }

        /// <summary>
        /// Stores all branches from current variable object to xml file
        /// </summary>
        internal void WriteXml(XmlWriter writer, string name)
        {
            if (InternalError.AssertArgument(writer != null, "writer is null"))
            {
                return;
            }

            // begin of element
            writer.WriteStartElement(CmStringResources.XmlTProperty);
            writer.WriteAttributeString(CmStringResources.XmlTName, name);
            EniFileWriter.WriteAttribute(writer, CmStringResources.XmlGVisible, new bool?(Visible));
            EniFileWriter.WriteAttribute(writer, CmStringResources.XmlGFixed, new bool?(Fixed));
            EniFileWriter.WriteAttribute(writer, CmStringResources.XmlGDefaultValue, new bool?(Default));

            // set members if not empty
            if (!String.IsNullOrEmpty(Description)) writer.WriteElementString(CmStringResources.XmlTDescription, Description);
            if (!String.IsNullOrEmpty(Min)) writer.WriteElementString(CmStringResources.XmlTMinimum, Min);
            if (!String.IsNullOrEmpty(Max)) writer.WriteElementString(CmStringResources.XmlTMaximum, Max);
            // A property marked Default writes no Value element, so after loading it keeps
            // whatever value its constructor or setupDefaultValues gave it.
            if (!Default && !String.IsNullOrEmpty(Value))
            {
                writer.WriteStartElement(CmStringResources.XmlTValue);
                writer.WriteAttributeString(CmStringResources.XmlTxType, EcEmiManagerHelper.GetName(DataType));
                writer.WriteValue(Value);
                writer.WriteEndElement();
            }

            // end of element
            writer.WriteEndElement();
        }

        /// <summary>
        /// Fills current variable object with xml data
        /// </summary>
        internal void ReadXml(XPathNavigator navigator, string name)
        {
            if (InternalError.AssertArgument(navigator != null, "property navigator is null"))
            {
                return;
            }

            Name = name;
            
            // visibility bool
            string value = navigator.GetAttribute(CmStringResources.XmlGVisible, String.Empty);
            Visible = EniFileWriter.ParseBool(value);
            
            // fixed bool
            value = navigator.GetAttribute(CmStringResources.XmlGFixed, String.Empty);
            Fixed = EniFileWriter.ParseBool(value);
            
            // default bool
            value = navigator.GetAttribute(CmStringResources.XmlGDefaultValue, String.Empty);
            Default = EniFileWriter.ParseBool(value);
            
            // set description, min and max strings
            XPathNavigator navigatorTemp = navigator.SelectSingleNode(CmStringResources.XmlTDescription);
            if (navigatorTemp != null)
            {
                Description = navigatorTemp.Value;
            }

            navigatorTemp = navigator.SelectSingleNode(CmStringResources.XmlTMinimum);
            if (navigatorTemp != null)
            {
                Min = navigatorTemp.Value;
            }

            navigatorTemp = navigator.SelectSingleNode(CmStringResources.XmlTMaximum);
            if (navigatorTemp != null)
            {
                Max = navigatorTemp.Value;
            }

            // set value with datatype, if type exist
            navigatorTemp = navigator.SelectSingleNode(CmStringResources.XmlTValue);
            if (navigatorTemp != null)
            {
                // set new data type ...
                value = navigatorTemp.GetAttribute(CmStringResources.XmlTxType, String.Empty);
                if (!String.IsNullOrEmpty(value))
                {
                    // The type attribute overrides the data type set in code; an unrecognised
                    // token turns the property into EString rather than keeping the old type.
                    DataType = EcEmiManagerHelper.Parse(DataType, value);
                }

                // ... and save value
                Value = navigatorTemp.Value;
            }
        }
    }
    #endregion EcEmiProperty

    #region EcEmiManagerHelper (extension methods)
    public static class EcEmiManagerHelper
    {
        /// <summary>
        /// Every data type other than EBoolean and EUint32 is written with the string token, which
        /// Parse reads back as EString.
        /// </summary>
        public static string GetName(this EcEmiProperty.EDataType input)
        {
            switch (input)
            {
                case EcEmiProperty.EDataType.EBoolean: return AliasTokenResources.TokenBoolean;
                case EcEmiProperty.EDataType.EUint32:  return AliasTokenResources.TokenUint32;
                default:                               return AliasTokenResources.TokenString;
            }
        }

        /// <summary>
        /// The input value is not used; the result depends only on the token text, and any unknown
        /// token gives EString.
        /// </summary>
        public static EcEmiProperty.EDataType Parse(this EcEmiProperty.EDataType input, string value)
        {
            if      (value == AliasTokenResources.TokenBoolean) return EcEmiProperty.EDataType.EBoolean;
            else if (value == AliasTokenResources.TokenUint32)  return EcEmiProperty.EDataType.EUint32;
            else                                                return EcEmiProperty.EDataType.EString;
        }
    }
    #endregion EcEmiManagerHelper (extension methods)
}
