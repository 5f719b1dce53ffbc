using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using Topology;

namespace SeldaLor.UpgradeV30.SeldaLor.UpgradeV15
{
    /// <summary>
    /// The configuration of a project saved in a format below 15: its devices, each stored with
    /// its master unit, its change log and the configurations its copied slaves came from.
    /// </summary>
    public class EcConfiguration
    {
        private readonly DeviceSource deviceSource;

        /// <summary>Returns or sets the list of devices within the configuration</summary>
        public List<EcDevice> Devices { get; set; }

        /// <summary>Returns the configuration file header data (version, creator, ...)</summary>
        public Metadata ConfigInfo { get; private set; }

        /// <summary>Returns whether the configuration is in loading state</summary>
        public bool Loading { get; private set; }

        private EcConfiguration(DeviceSource deviceSource)
        {
            this.deviceSource = deviceSource;
            this.Devices = new List<EcDevice>();
        }

        internal static EcConfiguration Create(DeviceSource deviceSource)
        {
            return new EcConfiguration(deviceSource);
        }

        /// <summary>Creates a new device on the device source of this configuration</summary>
        public EcDevice CreateDevice(EcEmi emi)
        {
            return EcDevice.CreateDevice(this.deviceSource, emi);
        }

        /// <summary>Adds a device to the configuration and updates its dependencies</summary>
        public bool AddDevice(EcDevice device)
        {
            if (EcResources.Logger.InternalError.Assert(device != null, AppStrings.ResourceStrings.j()))
            {
                return false;
            }

            this.Devices.Add(device);
            device.UpdateDependencies(false);
            return true;
        }

        /// <summary>Updates the dependencies of the given devices</summary>
        public void UpdateDeviceDependencies(List<EcDevice> devices, bool force)
        {
            foreach (EcDevice device in devices)
            {
                device.UpdateDependencies(force);
            }
        }

        #region Read-only configurations of stored slaves

        /// <summary>Cleanup all configurations loaded as read-only for GetUpgradedConfigForRead calls</summary>
        public static void CleanupEccCache()
        {
            ConfigCache.GetInstance().ClearCache();
        }

        /// <summary>Returns the upgraded form of a configuration loaded before, or null</summary>
        public static byte[] GetUpgradedConfigForRead(byte[] configFile)
        {
            return ConfigCache.GetInstance().GetUpgraded(configFile);
        }

        /// <summary>Loads the binary configuration from memory, upgrading it if required</summary>
        public static EcConfiguration LoadConfigurationForRead(byte[] configFile, bool skipAddOnError = false)
        {
            return ConfigCache.GetInstance().GetOrLoad(configFile, skipAddOnError);
        }

        #endregion

        #region Load

        /// <summary>Loads the configuration from a stream and upgrades it unless skipUpgrade is set</summary>
        public bool Load(Stream inStream, string configName, bool skipUpgrade)
        {
            bool wasUpgraded;
            return this.Load(inStream, configName, out wasUpgraded, skipUpgrade, false);
        }

        /// <summary>
        /// Loads the configuration from a stream. Files of an older version run through the
        /// upgrade steps unless skipUpgrade is set; with hideErrors the devices' engines report no
        /// errors while they are built. A stream that holds no configuration is read as an
        /// expanded ENI file.
        /// </summary>
        public bool Load(Stream inStream, string configName, out bool wasUpgraded, bool skipUpgrade, bool hideErrors)
        {
            wasUpgraded = false;
            bool compressed = HasGzipHeader(inStream);
            inStream.Position = 0L;
            this.Loading = true;
            try
            {
                byte[] data;
                using (var buffer = new MemoryStream())
                {
                    if (compressed)
                    {
                        using (var zip = new GZipStream(inStream, CompressionMode.Decompress, true))
                        {
                            zip.CopyTo(buffer);
                        }
                    }
                    else
                    {
                        inStream.CopyTo(buffer);
                    }
                    data = buffer.ToArray();
                }

                ECATConfiguration cfg = null;
                using (var stream = new MemoryStream(data))
                {
                    if (IsConfigurationDocument(stream))
                    {
                        cfg = EcTypeSerializer.Instance.SerializerFromType(typeof(ECATConfiguration)).Deserialize(stream) as ECATConfiguration;
                    }
                }

                List<EcDevice> devices;
                int version;
                if (cfg == null)
                {
                    // No configuration document: the stream is an expanded ENI file of the oldest
                    // format, whose devices are imported as they are.
                    using (var stream = new MemoryStream(data))
                    {
                        devices = DeviceCommitter.ImportDevices(this.deviceSource, stream, string.Format(AppStrings.ResourceStrings.o(), EcDefaultSettings.CfgFileVersionCurrent), false);
                    }
                    if (devices == null)
                    {
                        return false;
                    }
                    version = 0;
                    this.ConfigInfo = CreateMetadata(EcDefaultSettings.CfgFileVersionCurrent, true);
                }
                else
                {
                    version = cfg.Metadata.GetFileFormatVersion();
                    if (version > EcDefaultSettings.CfgFileVersionCurrent)
                    {
                        this.deviceSource.OnCallback(SeldaLorCode.EErrInCompatibleConfigFileVersion, new object[] { version, EcDefaultSettings.CfgFileVersionCurrent });
                        return false;
                    }
                    this.ConfigInfo = cfg.Metadata;
                    devices = new List<EcDevice>();
                    foreach (Device stored in cfg.Devices)
                    {
                        DeviceCommitter.CompressEmiCache(stored);
                        devices.Add(this.RestoreDevice(stored, hideErrors));
                    }
                }

                this.Devices = devices;
                if (version < EcDefaultSettings.CfgFileVersionCurrent && !skipUpgrade)
                {
                    wasUpgraded = true;
                    this.Upgrade();
                }

                this.UpdateDeviceDependencies(this.Devices, false);
                return true;
            }
            catch (Exception ex)
            {
                EcResources.Logger.LogManager.GlobalLogger.LogException(AppStrings.ResourceStrings.M(), ex);
            }
            finally
            {
                this.Loading = false;
            }

            return false;
        }

        /// <summary>
        /// Brings the change logs of loaded devices up to the current version: stored slave
        /// configurations, variable offsets, PDO entries, custom property names, and the replay
        /// of stored configurations, each checked against the generated ENI.
        /// </summary>
        private void Upgrade()
        {
            DeviceCommitter.ConvertCopyLinkEntries(this.Devices);
            DeviceCommitter.ApplyVariableOffsetFixes(this.Devices);
            DeviceCommitter.RepairPdoEntries(this.Devices);
            DeviceCommitter.SerializeCustomProperties(this.Devices);
            DeviceCommitter.UpgradeConfiguration(this);
            DeviceCommitter.ReindexDeviceGroups(this);
            DeviceCommitter.AnyDeviceNeedsUpdate(this);
        }

        private EcDevice RestoreDevice(Device stored, bool hideErrors)
        {
            var emi = new EcEmi();
            if (stored.EmiCache2 != null)
            {
                using (var compressed = new MemoryStream(stored.EmiCache2))
                using (var zip = new GZipStream(compressed, CompressionMode.Decompress))
                using (var plain = new MemoryStream())
                {
                    zip.CopyTo(plain);
                    plain.Position = 0L;
                    emi.Load(plain);
                }
            }

            EcDevice device = EcDevice.CreateDevice(this.deviceSource, emi);
            device.GetEniEngine().HideErrors = hideErrors;
            device.Name = stored.Name;
            foreach (StoredData entry in stored.Store)
            {
                device.GetConfigurationStore().AddEntry(entry.Id, entry.Data);
            }

            var log = new ChangeLog();
            foreach (StoredRecord record in stored.Commands)
            {
                log.AddEntryWithArgs((ChangeLog.ChangeKind)record.Operation, record.Args);
            }
            device.SetChangeLog(log);
            device.SetScanGeneration(stored.ScanGeneration);

            // The device's own properties are stored under id 0, the slaves' under their unique
            // ids; the slaves take theirs when they are created from the change log.
            device.CustomProperties.DeserializeXml(0u, stored.CustomProperties);
            device.GetEniDocument().GetGeneralProperties().AddRange(stored.CustomProperties.Where(item => item.Key != 0u));
            device.UpdateDependencies(true);
            device.GetEniEngine().HideErrors = false;
            return device;
        }

        private static bool IsConfigurationDocument(Stream stream)
        {
            try
            {
                using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null, CloseInput = false }))
                {
                    return reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == typeof(ECATConfiguration).Name;
                }
            }
            catch (XmlException)
            {
                return false;
            }
            finally
            {
                stream.Position = 0L;
            }
        }

        internal static bool HasGzipHeader(Stream stream)
        {
            if (stream.Length < 3)
            {
                return false;
            }

            stream.Position = 0L;
            bool result = stream.ReadByte() == 31 && stream.ReadByte() == 139 && stream.ReadByte() == 8;
            stream.Position = 0L;
            return result;
        }

        #endregion

        #region Save

        /// <summary>Saves the configuration to a stream</summary>
        public bool Save(Stream outStream, bool skipCreationDate = false)
        {
            return this.Save2(outStream, skipCreationDate, false);
        }

        /// <summary>
        /// Saves the configuration to a stream, uncompressed when skipCompression is set. The data
        /// is built in memory first, so a failure leaves outStream untouched.
        /// </summary>
        public bool Save2(Stream outStream, bool skipCreationDate, bool skipCompression)
        {
            try
            {
                using (var memStream = new MemoryStream())
                {
                    if (!this.WriteToStream(memStream, skipCreationDate, skipCompression))
                    {
                        return false;
                    }

                    byte[] data = memStream.ToArray();
                    outStream.Write(data, 0, data.Length);
                    outStream.SetLength(outStream.Position);
                    return true;
                }
            }
            catch (Exception e)
            {
                EcResources.Logger.LogManager.GlobalLogger.LogException(AppStrings.ResourceStrings.O(), e);
            }

            return false;
        }

        internal bool WriteToStream(Stream outStream, bool skipCreationDate, bool skipCompression)
        {
            var cfg = new ECATConfiguration
            {
                Metadata = CreateMetadata(EcDefaultSettings.CfgFileVersionCurrent, skipCreationDate)
            };
            foreach (EcDevice device in this.Devices)
            {
                cfg.Devices.Add(StoreDevice(device));
            }

            using (Stream stream = skipCompression ? outStream : new GZipStream(outStream, CompressionMode.Compress, true))
            {
                EcTypeSerializer.Instance.SerializerFromType(typeof(ECATConfiguration)).Serialize(stream, cfg);
            }
            return true;
        }

        private static Device StoreDevice(EcDevice device)
        {
            var stored = new Device();
            stored.Name = device.Name;
            using (var compressed = new MemoryStream())
            {
                using (var zip = new GZipStream(compressed, CompressionMode.Compress))
                {
                    device.Emi.WriteToStream(zip);
                }
                stored.EmiCache2 = compressed.ToArray();
            }

            // Args are the stored form of a record; records made in memory carry them already.
            foreach (ChangeLog.ChangeRecord record in device.GetChangeLog().Commands)
            {
                stored.Commands.Add(new StoredRecord { Operation = (int)record.Operation, Args = record.Args });
            }
            stored.ScanGeneration = device.GetScanGeneration();
            foreach (EcDevice.ConfigurationStore.StoreEntry entry in device.GetConfigurationStore().GetEntries())
            {
                stored.Store.Add(new StoredData { Id = entry.GetId(), Data = entry.GetData() });
            }

            device.CustomProperties.SerializeToXml(0u, stored.CustomProperties);
            foreach (EcSlave slave in device.Slaves)
            {
                slave.CustomProperties.SerializeToXml(slave.UniqueSlaveId, stored.CustomProperties);
            }
            return stored;
        }

        internal static Metadata CreateMetadata(int version, bool skipCreationDate)
        {
            var metadata = new Metadata
            {
                FileFormatVersion = string.Format(AppStrings.ResourceStrings.o(), version)
            };
            if (!skipCreationDate)
            {
                metadata.FileCreationDate = DateTime.Now.ToString(AppStrings.ResourceStrings.P());
            }

            metadata.FileCreator = Environment.UserName;
            metadata.ProgramBuild = global::EcEniEngine.EcEniEngineDefaults.AssemblyVersionString;
            metadata.ComputerName = Environment.MachineName;
            return metadata;
        }

        #endregion

        #region Nested types

        [Serializable]
        public class KeyValue<TKey, TValue>
        {
            public TKey Key { get; set; }

            public TValue Value { get; set; }

            public KeyValue()
            {
            }

            public KeyValue(TKey key, TValue value)
            {
                this.Key = key;
                this.Value = value;
            }
        }

        public class Metadata
        {
            public string FileFormatVersion { get; set; }

            public string FileCreationDate { get; set; }

            public string FileCreator { get; set; }

            public string ProgramBuild { get; set; }

            public string ComputerName { get; set; }

            /// <summary>
            /// The major part of the version string; a non-numeric one gives 1.
            /// </summary>
            public int GetFileFormatVersion()
            {
                string[] parts = (this.FileFormatVersion ?? string.Empty).Split('.');
                int result;
                if (parts.Length != 0 && int.TryParse(parts[0], out result))
                {
                    return result;
                }

                return 1;
            }
        }

        /// <summary>A stored configuration block of a device</summary>
        public class StoredData
        {
            public uint Id { get; set; }

            public byte[] Data { get; set; }
        }

        /// <summary>A change record in its stored form: the kind and the serialized values</summary>
        public class StoredRecord
        {
            public int Operation { get; set; }

            public string[] Args { get; set; }
        }

        /// <summary>The stored form of a device</summary>
        public class Device
        {
            public Device()
            {
                this.Commands = new List<StoredRecord>();
                this.Store = new List<StoredData>();
                this.CustomProperties = new List<KeyValue<uint, List<KeyValue<string, string>>>>();
            }

            public string Name { get; set; }

            /// <summary>The master unit as XML, as written by older versions</summary>
            public XmlElement EmiCache { get; set; }

            /// <summary>The master unit, gzip-compressed</summary>
            public byte[] EmiCache2 { get; set; }

            public int ScanGeneration { get; set; }

            public List<StoredRecord> Commands { get; set; }

            public List<StoredData> Store { get; set; }

            public List<KeyValue<uint, List<KeyValue<string, string>>>> CustomProperties { get; set; }
        }

        public class ECATConfiguration
        {
            public Metadata Metadata { get; set; }

            public List<Device> Devices { get; set; }

            public ECATConfiguration()
            {
                this.Devices = new List<Device>();
            }
        }

        /// <summary>
        /// The configurations loaded read-only from stored slave data, each kept with its original
        /// and its upgraded bytes.
        /// </summary>
        private class ConfigCache
        {
            private static ConfigCache instance;
            private readonly List<CacheEntry> entries = new List<CacheEntry>();

            public static ConfigCache GetInstance()
            {
                return instance ?? (instance = new ConfigCache());
            }

            public void ClearCache()
            {
                foreach (CacheEntry entry in this.entries)
                {
                    if (entry.Source != null)
                    {
                        entry.Source.Dispose();
                    }
                }

                this.entries.Clear();
            }

            public byte[] GetUpgraded(byte[] bytes)
            {
                CacheEntry entry = this.entries.FirstOrDefault(item => item.OriginalData != null && item.OriginalData.SequenceEqual(bytes));
                return entry != null ? entry.UpgradedData : null;
            }

            public EcConfiguration GetOrLoad(byte[] bytes, bool skipAddOnError)
            {
                if (EcResources.Logger.InternalError.AssertArgument(bytes != null, AppStrings.ResourceStrings.vs()))
                {
                    return null;
                }

                CacheEntry entry = this.entries.FirstOrDefault(item => item.UpgradedData.SequenceEqual(bytes) || (item.OriginalData != null && item.OriginalData.SequenceEqual(bytes)));
                if (entry != null)
                {
                    return entry.Config;
                }

                var source = new DeviceSource(null, null);
                bool upgraded = false;
                using (var stream = new MemoryStream(bytes))
                {
                    if (!source.Configuration.Load(stream, AppStrings.ResourceStrings.N(), out upgraded, false, true))
                    {
                        source.Dispose();
                        source = null;
                    }
                }

                byte[] original = null;
                if (upgraded && source != null)
                {
                    using (var stream = new MemoryStream())
                    {
                        if (source.Configuration.Save(stream, true))
                        {
                            original = bytes;
                            bytes = stream.ToArray();
                        }
                    }
                }

                EcConfiguration config = source != null ? source.Configuration : null;
                if (config == null && skipAddOnError)
                {
                    return null;
                }

                this.entries.Add(new CacheEntry { UpgradedData = bytes, OriginalData = original, Config = config, Source = source });
                return config;
            }

            private class CacheEntry
            {
                public byte[] OriginalData { get; set; }

                public byte[] UpgradedData { get; set; }

                public EcConfiguration Config { get; set; }

                public DeviceSource Source { get; set; }
            }
        }

        #endregion
    }
}
