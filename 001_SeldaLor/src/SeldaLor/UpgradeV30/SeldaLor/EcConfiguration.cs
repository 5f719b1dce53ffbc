/*
 * Reads, upgrades, writes and caches EtherCAT configuration files that hold a list of devices.
 * Load checks the stream's first bytes to decide whether to decompress, deserializes an
 * ECATConfiguration root, and runs the chain of per-version upgrade steps when the header's format
 * version is below EcDefaultSettings.DefaultLimit. It then checks the version, build, computer and
 * OEM data, builds the devices and updates their dependencies, with Loading true throughout. Save
 * and WriteToStream go the other way: they stamp a fresh Metadata header and always compress. The
 * static read-only methods share the nested ConfigCache, which loads each distinct byte array once
 * into its own EngineSession and keeps the upgraded bytes beside the original bytes.
 */
using App.Engine;
using App.Ethercat.Configuration;
using EcEniEngine;
using Topology;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace SeldaLor.UpgradeV30.SeldaLor
{
    ///summary: <para>The configuration consists of devices</para>
    public class EcConfiguration
    {
        /// <summary>
        /// Constant true, so WriteToStream always wraps its output in a GZipStream. Load still
        /// accepts both forms because it checks the header before choosing a stream.
        /// </summary>
        private const bool CompressOutput = true;

        /// <summary>
        /// Set once by the constructor and never reassigned in this class. RaiseCoreCode reports go
        /// to it during Load, and ConfigCache.ClearCache disposes it for cached read-only
        /// configurations.
        /// </summary>
        private EngineSession _engine;

        /// <summary>
        /// Internal accessor: the upgrade path uses it to hand the session to
        /// DeviceCommitter.ImportFromStream, and the cache uses it to dispose the session.
        /// </summary>
        internal EngineSession GetEngine()
        {
            return this._engine;
        }

        private void SetEngine(EngineSession engineSession)
        {
            this._engine = engineSession;
        }

        /// <summary>Returns or sets the list of devices within the configuration</summary>
        public List<EcDevice> Devices { get; set; }

        /// <summary>Returns the configuration file header data (version, creator, ...)</summary>
        public Metadata ConfigInfo { get; private set; }

        /// <summary>
        /// Returns whether the configuration is in loading state
        /// Not Loading state means it is ready to use
        /// Loading state means the configuration is still under construction
        /// e.g. X-Tree usage is not possible unless we are in Loading state
        /// </summary>
        public bool Loading { get; private set; }

        /// <summary>EtherCAT configuration constructor</summary>
        /// <param name="engineSession">The engine session</param>
        private EcConfiguration(EngineSession engineSession)
        {
            this.SetEngine(engineSession);
            // An instance made by Create starts with an empty device list, so devices can be added
            // before any Load. A successful Load replaces the whole list instead of appending to
            // it.
            this.Devices = new List<EcDevice>();
        }

        /// <summary>Creates a new device</summary>
        /// <param name="emi">The EMI handle (not stored in device, used for defaults creation)</param>
        /// <returns>The device or null on error (inspect callstack)</returns>
        public EcDevice CreateDevice(EcEmi emi)
        {
            return EcDevice.CreateDevice(this, emi);
        }

        /// <summary>Adds a device to the configuration and triggers the device dependency update</summary>
        /// <param name="device">The device</param>
        /// <returns>true = no error, false = error (inspect callstack)</returns>
        public bool AddDevice(EcDevice device)
        {
            // When the assertion on device != null returns true, the method returns false before
            // the list is touched.
            if (EcResources.Logger.InternalError.Assert(device != null, AppStrings.ResourceStrings.j()))
            {
                return false;
            }

            this.Devices.Add(device);
            // The device is already in Devices when the add notification is sent and when its
            // dependencies are updated.
            device.GetEventNotifier().Notify(NotificationCode.EOnAddDevice, device);
            device.UpdateDependencies(false);
            return true;
        }

        /// <summary>Removes a device from the configuration and triggers the device dependency update</summary>
        /// <param name="device">The device</param>
        /// <returns>true = no error, false = error (inspect callstack)</returns>
        public bool RemoveDevice(EcDevice device)
        {
            // Uses the same null check as AddDevice: a null device returns false, with no
            // notification.
            if (EcResources.Logger.InternalError.Assert(device != null, AppStrings.ResourceStrings.K()))
            {
                return false;
            }

            // List.Remove returns false when the device is absent, but that result is ignored. The
            // notification and dependency update still run, and the method still returns true.
            this.Devices.Remove(device);
            device.GetEventNotifier().Notify(NotificationCode.EOnRemoveDevice, device);
            device.UpdateDependencies(false);
            return true;
        }

        /// <summary>Clears the configuration, basically removes all devices</summary>
        public void Reset()
        {
            // Only empties the list. Unlike RemoveDevice, the dropped devices get no
            // EOnRemoveDevice notification and no dependency update.
            this.Devices.Clear();
        }

        ///summary: <para>Creates configuration instance</para>
        internal static EcConfiguration Create(EngineSession engineSession)
        {
            // The constructor is private, so code outside this class gets new instances through
            // this factory.
            return new EcConfiguration(engineSession);
        }

        /// <summary>Determines whether the specific configuration file is already loaded into memory</summary>
        /// <param name="configFile">The configuration file as Base64bytes</param>
        /// <returns>true = was already laoded earlier, false = not loaded earlier</returns>
        public static bool IsReadOnlyConfigurationLoaded(byte[] configFile)
        {
            // Compares the bytes with both the stored upgraded bytes and the original bytes of
            // each cache entry. Passing either the file as read or its upgraded form from
            // GetUpgradedConfigForRead therefore returns true.
            return ConfigCache.GetInstance().Contains(configFile);
        }

        /// <summary>Cleanup all configurations loaded as read-only for GetUpgradedConfigForRead calls</summary>
        public static void CleanupEccCache()
        {
            // Disposes the engine session of every cached configuration before dropping the
            // entries. Configurations returned earlier by LoadConfigurationForRead are left with a
            // disposed engine.
            ConfigCache.GetInstance().ClearCache();
        }

        /// <summary>Loads all bytes from the given file and stores them in a buffer</summary>
        /// <param name="fileName">The configuration file path</param>
        /// <returns>The contents of the file as byte buffer or null on error (file not found etc.)</returns>
        public static byte[] LoadConfigurationIntoMemory(string fileName)
        {
            // Declared outside the try so that the finally block can close it even when copying
            // throws.
            Stream inputStream = null;
            try
            {
                using (var ms = new MemoryStream())
                {
                    inputStream = File.OpenRead(fileName);
                    EniFileWriter.CopyStream(inputStream, ms);
                    // ToArray collects the copied bytes before the MemoryStream is disposed; the
                    // file stream is then closed in finally.
                    return ms.ToArray();
                }
            }
            catch (FileNotFoundException)
            {
                // ignored intentionally
            }
            catch (Exception e)
            {
                // Any failure other than FileNotFoundException, for example a missing directory or
                // denied access, is logged with the file name, and the method falls through to
                // return null.
                EcResources.Logger.LogManager.GlobalLogger.LogException(AppStrings.ResourceStrings.k() + fileName + AppStrings.ResourceStrings.L(), e);
            }
            finally
            {
                if (inputStream != null)
                {
                    inputStream.Close();
                }
            }

            return null;
        }

        /// <summary>Returns the config to be read thus upgrades it if required</summary>
        /// <param name="configFile">The configuration file as Base64bytes</param>
        /// <returns>The config to be read from</returns>
        public static byte[] GetUpgradedConfigForRead(byte[] configFile)
        {
            // Returns bytes only for a cache entry whose original bytes equal the input. Such an
            // entry exists only after LoadConfigurationForRead has loaded, upgraded and re-saved
            // those same bytes. Unknown or never-upgraded input gives null.
            return ConfigCache.GetInstance().GetUpgraded(configFile);
        }

        /// <summary>Loads the binary configuration from memory upgrades it if required</summary>
        /// <param name="configFile">The configuration file as Base64bytes</param>
        /// <param name="skipAddOnError">skips firmware/slave repository AddOns on error (useful in SDK when only SCD operations are used)</param>
        /// <returns>The configuration or null on error</returns>
        public static EcConfiguration LoadConfigurationForRead(byte[] configFile, bool skipAddOnError = false)
        {
            // Repeated calls with equal bytes return the same cached instance, each file in its
            // own EngineSession. A failed load is also cached, as a null configuration, unless
            // skipAddOnError is true.
            return ConfigCache.GetInstance().GetOrLoad(configFile, skipAddOnError);
        }

        /// <summary>Loads the configuration file and updates it if required</summary>
        /// <param name="fileName">The configuration file path</param>
        /// <param name="configName">The name of the configuration (e.g. used for config log files)</param>
        /// <returns>true = no error, false = error (inspect callstack)</returns>
        public bool Load(string fileName, string configName)
        {
            bool flag;
            // The upgrade flag from LoadFile is discarded here.
            return this.LoadFile(fileName, configName, out flag);
        }

        /// <summary>
        /// Opens the file, delegates to Load(Stream, string, out bool) and passes on whether an
        /// upgrade ran. A missing file returns false without logging; other exceptions are logged.
        /// Load already disposes the stream, so the Close in finally runs on a closed FileStream,
        /// which tolerates it.
        /// </summary>
        private bool LoadFile(string fileName, string configName, out bool wasUpgraded)
        {
            Stream stream = null;
            wasUpgraded = false;
            try
            {
                stream = File.OpenRead(fileName);
                return this.Load(stream, configName, out wasUpgraded);
            }
            catch (FileNotFoundException)
            {
            }
            catch (Exception ex)
            {
                EcResources.Logger.LogManager.GlobalLogger.LogException(AppStrings.ResourceStrings.l() + fileName + AppStrings.ResourceStrings.L(), ex);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }

            return false;
        }

        /// <summary>Loads the configuration from a stream and updates it if required</summary>
        /// <param name="inStream">The stream to use</param>
        /// <param name="configName">The name of the configuration (e.g. used for config log files)</param>
        /// <returns>true = no error, false = error (inspect callstack)</returns>
        public bool Load(Stream inStream, string configName)
        {
            bool flag;
            return this.Load(inStream, configName, out flag);
        }

        public bool Load(Stream inStream, string configName, out bool wasUpgraded)
        {
            // Reads the first bytes to decide whether to decompress. The same result is passed to
            // UpgradeConfig as isCompressed for the legacy import.
            bool flag = EcConfiguration.HasGzipHeader(inStream);
            wasUpgraded = false;
            // Stays true until the finally below, covering deserialization, upgrade steps, device
            // creation and dependency updates.
            this.Loading = true;
            // HasGzipHeader leaves the stream advanced when it returns early with false. Rewinding
            // here makes deserialization start at the first byte in every case.
            inStream.Position = 0L;
            // Whenever one of the acatCoreOperation.Next() calls below returns false, the load
            // ends with false, even after Devices has been replaced.
            using (ProfileScope acatCoreOperation = ProfileScope.Begin(4))
            {
                // Disposing this stream at the end of the block also disposes inStream. When the
                // data is uncompressed they are the same object; when compressed, the GZipStream
                // closes its base stream. Callers get their stream back closed.
                using (Stream stream = flag ? new GZipStream(inStream, CompressionMode.Decompress) : inStream)
                {
                    try
                    {
                        ECATConfiguration ecatConfiguration;
                        // If the deserialized object is not an ECATConfiguration, the as cast
                        // gives null, and it is reported as incompatible with version 0 against
                        // DefaultLimit.
                        ecatConfiguration = Topology.DummyXmlUtils.Instance.GetSerializer(typeof(ECATConfiguration)).Deserialize(stream) as ECATConfiguration;
                        if (ecatConfiguration == null)
                        {
                            this.GetEngine().RaiseCoreCode(SeldaLorCode.EErrInCompatibleConfigFileVersion, new object[]
                            {
                                0,
                                EcDefaultSettings.DefaultLimit
                            });
                            return false;
                        }

                        if (!acatCoreOperation.Next())
                        {
                            return false;
                        }

                        List<EcDevice> list = null;
                        // num starts as the major version from the header, and UpgradeConfig
                        // raises it in place through ref. After an upgrade it holds the version
                        // reached, not the version in the file.
                        int num = ecatConfiguration.Metadata.GetFileFormatVersion();
                        if (num < EcDefaultSettings.DefaultLimit)
                        {
                            wasUpgraded = true;
                            // Step() is called only on the upgrade path, before the upgrade
                            // starts.
                            acatCoreOperation.Step();
                            // The raw inStream is passed, not the decompressing stream. The legacy
                            // import below version 15 rewinds it and reads the whole file again,
                            // with flag passed as isCompressed.
                            list = UpgradeConfig(inStream, flag, configName, this, ecatConfiguration, ref num);
                            if (list == null)
                            {
                                // The conversion error is raised only when no profiling run is
                                // active; the load returns false either way.
                                if (!ProfileScope.IsProfiling())
                                {
                                    this.GetEngine().RaiseCoreCode(SeldaLorCode.EErrConvertingProjectFailed,
                                        new object[] { ecatConfiguration.Metadata.ProgramBuild });
                                }
                                return false;
                            }
                        }

                        if (!acatCoreOperation.Next())
                        {
                            return false;
                        }

                        // Rejects both files newer than DefaultLimit and upgrades that ended below
                        // it. The reported version is read again from the header, so the message
                        // shows the file's original version, not num.
                        if (num != EcDefaultSettings.DefaultLimit)
                        {
                            this.GetEngine().RaiseCoreCode(SeldaLorCode.EErrInCompatibleConfigFileVersion,
                                new object[]
                                {
                                    ecatConfiguration.Metadata.GetFileFormatVersion(),
                                    EcDefaultSettings.DefaultLimit
                                });
                            return false;
                        }

                        // A different ProgramBuild only raises an informational code; loading
                        // continues.
                        if (!ecatConfiguration.Metadata.ProgramBuild.Equals(EcEniEngineDefaults.AssemblyVersionString))
                        {
                            this.GetEngine().RaiseCoreCode(SeldaLorCode.EInfConfigFileVersion,
                                new object[] { ecatConfiguration.Metadata.ProgramBuild });
                        }

                        // Skipped when the header has no computer name. Otherwise a mismatch with
                        // Environment.MachineName raises a warning, and loading continues.
                        if (!string.IsNullOrEmpty(ecatConfiguration.Metadata.ComputerName))
                        {
                            if (!ecatConfiguration.Metadata.ComputerName.Equals(Environment.MachineName))
                            {
                                this.GetEngine().RaiseCoreCode(SeldaLorCode.EWrnConfigFileFromOtherComputer, new object[0]);
                            }
                        }

                        // A null OemData is replaced by the N() resource string before comparing,
                        // and N() also stands in for a null result from GetProductVersionData. The
                        // warning is raised when the mapped text differs from the stored text.
                        var text = ecatConfiguration.Metadata.OemData ?? AppStrings.ResourceStrings.N();
                        string str;
                        if ((str = (EcEniEngineApp.GetProductVersionData(text) ?? AppStrings.ResourceStrings.N())) != text)
                        {
                            this.GetEngine().RaiseCoreCode(SeldaLorCode.EWrnConfigFileFromOtherProductVersion, new object[0]);
                        }

                        // A load that fails before this point leaves ConfigInfo and Devices as
                        // they were.
                        this.ConfigInfo = ecatConfiguration.Metadata;
                        // An upgraded load reuses the devices built during the upgrade. Otherwise
                        // devices are built fresh from the deserialized ConfigDevice records.
                        this.Devices = ((list != null) ? list : EcConfiguration.CreateDevices(this, ecatConfiguration));
                        if (!acatCoreOperation.Next())
                        {
                            return false;
                        }

                        // Dependencies are updated only after ConfigInfo and Devices are set; see
                        // UpdateDeviceDependencies for the two passes per device.
                        this.UpdateDeviceDependencies(this.Devices);
                        if (!acatCoreOperation.Next())
                        {
                            return false;
                        }

                        return true;
                    }
                    catch (Exception ex)
                    {
                        // Any exception from deserialization, an upgrade step or device creation
                        // is logged, and the method returns false. One example is a non-numeric
                        // cyclic task ID in the version 17 step, which uint.Parse rejects. The
                        // finally still clears Loading.
                        EcResources.Logger.LogManager.GlobalLogger.LogException(AppStrings.ResourceStrings.M(), ex);
                    }
                    finally
                    {
                        this.Loading = false;
                    }
                }

            }

            return false;
        }

        /// <summary>Updates the dependencies of the devices list</summary>
        /// <param name="devices">The devices</param>
        /// <remarks>Internal use only!</remarks>
        public void UpdateDeviceDependencies(List<EcDevice> devices)
        {
            // For each device, the first update runs with the slave repository's HideErrors set
            // and false as argument. The second runs with HideErrors cleared and true as argument.
            // One device finishes both passes before the next starts, and HideErrors ends false
            // whatever its earlier value.
            foreach (EcDevice ecDevice in devices)
            {
                ecDevice.GetSlaveRepository().HideErrors = true;
                ecDevice.UpdateDependencies(false);
                ecDevice.GetSlaveRepository().HideErrors = false;
                ecDevice.UpdateDependencies(true);
            }
        }

        /// <summary>Saves the contents of the configuration to a file</summary>
        /// <param name="fileName">The configuration file path</param>
        /// <returns>true = no error, false = error (inspect callstack)</returns>
        public bool Save(string fileName)
        {
            try
            {
                // FileMode.Create creates the file or truncates it, and the using closes it
                // whether or not the save succeeded.
                using (Stream outStream = File.Open(fileName, FileMode.Create, FileAccess.Write))
                {
                    // skipCreationDate is false, so files saved by name carry a creation date.
                    return this.Save(outStream, false);
                }
            }
            catch (Exception e)
            {
                EcResources.Logger.LogManager.GlobalLogger.LogException(
                    AppStrings.ResourceStrings.n() + fileName + AppStrings.ResourceStrings.L(), e);
            }
            return false;
        }

        /// <summary>Saves the configuration to a stream</summary>
        /// <param name="outStream">The stream to use</param>
        /// <param name="skipCreationDate">Whether to add a date of creation in the saved file.</param>
        /// <returns>true = no error, false = error (inspect callstack)</returns>
        public bool Save(Stream outStream, bool skipCreationDate = false)
        {
            try
            {
                // WriteToStream disposes its GZipStream, which closes the stream it wraps. Giving
                // it this MemoryStream instead of outStream leaves outStream open for the caller.
                using (MemoryStream memStream = new MemoryStream())
                {
                    if (!this.WriteToStream(memStream, skipCreationDate))
                    {
                        return false;
                    }

                    // ToArray still works on a closed MemoryStream. The bytes are wrapped in a
                    // fresh stream positioned at 0 for CopyStream.
                    using (MemoryStream tempStream = new MemoryStream(memStream.ToArray()))
                    {
                        EniFileWriter.CopyStream(tempStream, outStream);
                        // Sets outStream's length to tempStream.Position, the number of bytes read
                        // from the buffer. When writing started at position 0, this cuts off
                        // leftover bytes from longer earlier content. outStream must support
                        // seeking and writing, otherwise the exception is logged below.
                        outStream.SetLength(tempStream.Position);
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                EcResources.Logger.LogManager.GlobalLogger.LogException(
                    AppStrings.ResourceStrings.O(), e);
            }
            return false;
        }

        /// <summary>
        /// Builds the header written on every save: the version formatted through the o() resource,
        /// an optional local creation date, the current user, this assembly's build string, the
        /// machine name and OEM data. A file saved and reloaded on the same machine by the same
        /// build raises neither the build info code nor the other-computer warning.
        /// </summary>
        internal static Metadata CreateMetadata(int version, bool skipCreationDate = false)
        {
            Metadata metadata = new Metadata
            {
                FileFormatVersion = string.Format(AppStrings.ResourceStrings.o(), version)
            };
            // GetOrLoad passes true here, so the upgraded bytes it caches do not depend on the
            // time of the call.
            if (!skipCreationDate)
            {
                metadata.FileCreationDate = DateTime.Now.ToString(AppStrings.ResourceStrings.P());
            }

            metadata.FileCreator = Environment.UserName;
            metadata.ProgramBuild = EcEniEngineDefaults.AssemblyVersionString;
            metadata.ComputerName = Environment.MachineName;
            metadata.OemData = EcEniEngineApp.GetProductVersionData((string)null);
            return metadata;
        }

        internal bool WriteToStream(Stream outStream, bool skipCreationDate = false)
        {
            // The header always carries DefaultLimit as its version, which Load reads back without
            // running any upgrade step.
            ECATConfiguration ecatConfiguration = new ECATConfiguration
            {
                Metadata = EcConfiguration.CreateMetadata(EcDefaultSettings.DefaultLimit, skipCreationDate)
            };
            foreach (EcDevice ecDevice in this.Devices)
            {
                // Each device serializes to a ConfigDevice record; a result of any other type
                // becomes a null entry through the as cast.
                ecatConfiguration.Devices.Add(ecDevice.Serialize() as EcDevice.ConfigDevice);
            }

            // Ending this using flushes the compressed data and also closes outStream, because the
            // GZipStream does not leave its base stream open.
            using (Stream stream = CompressOutput ? new GZipStream(outStream, CompressionMode.Compress) : outStream)
            {
                Topology.DummyXmlUtils.Instance.GetSerializer(typeof(ECATConfiguration)).Serialize(stream, ecatConfiguration);
                return true;
            }
        }

        internal static bool HasGzipHeader(Stream stream)
        {
            // Compares the stream's first three bytes with a fixed signature and rewinds the
            // stream to 0 when all three were read.
            return EcConfiguration.StartsWith(stream, new byte[]
            {
                31,
                139,
                8
            });
        }

        private static bool StartsWith(Stream stream, byte[] signature)
        {
            // A stream shorter than the signature cannot match and is left unread. Reading Length
            // requires a seekable stream.
            if (stream.Length < (long)signature.Length)
            {
                return false;
            }

            byte[] array = new byte[signature.Length];
            int num = signature.Length;
            int num2 = 0;
            // Read may return fewer bytes than asked, so the loop keeps filling the array at
            // offset num2 until every byte is in. A zero-length read means end of stream and
            // returns false without rewinding.
            while (num > 0)
            {
                int num3 = stream.Read(array, num2, num);
                if (num3 == 0)
                {
                    return false;
                }

                num -= num3;
                num2 += num3;
            }

            // The rewind happens before the comparison, so after a full read the stream is at 0
            // whether the bytes match or not.
            stream.Position = 0L;
            return Enumerable.SequenceEqual<byte>(array, signature);
        }

        /// <summary>
        /// Builds one device per ConfigDevice record with no EMI handle, and suspends the device's
        /// project file around Deserialize. If Next() returns false, the devices built so far are
        /// returned, not null. The caller decides whether the list becomes Devices.
        /// </summary>
        private static List<EcDevice> CreateDevices(EcConfiguration configuration, ECATConfiguration cfg)
        {
            var list = new List<EcDevice>();
            using (ProfileScope scope = ProfileScope.Begin(cfg.Devices.Count))
            {
                foreach (EcDevice.ConfigDevice value in cfg.Devices)
                {
                    EcDevice ecDevice = EcDevice.CreateDevice(configuration, null);
                    ecDevice.GetProjectFile().SetSuspended(true);
                    ecDevice.Deserialize(value);
                    ecDevice.GetProjectFile().SetSuspended(false);
                    list.Add(ecDevice);
                    if (!scope.Next())
                    {
                        return list;
                    }
                }
            }

            return list;
        }

        /// <summary>Upgrades a configuration file to the newest version and updates the version number in the given file format version parameter</summary>
        /// <param name="inStream">The stream to use</param>
        /// <param name="isCompressed">Whether the stream is compressed or not</param>
        /// <param name="configName">The name of the configuration (needed to generate log file wit unique name)</param>
        /// <param name="configuration">The configuration object to use (must be in loading state)</param>
        /// <param name="cfg">The raw configuration</param>
        /// <param name="fileFormatVersion">The version of the configuration file</param>
        /// <returns>The configuration or null on error</returns>
        public static List<EcDevice> UpgradeConfig(Stream inStream, bool isCompressed, string configName,
            EcConfiguration configuration, ECATConfiguration cfg, ref int fileFormatVersion)
        {
            // Has two stages: files below version 15 go through the legacy importer, then
            // UpgradeFromVersion15 runs the remaining steps. For files at 15 or above, list stays
            // null, and the later steps build devices from cfg.
            using (ProfileScope scope = ProfileScope.Begin(2))
            {
                List<EcDevice> list = null;
                if (fileFormatVersion < 15)
                {
                    // Saves SystemAssert, ThrowException, EnableNiSlotSlavePatch,
                    // DisableMergeMdpProfileOnRequest and IndentXmlFiles, then sets them for the
                    // import. The saved values are written back as soon as ImportFromStream
                    // returns, before its result is checked.
                    bool systemAssert = EcResources.Logger.InternalError.SystemAssert;
                    bool throwException = EcResources.Logger.InternalError.ThrowException;
                    EcResources.Logger.InternalError.SystemAssert = false;
                    EcResources.Logger.InternalError.ThrowException = false;
                    bool enableNiSlotSlavePatch = EcEniEngineDefaults.EnableNiSlotSlavePatch;
                    EcEniEngineDefaults.EnableNiSlotSlavePatch = false;
                    bool disableMergeMdpProfileOnRequest = EcEniEngineDefaults.DisableMergeMdpProfileOnRequest;
                    EcEniEngineDefaults.DisableMergeMdpProfileOnRequest = true;
                    bool indentXmlFiles = EcEniEngineDefaults.IndentXmlFiles;
                    EcEniEngineDefaults.IndentXmlFiles = true;
                    // The deserializer in Load has already read inStream, so it is rewound for the
                    // importer to read the whole file again.
                    inStream.Position = 0L;
                    list = DeviceCommitter.ImportFromStream(configuration.GetEngine(), inStream,
                        isCompressed, configName);
                    EcResources.Logger.InternalError.SystemAssert = systemAssert;
                    EcResources.Logger.InternalError.ThrowException = throwException;
                    EcEniEngineDefaults.EnableNiSlotSlavePatch = enableNiSlotSlavePatch;
                    EcEniEngineDefaults.DisableMergeMdpProfileOnRequest = disableMergeMdpProfileOnRequest;
                    EcEniEngineDefaults.IndentXmlFiles = indentXmlFiles;
                    if (list == null)
                    {
                        return null;
                    }

                    // A successful import sets the version to 15, so the following steps start
                    // with the one for 16.
                    fileFormatVersion = 15;
                    UpgradeV15.EcConfiguration.CleanupEccCache();
                }

                if (!scope.Next())
                {
                    return null;
                }

                if (!EcConfiguration.UpgradeFromVersion15(configuration, cfg, ref list, ref fileFormatVersion))
                {
                    return null;
                }

                if (!scope.Next())
                {
                    return null;
                }

                return list;
            }
        }

        /// <summary>
        /// Applies the steps for versions 16 to 20 in order. Each step runs only when
        /// fileFormatVersion is below its target, builds devices from cfg if there are none yet,
        /// and sets fileFormatVersion to its target when done. A false Next() between steps returns
        /// false, with fileFormatVersion at the last completed step.
        /// </summary>
        private static bool UpgradeFromVersion15(EcConfiguration configuration, ECATConfiguration cfg,
            ref List<EcDevice> devices, ref int fileFormatVersion)
        {
            using (ProfileScope scope = ProfileScope.Begin(EcDefaultSettings.DefaultLimit - 15))
            {
                if (fileFormatVersion < 16)
                {
                    if (devices == null)
                    {
                        devices = EcConfiguration.CreateDevices(configuration, cfg);
                    }

                    foreach (EcDevice ecDevice in devices)
                    {
                        foreach (EcTree.Entry entry in from x in ecDevice.Tree.Entries
                            where x.Type == EcTree.EntryType.EHcSlave
                            select x)
                        {
                            // Only single-value slave entries are widened, so entries that already
                            // hold more values are left unchanged. A one-value entry becomes three
                            // values: TypeDataAsUint, uint.MaxValue and (uint)EPortUndef.
                            if (entry.TypeDataAsUintArray.Length == 1)
                            {
                                EcSlave.SlavePort.PortName portName = EcSlave.SlavePort.PortName.EPortUndef;
                                entry.TypeDataAsUintArray = new[]
                                {
                                    entry.TypeDataAsUint,
                                    uint.MaxValue,
                                    (uint)portName
                                };
                            }
                        }
                    }

                    fileFormatVersion = 16;
                }

                if (!scope.Next())
                {
                    return false;
                }

                if (fileFormatVersion < 17)
                {
                    if (devices == null)
                    {
                        devices = EcConfiguration.CreateDevices(configuration, cfg);
                    }

                    // Sets HideErrors on each device's slave repository for this step and clears
                    // it at the end.
                    EcConfiguration.SetDevicesLoading(devices, true);

                    // Maps an old cyclic task index to its parsed TaskId, with one map per device.
                    // A device's map is cleared when that device has no duplicate task IDs.
                    var dictionaries = new Dictionary<EcDevice, Dictionary<uint, uint>>();
                    foreach (EcDevice ecDevice in devices)
                    {
                        var dictionary = new Dictionary<uint, uint>();
                        dictionaries[ecDevice] = dictionary;
                        List<EcDeviceCfgSettings.CyclicTask> list =
                            new List<EcDeviceCfgSettings.CyclicTask>();
                        foreach (EcDeviceCfgSettings.CyclicTask cyclicTask in ecDevice.SettingsData.Settings
                            .CyclicTasks)
                        {
                            // Each task is recorded under its list index with its TaskId parsed as
                            // uint, and the first task with a given TaskId is kept. Example:
                            // TaskIds "1", "2", "1" give the map {0→1, 1→2, 2→1} and keep the
                            // tasks at indexes 0 and 1.
                            dictionary.Add(
                                (uint)ecDevice.SettingsData.Settings.CyclicTasks.IndexOf(cyclicTask),
                                uint.Parse(cyclicTask.TaskId));
                            if (!list.Any((EcDeviceCfgSettings.CyclicTask x) =>
                                    x.TaskId.Equals(cyclicTask.TaskId)))
                            {
                                list.Add(cyclicTask);
                            }
                        }

                        // When duplicates were dropped, the shortened list replaces the old one
                        // and is written back. Otherwise the map is emptied, and the sync-unit
                        // pass below keeps the raw indexes.
                        if (list.Count != ecDevice.SettingsData.Settings.CyclicTasks.Count)
                        {
                            ecDevice.SettingsData.Settings.CyclicTasks.Clear();
                            ecDevice.SettingsData.Settings.CyclicTasks.AddRange(list);
                            ecDevice.SettingsData.Write(ecDevice.SettingsData.Settings, false);
                        }
                        else
                        {
                            dictionary.Clear();
                        }
                    }

                    foreach (EcDevice ecDevice in devices)
                    {
                        Dictionary<uint, uint> dictionary = dictionaries[ecDevice];
                        foreach (EcSlave ecSlave in ecDevice.Slaves)
                        {
                            List<EcSlaveCfgPdo.SyncUnit> syncUnits = ecSlave.PdosData.SyncUnits;
                            foreach (EcSlaveCfgPdo.SyncUnit syncUnit in syncUnits)
                            {
                                // A sync unit with CyclicTaskIdx 0 gets no pair. The pair's
                                // SlaveSu is the sync unit's position in the slave's list.
                                if (syncUnit.CyclicTaskIdx != 0U)
                                {
                                    EcDeviceCfgCyclicTasks.SyncUnitPair syncUnitPair =
                                        new EcDeviceCfgCyclicTasks.SyncUnitPair
                                        {
                                            SlaveAddress = ecSlave.Address,
                                            SlaveSu = syncUnits.IndexOf(syncUnit),
                                            SyncUnit = syncUnit.CyclicTaskIdx
                                        };
                                    // With the example map above, a sync unit with CyclicTaskIdx 2
                                    // gets SyncUnit 1; an index missing from the map keeps its raw
                                    // value.
                                    if (dictionary.Count > 0)
                                    {
                                        if (dictionary.ContainsKey(syncUnit.CyclicTaskIdx))
                                        {
                                            syncUnitPair.SyncUnit = dictionary[syncUnit.CyclicTaskIdx];
                                        }
                                    }

                                    // Pairs are appended to the device's existing SyncUnitPairs,
                                    // which are written once per device after all its slaves.
                                    ecDevice.CyclicTasksData.SyncUnitPairs.Add(syncUnitPair);
                                }
                            }
                        }

                        ecDevice.CyclicTasksData.Write(ecDevice.CyclicTasksData.MasterSyncUnits,
                            ecDevice.CyclicTasksData.SyncUnitPairs, false);
                    }

                    EcConfiguration.SetDevicesLoading(devices, false);

                    fileFormatVersion = 17;
                }

                if (!scope.Next())
                {
                    return false;
                }

                if (fileFormatVersion < 18)
                {
                    if (devices == null)
                    {
                        devices = EcConfiguration.CreateDevices(configuration, cfg);
                    }

                    EcConfiguration.SetDevicesLoading(devices, true);

                    foreach (EcDevice device in devices)
                    {
                        foreach (EcDeviceCfgCyclicTasks.MasterSyncUnit masterSyncUnit in device.CyclicTasksData
                            .MasterSyncUnits)
                        {
                            // Each master sync unit with an ID below 1000 moves to one above the
                            // device's current maximum, but never below 1000, and every pair that
                            // pointed at the old ID follows it. Example: IDs 1 and 2 become 1000
                            // and 1001, because after the first move the maximum is 1000. With a
                            // maximum of 65535, the ushort cast wraps the sum to 0, which is
                            // raised to 1000.
                            if (masterSyncUnit.SyncUnitId < 1000)
                            {
                                ushort syncUnitId = masterSyncUnit.SyncUnitId;
                                masterSyncUnit.SyncUnitId = (ushort)(device.CyclicTasksData.MasterSyncUnits
                                    .Max((EcDeviceCfgCyclicTasks.MasterSyncUnit x) => x.SyncUnitId) + 1);
                                if (masterSyncUnit.SyncUnitId < 1000)
                                {
                                    masterSyncUnit.SyncUnitId = 1000;
                                }

                                foreach (EcDeviceCfgCyclicTasks.SyncUnitPair syncUnitPair in device
                                    .CyclicTasksData.SyncUnitPairs)
                                {
                                    if (syncUnitPair.SyncUnit == syncUnitId)
                                    {
                                        syncUnitPair.SyncUnit = masterSyncUnit.SyncUnitId;
                                    }
                                }
                            }
                        }

                        // The renumbered units and pairs are written back, then copied into
                        // source. That snapshot is searched below while SyncUnitPairs itself may
                        // change.
                        device.CyclicTasksData.Write(device.CyclicTasksData.MasterSyncUnits,
                            device.CyclicTasksData.SyncUnitPairs, false);
                        List<EcDeviceCfgCyclicTasks.SyncUnitPair> source =
                            device.CyclicTasksData.SyncUnitPairs.ToList<EcDeviceCfgCyclicTasks.SyncUnitPair>();
                        // flag4 is true when there are at least two groups and all share the first
                        // group's MsuId; then every group is renumbered from 10. Example: three
                        // groups with MsuId 5 get 10, 11 and 12. With MsuIds 0, 7, 0, only the
                        // zeros change, to 10 and 11.
                        bool flag4 = device.GroupsData.Groups.Count > 1 && device.GroupsData.Groups.Count(
                            g => g.MsuId == device.GroupsData.Groups[0].MsuId) ==
                            device.GroupsData.Groups.Count;
                        ushort num = 10;
                        foreach (EcDeviceCfgGroups.Group group in device.GroupsData.Groups)
                        {
                            if (group.MsuId == 0 || flag4)
                            {
                                group.MsuId = num++;
                            }

                            // An unnamed group takes its HcGroupName, or, when that is empty too,
                            // a name formatted through GC() from its list index. HcGroupName is
                            // then reset to the N() resource string. Named groups keep both
                            // fields.
                            if (string.IsNullOrEmpty(group.Name))
                            {
                                if (string.IsNullOrEmpty(group.HcGroupName))
                                {
                                    group.Name = string.Format(AppStrings.ResourceStrings.GC(), device.GroupsData.Groups.IndexOf(group));
                                }
                                else
                                {
                                    group.Name = group.HcGroupName;
                                }

                                group.HcGroupName = AppStrings.ResourceStrings.N();
                            }

                            device.GroupsData.Update(group, true);
                            List<EcDeviceCfgCyclicTasks.SyncUnitPair> syncUnitsForGroup =
                                new List<EcDeviceCfgCyclicTasks.SyncUnitPair>();
                            // Builds a pair for every sync unit of every slave in the group.
                            // SyncUnit is copied from a snapshot pair for the same slave address
                            // and sync-unit index only when that value is between 1 and 9;
                            // otherwise it keeps its default. Pairs moved to 1000 or above earlier
                            // in this step never fall in that range.
                            foreach (EcSlave slave in device.GroupsData.GroupToSlaves(group))
                            {
                                foreach (EcSlaveCfgPdo.SyncUnit syncUnitPdo in slave.PdosData.SyncUnits)
                                {
                                    EcDeviceCfgCyclicTasks.SyncUnitPair syncPair =
                                        new EcDeviceCfgCyclicTasks.SyncUnitPair
                                        {
                                            SlaveAddress = slave.Address,
                                            SlaveSu = slave.PdosData.SyncUnits.IndexOf(syncUnitPdo)
                                        };
                                    EcDeviceCfgCyclicTasks.SyncUnitPair syncUnitPair2 = source.FirstOrDefault(s =>
                                        s.SlaveAddress == slave.Address &&
                                        s.SlaveSu == syncPair.SlaveSu && s.SyncUnit > 0U &&
                                        s.SyncUnit < 10U);
                                    if (syncUnitPair2 != null)
                                    {
                                        syncPair.SyncUnit = syncUnitPair2.SyncUnit;
                                    }

                                    syncUnitsForGroup.Add(syncPair);
                                }
                            }

                            if (syncUnitsForGroup.Count > 0)
                            {
                                // When all the group's pairs share the first pair's SyncUnit and
                                // it is above 0, that value becomes the group's TaskId. Example:
                                // pairs all at 3 give TaskId 3; pairs all at 0 change nothing.
                                if (syncUnitsForGroup.Count(s => s.SyncUnit == syncUnitsForGroup[0].SyncUnit) ==
                                    syncUnitsForGroup.Count)
                                {
                                    if (syncUnitsForGroup[0].SyncUnit > 0U)
                                    {
                                        group.TaskId = (ushort)syncUnitsForGroup[0].SyncUnit;
                                        device.GroupsData.Update(group, true);
                                    }
                                }
                                else
                                {
                                    // When the values are mixed, RemoveSyncUnitPairs is called for
                                    // each pair above 0 with its slave address and sync-unit
                                    // index, and the pair is then added back. Pairs at 0 are not
                                    // added. The list is written once after the loop.
                                    foreach (EcDeviceCfgCyclicTasks.SyncUnitPair syncUnitPair in syncUnitsForGroup)
                                    {
                                        if (syncUnitPair.SyncUnit > 0U)
                                        {
                                            EcDeviceCfgCyclicTasks.RemoveSyncUnitPairs(
                                                device.CyclicTasksData.SyncUnitPairs, syncUnitPair.SlaveAddress,
                                                syncUnitPair.SlaveSu);
                                            device.CyclicTasksData.SyncUnitPairs.Add(syncUnitPair);
                                        }
                                    }

                                    device.CyclicTasksData.Write(device.CyclicTasksData.MasterSyncUnits,
                                        device.CyclicTasksData.SyncUnitPairs, false);
                                }
                            }
                        }
                    }

                    EcConfiguration.SetDevicesLoading(devices, false);

                    fileFormatVersion = 18;
                }

                if (!scope.Next())
                {
                    return false;
                }

                if (fileFormatVersion < 19)
                {
                    if (devices == null)
                    {
                        devices = EcConfiguration.CreateDevices(configuration, cfg);
                    }

                    EcConfiguration.SetDevicesLoading(devices, true);

                    foreach (EcDevice ecDevice in devices)
                    {
                        // Copies the older mode field into Mode through a plain enum cast, so
                        // numeric values carry over unchanged, and writes the settings back.
                        ecDevice.SettingsData.Settings.Mode =
                            (EcDeviceCfgSettings.MasterMode)ecDevice.SettingsData.Settings.ModeUntilV28;
                        ecDevice.SettingsData.Write(ecDevice.SettingsData.Settings, false);
                    }

                    EcConfiguration.SetDevicesLoading(devices, false);

                    fileFormatVersion = 19;
                }

                if (!scope.Next())
                {
                    return false;
                }

                if (fileFormatVersion < 20)
                {
                    if (devices == null)
                    {
                        devices = EcConfiguration.CreateDevices(configuration, cfg);
                    }

                    foreach (EcDevice ecDevice in devices)
                    {
                        foreach (EcSlave ecSlave in ecDevice.Slaves)
                        {
                            // ESI data is reloaded through each slave's session cache whether or
                            // not XML slave support is enabled.
                            ecSlave.GetEniSlave().GetEniDocument().GetSession().EsiSlaveCache.ReloadEsiData(true);
                        }
                    }

                    if (EcEniEngineDefaults.EnableXmlSlaveSupport)
                    {
                        EcConfiguration.SetDevicesLoading(devices, true);
                        foreach (EcDevice ecDevice in devices)
                        {
                            foreach (EcSlave ecSlave in ecDevice.Slaves)
                            {
                                // Only slaves whose XML values are configured and whose source
                                // name equals the pz() or Qa() resource string are changed.
                                if (ecSlave.GetXmlValues().IsConfigured())
                                {
                                    if (ecSlave.GetXmlValues().GetSourceName().Equals(AppStrings.ResourceStrings.pz()) || ecSlave.GetXmlValues().GetSourceName().Equals(AppStrings.ResourceStrings.Qa()))
                                    {
                                        // The variables are copied to an array before the PDO
                                        // entries change, and the renaming below works from this
                                        // copy.
                                        EcSlaveCfgVariables.Variable[] array =
                                            ecSlave.VariablesData.Variables.ToArray<EcSlaveCfgVariables.Variable>
                                                ();
                                        List<string> list2 = new List<string>();
                                        SlaveConfiguration2.AddDataTypeInfo(ecSlave.GetEniSlave(), list2);
                                        // Each data-type string with exactly two comma-separated
                                        // parts is written into the PDO config whose Index equals
                                        // 4096 plus the string's position, and only if that config
                                        // has exactly two entries. Example: a second string "a,b"
                                        // sets the two entries of the config with Index 4097 to a
                                        // and b. Strings with another number of parts are skipped.
                                        for (int i = 0; i < list2.Count; i++)
                                        {
                                            string[] array2 = list2[i].Split(new char[]
                                            {
                                                ','
                                            });
                                            if (array2.Length == 2)
                                            {
                                                SlaveConfiguration2.PdoConfig entry = ecSlave.GetXmlValues().GetPdoConfigs()
                                                    .FirstOrDefault(e => (long)((ulong)e.Index) == 4096L + (long)i);
                                                if (entry != null)
                                                {
                                                    if (entry.Entries.Count == 2)
                                                    {
                                                        ecSlave.GetXmlValues().SetEntryValue(entry.Entries[0], array2[0], true);
                                                        ecSlave.GetXmlValues().SetEntryValue(entry.Entries[1], array2[1], true);
                                                    }
                                                }
                                            }
                                        }

                                        // Slave dependencies are updated once after the PDO values
                                        // are set, and again after renaming when there were
                                        // variables.
                                        if (list2.Count > 0)
                                        {
                                            ecSlave.UpdateSlaveDependencies(false);
                                        }

                                        if (array.Length != 0)
                                        {
                                            // A boolean from the device's EMI master-group
                                            // property keyed by GB() picks the naming rule.
                                            // Example: when it is true, a variable with no
                                            // CustomName, Path "P." and Name "x" gets "P.x". When
                                            // it is false, the plain Name is used.
                                            bool asBoolean = ecDevice.Emi.MasterGrp[AppStrings.ResourceStrings.GB()]
                                                .GetAsBoolean(EcEmiProperty.EObject.EValue);
                                            foreach (EcSlaveCfgVariables.Variable variable in array)
                                            {
                                                string name = asBoolean
                                                    ? (string.IsNullOrEmpty(variable.CustomName)
                                                        ? variable.Path + variable.Name
                                                        : variable.CustomName)
                                                    : variable.Name;
                                                ecSlave.VariablesData.WriteName(variable, name, asBoolean, true);
                                            }

                                            ecSlave.UpdateSlaveDependencies(false);
                                        }
                                    }
                                }
                            }
                        }

                        EcConfiguration.SetDevicesLoading(devices, false);
                    }

                    fileFormatVersion = 20;
                }

                if (!scope.Next())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Sets or clears HideErrors on every device's slave repository. The upgrade steps call it
        /// with true before changing devices and with false afterwards.
        /// </summary>
        private static void SetDevicesLoading(List<EcDevice> devices, bool loading)
        {
            foreach (EcDevice ecDevice in devices)
            {
                ecDevice.GetSlaveRepository().HideErrors = loading;
            }
        }

        [Serializable]
        public class KeyValue<TKey, TValue>
        {
            private TKey _key;
            private TValue _value;

            public TKey Key
            {
                get
                {
                    return this._key;
                }

                set
                {
                    this._key = value;
                }
            }

            public TValue Value
            {
                get
                {
                    return this._value;
                }

                set
                {
                    this._value = value;
                }
            }

            public KeyValue()
            {
            }

            public KeyValue(TKey key, TValue value)
            {
                this.Key = key;
                this.Value = value;
            }
        }

        /// <summary>
        /// Static cache behind the read-only loading methods. GetInstance creates the single
        /// instance on first use. Only GetOrLoad adds entries, and ClearCache removes them all at
        /// once.
        /// </summary>
        private class ConfigCache
        {
            private static ConfigCache _instance;
            private readonly List<CacheEntry> _entries;

            public static ConfigCache GetInstance()
            {
                return _instance ?? (ConfigCache._instance = new ConfigCache());
            }

            private ConfigCache()
            {
                this._entries = new List<CacheEntry>();
            }

            public void ClearCache()
            {
                foreach (CacheEntry entry in this._entries)
                {
                    // Entries from failed loads hold a null configuration and have no session to
                    // dispose; they are simply dropped.
                    if (entry.GetConfig() != null)
                    {
                        entry.GetConfig().GetEngine().Dispose();
                    }
                }

                this._entries.Clear();
            }

            public bool Contains(byte[] fileBytes)
            {
                // A linear scan with byte-by-byte comparison, so the cost grows with the number of
                // entries and with the file size.
                if (this._entries.FirstOrDefault((CacheEntry entry) =>
                        entry.GetUpgradedData().SequenceEqual<byte>(fileBytes) ||
                        (entry.GetOriginalData() != null && entry.GetOriginalData().SequenceEqual<byte>(fileBytes))) != null)
                {
                    return true;
                }

                return false;
            }

            public byte[] GetUpgraded(byte[] bytes)
            {
                // Entries stored without an upgrade have no original bytes and never match here.
                CacheEntry cacheEntry = this._entries.FirstOrDefault((CacheEntry x) =>
                    x.GetOriginalData() != null && x.GetOriginalData().SequenceEqual<byte>(bytes));
                if (cacheEntry != null)
                {
                    return cacheEntry.GetUpgradedData();
                }

                return null;
            }

            public EcConfiguration GetOrLoad(byte[] bytes, bool skipAddOnError)
            {
                // The argument assertion rejects a null array, which returns null without creating
                // an entry.
                if (EcResources.Logger.InternalError.AssertArgument(bytes != null, AppStrings.ResourceStrings.vs()))
                {
                    return null;
                }

                // Uses the same match rule as Contains, so the original file and its upgraded form
                // lead to the same entry.
                CacheEntry cacheEntry = this._entries.FirstOrDefault((CacheEntry x) =>
                    x.GetUpgradedData().SequenceEqual<byte>(bytes) || x.GetOriginalData() != null && x.GetOriginalData().SequenceEqual<byte>(bytes));
                if (cacheEntry != null)
                {
                    return cacheEntry.GetConfig();
                }

                bool flag;
                // Each new file gets its own EngineSession, which stays reachable through the
                // cached configuration until ClearCache disposes it.
                EngineSession session = new EngineSession(null, null);
                using (MemoryStream memoryStream = new MemoryStream(bytes))
                {
                    // Load disposes memoryStream itself. On failure session becomes null, so any
                    // entry created below holds a null configuration.
                    if (!session.GetConfiguration().Load(memoryStream, AppStrings.ResourceStrings.N(), out flag))
                    {
                        session = null;
                    }
                }

                byte[] array = null;
                // Only an upgraded load is saved back, without a creation date. On success the
                // entry keeps the input as its original bytes and the saved output as its upgraded
                // bytes. If saving fails, bytes stays the input and no original bytes are kept.
                if (flag && session != null)
                {
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        if (session.GetConfiguration().Save(memoryStream, true))
                        {
                            array = bytes;
                            bytes = memoryStream.ToArray();
                        }
                    }
                }

                var ectconfiguration = (session != null) ? session.GetConfiguration() : null;
                // With skipAddOnError, a failed load returns null without an entry, so a later
                // call tries again. Without it, the failure is cached and later calls get null
                // from the cache.
                if (ectconfiguration == null && skipAddOnError)
                {
                    return null;
                }

                // Example: an old file A upgraded to B is stored with A as original and B as
                // upgraded data. GetOrLoad(A) and GetOrLoad(B) then return the same configuration,
                // and GetUpgraded(A) returns B.
                CacheEntry newEntry = new CacheEntry();
                newEntry.SetUpgradedData(bytes);
                newEntry.SetOriginalData(array);
                newEntry.SetConfig(ectconfiguration);
                this._entries.Add(newEntry);
                return ectconfiguration;
            }

            /// <summary>
            /// One cached file: its upgraded or unchanged bytes, the original bytes only when an
            /// upgrade was saved, and the configuration, which is null after a failed load.
            /// </summary>
            private class CacheEntry
            {
                private byte[] _originalData;
                private byte[] _upgradedData;
                private EcConfiguration _config;

                public byte[] GetOriginalData()
                {
                    return this._originalData;
                }

                public void SetOriginalData(byte[] data)
                {
                    this._originalData = data;
                }

                public byte[] GetUpgradedData()
                {
                    return this._upgradedData;
                }

                public void SetUpgradedData(byte[] data)
                {
                    this._upgradedData = data;
                }

                public EcConfiguration GetConfig()
                {
                    return this._config;
                }

                public void SetConfig(EcConfiguration config)
                {
                    this._config = config;
                }
            }
        }

        /// <summary>
        /// Header of a configuration file; Load reads its version and origin fields back for its
        /// checks, and CreateMetadata fills them on save.
        /// </summary>
        public class Metadata
        {
            public string FileFormatVersion { get; set; }

            public string FileCreationDate { get; set; }

            public string FileCreator { get; set; }

            public string ProgramBuild { get; set; }

            public string ComputerName { get; set; }

            public string OemData { get; set; }

            /// <summary>
            /// Takes the major part of the version string; for example, "18.2" gives 18. A
            /// non-numeric major part gives 1 (unless it is the version as CreateMetadata writes it),
            /// so the file is treated as the oldest format. The
            /// method throws if FileFormatVersion is null.
            /// </summary>
            public int GetFileFormatVersion()
            {
                // Split always returns at least one element, so a version such as "abc" goes to
                // the fallbacks below.
                string[] array = this.FileFormatVersion.Split(new char[]
                {
                    '.'
                });
                int result;
                if (array.Length != 0 && int.TryParse(array[0], out result))
                {
                    return result;
                }

                // The version this engine writes itself (CreateMetadata) is read in the same form.
                if (this.FileFormatVersion == string.Format(AppStrings.ResourceStrings.o(), EcDefaultSettings.DefaultLimit))
                {
                    return EcDefaultSettings.DefaultLimit;
                }

                return 1;
            }
        }

        /// <summary>
        /// Plain data holder of a numeric type and an array of strings.
        /// </summary>
        public class Task
        {
            public uint Type { get; set; }

            public string[] Data { get; set; }
        }

        /// <summary>
        /// Root object that goes through the serializer: the Metadata header and one ConfigDevice
        /// record per device.
        /// </summary>
        public class ECATConfiguration
        {
            public Metadata Metadata { get; set; }

            public List<EcDevice.ConfigDevice> Devices { get; set; }

            public ECATConfiguration()
            {
                // Devices is created here, so WriteToStream can add records right after
                // construction.
                this.Devices = new List<EcDevice.ConfigDevice>();
            }
        }
    }
}
