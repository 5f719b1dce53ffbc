using EcEniEngine;
using EcResources.Logger;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Xml.Serialization;

namespace SeldaLor
{
    /// <summary>
    /// Represents the configuration of the ECAT master
    /// </summary>
    public class EcConfiguration : IDisposable
    {
        #region Disable obsolete warning
#pragma warning disable 0612

        #endregion

        /// <summary>
        /// Saved configurations are always GZip compressed
        /// </summary>
        private const bool CompressConfiguration = true;

        #region Properties

        #region Public
        /// <summary>
        /// Gets the application instance
        /// </summary>
        public EcAppInstance AppInstance { get; private set; }

        /// <summary>
        /// Gets a list of all configured ECAT Devices
        /// </summary>
        public List<EcDevice> Devices { get; set; }

        /// <summary>
        /// Gets the information about the current configuration
        /// </summary>
        public Metadata ConfigInfo { get; private set; }

        /// <summary>
        /// Gets a list of all configured Custom Properties
        /// </summary>
        public EcCustomPropertyList CustomProperties { get; private set; }

        /// <summary>
        /// Used to remember the state (true: still loading - false: loading is done) of the configuration during the configuration load process
        /// </summary>
        public bool Loading { get; private set; }
        #endregion

        #region Internal
        /// <summary>
        /// Starts at 1, so a fresh configuration never hands out 0.
        /// </summary>
        private uint nextUniqueId = 1;

        #endregion

        #region Public
        /// <summary>
        /// Used for reading a configuration from a binary buffer.
        /// </summary>
        /// <remarks>
        /// Shares identical configurations to save memory.
        /// </remarks>
        private readonly ConfigurationCache internalConfigurationLoader;

        /// <summary>
        /// Gets a new unique ID.
        /// </summary>
        public uint NextUniqueId
        {
            get
            {
                // Returns the current value and then advances it. The first call yields 1, the
                // next 2.
                return this.nextUniqueId++;
            }
        }
        #endregion
        #endregion

        #region Constructor
        /// <summary>
        /// Default constructor which initializes the configuration
        /// </summary>
        private EcConfiguration(EcAppInstance appInstance)
        {
            this.AppInstance = appInstance;
            this.Devices = new List<EcDevice>();
            this.CustomProperties = new EcCustomPropertyList();
            // Each configuration owns its own cache, so buffers are shared only within one
            // configuration instance.
            this.internalConfigurationLoader = new ConfigurationCache();
        }
        #endregion

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            // Cached read-only configurations are freed first, then this configuration's own
            // devices are disposed and cleared.
            this.internalConfigurationLoader.DisposeEntries();

            this.Reset(true);
        }

        /// <summary>
        /// Creates a new EtherCAT device
        /// </summary>
        /// <param name="emi">The EMI file to use for the device</param>
        /// <returns>Returns the newly created device</returns>
        public EcDevice CreateDevice(EcEmi emi)
        {
            return EcDevice.CreateDevice(this, emi);
        }

        /// <summary>
        /// Adds a device to the configuration.
        /// </summary>
        /// <param name="device">The device to add to the configuration</param>
        /// <returns>Returns true if the device could be added; false otherwise</returns>
        public bool AddDevice(EcDevice device)
        {
            // Assert returns true when the condition fails, so a null device is refused and
            // nothing is added.
            if (EcResources.Logger.InternalError.Assert(device != null, "EcConfiguration.AddDevice: Device is null"))
            {
                return false;
            }

            // add given device to list
            this.Devices.Add(device);

            // notify clients about new device
            device.Notifier.Add(NotificationCode.EOnAddDevice, device);

            // Dependencies are updated after the device is in the list and clients have been
            // notified.
            device.UpdateDependencies(false);
            return true;
        }

        /// <summary>
        /// Removes a device from the configuration
        /// </summary>
        /// <param name="device">The devcie to remove</param>
        /// <returns>Returns true if the device is removed</returns>
        public bool RemoveDevice(EcDevice device)
        {
            if (EcResources.Logger.InternalError.Assert(device != null, "EcConfiguration.RemoveDevice: Device is null"))
            {
                return false;
            }

            // Slaves are cleared while the device is still in the list. The notification and
            // dependency update follow the removal.
            device.ClearAllSlaves(); // Remove slaves (of slaves)
            this.Devices.Remove(device);

            device.Notifier.Add(NotificationCode.EOnRemoveDevice, device);
            device.UpdateDependencies(false);

            return true;
        }

        /// <summary>
        /// Resets the configuration
        /// </summary>
        /// <param name="disposeDevices">If true, all loaded devices will be disposed</param>
        public void Reset(bool disposeDevices = false)
        {
            if (disposeDevices)
            {
                // Devices are disposed before the list is cleared. Without disposeDevices they are
                // only dropped from the list.
                foreach (EcDevice device in this.Devices)
                {
                    device.Dispose();
                }
            }

            // Delete configuration data
            this.Devices.Clear();
            this.CustomProperties.Clear();
        }

        /// <summary>
        /// Creats a new configuration instance
        /// </summary>
        /// <returns>Returns the new configuration instance</returns>
        public static EcConfiguration Create(EcAppInstance appInstance)
        {
            return new EcConfiguration(appInstance);
        }

        /// <summary>
        /// Checks if a configuration is cached in memory
        /// </summary>
        /// <returns>Returns true if the configuration
        /// is loaded in memory</returns>
        public bool IsReadOnlyConfigurationLoaded(byte[] configFile)
        {
            return this.internalConfigurationLoader.ContainsConfig(configFile);
        }

        /// <summary>
        /// Loads an entire configuration file into memory for
        /// reading open mode
        /// </summary>
        /// <param name="fileName">The file name to load</param>
        /// <returns>Returns the complete buffer or null if the
        /// file doesn't exist</returns>
        public static byte[] LoadConfigurationIntoMemory(string fileName)
        {
            Stream fileStream = null;
            try
            {
                using (MemoryStream memStream = new MemoryStream())
                {
                    // The stream is opened inside the try, so the finally block closes it even if
                    // the copy throws.
                    fileStream = File.OpenRead(fileName);
                    EcXmlUtility.CopyStream(fileStream, memStream);
                    return memStream.ToArray();
                }
            }
            catch (FileNotFoundException)
            {
                // A missing file returns null without logging. Other failures are logged and also
                // return null.
                return null;
            }
            catch (Exception ex)
            {
                EcResources.Logger.LogManager.GlobalLogger.LogException("Failed to open configuration read access to file: " + fileName, ex);
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
            return null;
        }

        /// <summary>
        /// Loads the configuration from the given buffer.
        /// Note: This configuration is intended for read
        /// access only and will not be editable.
        /// </summary>
        /// <remarks>
        /// The underlying config object is always the same for identical configFile buffers.
        /// </remarks>
        /// <param name="configFile">The file buffer</param>
        /// <param name="skipAddOnError">If true, a configuration that could not be loaded is not cached</param>
        /// <returns>Returns the configuration with which the file was loaded.
        /// Unlike Load(), this might return NULL.
        /// </returns>
        public EcConfiguration LoadConfigurationForRead(byte[] configFile, bool skipAddOnError = false)
        {
            return this.internalConfigurationLoader.LoadCached(configFile, skipAddOnError);
        }

        /// <summary>
        /// Loads the configuration from an existing configuration file
        /// </summary>
        /// <param name="fileName">Name of the config file</param>
        /// <param name="configName">Configuration name (for debugging)</param>
        /// <returns>Returns true if the configuration is loaded</returns>
        public bool Load(string fileName, string configName)
        {
            // Not interested in the wasUpgraded-bit
            bool wasUpgraded;
            // The upgrade flag is discarded here.
            return this.Load(fileName, configName, out wasUpgraded);
        }

        private bool Load(string fileName, string configName, out bool wasUpgraded)
        {
            Stream inStream = null;
            wasUpgraded = false;
            try
            {
                // Open the file name - read only
                inStream = File.OpenRead(fileName);

                return this.Load(inStream, configName, out wasUpgraded);
            }
            catch (FileNotFoundException)
            {
                // A missing file returns false silently. Other exceptions are logged below.
                return false;
            }
            catch (Exception ex)
            {
                EcResources.Logger.LogManager.GlobalLogger.LogException("Failed to load configuration file: " + fileName, ex);
            }
            finally
            {
                if (inStream != null)
                {
                    // The stream Load overload already closed this stream. Closing it again has no
                    // effect.
                    inStream.Close();
                }
            }

            return false;
        }

        /// <summary>
        /// Loads and deserializes the configuration from the given file.
        /// </summary>
        /// <param name="inStream">The input stream from which the configuration
        /// is loaded</param>
        /// <param name="configName">Configuration name (for debugging)</param>
        /// <returns>Returns true if the configuration could be loaded, false otherwise</returns>
        public bool Load(Stream inStream, string configName)
        {
            bool result = false;
            bool wasUpgraded;
            // The result is captured inside the traced lambda, and the upgrade flag is discarded.
            EcPerfMon.Trace("EcConfiguration.Load", () => result = this.Load(inStream, configName, out wasUpgraded));
            return result;
        }

        /// <summary>
        /// Loads and deserializes the configuration from the given file.
        /// </summary>
        /// <param name="inStream">The input stream from which the configuration
        /// is loaded</param>
        /// <param name="configName">Configuration name (for debugging)</param>
        /// <param name="wasUpgraded">Becomes true if this configuration was formally serialized by an older version and has been upgraded now</param>
        /// <returns>Returns true if the configuration could be loaded, false otherwise</returns>
        public bool Load(Stream inStream, string configName, out bool wasUpgraded)
        {
            // Reset configuration
            this.Reset(true);
            // The stream is rewound right after this check, so the detection may read header bytes
            // without harm. That rewind needs a seekable stream, and it runs outside the try
            // below.
            bool zipped = EcXmlUtility.IsStreamGzipCompressed(inStream);
            wasUpgraded = false;

            #region Disable obsolete warning
#pragma warning disable 0612

            #endregion

            // Signalize loading
            this.Loading = true;

            // Make sure we are at the beginning of the file
            inStream.Position = 0;

            // Show the progress while loading
            using (EcProgressBar progressBar = EcProgressBar.Create(4))
            {
                // When the file is not gzipped, this using disposes the caller's stream itself.
                // When it is, the GZipStream disposes the inner stream on close. Either way the
                // input stream is closed once Load returns.
                using (Stream compressedStream = zipped
                    ? new GZipStream(inStream, CompressionMode.Decompress)
                    : inStream)
                {
                    try
                    {
                        // Now deserialize the configuration
                        ECATConfiguration config = EcTypeSerializer.Instance.SerializerFromType(typeof(EcConfiguration.ECATConfiguration)).Deserialize(compressedStream) as ECATConfiguration;

                        // Check deserialized configuration
                        if (config == null)
                        {
                            // A null deserialization result is reported as an incompatible version
                            // with file version 0.
                            this.AppInstance.RaiseCoreNotification(SeldaLorCode.EErrInCompatibleConfigFileVersion, new object[] { 0, EcDefaultSettings.InternalCountLimit, "", EcEniEngineDefaults.AssemblyVersionString });
                            return false;
                        }

                        // False from Update means cancelled. Reset(true) already ran, so a
                        // cancelled or failed load leaves an empty configuration, and the finally
                        // block still clears Loading.
                        if (!progressBar.Update())
                        {
                            return false;
                        }

                        // Items for new configuration (because the order of deserialization is different, we cannot work on the current configuration)
                        List<EcDevice> newDevices = null;

                        // Check if we are able to convert
                        int formatVersion = config.Metadata.GetFileFormatVersion();
                        // Any format older than the current one goes through the ENI import
                        // upgrade. A newer format skips it and fails the equality check below.
                        if (formatVersion < EcDefaultSettings.InternalCountLimit)
                        {
                            wasUpgraded = true;

                            // Format versions below 30 get the long-time heartbeat mode.
                            if (formatVersion < 30)
                            {
                                // Adapt the progress bar to have extended heart beats to prevent timeouts during automated conversions
                                progressBar.EnableLongTimeNotification();
                            }

                            #region Upgrade project file version

                            // The importer gets the original stream and the zipped flag, not the
                            // decompressed stream. It may raise formatVersion through ref, which
                            // the check below relies on.
                            newDevices = EniImport.EniImporter.ImportEniDevices(inStream, zipped, configName, this, config, ref formatVersion);

                            if (newDevices == null)
                            {
                                // Convert failed
                                if (!EcProgressBar.WasCancelPressed())
                                {
                                    // No error is raised when the conversion ended because the
                                    // user cancelled.
                                    this.AppInstance.RaiseCoreNotification(SeldaLorCode.EErrConvertingProjectFailed, new object[] { config.Metadata.ProgramBuild });
                                }
                                return false;
                            }
                            #endregion
                        }

                        if (!progressBar.Update())
                        {
                            return false;
                        }

                        // Still different version...
                        if (formatVersion != EcDefaultSettings.InternalCountLimit)
                        {
                            // This catches both a failed upgrade and a file newer than this
                            // program. It reports the version stored in the file, not the
                            // converted one.
                            this.AppInstance.RaiseCoreNotification(SeldaLorCode.EErrInCompatibleConfigFileVersion, new object[] { config.Metadata.GetFileFormatVersion(), EcDefaultSettings.InternalCountLimit, config.Metadata.ProgramBuild, EcEniEngineDefaults.AssemblyVersionString });
                            return false;
                        }

                        // A different program build only raises an info notification. The load
                        // continues.
                        if (!config.Metadata.ProgramBuild.Equals(EcEniEngineDefaults.AssemblyVersionString))
                        {
                            this.AppInstance.RaiseCoreNotification(SeldaLorCode.EInfConfigFileVersion, new object[] { config.Metadata.ProgramBuild });
                        }

                        // Files saved with user information disabled carry no computer name, and
                        // this check skips them.
                        if (!string.IsNullOrEmpty(config.Metadata.ComputerName) && !config.Metadata.ComputerName.Equals(Environment.MachineName))
                        {
                            this.AppInstance.RaiseCoreNotification(SeldaLorCode.EWrnConfigFileFromOtherComputer, new object[0]);
                        }

                        // Check whether the file was created by another product version
                        string configFileVersion = config.Metadata.OemData ?? "NotDefined";
                        // Both sides fall back to "NotDefined", so a file and a program that both
                        // lack product data compare equal and raise no warning.
                        string deviceDbAndEngineVersion = EcEniEngineApp.GetProductVersionData(configFileVersion) ?? "NotDefined";
                        if (!configFileVersion.Equals(deviceDbAndEngineVersion))
                        {
                            this.AppInstance.RaiseCoreNotification(SeldaLorCode.EWrnConfigFileFromOtherProductVersion, new object[0]);
                        }

                        // Now set the new configuration
                        this.ConfigInfo = config.Metadata;
                        this.CustomProperties.DeserializeXml(config.CustomProperties);
                        // When the upgrade ran, the importer's devices are used. Otherwise devices
                        // are built from the deserialized data.
                        this.Devices = newDevices ?? EcConfiguration.CreateDevices(this, config);
                        
                        if (!progressBar.Update())
                        {
                            return false;
                        }

                        // Assure that uniqueIds are kept unique
                        this.UpdateNextUniqueId();

                        // Update all EMI / ENI file versions after deserialization
                        this.UpdateDeviceDependencies(this.Devices);

                        foreach (EcDevice device in this.Devices)
                        {
                            // Is a newer version available?
                            if (!this.AppInstance.EmiManager.VerifyEmi(device.Emi))
                            {
                                this.AppInstance.RaiseCoreNotification(SeldaLorCode.EWrnDeviceUsesOldEmiFile, new object[] { device.Name });
                            }
                        }

                        if (!progressBar.Update())
                        {
                            return false;
                        }

                        return true;
                    }
                    catch (Exception ex)
                    {
                        // Any exception during deserialization or upgrade is logged and turned
                        // into false. Properties assigned before the exception stay assigned.
                        EcResources.Logger.LogManager.GlobalLogger.LogException("EcConfiguration.Load", ex);
                        return false;
                    }
                    finally
                    {
                        #region Restore obsolete warning
#pragma warning restore 0612
                        #endregion

                        // This runs on every return path inside the try, including cancellation
                        // and exceptions.
                        this.Loading = false;
                    }
                }
            }
        }

        /// <summary>
        /// Update device dependencies (necessary after deserialization to assure schema and EMI/ENI versions are used that are supported by the application)
        /// </summary>
        /// <param name="devices">The list of devices</param>
        public void UpdateDeviceDependencies(List<EcDevice> devices)
        {
            foreach (EcDevice device in devices)
            {
                // First update the dependencies without showing errors
                device.EniFile.HideErrors = true;
                // The first pass hides ENI errors. The second pass with true then updates schema
                // and ENI creation versions on dependencies that are already resolved.
                device.UpdateDependencies(false);
                // Errors are re-enabled before the second pass so that its problems are reported.
                device.EniFile.HideErrors = false;

                // Now we can update the schema and ENI creation version
                device.UpdateDependencies(true);
            }
        }

        /// <summary>
        /// Saves the configuration in XML format in the given file
        /// </summary>
        /// <param name="fileName">The file to save the configuration</param>
        /// <returns>Returns true if the configuration is saved, false otherwise</returns>
        public bool Save(string fileName)
        {
            try
            {
                // FileMode.Create creates the file or truncates an existing one before writing.
                using(Stream outStream = File.Open(fileName, FileMode.Create, FileAccess.Write))
                {
                    return this.Save(outStream);
                }
            }
            catch (Exception ex)
            {
                EcResources.Logger.LogManager.GlobalLogger.LogException("Failed to save the configuration: " + fileName, ex);
            }
            return false;
        }

        /// <summary>
        /// Saves the configuration in XML format in the given file
        /// </summary>
        /// <param name="outStream">The output stream to save the configuration</param>
        /// <returns>Returns true if the configuration is saved, false otherwise</returns>
        public bool Save(Stream outStream, bool skipCreationDate = false)
        {
            try
            {
                // Do not rely on the stream to stay usable after Save completed.
                using (MemoryStream memStream = new MemoryStream())
                {
                    // Save serialized configuration to memory
                    if (WriteConfiguration(memStream, skipCreationDate))
                    {
                        // Make sure this stream can be used and copy to output stream
                        using (MemoryStream inMemStream = new MemoryStream(memStream.ToArray()))
                        {
                            // Disposing the GZipStream in WriteConfiguration also closes
                            // memStream. ToArray still works on a closed MemoryStream, so the
                            // bytes are wrapped in a fresh stream that is read from position 0.
                            EcXmlUtility.CopyStream(inMemStream, outStream);

                            // Resizing the output stream, so the reader wouldn't see old content!
                            outStream.SetLength(inMemStream.Position);

                            // Success is reported only after the copy and the truncation have both
                            // finished.
                            return true;
                        }
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                EcResources.Logger.LogManager.GlobalLogger.LogException("Failed to save the configuration", ex);
                return false;
            }
        }

        /// <summary>
        /// Gets the current Metadata
        /// </summary>
        /// <returns>Returns the current Metadata</returns>
        internal static Metadata CreateMetadata(int fileFormatVersion, bool skipCreationDate = false)
        {
            // Get current metadata
            Metadata metadata = new Metadata()
            {
                FileFormatVersion = String.Format("{0}", fileFormatVersion),
                FileCreationDate = skipCreationDate ? null : DateTime.Now.ToString("G"),
                FileCreator = EcDefaultSettings.DisableStoringUserInformation ? null : Environment.UserName,
                ProgramBuild = EcEniEngineDefaults.AssemblyVersionString,
                ComputerName = EcDefaultSettings.DisableStoringUserInformation ? null : Environment.MachineName,
                OemData = EcEniEngineApp.GetProductVersionData(null)
            };

            return metadata;
        }

        /// <summary>
        /// Saves the configuration in XML format to the memory stream
        /// </summary>
        /// <param name="memStream">The memory stream to save the configuration</param>
        /// <returns>Returns true if the configuration is saved, false otherwise</returns>
        internal bool WriteConfiguration(Stream memStream, bool skipCreationDate = false)
        {
            // ECATConfiguration
            ECATConfiguration config = new ECATConfiguration
            {
                Metadata = CreateMetadata(EcDefaultSettings.InternalCountLimit, skipCreationDate),
            };

            // Convert the custom properties
            this.CustomProperties.SerializeToXml(config.CustomProperties);

            // Convert the devices
            foreach (EcDevice device in this.Devices)
            {
                // Devices are written in list order.
                config.Devices.Add(device.Serialize() as EcDevice.ConfigDevice);
            }

            // Open the file
            using (Stream outStream = CompressConfiguration ? new GZipStream(memStream, CompressionMode.Compress) : memStream)
            {
                // Disposing the GZipStream writes the gzip trailer, so this using must end before
                // anyone reads memStream's bytes.
                EcTypeSerializer.Instance.SerializerFromType(typeof(EcConfiguration.ECATConfiguration)).Serialize(outStream, config);
            }
            return true;
        }

        #region Compile
        /// <summary>
        /// Compiles the temporary data structure into devices.
        /// </summary>
        /// <param name="cfg">The configuration to compile all devices into it</param>
        /// <param name="tCfg">The temporary configuration to compile</param>
        internal static List<EcDevice> CreateDevices(EcConfiguration cfg, ECATConfiguration tCfg)
        {
            // Lets store all configured devices (because we need a list of devices later on to keep it comfortable)
            List<EcDevice> configDevices = new List<EcDevice>();

            // This nested progress bar advances one step per device.
            using (EcProgressBar progressBar = EcProgressBar.Create(tCfg.Devices.Count))
            {
                // Get the device configurations
                foreach (EcDevice.ConfigDevice configDevice in tCfg.Devices)
                {
                    // Create the device without EMI, it is restored by the deserialization
                    EcDevice device = EcDevice.CreateDevice(cfg, null);
                    // Errors are hidden only while one device deserializes, then shown again
                    // before the next device.
                    device.AppInstance.HideErrors = true;   // Suppress errors while deserializing
                    device.Deserialize(configDevice);
                    device.AppInstance.HideErrors = false;

                    // Add the device to the configuration
                    configDevices.Add(device);

                    if (!progressBar.Update())
                    {
                        // On cancel, the devices deserialized so far are returned, not null.
                        return configDevices;
                    }
                }
            }
            return configDevices;
        }
        #endregion

        #region Custom properties conversion
        /// <summary>
        /// Converts a dictionary of custom properties into a serializable list to store setup flags.
        /// </summary>
        /// <param name="values">The dictionary of custom properties</param>
        /// <returns>The list of custom properties as key-value pairs</returns>
        public static List<KeyValue<string, string>> ConvertKeyValueList(Dictionary<string, string> values)
        {
            // Same rule as the list overload: invalid input yields null.
            if (EcResources.Logger.InternalError.AssertListArgument(values, "ConvertKeyValueList: Values are null or empty"))
            {
                return null;
            }

            List<KeyValue<string, string>> list = new List<KeyValue<string, string>>();
            foreach (string key in values.Keys)
            {
                list.Add(new KeyValue<string, string>()
                {
                    Key = key,
                    Value = values[key]
                });
            }
            return list;
        }

        /// <summary>
        /// Converts a list of custom properties into a dictionary to store setup flags.
        /// </summary>
        /// <param name="values">The list of custom properties as key-value pairs</param>
        /// <returns>The dictionary of custom properties</returns>
        public static Dictionary<string, string> ConvertKeyValueList(List<KeyValue<string, string>> values)
        {
            // The assert helpers return true when the check fails, so invalid input yields null
            // rather than an empty dictionary.
            if (EcResources.Logger.InternalError.AssertListArgument(values, "ConvertKeyValueList: Values are null or empty"))
            {
                return null;
            }

            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            foreach (KeyValue<string, string> item in values)
            {
                // No Exception: No crash on multiple key!
                if (item.Key != null && !dictionary.ContainsKey(item.Key))
                {
                    dictionary.Add(item.Key, item.Value);
                }
            }
            return dictionary;
        }
        #endregion

        #region Additional
        /// <summary>
        /// Updates the next uniqueId to new unique in case the it is not
        /// </summary>
        private void UpdateNextUniqueId()
        {
            // Do we have some devices?
            if (this.Devices.Count == 0)
            {
                // With no devices the counter keeps its current value.
                return;
            }

            // Max would throw on an empty sequence, which is why the empty case returns first.
            uint maxUniqueId = this.Devices.Max(device => device.UniqueDeviceId);

            // Keep the next unique id above all ids in use
            if (maxUniqueId >= this.nextUniqueId)
            {
                // Example: device ids 3 and 7 with next id 5 give a next id of 8. A next id
                // already above every id in use is left unchanged.
                this.nextUniqueId = maxUniqueId + 1;
            }
        }
        #endregion
        #region Enable obsolete warning
#pragma warning restore 0612
        #endregion

        #region Supportive Definitions
        #region Key value pair
        /// <summary>
        /// Supportive class to store a key-value pair (for custom properties)
        /// </summary>
        /// <typeparam name="TKey">The type of the key</typeparam>
        /// <typeparam name="TValue">The type of the value</typeparam>
        [Serializable]
        public class KeyValue<TKey, TValue>
        {
            /// <summary>
            /// Gets or sets the key
            /// </summary>
            public TKey Key { get; set; }

            /// <summary>
            /// Gets or sets the value
            /// </summary>
            public TValue Value { get; set; }

            /// <summary>
            /// Default constructor
            /// </summary>
            public KeyValue()
            {
                // Public parameter-less constructor required for deserializer!
            }

            /// <summary>
            /// Creates a key value pair
            /// </summary>
            /// <param name="key">The key</param>
            /// <param name="value">The value</param>
            public KeyValue(TKey key, TValue value)
            {
                this.Key = key;
                this.Value = value;
            }
        }
        #endregion

        /// <summary>
        /// Configuration version number
        /// </summary>
        public class Metadata
        {
            /// <summary>
            /// Gets or sets the format version of the ESF file
            /// </summary>
            public string FileFormatVersion { get; set; }

            /// <summary>
            /// Gets or sets the creation date of the ESF file
            /// </summary>
            public string FileCreationDate { get; set; }

            /// <summary>
            /// Gets or sets the name of the user who created the ESF file
            /// </summary>
            public string FileCreator { get; set; }

            /// <summary>
            /// Gets or sets the version of the program which created the ESF file
            /// </summary>
            public string ProgramBuild { get; set; }

            /// <summary>
            /// Gets or sets the Windows name of the computer which created the ESF file
            /// </summary>
            public string ComputerName { get; set; }

            /// <summary>
            /// Gets or sets the OEM-data generated by the program
            /// </summary>
            public string OemData { get; set; }

            /// <summary>
            /// Gets the file format version as integer
            /// </summary>
            /// <returns>Returns the file format version as integer</returns>
            public int GetFileFormatVersion()
            {
                // Only the part before the first dot counts, so "31.2" gives 31. A leading part
                // that does not parse, such as "x.1", falls back to 1.
                string[] split = this.FileFormatVersion.Split('.');
                if (split.Length > 0)
                {
                    int formatVersion;
                    if (Int32.TryParse(split[0], out formatVersion))
                    {
                        return formatVersion;
                    }
                }
                // Something went wrong - treat this as the first version
                return 1;
            }
        }

        /// <summary>
        /// Represents a ECAT task
        /// </summary>
        public class Task
        {
            /// <summary>
            /// Gets or sets the task number
            /// </summary>
            public uint Type { get; set; }

            /// <summary>
            /// Gets or set the task data
            /// </summary>
            public string[] Data { get; set; }
        }

        /// <summary>
        /// Represents an ECAT configuration
        /// </summary>
        public class ECATConfiguration
        {
            /// <summary>
            /// Gets or sets the metadata of the configuration
            /// </summary>
            public Metadata Metadata { get; set; }

            /// <summary>
            /// Gets or sets the list of devices which are configured
            /// </summary>
            public List<EcDevice.ConfigDevice> Devices { get; set; }

            /// <summary>
            /// Gets or sets the custom properties
            /// </summary>
            public List<KeyValue<string, string>> CustomProperties { get; set; }

            /// <summary>
            /// Default Constructor
            /// </summary>
            public ECATConfiguration()
            {
                // Both lists start empty so WriteConfiguration can add to them directly.
                this.Devices = new List<EcDevice.ConfigDevice>();
                this.CustomProperties = new List<KeyValue<string, string>>();
            }
        }
        #endregion

        #region Internal helper class for configuration loading
        /// <summary>
        /// Internal helper class to reduce redundany when loading the same configuration multiple times for read operations
        /// </summary>
        private class ConfigurationCache
        {
            /// <summary>
            /// Internal datum
            /// </summary>
            private class CacheEntry
            {
                /// <summary>
                /// The buffer of the loaded configuration (the upgraded buffer if the configuration was upgraded on load)
                /// </summary>
                private byte[] bytes;

                /// <summary>
                /// If the configuration was upgraded on load, this stores the original buffer
                /// </summary>
                private byte[] previousBytes;

                /// <summary>
                /// The configuration loaded
                /// </summary>
                private EcConfiguration config;

                public byte[] GetPreviousBytes()
                {
                    return this.previousBytes;
                }

                public void SetPreviousBytes(byte[] value)
                {
                    this.previousBytes = value;
                }

                public byte[] GetBytes()
                {
                    return this.bytes;
                }

                public void SetBytes(byte[] value)
                {
                    this.bytes = value;
                }

                public EcConfiguration GetConfiguration()
                {
                    return this.config;
                }

                public void SetConfiguration(EcConfiguration value)
                {
                    this.config = value;
                }
            }

            /// <summary>
            /// Loaded datum components
            /// </summary>
            private readonly List<CacheEntry> loadedData;

            /// <summary>
            /// Constructor
            /// </summary>
            public ConfigurationCache()
            {
                this.loadedData = new List<CacheEntry>();
            }

            /// <summary>
            /// Frees all cached configurations
            /// </summary>
            public void DisposeEntries()
            {
                // Dispose the application instances of all cached configurations
                foreach (CacheEntry data in this.loadedData)
                {
                    if (data.GetConfiguration() != null)
                    {
                        data.GetConfiguration().AppInstance.Dispose();
                    }
                }

                this.loadedData.Clear();
            }

            /// <summary>
            /// Checks if a specific configuration buffer is already cached or has been upgraded from a buffer that is now cached
            /// </summary>
            /// <param name="configFile">Configuration buffer</param>
            /// <returns>Returns true if the buffer was already loaded (and cached)</returns>
            public bool ContainsConfig(byte[] configFile)
            {
                // This is a linear scan with a byte-by-byte comparison per entry. A buffer matches
                // either the stored (possibly upgraded) bytes or the pre-upgrade original.
                if (this.loadedData.FirstOrDefault(item => item.GetBytes().SequenceEqual(configFile) || (item.GetPreviousBytes() != null && item.GetPreviousBytes().SequenceEqual(configFile))) != null)
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Loads a new configuration object from the given buffer or
            /// returns a pre-loaded one
            /// </summary>
            /// <param name="configFile">The cofiguration file buffer</param>
            /// <param name="skipAddOnError">If true, a configuration that could not be loaded is not cached</param>
            /// <returns>Returns our internal configuration object
            /// or NULL if the configuration could not be loaded.
            /// </returns>
            public EcConfiguration LoadCached(byte[] configFile, bool skipAddOnError)
            {
                if (EcResources.Logger.InternalError.AssertArgument(configFile != null, "EcConfiguration.LoadConfigurationForRead: Configuration buffer is null"))
                {
                    return null;
                }

                // Do we have this file loading, reuse it
                CacheEntry foundConfigData = this.loadedData.FirstOrDefault(item => item.GetBytes().SequenceEqual(configFile) || (item.GetPreviousBytes() != null && item.GetPreviousBytes().SequenceEqual(configFile)));
                if (foundConfigData != null)
                {
                    // A cached entry can hold a null configuration when a failed load was stored
                    // (skipAddOnError false). Such a buffer then returns null every time without
                    // another load attempt.
                    return foundConfigData.GetConfiguration();
                }

                // Prepare read settings
                bool wasUpgraded;
                // Each cached configuration gets its own application instance. DisposeEntries
                // disposes these instances.
                EcAppInstance app = new EcAppInstance(null, null);

                using (MemoryStream memStream = new MemoryStream(configFile))
                {
                    if (!app.Configuration.Load(memStream, "NotDefined", out wasUpgraded))
                    {
                        // Loading failed
                        app = null;
                    }
                }

                // Store converted data (if we need to)
                byte[] originalConfigBuffer = null;
                if (wasUpgraded && app != null)
                {
                    using (MemoryStream memStream = new MemoryStream())
                    {
                        // If we could save it again in the upgraded version, keep the upgraded buffer
                        if (app.Configuration.Save(memStream, true))
                        {
                            // Store the original buffer and take over the upgraded buffer
                            originalConfigBuffer = configFile;
                            // The entry is keyed by the upgraded bytes and keeps the original in
                            // previousBytes, so later lookups with either buffer hit it. If the
                            // re-save fails, the original bytes stay the key and previousBytes
                            // stays null.
                            configFile = memStream.ToArray();
                        }
                    }
                }

                // Create the savepoint for loading the configuration
                EcConfiguration configForLoad = app != null ? app.Configuration : null;

                // With skipAddOnError, nothing is stored for a failed load, so the next call with
                // the same buffer tries to load again.
                if (configForLoad == null && skipAddOnError)
                {
                    return null;
                }

                CacheEntry entry = new CacheEntry();
                entry.SetBytes(configFile);
                entry.SetPreviousBytes(originalConfigBuffer);
                entry.SetConfiguration(configForLoad);
                // Entries are never evicted. They stay until DisposeEntries clears the whole list.
                this.loadedData.Add(entry);
                return configForLoad;
            }
        }
        #endregion

        #region Default disabled warnings
#pragma warning restore 0612
        #endregion
    }
}
