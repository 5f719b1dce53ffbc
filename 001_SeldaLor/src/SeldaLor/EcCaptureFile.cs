/*
 * Captures the diagnostic state of a live bus master into snapshots of named, serialized values,
 * saves and loads them as gzip-compressed files, and replays them through a stub master.
 * WriteToStream queries the master and each slave and stores every answer with SnapshotAdd under a
 * key built from an AppStrings format. Save wraps the snapshots in a DiagConfig whose repeated
 * strings go through a StringCache, and Load reverses that. StubMasterDevice answers NativeMaster
 * calls by rebuilding the same keys and reading CurrentSnapshot through TryGetValue and
 * TryDeserialize. A key written at capture and the key rebuilt at replay must be formatted alike,
 * or the lookup misses and the stub falls back to its default answer. Values become text through a
 * recursive reflection serializer whose depth is capped by MaximumRecursionCount.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using EcEniEngine;
using EcResources;
using EcWrapperDotNet;
using EniImport;
using EtherCatMaster;

namespace SeldaLor
{
    /// <summary>
    /// An instance holds one capture: the list of snapshots, the snapshot that reads and writes go
    /// to, the cycle time used to stretch timeouts, and the metadata of the last file loaded. A new
    /// instance always starts with one empty snapshot.
    /// </summary>
    public class EcCaptureFile
    {
        #region constant settings

        private const bool LogDetails = true;
        /// <summary>
        /// TrySerialize increments the depth before checking it, so the top-level call runs at
        /// depth 1 and the call at depth 51 fails. Such a failure drops that member from a complex
        /// type, or fails the whole list it belongs to.
        /// </summary>
        private const int MaximumRecursionCount = 50;
        /// <summary>
        /// The EEPROM start offset is part of the EEPROM key. StubMasterDevice.ReadSlaveData builds
        /// the key with the same constant, so the two sides must agree.
        /// </summary>
        private const int EepromStartOffset = 0;
        /// <summary>
        /// Added to CollectSettings.EepromSize both when the EEPROM is read at capture and when
        /// StubMasterDevice.ReadSlaveData rebuilds the key. With the default size of 134, the
        /// stored block is 138 bytes and its key names that length.
        /// </summary>
        private const int EepromPadding = 4;
        private const int EscRegisterStartOffset = 0;
        /// <summary>
        /// Added to CollectSettings.EscRegisterSize both at capture and in
        /// StubMasterDevice.WriteSlaveData. The default 1024 gives a stored block of 1040 bytes.
        /// </summary>
        private const int EscRegisterPadding = 16;

        #endregion
        #region member variables

        /// <summary>
        /// Read by IncreaseCountForLargeCycleTimes. WriteToStream sets it to at least 1000 before
        /// it makes any timed call.
        /// </summary>
        private int cycleTimeUs;
        /// <summary>
        /// Replaced wholesale by Load, and extended by Append. The constructor makes sure it is
        /// never empty on a new instance.
        /// </summary>
        private List<Snapshot> snapshots;
        /// <summary>
        /// The snapshot that SnapshotAdd writes to and TryGetValue reads from. Every
        /// StubMasterDevice lookup therefore goes to whichever snapshot is current at the moment of
        /// the call.
        /// </summary>
        private Snapshot currentSnapshot;
        private EcAppInstance appInstance;
        /// <summary>
        /// Holds the metadata of the last file that passed the version checks in Load. It stays
        /// null until then.
        /// </summary>
        private EcConfiguration.Metadata configInfo;

        #endregion
        #region properties

        public int CycleTimeUs
        {
            get { return cycleTimeUs; }
            set { cycleTimeUs = value; }
        }

        public List<Snapshot> Snapshots
        {
            get { return snapshots; }
            private set { snapshots = value; }
        }

        public Snapshot CurrentSnapshot
        {
            get { return currentSnapshot; }
            set { currentSnapshot = value; }
        }

        public EcAppInstance AppInstance
        {
            get { return appInstance; }
            private set { appInstance = value; }
        }

        public EcConfiguration.Metadata ConfigInfo
        {
            get { return configInfo; }
            private set { configInfo = value; }
        }

        #endregion
        #region class static properties

        /// <summary>
        /// Returns the display names of the notification codes, taken from InspectorNotifyNames
        /// when inspector handling is active and from NotifyNames otherwise. A new array is built
        /// on each read.
        /// </summary>
        public static string[] Notifications
        {
            get
            {
                if (EcEniEngineDefaults.ActivateInspectorHandling)
                    return InspectorNotifyNames.Select(x => x.Value).ToArray();
                return NotifyNames.Select(x => x.Value).ToArray();
            }
        }

        #endregion
        #region construction

        /// <summary>
        /// AssertArgument receives the condition that must hold, and the constructor throws when it
        /// returns true. The public entry points below use the same pattern, but return false
        /// instead of throwing.
        /// </summary>
        public EcCaptureFile(EcAppInstance appInstance, CollectSettings settings = null)
        {
            if (EcResources.Logger.InternalError.AssertArgument(appInstance != null, "appInstance must not be null"))
                throw new ArgumentNullException("appInstance");

            AppInstance = appInstance;

            // add an initial snapshot
            Snapshots = new List<Snapshot>();
            // The initial snapshot makes CurrentSnapshot non-null before any SnapshotAdd or
            // TryGetValue call. It uses the given settings, or a default CollectSettings when none
            // are passed.
            Snapshots.Add(
                    new Snapshot
                    {
                        DateTime = DateTime.Now,
                        CollectSettings = settings ?? new CollectSettings()
                    });
            CurrentSnapshot = Snapshots[0];
        }

        #endregion
        #region stream handling

        /// <summary>
        /// Opens the file and delegates to Load(Stream). A missing file yields false without
        /// logging, other exceptions are logged and yield false, and the file is closed in every
        /// case.
        /// </summary>
        public bool Load(string fileName, uint idx = 0)
        {
            if (EcResources.Logger.InternalError.AssertArgument(fileName != null, "fileName must not be null"))
                return false;
            Stream fileStream = null;
            bool result;

            try
            {
                fileStream = File.OpenRead(fileName);
                result = Load(fileStream, idx);
            }
            catch (FileNotFoundException)
            {
                result = false;
            }
            catch (Exception exception)
            {
                EcResources.Logger.LogManager.GlobalLogger.LogException("Exception occurred while loading the file '" + fileName + "'!", exception);
                result = false;
            }
            finally
            {
                if (fileStream != null)
                    fileStream.Close();
            }

            return result;
        }

        /// <summary>
        /// Reads a DiagConfig from inStream, plain or gzip-compressed, and checks its metadata.
        /// Only a format version mismatch or a failed deserialization rejects the file; a different
        /// build, computer or product version only raises notifications. On success Snapshots is
        /// replaced, and idx chooses the current snapshot.
        /// </summary>
        public bool Load(Stream inStream, uint idx = 0)
        {
            if (EcResources.Logger.InternalError.AssertArgument(inStream != null, "inStream must not be null"))
                return false;
            try
            {
                // The input is first copied to a temporary file that is deleted on close. This
                // lets the gzip check and the deserializer each read from position 0, even when
                // inStream itself cannot seek.
                using (var tempStream = new TempFileStream())
                {
                    EcXmlUtility.CopyStream(inStream, tempStream);
                    tempStream.Position = 0;
                    // The gzip check reads from the stream, so the position is rewound again
                    // before the real read starts.
                    var gzipped = EcXmlUtility.IsStreamGzipCompressed(tempStream);
                    tempStream.Position = 0;

                    // When the data is compressed, the GZipStream wraps the temp file and
                    // decompresses while the deserializer reads. Disposing it closes the temp file
                    // as well.
                    using (Stream stream = gzipped ? (Stream)new GZipStream(tempStream, CompressionMode.Decompress) : tempStream)
                    {
                        var diagConfig = EcTypeSerializer.Instance.SerializerFromType(typeof(DiagConfig)).Deserialize(stream) as DiagConfig;

                        // check for error conditions
                        if (diagConfig == null)
                        {
                            // A null result means the data did not deserialize as a DiagConfig.
                            // The notification then reports the file version as 0 and the build as
                            // "?".
                            AppInstance.RaiseCoreNotification(SeldaLorCode.EErrInCompatibleConfigFileVersion,
                                new object[] { 0, EcDefaultSettings.InternalCountStep, "?", EcEniEngineDefaults.AssemblyVersionString });
                            return false;
                        }
                        // Any file version below 3 is raised to 3 before the comparison. For
                        // example, a file at version 1 is compared as 3, so when InternalCountStep
                        // is 3, versions 1 to 3 pass and every other value is rejected.
                        var jsonFileFormatVersion = diagConfig.Metadata.GetFileFormatVersion();
                        if (jsonFileFormatVersion < 2)
                            jsonFileFormatVersion = 2;
                        if (jsonFileFormatVersion < 3)
                            jsonFileFormatVersion = 3;
                        if (jsonFileFormatVersion != EcDefaultSettings.InternalCountStep)
                        {
                            // The notification shows the raw version read from the file, not the
                            // adjusted value used in the comparison.
                            AppInstance.RaiseCoreNotification(SeldaLorCode.EErrInCompatibleConfigFileVersion,
                                new object[] { diagConfig.Metadata.GetFileFormatVersion(), EcDefaultSettings.InternalCountStep,
                                diagConfig.Metadata.ProgramBuild, EcEniEngineDefaults.AssemblyVersionString });
                            return false;
                        }

                        // A different program build is only reported, and loading continues.
                        if (!diagConfig.Metadata.ProgramBuild.Equals(EcEniEngineDefaults.AssemblyVersionString))
                            AppInstance.RaiseCoreNotification(SeldaLorCode.EInfConfigFileVersion, new object[] { diagConfig.Metadata.ProgramBuild });

                        // The computer-name warning is raised only when the file names a computer
                        // at all.
                        if (!string.IsNullOrEmpty(diagConfig.Metadata.ComputerName) &&
                            !diagConfig.Metadata.ComputerName.Equals(Environment.MachineName))
                            AppInstance.RaiseCoreNotification(SeldaLorCode.EWrnConfigFileFromOtherComputer, new object[0]);

                        // A null OemData, or a null product version, is treated as an empty
                        // string. Two empty values therefore count as equal and raise no warning.
                        var oemData = diagConfig.Metadata.OemData ?? "";
                        var productVersion = EcEniEngineApp.GetProductVersionData(oemData) ?? "";
                        if (!oemData.Equals(productVersion))
                            AppInstance.RaiseCoreNotification(SeldaLorCode.EWrnConfigFileFromOtherProductVersion, new object[0]);

                        // ConfigInfo is set before the snapshots are converted, so if the
                        // conversion throws it already holds the new metadata while Snapshots may
                        // be partly rebuilt.
                        ConfigInfo = diagConfig.Metadata;

                        // Clears Snapshots and refills it from the file, so the snapshots held
                        // before the call are lost.
                        ConvertInternalSave(diagConfig);

                        // re-initialize current snapshot
                        if (Snapshots.Count > 0)
                        {
                            // Index 0 is the fallback, and idx replaces it only when it lies
                            // inside the list: with three snapshots, idx 5 selects the first. A
                            // file without snapshots leaves CurrentSnapshot pointing at the old
                            // snapshot, which is no longer in Snapshots.
                            CurrentSnapshot = Snapshots[0];
                            if (idx > 0 && idx < Snapshots.Count)
                                CurrentSnapshot = Snapshots[(int)idx];
                        }
                    }
                }

                return true;
            }
            catch (Exception exception)
            {
                EcResources.Logger.LogManager.GlobalLogger.LogException("Exception occurred while loading the diagnostics configuration!", exception);
                return false;
            }
        }

        /// <summary>
        /// FileMode.Create truncates an existing file. An exception while opening the file returns
        /// false without logging, while exceptions inside Save(Stream) are logged there.
        /// </summary>
        public bool Save(string filename)
        {
            if (EcResources.Logger.InternalError.AssertArgument(filename != null, "filename must not be null"))
                return false;
            Stream outStream = null;

            try
            {
                outStream = File.Open(filename, FileMode.Create, FileAccess.Write);
                return Save(outStream);
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (outStream != null)
                    outStream.Close();
            }
        }

        /// <summary>
        /// Serializes all snapshots as a gzip-compressed DiagConfig and copies the bytes to
        /// outStream. Metadata is created with InternalCountStep as the format version, which is
        /// the value Load compares against.
        /// </summary>
        public bool Save(Stream outStream)
        {
            if (EcResources.Logger.InternalError.AssertArgument(outStream != null, "outStream must not be null"))
                return false;
            try
            {
                // Compressed bytes go to a MemoryStream first, so outStream receives nothing
                // unless serialization finished without an exception.
                var tempStream = new MemoryStream();
                var writeStream = new GZipStream(tempStream, CompressionMode.Compress);

                using (Stream stream = writeStream)
                {
                    var diagConfig = new DiagConfig();

                    diagConfig.Metadata = EcConfiguration.CreateMetadata(EcDefaultSettings.InternalCountStep, false);

                    // Fills diagConfig.Snapshots and diagConfig.Cache from this instance's
                    // snapshots. The instance itself is left unchanged.
                    ConvertInternalLoad(diagConfig);

                    var serializer = EcTypeSerializer.Instance.SerializerFromType(typeof(DiagConfig));
                    serializer.Serialize(stream, diagConfig);
                }

                // This runs after the using block has disposed the GZipStream, which writes the
                // final gzip bytes. MemoryStream.ToArray still works after the stream has been
                // closed.
                EcXmlUtility.CopyStream(new MemoryStream(tempStream.ToArray()), outStream);
                return true;
            }
            catch (Exception exception)
            {
                EcResources.Logger.LogManager.GlobalLogger.LogException("Exception occurred while saving the diagnostics configuration!", exception);
                return false;
            }
        }

        /// <summary>
        /// Used by Load to rebuild Snapshots from a deserialized DiagConfig, turning cache keys in
        /// function names and arguments back into text. Functions are added to the list directly,
        /// so each new snapshot's lookup cache stays empty until Snapshot.GetFunction fills it on
        /// first use. A file without snapshots leaves Snapshots empty.
        /// </summary>
        private void ConvertInternalSave(DiagConfig diagConfig)
        {
            Snapshots.Clear();
            if (diagConfig.Snapshots.Count == 0)
                return;

            var cacheMap = new StringCache();
            // The cache has to be filled from diagConfig.Cache before any name or argument is
            // resolved, because StringCache.Load(string) only maps keys it already holds.
            cacheMap.Load(diagConfig.Cache);

            // recreate snapshots and functions from the saved object instance
            foreach (var snapshotItem in diagConfig.Snapshots)
            {
                var snapshot = new Snapshot();
                snapshot.DateTime = snapshotItem.DateTime;
                // The CollectSettings object from the file is taken over as it is. Replay code
                // reads EEPROM and ESC sizes from it, so these sizes match the ones used when the
                // data was captured.
                snapshot.CollectSettings = snapshotItem.CollectSettings;

                foreach (var funcItem in snapshotItem.Functions)
                {
                    var function = new Function();
                    function.Name = cacheMap.Load(funcItem.Name);
                    function.Args = cacheMap.Load(funcItem.Args);
                    snapshot.Functions.Add(function);
                }

                Snapshots.Add(snapshot);
            }
        }

        /// <summary>
        /// Used by Save to copy every snapshot into diagConfig, with each name and argument
        /// replaced by a StringCache key. If two functions have the same Args text, both get the
        /// same key and Cache gets one entry for that text, so repeated text is written once. The
        /// CollectSettings objects are shared with the originals, not copied.
        /// </summary>
        private void ConvertInternalLoad(DiagConfig diagConfig)
        {
            diagConfig.Snapshots.Clear();

            var cacheMap = new StringCache();

            // convert snapshots and functions to an object that can be serialized
            foreach (var snapshot in Snapshots)
            {
                var snapshotItem = new Snapshot();
                snapshotItem.DateTime = snapshot.DateTime;
                snapshotItem.CollectSettings = snapshot.CollectSettings;

                foreach (var function in snapshot.Functions)
                {
                    var funcItem = new Function();
                    funcItem.Name = cacheMap.Store(function.Name);
                    funcItem.Args = cacheMap.Store(function.Args);
                    snapshotItem.Functions.Add(funcItem);
                }

                diagConfig.Snapshots.Add(snapshotItem);
            }

            // Written after the loop, so Cache holds every key handed out while the functions were
            // converted.
            cacheMap.Store(diagConfig.Cache);
        }

        /// <summary>
        /// Opens the file read-only and passes it on to Append(Stream). Any exception returns false
        /// without logging.
        /// </summary>
        public bool Append(string filename)
        {
            if (EcResources.Logger.InternalError.AssertArgument(filename != null, "filename must not be null"))
                return false;
            Stream outStream = null;

            try
            {
                outStream = File.Open(filename, FileMode.Open, FileAccess.Read);
                return Append(outStream);
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (outStream != null)
                    outStream.Close();
            }
        }

        /// <summary>
        /// Loads the other capture into a separate EcCaptureFile, so a failed load leaves this
        /// instance unchanged. Its snapshots are then added after the existing ones, and
        /// CurrentSnapshot stays where it was. A file that loads but has no snapshots also counts
        /// as a failure.
        /// </summary>
        public bool Append(Stream outStream)
        {
            if (EcResources.Logger.InternalError.AssertArgument(outStream != null, "outStream must not be null"))
                return false;
            var captureFile = new EcCaptureFile(AppInstance);
            if (!captureFile.Load(outStream))
                return false;
            if (captureFile.Snapshots.Count == 0)
                return false;

            // merge both list
            Snapshots.AddRange(captureFile.Snapshots);

            return true;
        }

        #endregion
        #region function storage

        /// <summary>
        /// Builds a StubMasterDevice that answers master calls from captureFile's current snapshot
        /// and sends its notifications to deviceMonitor.
        /// </summary>
        internal static StubMasterDevice CreateStubDevice(EcCaptureFile captureFile, EcAppInstance appInstance, IDeviceMonitor deviceMonitor)
        {
            return new StubMasterDevice(captureFile, deviceMonitor);
        }

        /// <summary>
        /// Stores value under name in CurrentSnapshot only when result reports success and the
        /// value can be serialized. Otherwise nothing is stored, so a failed master call leaves the
        /// key absent and the stub later answers with its default. A name that is already present
        /// has its data replaced.
        /// </summary>
        private void SnapshotAdd(string name, object value, ECError result = ECError.EC_E_NOERROR)
        {
            if (result != ECError.EC_E_NOERROR)
                return;
            string data;
            if (!TrySerialize(0, value, out data))
                return;
            CurrentSnapshot.AddFunction(name, data);
        }

        /// <summary>
        /// Looks up the slave id through the address-to-id entry written earlier: the
        /// configured-address key when fixedAddressing is set, and the auto-increment key
        /// otherwise. It then stores the value under that slave's key. If the entry is not there
        /// yet, the value is dropped without notice, so the address entries must be written first.
        /// </summary>
        private void SnapshotAddByCfgAddress(bool fixedAddressing, uint address, string name, object value, ECError result = ECError.EC_E_NOERROR)
        {
            object slaveId = 0u;
            if (fixedAddressing)
            {
                if (!TryGetValue(string.Format(AppStrings.ResourceStrings.CfgAddressKeyFormat(), address), ref slaveId))
                    return;
            }
            else if (!TryGetValue(string.Format(AppStrings.ResourceStrings.AutoIncAddressKeyFormat(), address), ref slaveId))
                return;
            SnapshotAddForSlave((uint)slaveId, name, value, result);
        }

        /// <summary>
        /// Same as SnapshotAddByCfgAddress, but a fixed address is looked up through the
        /// station-address key.
        /// </summary>
        private void SnapshotAddByStationAddress(bool fixedAddressing, uint address, string name, object value, ECError result = ECError.EC_E_NOERROR)
        {
            object slaveId = 0u;
            if (fixedAddressing)
            {
                if (!TryGetValue(string.Format(AppStrings.ResourceStrings.StationAddressKeyFormat(), address), ref slaveId))
                    return;
            }
            else if (!TryGetValue(string.Format(AppStrings.ResourceStrings.AutoIncAddressKeyFormat(), address), ref slaveId))
                return;
            SnapshotAddForSlave((uint)slaveId, name, value, result);
        }

        /// <summary>
        /// Per-slave values are stored under SlaveFunctionKeyFormat filled with the name and the
        /// slave id. TryGetValue(uint, string, ref object) builds exactly the same key when
        /// reading.
        /// </summary>
        private void SnapshotAddForSlave(uint slaveId, string name, object value, ECError result = ECError.EC_E_NOERROR)
        {
            SnapshotAdd(string.Format(AppStrings.ResourceStrings.SlaveFunctionKeyFormat(), name, slaveId), value, result);
        }

        /// <summary>
        /// The read-side mirror of SnapshotAddByCfgAddress: it looks up the slave id through the
        /// address entry first, then the value. It returns false when either lookup misses.
        /// </summary>
        private bool TryGetValueByCfgAddress(bool fixedAddressing, ushort address, string name, ref object value)
        {
            object slaveId = 0u;
            if (fixedAddressing)
            {
                if (!TryGetValue(string.Format(AppStrings.ResourceStrings.CfgAddressKeyFormat(), address), ref slaveId))
                    return false;
                return TryGetValue((uint)slaveId, name, ref value);
            }
            if (!TryGetValue(string.Format(AppStrings.ResourceStrings.AutoIncAddressKeyFormat(), address), ref slaveId))
                return false;
            return TryGetValue((uint)slaveId, name, ref value);
        }

        /// <summary>
        /// The read-side mirror of SnapshotAddByStationAddress. A fixed address is looked up
        /// through the station-address key, any other address through the auto-increment key.
        /// </summary>
        private bool TryGetValueByStationAddress(bool fixedAddressing, ushort address, string name, ref object value)
        {
            object slaveId = 0u;
            if (fixedAddressing)
            {
                if (!TryGetValue(string.Format(AppStrings.ResourceStrings.StationAddressKeyFormat(), address), ref slaveId))
                    return false;
                return TryGetValue((uint)slaveId, name, ref value);
            }
            if (!TryGetValue(string.Format(AppStrings.ResourceStrings.AutoIncAddressKeyFormat(), address), ref slaveId))
                return false;
            return TryGetValue((uint)slaveId, name, ref value);
        }

        private bool TryGetValue(uint slaveId, string name, ref object value)
        {
            return TryGetValue(string.Format(AppStrings.ResourceStrings.SlaveFunctionKeyFormat(), name, slaveId), ref value);
        }

        /// <summary>
        /// Finds the stored text and deserializes it into value. value must hold a template on
        /// entry: arrays and complex objects are filled according to its type, while plain results
        /// replace it. On a miss, value is not reassigned, so callers read their initial template
        /// as the default.
        /// </summary>
        private bool TryGetValue(string name, ref object value)
        {
            var function = CurrentSnapshot.GetFunction(name);
            if (function == null)
                return false;
            if (!TryDeserialize(function.Args, ref value))
                return false;
            return true;
        }

        #endregion
        #region serialization

        /// <summary>
        /// Tries the encoders in a fixed order: special array handlers, then lists, then primitives
        /// and strings, then reflection over members. The first one that succeeds decides the
        /// format, and TryDeserialize later tells the formats apart by the wrapper type it finds.
        /// </summary>
        private static bool TrySerialize(int depth, object value, out string data)
        {
            data = null;
            // The shared depth counter covers nesting through both lists and complex types.
            if (++depth > MaximumRecursionCount)
                return false;

            // Byte, ushort and uint arrays are caught here before the list step, so they become
            // one compact text value instead of a StringCollection with one entry per element.
            foreach (var handler in SpecialTypeHandler.GetHandlers())
            {
                string handlerData;
                if (handler.TrySerialize(value, out handlerData))
                {
                    var specialType = new SpecialType { Name = handler.GetName(), Data = handlerData };
                    data = EcTypeSerializer.Instance.Serialize(specialType);
                    return true;
                }
            }

            string listData;
            if (TrySerializeList(depth, value, out listData))
            {
                data = listData;
                return true;
            }
            string primitiveData;
            if (TrySerializePrimitive(value, out primitiveData))
            {
                data = primitiveData;
                return true;
            }
            string complexData;
            // Complex serialization succeeds for any non-null value, so once the depth check has
            // passed, TrySerialize fails only when a list element fails.
            if (TrySerializeComplex(depth, value, out complexData))
            {
                data = complexData;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Enums are stored as uint, so they come back from TryDeserialize as a uint value. IntPtr
        /// is refused, which leaves pointer members out of complex types. Strings are treated like
        /// primitives.
        /// </summary>
        private static bool TrySerializePrimitive(object value, out string data)
        {
            data = null;
            var type = value.GetType();
            if (type.IsEnum)
            {
                uint enumValue = (uint)value;
                data = EcTypeSerializer.Instance.Serialize((object)enumValue);
                return true;
            }
            if (type == typeof(IntPtr))
                return false;
            if (!type.IsPrimitive && type != typeof(string))
                return false;
            data = EcTypeSerializer.Instance.Serialize(value);
            return true;
        }

        /// <summary>
        /// A non-empty IList becomes a StringCollection named after the full type name of its first
        /// element, with one serialized entry per element. A single failing element makes the whole
        /// list fail. An empty list returns false and falls through to the later encoders.
        /// </summary>
        private static bool TrySerializeList(int depth, object value, out string data)
        {
            data = null;
            var list = value as IList;
            if (list == null || list.Count == 0)
                return false;

            var collection = new StringCollection { Name = list[0].GetType().FullName, Data = new List<string>() };
            foreach (var item in list)
            {
                string itemData;
                if (!TrySerialize(depth, item, out itemData))
                    return false;
                collection.Data.Add(itemData);
            }
            data = EcTypeSerializer.Instance.Serialize(collection);
            return true;
        }

        /// <summary>
        /// Stores each public property that can be both read and written, and each public instance
        /// field declared on the type itself, as name and serialized text under the type's full
        /// name. Members that are null or fail to serialize are left out. Properties include
        /// inherited ones; fields do not.
        /// </summary>
        private static bool TrySerializeComplex(int depth, object value, out string data)
        {
            var complexType = new ComplexType { Name = value.GetType().FullName, Data = new List<EcConfiguration.KeyValue<string, string>>() };
            var type = value.GetType();

            foreach (var property in type.GetProperties())
            {
                if (!property.CanRead || !property.CanWrite)
                    continue;
                var propertyInfo = type.GetProperty(property.Name);
                if (propertyInfo == null)
                    continue;
                var propertyValue = propertyInfo.GetValue(value, null);
                string propertyData;
                if (propertyValue != null && TrySerialize(depth, propertyValue, out propertyData))
                    complexType.Data.Add(new EcConfiguration.KeyValue<string, string> { Key = property.Name, Value = propertyData });
            }

            foreach (var field in type.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public))
            {
                var fieldInfo = type.GetField(field.Name);
                if (fieldInfo == null)
                    continue;
                var fieldValue = fieldInfo.GetValue(value);
                string fieldData;
                if (fieldValue != null && TrySerialize(depth, fieldValue, out fieldData))
                    complexType.Data.Add(new EcConfiguration.KeyValue<string, string> { Key = field.Name, Value = fieldData });
            }

            data = EcTypeSerializer.Instance.Serialize(complexType);
            return true;
        }

        /// <summary>
        /// Decodes the stored text and dispatches on its wrapper type. Special arrays, lists and
        /// complex types are decoded against the template in value; any other non-null result, such
        /// as a number or a string, replaces value.
        /// </summary>
        private static bool TryDeserialize(string data, ref object value)
        {
            var result = EcTypeSerializer.Instance.Deserialize(data);
            if (result == null)
                return false;

            var specialType = result as SpecialType;
            if (specialType != null)
                return TryDeserialize(specialType, ref value);
            var collection = result as StringCollection;
            if (collection != null)
                return TryDeserialize(collection, ref value);
            var complexType = result as ComplexType;
            if (complexType != null)
                return TryDeserialize(complexType, ref value);

            value = result;
            return true;
        }

        /// <summary>
        /// value must be an array whose element type's full name equals the stored name. Each
        /// element is created from that name and filled recursively into a new array of the stored
        /// length. If one element fails, the method returns false and value is not reassigned.
        /// </summary>
        private static bool TryDeserialize(StringCollection collection, ref object value)
        {
            var expected = value as Array;
            if (expected == null)
                return false;
            var elementType = expected.GetType().GetElementType();
            if (elementType == null || !elementType.FullName.Equals(collection.Name))
                return false;
            IList list = Array.CreateInstance(elementType, collection.Data.Count);
            int index = 0;
            foreach (var itemData in collection.Data)
            {
                object item = EcTypeSerializer.CreateInstanceFromName(collection.Name);
                if (!TryDeserialize(itemData, ref item))
                    return false;
                list[index++] = item;
            }
            value = list;
            return true;
        }

        /// <summary>
        /// The handler is chosen by the stored name, not by the template's type. An unknown name,
        /// or data the handler rejects, returns false.
        /// </summary>
        private static bool TryDeserialize(SpecialType specialType, ref object value)
        {
            foreach (var handler in SpecialTypeHandler.GetHandlers())
            {
                if (!handler.GetName().Equals(specialType.Name))
                    continue;
                object result;
                if (!handler.TryDeserialize(specialType.Data, out result))
                    return false;
                value = result;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fills the object already in value member by member from the stored pairs, so value must
        /// be a non-null instance of the stored type. Members without a pair, and IntPtr members,
        /// keep their current values. Always returns true, even when single members fail.
        /// </summary>
        private static bool TryDeserialize(ComplexType complexType, ref object value)
        {
            var values = complexType.Data.ToDictionary(x => x.Key, x => x.Value);
            var type = value.GetType();

            foreach (var property in type.GetProperties())
            {
                if (!values.ContainsKey(property.Name) || property.PropertyType == typeof(IntPtr))
                    continue;
                var propertyInfo = type.GetProperty(property.Name);
                if (propertyInfo == null)
                    continue;
                var propertyValue = propertyInfo.GetValue(value, null);
                // A null array property gets an empty array of its declared element type, because
                // the StringCollection step needs an array template to learn the element type.
                if (propertyValue == null && propertyInfo.PropertyType.IsArray)
                    propertyValue = Array.CreateInstance(propertyInfo.PropertyType.GetElementType(), 0);
                if (TryDeserialize(values[property.Name], ref propertyValue))
                    propertyInfo.SetValue(value, propertyValue, null);
            }

            foreach (var field in type.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public))
            {
                if (!values.ContainsKey(field.Name) || field.FieldType == typeof(IntPtr))
                    continue;
                var fieldInfo = type.GetField(field.Name);
                if (fieldInfo == null)
                    continue;
                var fieldValue = fieldInfo.GetValue(value);
                if (fieldValue == null && fieldInfo.FieldType.IsArray)
                {
                    fieldValue = Array.CreateInstance(fieldInfo.FieldType.GetElementType(), 0);
                }
                else if (fieldValue == null)
                {
                    // A null field whose stored text is a ComplexType of exactly the field's type
                    // gets a fresh instance, giving the recursive call an object to fill. Only
                    // fields get this treatment; null class-typed properties are not created.
                    var nestedType = EcTypeSerializer.Instance.Deserialize(values[field.Name]) as ComplexType;
                    if (nestedType != null && fieldInfo.FieldType.FullName != null && fieldInfo.FieldType.FullName.Equals(nestedType.Name))
                        fieldValue = EcTypeSerializer.CreateInstanceFromName(nestedType.Name);
                }
                if (TryDeserialize(values[field.Name], ref fieldValue))
                    fieldInfo.SetValue(value, fieldValue);
            }
            return true;
        }

        #endregion
        #region collecting

        /// <summary>
        /// Reads what a diagnosis needs from a connected master and its slaves into a new
        /// EcCaptureFile, then saves it to stream. Returns false for a null argument, a
        /// disconnected device, a stub master, a cancelled progress bar, an inaccessible master
        /// core or a cancelled object dictionary read; otherwise it returns Save's result. Reads
        /// that fail on their own are just not stored.
        /// </summary>
        public static bool WriteToStream(EcDevice device, CollectSettings settings, Stream stream)
        {
            if (EcResources.Logger.InternalError.AssertArgument(device != null, AppStrings.ResourceStrings.DeviceNullMessage()))
                return false;
            if (EcResources.Logger.InternalError.AssertArgument(settings != null, AppStrings.ResourceStrings.SettingsNullMessage()))
                return false;
            if (EcResources.Logger.InternalError.AssertArgument(stream != null, AppStrings.ResourceStrings.StreamNullMessage()))
                return false;
            if (!device.IsConnected)
                return false;

            var masterWrapper = device.GetMasterUnit().GetBusService();
            // A StubMasterDevice is rejected, so a loaded capture cannot be captured again through
            // its own replay.
            if (masterWrapper == null || masterWrapper is StubMasterDevice)
                return false;

            var lastResult = ECError.EC_E_NOMEMORY;
            var captureFile = new EcCaptureFile(device.AppInstance, settings);
            // The cycle time is at least 1000: a device cycle of 500 gives 1000, while 8000 stays
            // 8000 and makes IncreaseCountForLargeCycleTimes double every timeout used below.
            captureFile.CycleTimeUs = (int)Math.Max(device.SettingsData.CycleTimeUs, 1000u);

            // Process data are captured only when register results exist. Their sizes set the
            // buffer lengths, and each key carries direction, offset 0 and size, so the stub's
            // SendPayload can answer only a request with the same parameters.
            if (device.GetMasterUnit().GetRegisterResults() != null)
            {
                captureFile.SnapshotAdd(AppStrings.ResourceStrings.RegisterResultsKey(), device.GetMasterUnit().GetRegisterResults());
                var registerResults = device.GetMasterUnit().GetRegisterResults();
                uint inputSize = registerResults.dwPDInSize > 0 ? registerResults.dwPDInSize : 0u;
                uint outputSize = registerResults.dwPDOutSize > 0 ? registerResults.dwPDOutSize : 0u;
                var inputData = new byte[inputSize];
                var outputData = new byte[outputSize];
                lastResult = masterWrapper.SendPayload(false, 0, inputData, inputSize,
                    captureFile.IncreaseCountForLargeCycleTimes(EcDefaultSettings.MasterUnitProcessDataTimeout));
                captureFile.SnapshotAdd(string.Format(AppStrings.ResourceStrings.ProcessDataKeyFormat(), false, 0, inputSize), inputData, lastResult);
                lastResult = masterWrapper.SendPayload(true, 0, outputData, outputSize,
                    captureFile.IncreaseCountForLargeCycleTimes(EcDefaultSettings.MasterUnitProcessDataTimeout));
                captureFile.SnapshotAdd(string.Format(AppStrings.ResourceStrings.ProcessDataKeyFormat(), true, 0, outputSize), outputData, lastResult);
            }

            var masterState = masterWrapper.GetState();
            // GetState returns a value rather than a result code, so the state is always stored.
            captureFile.SnapshotAdd(AppStrings.ResourceStrings.MasterStateKey(), masterState);

            DN_EC_T_SB_STATUS_NTFY_DESC sbStatus;
            // The status notification is stored only when the call succeeds and returns an object.
            if (masterWrapper.GetStatusNotification(out sbStatus) == ECError.EC_E_NOERROR && sbStatus != null)
                captureFile.SnapshotAdd(AppStrings.ResourceStrings.SbStatusKey(), sbStatus);

            // The master is stored like a slave, with station address 0 and auto-increment address
            // uint.MaxValue, in both directions: per id, and from address to id. Lookups by
            // address then also resolve the master's id.
            uint masterSlaveId = CEcWrapperDotNet.s_MASTER_SLAVE_ID;
            uint masterStationAddress = 0;
            uint masterAutoIncAddress = uint.MaxValue;
            captureFile.SnapshotAddForSlave(masterSlaveId, AppStrings.ResourceStrings.StationAddressKey(), masterStationAddress);
            captureFile.SnapshotAddForSlave(masterSlaveId, AppStrings.ResourceStrings.AutoIncAddressKey(), masterAutoIncAddress);
            captureFile.SnapshotAdd(string.Format(AppStrings.ResourceStrings.StationAddressKeyFormat(), masterStationAddress), masterSlaveId);
            captureFile.SnapshotAdd(string.Format(AppStrings.ResourceStrings.AutoIncAddressKeyFormat(), masterAutoIncAddress), masterSlaveId);
            // This writes the station-address-0 entry again with the master's slave id.
            // AddFunction replaces the Args of an existing name rather than adding a second
            // entry, so only this later value is kept.
            captureFile.SnapshotAdd(string.Format(AppStrings.ResourceStrings.StationAddressKeyFormat(), masterStationAddress), masterSlaveId);

            // Performance data are collected only when the master is not older than
            // PerfMeasMinVersion. The count is read first, because it sizes the arrays below.
            if (!device.IsMasterVersionSmaller(AppStrings.ResourceStrings.PerfMeasMinVersion(), true))
            {
                uint perfMeasCount;
                lastResult = masterWrapper.GetPerfCounter(0, out perfMeasCount);
                captureFile.SnapshotAdd(AppStrings.ResourceStrings.PerfMeasCountKey(), perfMeasCount, lastResult);

                DN_EC_T_PERF_MEAS_INFO[] perfMeasInfos;
                // Asks for entries from index 0 with count uint.MaxValue, limited by
                // perfMeasCount.
                lastResult = masterWrapper.GetPerfMeasurementInfo(0, uint.MaxValue, out perfMeasInfos, perfMeasCount);
                captureFile.SnapshotAdd(AppStrings.ResourceStrings.PerfMeasInfoKey(), perfMeasInfos, lastResult);

                // One histogram is allocated per measurement. Each histogram's bin count is taken
                // from the first info entry, or 0 when no info entry was read.
                var perfMeasValues = new DN_EC_T_PERF_MEAS_VAL[perfMeasCount];
                var perfMeasHistograms = new DN_EC_T_PERF_MEAS_HISTOGRAM[perfMeasCount];
                for (int i = 0; i < perfMeasCount; i++)
                {
                    perfMeasHistograms[i] = new DN_EC_T_PERF_MEAS_HISTOGRAM();
                    perfMeasHistograms[i].dwBinCount = perfMeasInfos != null && perfMeasInfos.Length > 0 ? perfMeasInfos[0].dwBinCountHistogram : 0;
                }
                // The result is not passed to SnapshotAdd here, so the value and histogram arrays
                // are stored whatever the call returned.
                lastResult = masterWrapper.GetPerfMeasurements(0, uint.MaxValue, perfMeasValues, perfMeasHistograms, perfMeasCount);
                captureFile.SnapshotAdd(AppStrings.ResourceStrings.PerfMeasValuesKey(), perfMeasValues);
                captureFile.SnapshotAdd(AppStrings.ResourceStrings.PerfMeasHistogramKey(), perfMeasHistograms);
            }

            // The two timestamps are stored as a two-element uint array, which the stub's
            // GetTimestamps reads back by position.
            if (!device.IsMasterVersionSmaller(AppStrings.ResourceStrings.PerfMeasRangeMinVersion(), true))
            {
                uint rangeStart, rangeEnd;
                lastResult = masterWrapper.GetTimestamps(out rangeStart, out rangeEnd);
                captureFile.SnapshotAdd(AppStrings.ResourceStrings.PerfMeasRangeKey(), new uint[] { rangeStart, rangeEnd }, lastResult);
            }

            // Both counters are stored as they are, so replay reproduces them even when they are
            // zero.
            var frameCount = masterWrapper.GetCycleCounter();
            captureFile.SnapshotAdd(AppStrings.ResourceStrings.FrameCountKey(), frameCount);
            var frameErrorCount = masterWrapper.GetWorkingCounter();
            captureFile.SnapshotAdd(AppStrings.ResourceStrings.FrameErrorCountKey(), frameErrorCount);
            // The larger of the two counters bounds the per-slave loop: counters of 3 and 5 give
            // five iterations.
            var maxCount = Math.Max(frameCount, frameErrorCount);

            // The progress bar gets one step for the master data plus one per slave; maxCount 5
            // gives 6. For uint.MaxValue the int cast wraps, and the size becomes 0.
            using (var progressBar = EcProgressBar.Create((int)maxCount + 1))
            {
                // Collects the SB status at address 0 first. The master's object dictionary is
                // read with maxCount, so objects for slaves beyond that count are left out.
                captureFile.CollectSbStatus(device, 0);
                if (!captureFile.CollectCoeObjectDictionary(masterWrapper, new MasterCoeSource(masterWrapper), masterSlaveId, maxCount))
                    return false;

                DN_ETHERNET_ADDRESS macAddress;
                var macResult = masterWrapper.GetMacAddress(out macAddress);
                captureFile.SnapshotAdd(AppStrings.ResourceStrings.EthernetAddressKey(), macAddress, macResult);

                DN_EC_T_MASTER_INFO masterInfo;
                var masterInfoResult = masterWrapper.GetMasterInfo(out masterInfo);
                captureFile.SnapshotAdd(AppStrings.ResourceStrings.MasterInfoKey(), masterInfo, masterInfoResult);

                // Master objects are stored only when ReadMasterObject returns the expected type;
                // any other result leaves the key absent.
                var obj2002 = device.GetMasterUnit().ReadMasterObject(0x2002) as DN_EC_T_OBJ2002;
                if (obj2002 != null)
                    captureFile.SnapshotAdd(AppStrings.ResourceStrings.Object2002Key(), obj2002);

                // Object 0x100A is stored as a 32-byte upload without complete access. The stub's
                // ReadObject reads this exact key when no master info was stored.
                captureFile.ReadMailboxValue(masterWrapper, CEcWrapperDotNet.s_MASTER_SLAVE_ID, 0x100A, 0, 32, false);
                uint obj2001Size;
                // The upload size of 0x2001 comes from the wrapper's size for DN_EC_T_COE_OBJ2001,
                // which is the same size the stub's ReadObject uses to read it back.
                if (CEcWrapperDotNet.GetSizeOfObject(new DN_EC_T_COE_OBJ2001(), out obj2001Size) == ECError.EC_E_NOERROR)
                    captureFile.ReadMailboxValue(masterWrapper, CEcWrapperDotNet.s_MASTER_SLAVE_ID, 0x2001, 0, obj2001Size, false);

                var obj2200 = device.GetMasterUnit().ReadMasterObject(0x2200) as DN_EC_T_OBJ2200;
                if (obj2200 != null)
                    captureFile.SnapshotAdd(AppStrings.ResourceStrings.Object2200Key(), obj2200);

                var obj2020 = device.GetMasterUnit().ReadMasterObject(0x2020) as DN_EC_T_OBJ2020;
                if (obj2020 != null)
                    captureFile.SnapshotAdd(AppStrings.ResourceStrings.Object2020Key(), obj2020);

                var objF000 = device.GetMasterUnit().ReadMasterObject(0xF000) as DN_EC_T_OBJF000;
                if (objF000 != null)
                {
                    captureFile.SnapshotAdd(AppStrings.ResourceStrings.ObjectF000Key(), objF000);
                    // dwGeneralInfo and dwGeneralCfg give how many objects to read from 0x9000 and
                    // from 0x8000: dwGeneralInfo 3 reads 0x9000, 0x9001 and 0x9002.
                    for (uint i = 0; i < objF000.dwGeneralInfo; i++)
                    {
                        var obj9xxx = device.GetMasterUnit().ReadMasterObject((ushort)(0x9000 + i)) as DN_EC_T_OBJ9XXX;
                        if (obj9xxx != null)
                            captureFile.SnapshotAdd(string.Format(AppStrings.ResourceStrings.ObjectKeyFormat(), 0x9000 + i), obj9xxx);
                    }
                    for (uint i = 0; i < objF000.dwGeneralCfg; i++)
                    {
                        var obj8xxx = device.GetMasterUnit().ReadMasterObject((ushort)(0x8000 + i)) as DN_EC_T_OBJ8XXX;
                        if (obj8xxx != null)
                            captureFile.SnapshotAdd(string.Format(AppStrings.ResourceStrings.ObjectKeyFormat(), 0x8000 + i), obj8xxx);
                    }
                }

                // The first progress step marks the end of the master data. Cancelling here skips
                // every slave and saves nothing.
                if (!progressBar.Update())
                    return false;

                // Skipped when no slave was counted, or when the counter holds uint.MaxValue.
                if (maxCount > 0 && maxCount != uint.MaxValue)
                {
                    for (uint slaveIndex = 0; slaveIndex < maxCount; slaveIndex++)
                    {
                        // Auto-increment addresses count down from 0 in 16 bits: slave index 0
                        // gives 0, 1 gives 65535, and 2 gives 65534.
                        var autoIncAddress = (ushort)(0u - slaveIndex);
                        ushort stationAddress = 0;
                        ushort cfgAddress = 0;
                        uint slaveId = uint.MaxValue;
                        bool isConfigured = false;

                        // Masters older than BusSlaveInfoMinVersion only provide slave info by
                        // auto-increment address, so addresses, id and configured flag all come
                        // from that one call.
                        if (device.IsMasterVersionSmaller(AppStrings.ResourceStrings.BusSlaveInfoMinVersion(), true))
                        {
                            DN_EC_T_GET_SLAVE_INFO slaveInfo;
                            lastResult = masterWrapper.GetSlaveInfo(false, autoIncAddress, out slaveInfo);
                            if (lastResult == ECError.EC_E_NOERROR)
                            {
                                stationAddress = slaveInfo.wPhysAddress;
                                cfgAddress = slaveInfo.wCfgPhyAddress;
                                slaveId = slaveInfo.dwSlaveId;
                                // A slave counts as configured only when it has a configured
                                // address.
                                isConfigured = slaveInfo.wCfgPhyAddress > 0;
                                // If one of the two addresses is 0 it takes the other: station 0
                                // with configured address 1001 gives 1001 for both.
                                if (stationAddress == 0 && cfgAddress > 0)
                                    stationAddress = cfgAddress;
                                if (stationAddress > 0 && cfgAddress == 0)
                                    cfgAddress = stationAddress;
                                // Both directions are stored: the addresses per slave id, and an
                                // entry from each address to the id. The auto-increment entry must
                                // exist before SnapshotAddByStationAddress(false, ...), which
                                // resolves the slave id through it.
                                captureFile.SnapshotAddForSlave(slaveId, AppStrings.ResourceStrings.StationAddressKey(), (uint)stationAddress);
                                captureFile.SnapshotAddForSlave(slaveId, AppStrings.ResourceStrings.CfgAddressKey(), (uint)cfgAddress);
                                captureFile.SnapshotAddForSlave(slaveId, AppStrings.ResourceStrings.AutoIncAddressKey(), (uint)autoIncAddress);
                                captureFile.SnapshotAdd(string.Format(AppStrings.ResourceStrings.StationAddressKeyFormat(), stationAddress), slaveId);
                                captureFile.SnapshotAdd(string.Format(AppStrings.ResourceStrings.CfgAddressKeyFormat(), cfgAddress), slaveId);
                                captureFile.SnapshotAdd(string.Format(AppStrings.ResourceStrings.AutoIncAddressKeyFormat(), autoIncAddress), slaveId);
                                captureFile.SnapshotAddByStationAddress(false, autoIncAddress, AppStrings.ResourceStrings.SlaveInfoKey(), slaveInfo, lastResult);
                            }
                        }
                        else
                        {
                            // Newer masters report the bus view first. Until the configured view
                            // is read, the station address also stands in for the configured
                            // address.
                            DN_EC_T_BUS_SLAVE_INFO busSlaveInfo;
                            lastResult = masterWrapper.GetBusSlaveInfo(false, autoIncAddress, out busSlaveInfo);
                            if (lastResult == ECError.EC_E_NOERROR)
                            {
                                stationAddress = busSlaveInfo.wStationAddress;
                                cfgAddress = busSlaveInfo.wStationAddress;
                                slaveId = busSlaveInfo.dwSlaveId;
                                if (stationAddress == 0 && cfgAddress > 0)
                                    stationAddress = cfgAddress;
                                if (stationAddress > 0 && cfgAddress == 0)
                                    cfgAddress = stationAddress;
                                captureFile.SnapshotAddForSlave(slaveId, AppStrings.ResourceStrings.StationAddressKey(), (uint)stationAddress);
                                captureFile.SnapshotAddForSlave(slaveId, AppStrings.ResourceStrings.AutoIncAddressKey(), (uint)autoIncAddress);
                                captureFile.SnapshotAdd(string.Format(AppStrings.ResourceStrings.StationAddressKeyFormat(), stationAddress), slaveId);
                                captureFile.SnapshotAdd(string.Format(AppStrings.ResourceStrings.AutoIncAddressKeyFormat(), autoIncAddress), slaveId);
                                captureFile.SnapshotAddByStationAddress(false, autoIncAddress, AppStrings.ResourceStrings.BusSlaveInfoKey(), busSlaveInfo, lastResult);

                                // A second query by station address supplies the configured
                                // address, the id and the configured flag. If it fails, cfgAddress
                                // stays the station address and isConfigured stays false.
                                DN_EC_T_GET_SLAVE_INFO slaveInfo;
                                var slaveInfoResult = masterWrapper.GetSlaveInfo(true, stationAddress, out slaveInfo);
                                if (slaveInfoResult == ECError.EC_E_NOERROR)
                                {
                                    stationAddress = slaveInfo.wPhysAddress;
                                    cfgAddress = slaveInfo.wCfgPhyAddress;
                                    slaveId = slaveInfo.dwSlaveId;
                                    isConfigured = slaveInfo.wCfgPhyAddress > 0;
                                    captureFile.SnapshotAddByStationAddress(true, stationAddress, AppStrings.ResourceStrings.SlaveInfoKey(), slaveInfo, slaveInfoResult);
                                }
                                // The configured-address entries are written after that query, so
                                // they carry its configured address when it succeeded.
                                captureFile.SnapshotAddForSlave(slaveId, AppStrings.ResourceStrings.CfgAddressKey(), (uint)cfgAddress);
                                captureFile.SnapshotAdd(string.Format(AppStrings.ResourceStrings.CfgAddressKeyFormat(), cfgAddress), slaveId);
                            }
                            else if (lastResult == ECError.EC_E_NOTFOUND)
                            {
                                // Bus slave info not found: falls back to slave info by
                                // auto-increment address. On success lastResult is reset, so the
                                // slave is handled as found below.
                                DN_EC_T_GET_SLAVE_INFO slaveInfo;
                                var slaveInfoResult = masterWrapper.GetSlaveInfo(false, autoIncAddress, out slaveInfo);
                                if (slaveInfoResult == ECError.EC_E_NOERROR)
                                {
                                    lastResult = ECError.EC_E_NOERROR;
                                    stationAddress = slaveInfo.wPhysAddress;
                                    cfgAddress = slaveInfo.wCfgPhyAddress;
                                    slaveId = slaveInfo.dwSlaveId;
                                    isConfigured = slaveInfo.wCfgPhyAddress > 0;
                                    if (stationAddress == 0 && cfgAddress > 0)
                                        stationAddress = cfgAddress;
                                    if (stationAddress > 0 && cfgAddress == 0)
                                        cfgAddress = stationAddress;
                                    captureFile.SnapshotAddForSlave(slaveId, AppStrings.ResourceStrings.StationAddressKey(), (uint)stationAddress);
                                    captureFile.SnapshotAddForSlave(slaveId, AppStrings.ResourceStrings.AutoIncAddressKey(), (uint)autoIncAddress);
                                    captureFile.SnapshotAdd(string.Format(AppStrings.ResourceStrings.StationAddressKeyFormat(), stationAddress), slaveId);
                                    captureFile.SnapshotAdd(string.Format(AppStrings.ResourceStrings.AutoIncAddressKeyFormat(), autoIncAddress), slaveId);
                                    captureFile.SnapshotAddForSlave(slaveId, AppStrings.ResourceStrings.CfgAddressKey(), (uint)cfgAddress);
                                    captureFile.SnapshotAdd(string.Format(AppStrings.ResourceStrings.CfgAddressKeyFormat(), cfgAddress), slaveId);
                                    captureFile.SnapshotAddByStationAddress(false, autoIncAddress, AppStrings.ResourceStrings.SlaveInfoKey(), slaveInfo, slaveInfoResult);
                                }
                            }
                        }

                        // Any other failure skips this slave's details, but the loop goes on to
                        // the next index.
                        if (lastResult == ECError.EC_E_NOERROR)
                        {
                            // Repeats the cross-fill, because the second slave-info query may have
                            // brought a zero address back.
                            if (stationAddress == 0 && cfgAddress > 0)
                                stationAddress = cfgAddress;
                            if (stationAddress > 0 && cfgAddress == 0)
                                cfgAddress = stationAddress;
                            // A configured flag without a known slave id is cleared, since every
                            // per-slave key needs the id.
                            if (isConfigured && slaveId == uint.MaxValue)
                                isConfigured = false;

                            if (isConfigured)
                            {
                                captureFile.CollectSbStatus(device, stationAddress);

                                ushort firstAddress, secondAddress;
                                // firstAddress is needed further down to decide whether the EEPROM
                                // is read.
                                lastResult = masterWrapper.GetSlaveAddresses(slaveId, out firstAddress, out secondAddress);
                                captureFile.SnapshotAddForSlave(slaveId, AppStrings.ResourceStrings.SlaveAddressesKey(), new ushort[] { firstAddress, secondAddress }, lastResult);

                                if (!device.IsMasterVersionSmaller(AppStrings.ResourceStrings.SlaveStatisticsMinVersion(), true))
                                {
                                    DN_EC_T_SLVSTATISTICS_DESC statistics;
                                    lastResult = masterWrapper.GetSlaveStatistics(slaveId, out statistics);
                                    captureFile.SnapshotAddForSlave(slaveId, AppStrings.ResourceStrings.SlaveStatisticsKey(), statistics, lastResult);
                                }

                                if (!device.IsMasterVersionSmaller(AppStrings.ResourceStrings.BusSlaveInfoMinVersion(), true))
                                {
                                    DN_EC_T_CFG_SLAVE_INFO cfgSlaveInfo;
                                    lastResult = masterWrapper.GetConfiguredSlaveInfo(true, cfgAddress, out cfgSlaveInfo);
                                    captureFile.SnapshotAddByCfgAddress(true, cfgAddress, AppStrings.ResourceStrings.CfgSlaveInfoKey(), cfgSlaveInfo, lastResult);
                                }

                                EcEniSlave esiSlave = null;
                                bool hasCoe = false;
                                bool hasSoe = false;
                                // The per-slave master object is found by position in the loop,
                                // 0x3000 plus the slave index, and is used only when it is marked
                                // valid. Its vendor, product and revision select the ESI
                                // description.
                                var obj3xxx = device.GetMasterUnit().ReadMasterObject((ushort)(0x3000 + slaveIndex)) as DN_EC_T_OBJ3XXX;
                                if (obj3xxx != null && obj3xxx.bEntryValid)
                                {
                                    captureFile.SnapshotAdd(string.Format(AppStrings.ResourceStrings.ObjectKeyFormat(), 0x3000 + slaveIndex), obj3xxx);
                                    esiSlave = device.EniFile.FindEsiSlave(obj3xxx.dwVendorID, obj3xxx.dwProductCode, obj3xxx.dwRevisionNo, true);
                                    if (obj3xxx.bMailboxSupport)
                                    {
                                        // Bit value 4 of the supported protocols sets hasCoe and
                                        // bit value 16 sets hasSoe, and only when mailbox support
                                        // is reported.
                                        hasCoe = (obj3xxx.wMbxSupportedProtocols & 4) != 0;
                                        hasSoe = (obj3xxx.wMbxSupportedProtocols & 16) != 0;
                                    }
                                }

                                // The EEPROM is skipped when EepromSize is 0. It is also skipped
                                // when the slave's ESI settings assign it to PDI, unless
                                // firstAddress is 1.
                                if (captureFile.CurrentSnapshot.CollectSettings.EepromSize > 0)
                                {
                                    bool skipEeprom = false;
                                    if (esiSlave != null && esiSlave.SettingsData.Settings.AssignToPdi)
                                        skipEeprom = firstAddress != 1;
                                    if (!skipEeprom)
                                    {
                                        uint readCount;
                                        var eeprom = new byte[captureFile.CurrentSnapshot.CollectSettings.EepromSize + EepromPadding];
                                        lastResult = masterWrapper.ReadSlaveData(true, stationAddress, 0, eeprom, (ushort)eeprom.Length, out readCount,
                                            captureFile.IncreaseCountForLargeCycleTimes(EcDefaultSettings.MasterUnitEepromTimeout));
                                        // The key names offset 0 and the full buffer length, 138
                                        // bytes with default settings, which must match what the
                                        // stub's ReadSlaveData rebuilds from the same settings.
                                        captureFile.SnapshotAddForSlave(slaveId, string.Format(AppStrings.ResourceStrings.EepromKeyFormat(), EepromStartOffset, eeprom.Length), eeprom, lastResult);
                                    }
                                }

                                if (captureFile.CurrentSnapshot.CollectSettings.EscRegisterSize > 0)
                                {
                                    var escRegisters = new byte[captureFile.CurrentSnapshot.CollectSettings.EscRegisterSize + EscRegisterPadding];
                                    // ReadRegisterBlock reports only success or failure, and only
                                    // a successful read is stored.
                                    if (device.GetMasterUnit().ReadRegisterBlock(stationAddress, 0, ref escRegisters))
                                        captureFile.SnapshotAddForSlave(slaveId, string.Format(AppStrings.ResourceStrings.EscRegisterKeyFormat(), EscRegisterStartOffset, escRegisters.Length), escRegisters);
                                }

                                // Needs the CoE bit and a station address listed in
                                // CollectCoeOdOfSlaves. The dictionary comes from the SDO
                                // information service when UseSdoInfoService is set, and otherwise
                                // from the ESI description. Without an ESI description nothing is
                                // collected.
                                if (hasCoe && captureFile.CurrentSnapshot.CollectSettings.CollectCoeOdOfSlave(stationAddress))
                                {
                                    if (captureFile.CurrentSnapshot.CollectSettings.UseSdoInfoService)
                                    {
                                        if (!captureFile.CollectCoeObjectDictionary(masterWrapper, new MasterCoeSource(masterWrapper), slaveId))
                                            return false;
                                    }
                                    else if (esiSlave != null)
                                    {
                                        if (!captureFile.CollectCoeObjectDictionary(masterWrapper, new EniCoeSource(esiSlave), slaveId))
                                            return false;
                                    }
                                }

                                // SoE data are read only when the SoE bit is set, the station
                                // address is listed in CollectSoeOdOfSlaves, and an ESI
                                // description was found.
                                if (hasSoe && captureFile.CurrentSnapshot.CollectSettings.CollectSoeOdOfSlave(stationAddress) && esiSlave != null &&
                                    !captureFile.CollectSoeObjectDictionary(masterWrapper, esiSlave, slaveId))
                                    return false;
                            }
                        }

                        // An inaccessible master core ends the whole capture without saving. It is
                        // checked after each slave, whichever call set lastResult last.
                        if (lastResult == ECError.EC_E_MASTERCORE_INACCESSIBLE)
                            return false;
                        if (!progressBar.Update())
                            return false;
                    }
                }
            }

            // Save writes only when every slave has been handled, so a cancelled capture leaves
            // stream untouched.
            return captureFile.Save(stream);
        }

        /// <summary>
        /// Stores a slave's object list, every object and entry description, and every entry value
        /// read by SDO. For the master, maxSlaveCount trims per-slave object ranges. It returns
        /// false only when the progress bar is cancelled; failed reads are just not stored.
        /// </summary>
        private bool CollectCoeObjectDictionary(NativeMaster masterWrapper, ICoeSource coeSource, uint slaveId, uint? maxSlaveCount = null)
        {
            // Special objects listed in the settings apply only to slaves; the master never gets
            // them.
            var specialObjects = slaveId != CEcWrapperDotNet.s_MASTER_SLAVE_ID ? CurrentSnapshot.CollectSettings.GetSpecialCoeOdObjects() : null;
            if (specialObjects != null && specialObjects.Length != 0)
            {
                foreach (var objectIndex in specialObjects)
                {
                    // The buffer grows by 512 bytes after each size-related abort, so the tries
                    // use 512, 1024 and so on, up to 10240 bytes on the twentieth. Any other
                    // error, or an empty read, stops the retries.
                    uint bufferSize = 512;
                    uint bufferStep = 512;
                    for (int retry = 0; retry < 20; retry++)
                    {
                        uint readCount;
                        var buffer = new byte[bufferSize];
                        var readResult = masterWrapper.TransferSdo(slaveId, (ushort)objectIndex, 0, buffer, (uint)buffer.Length, out readCount,
                            IncreaseCountForLargeCycleTimes(EcDefaultSettings.MasterUnitMailboxTimeout), 1);
                        if (readResult == ECError.EC_E_SDO_ABORTCODE_DATA_SIZE || readResult == ECError.EC_E_SDO_ABORTCODE_CCS_SCS || readResult == ECError.EC_E_INVALIDSIZE)
                        {
                            bufferSize += bufferStep;
                            continue;
                        }
                        if (readResult != ECError.EC_E_NOERROR || readCount <= 0)
                            break;
                        var data = new byte[readCount];
                        Array.Copy(buffer, data, readCount);
                        // Only the bytes actually read are stored, under the complete-access key:
                        // subindex 0, flag 1.
                        SnapshotAddForSlave(slaveId, string.Format(AppStrings.ResourceStrings.CoeUploadKeyFormat(), objectIndex, 0, 1u), data);
                        break;
                    }
                }
            }

            ushort[] odList;
            uint odListCount;
            // Up to 4096 entries are requested. The same number appears in the key written below.
            var result = coeSource.ListCoeObjectsOf(slaveId, DN_EC_T_COE_ODLIST_TYPE.ALL, out odList, 4096, out odListCount,
                IncreaseCountForLargeCycleTimes(EcDefaultSettings.MasterUnitMailboxTimeout));
            if (result == ECError.EC_E_NOERROR)
            {
                // Objects not selected are set to 0 rather than removed, so the stored list keeps
                // its full length and the description loop skips the zeros.
                for (int i = 0; i < odList.Length; i++)
                {
                    if (!CurrentSnapshot.CollectSettings.CollectCoeOdObject(odList[i]))
                        odList[i] = 0;
                }

                // For the master, each range from base plus slave count up to base plus 4095 is
                // dropped for the four bases. With 3 slaves, 0x3000 to 0x3002 stay and 0x3003 to
                // 0x3FFF go.
                if (slaveId == CEcWrapperDotNet.s_MASTER_SLAVE_ID && maxSlaveCount.HasValue)
                {
                    var offset = maxSlaveCount.Value;
                    var excluded = new List<ushort>();
                    var baseIndices = new int[] { 0x3000, 0x8000, 0x9000, 0xA000 };
                    foreach (var baseIndex in baseIndices)
                    {
                        var currentBase = baseIndex;
                        excluded.AddRange(odList.Where(index => index >= currentBase + (long)offset && index <= currentBase + 4095));
                    }
                    if (excluded.Count > 0)
                    {
                        var remaining = new List<ushort>();
                        foreach (var index in odList)
                        {
                            var target = index;
                            if (!excluded.Any(x => x == target))
                                remaining.Add(target);
                        }
                        odList = remaining.ToArray();
                    }
                }
            }
            // The key uses size 4096 and list type 1, which the stub's ReadOdList has to rebuild.
            // A failed list is not stored, and the method then returns true, so a missing
            // dictionary does not stop the capture.
            SnapshotAddForSlave(slaveId, string.Format(AppStrings.ResourceStrings.CoeOdListKeyFormat(), 4096, 1u), odList, result);
            if (result != ECError.EC_E_NOERROR)
                return true;

            IntPtr transferHandle;
            // The stub's GetHandle returns success with a zero handle, so this part also runs
            // during replay.
            if (masterWrapper.GetHandle(256, out transferHandle) == ECError.EC_E_NOERROR)
            {
                var indices = odList.Where(index => index > 0).ToList();
                using (var progressBar = EcProgressBar.Create(indices.Count))
                {
                    foreach (var index in indices)
                    {
                        DN_EC_T_COE_OBDESC objectDesc;
                        result = coeSource.GetCoeObjectDescription(transferHandle, slaveId, index, out objectDesc,
                            IncreaseCountForLargeCycleTimes(EcDefaultSettings.MasterUnitMailboxTimeout));
                        SnapshotAddForSlave(slaveId, string.Format(AppStrings.ResourceStrings.CoeObjectDescKeyFormat(), index), objectDesc, result);
                        if (result == ECError.EC_E_NOERROR)
                        {
                            using (var writer = new BinaryWriter(new MemoryStream()))
                            {
                                // The complete-access image is built only for objects with
                                // subentries, and only while every entry description succeeds.
                                bool complete = objectDesc.byMaxNumSubIndex > 0;
                                for (uint subIndex = 0; subIndex <= objectDesc.byMaxNumSubIndex; subIndex++)
                                {
                                    DN_EC_T_COE_ENTRYDESC entryDesc;
                                    result = coeSource.GetCoeEntryDescription(transferHandle, slaveId, index, (byte)subIndex, 15, out entryDesc,
                                        IncreaseCountForLargeCycleTimes(EcDefaultSettings.MasterUnitMailboxTimeout));
                                    SnapshotAddForSlave(slaveId, string.Format(AppStrings.ResourceStrings.CoeEntryDescKeyFormat(), index, subIndex), entryDesc, result);
                                    if (result != ECError.EC_E_NOERROR)
                                    {
                                        complete = false;
                                        break;
                                    }
                                    // Entries shorter than 8 bits are neither read nor added to
                                    // the complete image.
                                    if (entryDesc.wBitLen < 8)
                                        continue;

                                    uint readCount;
                                    var value = new byte[entryDesc.wBitLen / 8];
                                    result = masterWrapper.TransferSdo(slaveId, index, (byte)subIndex, value, (uint)value.Length, out readCount,
                                        IncreaseCountForLargeCycleTimes(EcDefaultSettings.MasterUnitMailboxTimeout), 0);
                                    SnapshotAddForSlave(slaveId, string.Format(AppStrings.ResourceStrings.CoeUploadKeyFormat(), index, subIndex, 0u), value, result);
                                    if (result != ECError.EC_E_NOERROR)
                                    {
                                        // A failed upload writes zeros of the entry's size, which
                                        // keeps the offsets of later entries in the complete image
                                        // correct.
                                        writer.Write(new byte[entryDesc.wBitLen / 8]);
                                    }
                                    else
                                    {
                                        writer.Write(value);
                                        // A pad byte follows subindex 0. For example, a one-byte
                                        // subindex 0 and three 16-bit entries give 1 + 1 + 6 = 8
                                        // bytes.
                                        if (subIndex == 0)
                                            writer.Write(new byte[1]);
                                    }
                                }
                                if (complete)
                                {
                                    // The image is stored under the complete-access key, subindex
                                    // 0 and flag 1, next to the single-entry uploads.
                                    var completeData = ((MemoryStream)writer.BaseStream).ToArray();
                                    SnapshotAddForSlave(slaveId, string.Format(AppStrings.ResourceStrings.CoeUploadKeyFormat(), index, 0, 1u), completeData);
                                }
                            }
                        }
                        // A cancelled progress bar releases the transfer handle before returning
                        // false, just as the normal path does after the loop.
                        if (!progressBar.Update())
                        {
                            masterWrapper.Unregister(transferHandle);
                            return false;
                        }
                    }
                }
                masterWrapper.Unregister(transferHandle);
            }
            return true;
        }

        /// <summary>
        /// Builds the object list from the ESI description and reads every object on every SoE
        /// channel through ReadFoeFile. A buffer sized from the object's bit size holds each
        /// answer. Failed reads are not stored, and the method always returns true.
        /// </summary>
        private bool CollectSoeObjectDictionary(NativeMaster masterWrapper, EcEniSlave esiSlave, uint slaveId)
        {
            var od = new EcEniCoeOdCreator(esiSlave).CreateOd(false);
            var channels = esiSlave.SoeData.GetChannels();
            foreach (var odObject in od.Objects)
            {
                // The same flags array is formatted into the key, with value separators removed.
                // The stub's ReadFoeFile formats its flags the same way, so both sides produce
                // equal keys.
                var elementFlags = new byte[] { 64 };
                foreach (var channel in channels)
                {
                    uint readCount;
                    // The buffer holds the object's bit size in whole bytes: 32 bits give 4 bytes.
                    var value = new byte[odObject.Value.BitSize / 8u];
                    var result = masterWrapper.ReadFoeFile(slaveId, (byte)channel, elementFlags, (ushort)odObject.Key, value, (uint)value.Length, out readCount,
                        IncreaseCountForLargeCycleTimes(EcDefaultSettings.MasterUnitMailboxTimeout));
                    var flags = EcTypeConverter.ConvertByteArrayToString(elementFlags).Replace(AppStrings.ResourceStrings.ValueSeparator(), "");
                    SnapshotAddForSlave(slaveId, string.Format(AppStrings.ResourceStrings.SoeUploadKeyFormat(), channel, (ushort)odObject.Key, flags), value, result);
                }
            }
            return true;
        }

        #endregion
        #region local implementation

        /// <summary>
        /// Doubles a timeout only above 4000 µs: with a cycle time of 5000, a count of 100 becomes
        /// 200, while at 4000 it stays 100.
        /// </summary>
        private uint IncreaseCountForLargeCycleTimes(uint count)
        {
            if (CycleTimeUs > 4000) return count * 2;
            return count;
        }

        /// <summary>
        /// Reads one object by SDO and stores the whole buffer under the upload key for slave,
        /// index, subindex and flags. Returns null on failure, otherwise the data read.
        /// </summary>
        private byte[] ReadMailboxValue(NativeMaster masterWrapper, uint slaveId, ushort objIndex, byte objSubIndex, uint size, bool completeAccess = true)
        {
            uint readCount;
            var buffer = new byte[size];
            uint flags = completeAccess ? 1u : 0u;
            var result = masterWrapper.TransferSdo(slaveId, objIndex, objSubIndex, buffer, (uint)buffer.Length, out readCount,
                IncreaseCountForLargeCycleTimes(EcDefaultSettings.MasterUnitMailboxTimeout), flags);
            // A size-related abort gets one retry with a fixed 512-byte buffer.
            if (result == ECError.EC_E_SDO_ABORTCODE_DATA_SIZE || result == ECError.EC_E_SDO_ABORTCODE_CCS_SCS)
            {
                buffer = new byte[512];
                result = masterWrapper.TransferSdo(slaveId, objIndex, objSubIndex, buffer, (uint)buffer.Length, out readCount,
                    IncreaseCountForLargeCycleTimes(EcDefaultSettings.MasterUnitMailboxTimeout), flags);
            }
            if (result != ECError.EC_E_NOERROR)
                return null;

            // The stored value is the full buffer, including bytes past readCount.
            SnapshotAddForSlave(slaveId, string.Format(AppStrings.ResourceStrings.CoeUploadKeyFormat(), objIndex, objSubIndex, flags), buffer);
            // The returned copy is cut to readCount: a 32-byte buffer with 10 bytes read returns
            // 10 bytes, and a readCount of 0 returns the whole buffer.
            if (readCount > 0 && readCount != buffer.Length)
            {
                var data = new byte[readCount];
                Array.Copy(buffer, data, readCount);
                return data;
            }
            return buffer;
        }

        /// <summary>
        /// Collects the SB mismatch data for one address twice, first for the actual topology and
        /// then for the expected one.
        /// </summary>
        private void CollectSbStatus(EcDevice device, ushort cfgPhysAddr)
        {
            CollectSbStatus(device, cfgPhysAddr, true);
            CollectSbStatus(device, cfgPhysAddr, false);
        }

        /// <summary>
        /// Stores the mismatch count for cfgPhysAddr and, when it is non-zero, the process variable
        /// infos read with that count as the maximum. MatchMasterName picks the plain variant of
        /// the read, and otherwise the Ex variant is used. Any failed call ends the method without
        /// storing more.
        /// </summary>
        private void CollectSbStatus(EcDevice device, ushort cfgPhysAddr, bool forActualTopology)
        {
            var masterWrapper = device.GetMasterUnit().GetBusService();

            ushort sbMismatchCount;
            if ((forActualTopology ? masterWrapper.GetSlaveAlStatus(true, cfgPhysAddr, out sbMismatchCount) : masterWrapper.GetSlaveAlStatusCode(true, cfgPhysAddr, out sbMismatchCount)) != ECError.EC_E_NOERROR)
                return;
            var mode = forActualTopology ? AppStrings.ResourceStrings.ActualTopologyName() : AppStrings.ResourceStrings.ExpectedTopologyName();
            // The key is built from a prefix, the topology name and a suffix, so actual and
            // expected data are stored apart for the same address.
            SnapshotAddByStationAddress(true, cfgPhysAddr, AppStrings.ResourceStrings.SbMismatchPrefix() + mode + AppStrings.ResourceStrings.SbMismatchCountSuffix(),
                sbMismatchCount, ECError.EC_E_NOERROR);

            // A zero count means there is nothing to read, so the process variables are skipped.
            if (sbMismatchCount == 0)
                return;

            if (device.GetMasterUnit().MatchMasterName(AppStrings.ResourceStrings.ProcessVarInfoExMinVersion(), true))
            {
                ushort varInfoCount;
                DN_EC_T_PROCESS_VAR_INFO[] varInfos;
                if ((forActualTopology
                    ? masterWrapper.GetProcessVars(true, cfgPhysAddr, sbMismatchCount, out varInfos, out varInfoCount)
                    : masterWrapper.GetProcessVarsAsync(true, cfgPhysAddr, sbMismatchCount, out varInfos, out varInfoCount)) != ECError.EC_E_NOERROR)
                    return;
                SnapshotAddByStationAddress(true, cfgPhysAddr, AppStrings.ResourceStrings.SbMismatchPrefix() + mode + AppStrings.ResourceStrings.ProcessVarInfoSuffix(),
                    varInfos, ECError.EC_E_NOERROR);
                return;
            }

            ushort varInfoExCount;
            DN_EC_T_PROCESS_VAR_INFO_EX[] varInfosEx;
            if ((forActualTopology
                ? masterWrapper.GetProcessVarsEx(true, cfgPhysAddr, sbMismatchCount, out varInfosEx, out varInfoExCount)
                : masterWrapper.GetProcessVarsExAsync(true, cfgPhysAddr, sbMismatchCount, out varInfosEx, out varInfoExCount)) != ECError.EC_E_NOERROR)
                return;
            SnapshotAddByStationAddress(true, cfgPhysAddr, AppStrings.ResourceStrings.SbMismatchPrefix() + mode + AppStrings.ResourceStrings.ProcessVarInfoExSuffix(),
                varInfosEx, ECError.EC_E_NOERROR);
        }

        #endregion
        #region monitoring master notifications

        /// <summary>
        /// Maps notification codes to display names for the default mode, read by the Notifications
        /// property.
        /// </summary>
        internal static Dictionary<DN_NotifyCode, string> NotifyNames = new Dictionary<DN_NotifyCode, string>()
        {
            { DN_NotifyCode.STATECHANGED, AppStrings.ResourceStrings.StateChangedName() },
            { DN_NotifyCode.ETH_LINK_CONNECTED, AppStrings.ResourceStrings.LinkConnectedName() },
            { DN_NotifyCode.ETH_LINK_NOT_CONNECTED, AppStrings.ResourceStrings.LinkDisconnectedName() },
            { DN_NotifyCode.SLAVE_STATECHANGED, AppStrings.ResourceStrings.SlaveStateChangedName() },
            { DN_NotifyCode.SLAVE_PRESENCE, AppStrings.ResourceStrings.SlavePresenceName() },
            { DN_NotifyCode.SLAVE_INITCMD_RESPONSE_ERROR, AppStrings.ResourceStrings.InitCmdResponseErrorName() },
            { DN_NotifyCode.STATUS_SLAVE_ERROR, AppStrings.ResourceStrings.StatusSlaveErrorName() },
            { DN_NotifyCode.SLAVE_UNEXPECTED_STATE, AppStrings.ResourceStrings.UnexpectedStateName() },
            { DN_NotifyCode.DC_SLV_SYNC, AppStrings.ResourceStrings.DcSlaveSyncName() },
            { DN_NotifyCode.DCM_SYNC, AppStrings.ResourceStrings.DcmSyncName() },
            { DN_NotifyCode.FRAME_RESPONSE_ERROR, AppStrings.ResourceStrings.FrameResponseErrorName() },
            { DN_NotifyCode.CYCCMD_WKC_ERROR, AppStrings.ResourceStrings.CyclicWkcErrorName() }
        };

        /// <summary>
        /// The set of notification codes and names used when inspector handling is active.
        /// </summary>
        internal static Dictionary<DN_NotifyCode, string> InspectorNotifyNames = new Dictionary<DN_NotifyCode, string>()
        {
            { DN_NotifyCode.STATECHANGED, AppStrings.ResourceStrings.StateChangedName() },
            { DN_NotifyCode.SLAVE_STATECHANGED, AppStrings.ResourceStrings.SlaveStateChangedName() },
            { DN_NotifyCode.SLAVE_PRESENCE, AppStrings.ResourceStrings.SlavePresenceName() },
            { DN_NotifyCode.SLAVE_ERROR_STATUS_INFO, AppStrings.ResourceStrings.SlaveErrorStatusInfoName() },
            { DN_NotifyCode.PDIWATCHDOG, AppStrings.ResourceStrings.PdiWatchdogName() },
            { DN_NotifyCode.FRAME_RESPONSE_ERROR, AppStrings.ResourceStrings.FrameResponseErrorName() },
            { DN_NotifyCode.CYCCMD_WKC_ERROR, AppStrings.ResourceStrings.CyclicWkcErrorName() },
            { DN_NotifyCode.SCANBUS, AppStrings.ResourceStrings.ScanBusName() }
        };

        #endregion
        #region master io dispatcher

        /// <summary>
        /// A NativeMaster that replays a capture: read calls rebuild the key WriteToStream used and
        /// fill their out values from the current snapshot. Calls with no captured data either
        /// return EC_E_NOTFOUND or report success without effect.
        /// </summary>
        internal class StubMasterDevice : NativeMaster, IDisposable
        {
            private readonly EcCaptureFile captureFile;
            private readonly IDeviceMonitor deviceMonitor;
            /// <summary>
            /// A real wrapper instance, used here only for error texts and string decoding, and
            /// released in Dispose.
            /// </summary>
            private CEcMasterDotNet masterWrapper;
            /// <summary>
            /// Connections reported as BAD_CONNECTION notifications whenever SetOption is called.
            /// </summary>
            private List<Master.BadConnectionInfo> badConnections;

            public List<Master.BadConnectionInfo> BadConnections()
            {
                return badConnections;
            }

            public void SetBadConnections(List<Master.BadConnectionInfo> connections)
            {
                badConnections = connections;
            }

            /// <summary>
            /// Initializes its own wrapper at once, so DescribeError and DecodeText work without
            /// any bus.
            /// </summary>
            public StubMasterDevice(EcCaptureFile captureFile, IDeviceMonitor deviceMonitor)
            {
                this.captureFile = captureFile;
                this.deviceMonitor = deviceMonitor;
                SetBadConnections(new List<Master.BadConnectionInfo>());

                masterWrapper = new CEcMasterDotNet();
                masterWrapper.Init(0, null, null, null, EcDefaultSettings.StartWrapperTimingTask);
            }

            /// <summary>
            /// Releases the wrapper, so DescribeError and DecodeText must be called before Dispose.
            /// </summary>
            public void Dispose()
            {
                masterWrapper.Deinit();
                masterWrapper.Dispose();

                masterWrapper = null;
            }

            /// <summary>
            /// Lifecycle calls report success without doing anything.
            /// </summary>
            public ECError Initialize(uint cfgSlaveCount, DN_EC_T_INIT_MASTER_PARMS pParms, DN_EC_T_INITRASPARAMS pRasParms,
                DN_EC_T_INIT_MBXGATEWAY_PARMS pMbxGatewayParms, bool startWrapperTimingTask,
                DN_EC_T_SIMULATOR_INIT_PARMS pSimulatorInitParms, DN_EC_T_MONITOR_INIT_PARMS pMonitorInitParms, DN_EC_T_DAQ_INIT_PARMS pDaqInitParms)
            {
                return ECError.EC_E_NOERROR;
            }

            public ECError Shutdown()
            {
                return ECError.EC_E_NOERROR;
            }

            public void SetDataBuffers(CycleTask[] cycleTasks)
            {
            }

            /// <summary>
            /// No client exists during replay, so both out values are 0.
            /// </summary>
            public ECError GetVersion(out uint lastErr, out uint clntId)
            {
                lastErr = 0;
                clntId = 0;
                return ECError.EC_E_NOTFOUND;
            }

            /// <summary>
            /// The wrapper's error text is translated when a text catalog is loaded, and left as it
            /// is otherwise.
            /// </summary>
            public string DescribeError(ECError eErrorCode)
            {
                var text = masterWrapper.GetErrorText(eErrorCode);

                if (EcTextManager.Instance.IsLoaded)
                    EcTextManager.Instance.TranslateMessage((uint)(int)eErrorCode, ref text);

                return text;
            }

            /// <summary>
            /// Mailbox exchange has no captured counterpart, so it always reports not found.
            /// </summary>
            public ECError ExchangeMailbox(uint clntId, byte[] pbyInData, uint dwInBufSize,
                out byte[] ppbyOutData, uint dwTimeout, out uint pdwOutDataSize)
            {
                ppbyOutData = null;
                pdwOutDataSize = 0;
                return ECError.EC_E_NOTFOUND;
            }

            public string DecodeText(byte[] bytes, int offset, int maxCount)
            {
                return masterWrapper.ConvertMasterStringFromBytes(bytes, offset, maxCount);
            }

            public void SetEnabled(bool isBusActive)
            {
            }

            public void SetRecording(bool isBusScanning)
            {
            }

            public void SetTracing(bool isDcRouteInitialized)
            {
            }

            /// <summary>
            /// Always reports that no SB status is available.
            /// </summary>
            public void TryGetFlag(bool bReset, out bool isSbStatusAvailable)
            {
                isSbStatusAvailable = false;
            }

            public ECError SetSlaveFlag(ushort physAddr, bool bCheckOnly)
            {
                return ECError.EC_E_NOERROR;
            }

            public ECError SetSlaveByte(ushort dwAddr, byte requestedState)
            {
                return ECError.EC_E_NOERROR;
            }

            public ECError SetSlaveRegister(ushort fixedAddr, byte requestedState, ushort stationAlias, byte flags)
            {
                return ECError.EC_E_NOERROR;
            }

            public ECError SetSlaveBitFlag(ushort fixedAddr, byte requestedState, bool enabled)
            {
                return ECError.EC_E_NOERROR;
            }

            public ECError ConfigureSlaveAccess(ushort fixedAddr, byte requestedState, bool bTryToIgnoreErrors, uint dwTimeout, uint dwFlagsConfigure, uint dwFlagsClear)
            {
                return ECError.EC_E_NOERROR;
            }

            public ECError ResetSlave(ushort fixedAddr)
            {
                return ECError.EC_E_NOERROR;
            }

            public ECError SetSlaveTimeoutFlag(ushort fixedAddr, byte requestedState, bool bTryToIgnoreErrors, uint dwTimeout)
            {
                return ECError.EC_E_NOERROR;
            }

            public ECError SetSlaveCounters(ushort fixedAddr, byte regOfs, uint value, uint mask, uint dwTimeout)
            {
                return ECError.EC_E_NOERROR;
            }

            public ECError ClearSlaveErrors(ushort fixedAddr)
            {
                return ECError.EC_E_NOERROR;
            }

            /// <summary>
            /// Rebuilds a master object from the capture. 0x100A and 0x2001 are decoded from stored
            /// data, and a fixed set of indices is filled from stored objects. Any other index
            /// returns EC_E_NOTFOUND with a null value.
            /// </summary>
            public ECError ReadObject(ushort index, uint timeout, out object value)
            {
                value = null;
                if (index == 0x100A)
                {
                    DN_EC_T_MASTER_INFO masterInfo;
                    if (GetMasterInfo(out masterInfo) == ECError.EC_E_NOERROR)
                    {
                        // The version word is split into four bytes, from high to low: 0x03010204
                        // gives major 3, minor 1, patch 2, build 4.
                        byte build = (byte)masterInfo.dwMasterVersion;
                        byte patch = (byte)(masterInfo.dwMasterVersion >> 8);
                        byte minor = (byte)(masterInfo.dwMasterVersion >> 16);
                        byte major = (byte)(masterInfo.dwMasterVersion >> 24);
                        value = string.Format(AppStrings.ResourceStrings.MasterVersionFormat(), major, minor, patch, build);
                        return ECError.EC_E_NOERROR;
                    }
                    uint readCount;
                    var buffer = new byte[32];
                    // Without master info, the stored 0x100A upload is read through this stub's
                    // own TransferSdo. 'V' characters are trimmed from both ends, then white
                    // space.
                    if (TransferSdo(CEcWrapperDotNet.s_MASTER_SLAVE_ID, 0x100A, 0, buffer, (uint)buffer.Length, out readCount, timeout, 0) == ECError.EC_E_NOERROR)
                    {
                        value = DecodeText(buffer, 0, buffer.Length).Trim('V').Trim();
                        return ECError.EC_E_NOERROR;
                    }
                    return ECError.EC_E_NOTFOUND;
                }
                if (index == 0x2001)
                {
                    uint objectSize;
                    // The object is read with the same size used at capture, so the stored upload
                    // fits the buffer.
                    var result = CEcWrapperDotNet.GetSizeOfObject(new DN_EC_T_COE_OBJ2001(), out objectSize);
                    if (result != ECError.EC_E_NOERROR)
                        return result;
                    uint readCount;
                    var buffer = new byte[objectSize];
                    result = TransferSdo(CEcWrapperDotNet.s_MASTER_SLAVE_ID, 0x2001, 0, buffer, (uint)buffer.Length, out readCount, timeout, 0);
                    if (result != ECError.EC_E_NOERROR)
                        return result;
                    object obj2001 = new DN_EC_T_COE_OBJ2001();
                    result = CEcWrapperDotNet.CreateObjectFromBytes(buffer, ref obj2001);
                    if (result != ECError.EC_E_NOERROR)
                        return result;
                    value = DN_EC_T_COE_OBJ2001_DESC.Create((DN_EC_T_COE_OBJ2001)obj2001);
                    return ECError.EC_E_NOERROR;
                }

                var lastResult = ECError.EC_E_NOTFOUND;
                var key = string.Format(AppStrings.ResourceStrings.ObjectKeyFormat(), index);
                // A template of the object's type is picked by index or index range, so
                // TryDeserialize can fill its members.
                if (index == 0xF000)
                    value = new DN_EC_T_OBJF000();
                else if (index == 0x2002)
                    value = new DN_EC_T_OBJ2002();
                else if (index == 0x2200)
                    value = new DN_EC_T_OBJ2200();
                else if (index == 0x2020)
                    value = new DN_EC_T_OBJ2020();
                else if (index >= 0x3000 && index <= 0x3FFF)
                    value = new DN_EC_T_OBJ3XXX();
                else if (index >= 0x8000 && index <= 0x8FFF)
                    value = new DN_EC_T_OBJ8XXX();
                else if (index >= 0x9000 && index <= 0x9FFF)
                    value = new DN_EC_T_OBJ9XXX();

                if (value != null)
                {
                    if (captureFile.TryGetValue(key, ref value))
                        lastResult = ECError.EC_E_NOERROR;
                }
                else
                {
                    lastResult = ECError.EC_E_NOTFOUND;
                }
                return lastResult;
            }

            /// <summary>
            /// Copies a stored upload for slave, index, subindex and flags into the buffer. Stored
            /// data longer than the buffer returns EC_E_NOMEMORY; shorter data fill only the start,
            /// and pdwOutDataLen reports the length.
            /// </summary>
            public ECError TransferSdo(uint slaveId, ushort index, byte subIndex, byte[] pbyOutBuf, uint dwOutBufSize, out uint pdwOutDataLen, uint dwTimeout, uint dwFlags)
            {
                pdwOutDataLen = 0;
                var lastResult = ECError.EC_E_NOTFOUND;
                object data = new byte[0];
                if (captureFile.TryGetValue(slaveId, string.Format(AppStrings.ResourceStrings.CoeUploadKeyFormat(), index, subIndex, dwFlags), ref data))
                {
                    var doc = (byte[])data;
                    if (doc.Length > pbyOutBuf.Length)
                        return ECError.EC_E_NOMEMORY;
                    pdwOutDataLen = (uint)doc.Length;
                    Array.Copy(doc, pbyOutBuf, doc.Length);

                    lastResult = ECError.EC_E_NOERROR;
                }

                return lastResult;
            }

            public ECError WriteSdoSegment(uint slaveId, ushort index, byte subIndex, byte[] pbyData, uint dwDataLen, uint dwTimeout, uint dwFlags)
            {
                return ECError.EC_E_NOTFOUND;
            }

            /// <summary>
            /// The key includes odListSize and the list type as a number. It matches only requests
            /// made with the 4096 and 1 that were used at capture.
            /// </summary>
            public ECError ReadOdList(uint slaveId, DN_EC_T_COE_ODLIST_TYPE listType, out ushort[] odList, uint odListSize, out uint actualOdListSize, uint dwTimeout)
            {
                odList = null;
                actualOdListSize = 0;
                var lastResult = ECError.EC_E_NOTFOUND;
                object data = new ushort[0];
                if (captureFile.TryGetValue(slaveId, string.Format(AppStrings.ResourceStrings.CoeOdListKeyFormat(), odListSize, (uint)listType), ref data))
                {
                    odList = (ushort[])data;
                    actualOdListSize = (uint)odList.Length;
                    lastResult = ECError.EC_E_NOERROR;
                }

                return lastResult;
            }

            /// <summary>
            /// Succeeds with a zero handle, which the other description calls accept and ignore.
            /// </summary>
            public ECError GetHandle(uint size, out IntPtr handle)
            {
                handle = IntPtr.Zero;
                return ECError.EC_E_NOERROR;
            }

            public ECError SendFrame(IntPtr hHandle, byte[] pbyMbxTfer, uint dwDataOffset)
            {
                return ECError.EC_E_NOTFOUND;
            }

            public ECError ReceiveFrame(IntPtr hHandle, byte[] pbyMbxTfer, uint dwDataOffset, out uint pdwOutDataLen)
            {
                pdwOutDataLen = 0;
                return ECError.EC_E_NOTFOUND;
            }

            public ECError Attach(IntPtr hHandle)
            {
                return ECError.EC_E_NOTFOUND;
            }

            public ECError Detach(IntPtr hHandle)
            {
                return ECError.EC_E_NOTFOUND;
            }

            public void Unregister(IntPtr hHandle)
            {
            }

            /// <summary>
            /// The handle and timeout are ignored; the description comes only from the capture for
            /// the given slave and index.
            /// </summary>
            public ECError GetObjectDescription(IntPtr hHandle, uint slaveId, ushort index, out DN_EC_T_COE_OBDESC pObDesc, uint dwTimeout)
            {
                pObDesc = null;
                var lastResult = ECError.EC_E_NOTFOUND;
                object description = new DN_EC_T_COE_OBDESC();
                if (captureFile.TryGetValue(slaveId, string.Format(AppStrings.ResourceStrings.CoeObjectDescKeyFormat(), index), ref description))
                {
                    pObDesc = (DN_EC_T_COE_OBDESC)description;
                    lastResult = ECError.EC_E_NOERROR;
                }

                return lastResult;
            }

            public ECError GetEntryDescription(IntPtr hHandle, uint slaveId, ushort index, byte subIndex, byte valInfo, out DN_EC_T_COE_ENTRYDESC pEntryDesc, uint dwTimeout)
            {
                pEntryDesc = null;
                var lastResult = ECError.EC_E_NOTFOUND;
                object description = new DN_EC_T_COE_ENTRYDESC();
                if (captureFile.TryGetValue(slaveId, string.Format(AppStrings.ResourceStrings.CoeEntryDescKeyFormat(), index, subIndex), ref description))
                {
                    pEntryDesc = (DN_EC_T_COE_ENTRYDESC)description;
                    lastResult = ECError.EC_E_NOERROR;
                }

                return lastResult;
            }

            public ECError WriteFoeFile(uint slaveId, byte byDriveNo, byte[] pbyElementFlags, ushort wIdn,
                byte[] pbyData, uint dwDataLen, uint dwTimeout)
            {
                return ECError.EC_E_NOTFOUND;
            }

            /// <summary>
            /// The drive number, the IDN and the flags formatted without separators make up the
            /// key, just as in CollectSoeObjectDictionary. Larger stored data returns
            /// EC_E_NOMEMORY.
            /// </summary>
            public ECError ReadFoeFile(uint slaveId, byte byDriveNo, byte[] pbyElementFlags, ushort wIdn,
                byte[] pbyOutBuf, uint dwOutBufSize, out uint pdwOutDataLen, uint dwTimeout)
            {
                pdwOutDataLen = 0;
                var lastResult = ECError.EC_E_NOTFOUND;
                object data = new DN_EC_T_COE_ENTRYDESC();
                var buf = EcTypeConverter.ConvertByteArrayToString(pbyElementFlags).Replace(AppStrings.ResourceStrings.ValueSeparator(), "");
                if (captureFile.TryGetValue(slaveId, string.Format(AppStrings.ResourceStrings.SoeUploadKeyFormat(), byDriveNo, wIdn, buf), ref data))
                {
                    var doc = (byte[])data;
                    if (doc.Length > pbyOutBuf.Length)
                        return ECError.EC_E_NOMEMORY;
                    pdwOutDataLen = (uint)doc.Length;
                    Array.Copy(doc, pbyOutBuf, doc.Length);

                    lastResult = ECError.EC_E_NOERROR;
                }

                return lastResult;
            }

            public ECError LoadConfiguration(DN_EC_T_CNF_TYPE dwConfigurationType, Stream sourceStream)
            {
                return ECError.EC_E_NOERROR;
            }

            public ECError LoadConfigurationBytes(DN_EC_T_CNF_TYPE dwConfigurationType, byte[] abyData, uint dwDataLen)
            {
                return ECError.EC_E_NOERROR;
            }

            public ECError SaveConfigurationBytes(DN_EC_T_CNF_TYPE dwConfigurationType, byte[] abyData, uint dwDataLen)
            {
                return ECError.EC_E_NOERROR;
            }

            public ECError SelectSlave(ushort wAoeTcpPortNumber)
            {
                return ECError.EC_E_NOERROR;
            }

            public ECError Start()
            {
                return ECError.EC_E_NOERROR;
            }

            public ECError StartPacketCapture(DN_EC_T_PACKETCAPTURE_PARMS pParms)
            {
                return ECError.EC_E_NOTFOUND;
            }

            public ECError StopPacketCapture()
            {
                return ECError.EC_E_NOTFOUND;
            }

            public ECError GetPacketCaptureInfo(out DN_EC_T_PACKETCAPTURE_INFO pOutParms)
            {
                pOutParms = null;
                return ECError.EC_E_NOTFOUND;
            }

            public ECError GetMonitorStatus(out DN_EC_T_MONITOR_STATUS pMonitorStatus)
            {
                pMonitorStatus = null;
                return ECError.EC_E_NOTFOUND;
            }

            public ECError ConfigurePacketCapture(DN_EC_T_PACKETCAPTURE_PARMS pParms)
            {
                return ECError.EC_E_NOTFOUND;
            }

            public ECError ClearPacketCapture()
            {
                return ECError.EC_E_NOTFOUND;
            }

            public ECError ApplyPacketCapture(DN_EC_T_PACKETCAPTURE_PARMS pParms)
            {
                return ECError.EC_E_NOTFOUND;
            }

            public ECError ConfigureDcm(ref DN_EC_T_DCM_CONFIG oConfData, uint DCMmode)
            {
                return ECError.EC_E_NOTFOUND;
            }

            public ECError GetCyclicConfigs(out DN_EC_T_CYC_CONFIG_DESC[] Descriptors)
            {
                Descriptors = null;
                return ECError.EC_E_NOTFOUND;
            }

            /// <summary>
            /// Returns the register results stored at capture. The key has no slave id, so there is
            /// one value per snapshot.
            /// </summary>
            public ECError GetRegisterResults(out DN_EC_T_REGISTERRESULTS pRes)
            {
                pRes = null;

                var result = ECError.EC_E_NOTFOUND;
                object data = new DN_EC_T_REGISTERRESULTS();
                if (captureFile.TryGetValue(AppStrings.ResourceStrings.RegisterResultsKey(), ref data))
                {
                    pRes = data as DN_EC_T_REGISTERRESULTS;
                    result = ECError.EC_E_NOERROR;
                }

                return result;
            }

            public ECError Stop()
            {
                return ECError.EC_E_NOERROR;
            }

            /// <summary>
            /// The stored value is a two-element ushort array, read back by position.
            /// </summary>
            public ECError GetSlaveAddresses(uint slaveId, out ushort firstAddress, out ushort secondAddress)
            {
                firstAddress = 0;
                secondAddress = 0;
                var lastResult = ECError.EC_E_NOTFOUND;
                object data = new ushort[0];
                if (captureFile.TryGetValue(slaveId, AppStrings.ResourceStrings.SlaveAddressesKey(), ref data))
                {
                    var doc = (ushort[])data;
                    firstAddress = doc[0];
                    secondAddress = doc[1];

                    lastResult = ECError.EC_E_NOERROR;
                }

                return lastResult;
            }

            public ECError SetSlaveTimeout(uint ctx, ushort fixedAddr, uint dwSlaveId)
            {
                return ECError.EC_E_NOTFOUND;
            }

            /// <summary>
            /// Falls back to PREOP when no state was captured.
            /// </summary>
            public DN_EC_T_STATE GetState()
            {
                var state = DN_EC_T_STATE.PREOP;
                object data = DN_EC_T_STATE.UNKNOWN;
                if (captureFile.TryGetValue(AppStrings.ResourceStrings.MasterStateKey(), ref data))
                {
                    state = (DN_EC_T_STATE)data;
                }

                return state;
            }

            public ECError RequestState(uint timeout, DN_EC_T_STATE state)
            {
                return ECError.EC_E_NOERROR;
            }

            /// <summary>
            /// Always false, so the replayed master never counts as operational.
            /// </summary>
            public bool IsOperational()
            {
                return false;
            }

            public ECError SetNetworkAddress(bool cfgMode, string adapterName, string networkAddress)
            {
                return ECError.EC_E_NOTFOUND;
            }

            public ECError Reset()
            {
                return ECError.EC_E_NOTFOUND;
            }

            /// <summary>
            /// processData must have exactly the stored length, and length, which is also part of
            /// the key, sets how many bytes are copied.
            /// </summary>
            public ECError SendPayload(bool output, uint offset, byte[] processData, uint length, uint dwTimeout)
            {
                var lastResult = ECError.EC_E_NOTFOUND;
                object data = new byte[0];
                if (captureFile.TryGetValue(string.Format(AppStrings.ResourceStrings.ProcessDataKeyFormat(), output, offset, length), ref data))
                {
                    var doc = (byte[])data;
                    if (processData.Length != doc.Length)
                        return ECError.EC_E_NOMEMORY;
                    Array.Copy(doc, processData, (long)length);

                    return ECError.EC_E_NOERROR;
                }

                return lastResult;
            }

            public ECError SendPayloadRaw(bool output, uint offset, byte[] processData, uint length, uint dwTimeout)
            {
                return ECError.EC_E_NOTFOUND;
            }

            public ECError ReadSlaveRegister(uint slaveId, bool fixedAddressing, uint address, ushort mailboxType, byte[] pbyData, uint dwTimeout)
            {
                return ECError.EC_E_NOTFOUND;
            }

            public ECError ReadSlaveRegisterCount(uint slaveId, bool fixedAddressing, uint address, ushort mailboxType, uint dwTimeout)
            {
                return ECError.EC_E_NOTFOUND;
            }

            public ECError SetCycleTime(uint code, uint value)
            {
                return ECError.EC_E_NOTFOUND;
            }

            public ECError WriteMailbox(byte command, uint address, byte[] pbyData, ushort length, uint dwTimeout)
            {
                return ECError.EC_E_NOTFOUND;
            }

            public ECError Enable()
            {
                return ECError.EC_E_NOERROR;
            }

            public ECError GetSlaveStatistics(uint slaveId, out DN_EC_T_SLVSTATISTICS_DESC statistics)
            {
                statistics = null;
                var lastResult = ECError.EC_E_NOTFOUND;
                object data = new DN_EC_T_SLVSTATISTICS_DESC();
                if (captureFile.TryGetValue(slaveId, AppStrings.ResourceStrings.SlaveStatisticsKey(), ref data))
                {
                    statistics = data as DN_EC_T_SLVSTATISTICS_DESC;
                    lastResult = ECError.EC_E_NOERROR;
                }

                return lastResult;
            }

            public virtual ECError GetSlaveExtendedInfo(uint slaveId, out EcSlaveInfoDesc slaveInfo)
            {
                slaveInfo = new EcSlaveInfoDesc();
                return ECError.EC_E_NOERROR;
            }

            /// <summary>
            /// Copies wLen bytes of the captured ESC register block, from offset regOfs, into pBuf.
            /// With the default size of 1040, offset 256 with 16 bytes succeeds, while offset 1030
            /// with 16 bytes gives 1046 and returns EC_E_NOMEMORY.
            /// </summary>
            public ECError WriteSlaveData(bool bFixedAddressing, ushort autoIncAddr, ushort regOfs,
                byte[] pBuf, ushort wLen, uint timeout)
            {
                var lastResult = ECError.EC_E_NOTFOUND;
                object data = new byte[0];
                // The size is rebuilt from the current snapshot's settings, so the key matches
                // only when those settings equal the ones used at capture.
                var escRegisterSize = captureFile.CurrentSnapshot.CollectSettings.EscRegisterSize + EscRegisterPadding;
                if (captureFile.TryGetValueByStationAddress(bFixedAddressing, autoIncAddr, string.Format(AppStrings.ResourceStrings.EscRegisterKeyFormat(), EscRegisterStartOffset, escRegisterSize), ref data))
                {
                    var doc = (byte[])data;
                    if (pBuf.Length != wLen)
                        return ECError.EC_E_NOMEMORY;
                    if (regOfs >= escRegisterSize)
                        return ECError.EC_E_NOMEMORY;
                    if (regOfs + wLen > escRegisterSize)
                        return ECError.EC_E_NOMEMORY;
                    Array.Copy(doc, regOfs, pBuf, 0, wLen);

                    return ECError.EC_E_NOERROR;
                }

                return lastResult;
            }

            public ECError ReadSlaveWord(bool bFixedAddressing, ushort autoIncAddr, ushort regOfs, out ushort pAnswer, uint timeout)
            {
                pAnswer = 0;
                return ECError.EC_E_NOTFOUND;
            }

            public ECError WriteSlaveDataFast(bool bFixedAddressing, ushort autoIncAddr, ushort regOfs, byte[] pBuf,
                ushort wLen, uint timeout)
            {
                return ECError.EC_E_NOTFOUND;
            }

            /// <summary>
            /// Copies captured EEPROM bytes into pBuf. The offset counts 16-bit words, so
            /// wordOffset 10 starts at byte 20; with the default size of 138, 128 bytes from there
            /// would end at 148 and return EC_E_NOMEMORY.
            /// </summary>
            public ECError ReadSlaveData(bool bFixedAddressing, ushort autoIncAddr, ushort wordOffset, byte[] pBuf,
                uint wLen, out uint outCnt, uint timeout)
            {
                outCnt = 0;
                var lastResult = ECError.EC_E_NOTFOUND;
                object data = new byte[0];
                var eepromSize = captureFile.CurrentSnapshot.CollectSettings.EepromSize + EepromPadding;
                if (captureFile.TryGetValueByStationAddress(bFixedAddressing, autoIncAddr, string.Format(AppStrings.ResourceStrings.EepromKeyFormat(), EepromStartOffset, eepromSize), ref data))
                {
                    int byteOffset = wordOffset * 2;
                    var doc = (byte[])data;
                    if (pBuf.Length != wLen)
                        return ECError.EC_E_NOMEMORY;
                    if (byteOffset >= eepromSize)
                        return ECError.EC_E_NOMEMORY;
                    if (byteOffset + (long)wLen > eepromSize)
                        return ECError.EC_E_NOMEMORY;
                    outCnt = wLen;
                    Array.Copy(doc, (long)byteOffset, pBuf, 0L, (long)wLen);

                    return ECError.EC_E_NOERROR;
                }

                return lastResult;
            }

            public ECError WriteSlaveDataAsync(bool bFixedAddressing, ushort autoIncAddr, ushort wordOffset, byte[] pBuf,
                uint wLen, uint timeout)
            {
                return ECError.EC_E_NOTFOUND;
            }

            public ECError ExchangeNamedData(uint slaveId, string fileName, uint password, byte[] pbyData, uint dwDataLen, out uint outDataLen, uint dwTimeout, uint dwFlags)
            {
                outDataLen = 0;
                return ECError.EC_E_NOTFOUND;
            }

            public ECError SetNamedValue(IntPtr hHandle, uint slaveId, string fileName, uint password, uint dwDataLen, uint dwTimeout)
            {
                return ECError.EC_E_NOTFOUND;
            }

            public ECError WriteNamedData(uint slaveId, string fileName, uint password, byte[] pbyData, uint dwDataLen, uint dwTimeout, uint dwFlags)
            {
                return ECError.EC_E_NOTFOUND;
            }

            public ECError SetNamedValueAsync(IntPtr hHandle, uint slaveId, string fileName, uint password, uint dwDataLen, uint dwTimeout)
            {
                return ECError.EC_E_NOTFOUND;
            }

            public ECError WriteSiiRegister(DN_ESC_SII_REG register, uint value)
            {
                return ECError.EC_E_NOERROR;
            }

            public ECError SelectDevice(uint value)
            {
                return ECError.EC_E_NOERROR;
            }

            public ECError StartSelfTestScan(DN_EC_T_SELFTESTSCAN_PARMS parms)
            {
                return ECError.EC_E_NOERROR;
            }

            public ECError CancelSelfTest(uint dwTimeout)
            {
                return ECError.EC_E_NOERROR;
            }

            /// <summary>
            /// Raises one BAD_CONNECTION notification per stored connection, with the
            /// BadConnectionInfo fields copied into the parent and child slave properties and the
            /// two port numbers. Always returns success.
            /// </summary>
            public ECError SetOption(bool reset, uint dwTimeout)
            {
                foreach (var connection in BadConnections())
                {
                    var notification = new DN_EC_T_BAD_CONNECTION_NTFY_DESC();
                    notification.SlavePropParent = new DN_EC_T_SLAVE_PROP();
                    notification.SlavePropParent.achName = connection.VendorName;
                    notification.SlavePropParent.wAutoIncAddr = connection.VendorId;
                    notification.SlavePropParent.wStationAddress = connection.ProductCode;
                    notification.wPortAtParent = connection.RevisionNo;
                    notification.SlavePropChild = new DN_EC_T_SLAVE_PROP();
                    notification.SlavePropChild.achName = connection.ProductName;
                    notification.SlavePropChild.wAutoIncAddr = connection.ProcessImageOffset;
                    notification.SlavePropChild.wStationAddress = connection.ProcessImageSize;
                    notification.wPortAtChild = connection.MailboxCount;
                    deviceMonitor.OnNotify(DN_NotifyType.Notify, DN_NotifyCode.BAD_CONNECTION, notification, null);
                }
                return ECError.EC_E_NOERROR;
            }

            /// <summary>
            /// Always succeeds. Without stored data, the status reports one slave and result code
            /// 0.
            /// </summary>
            public ECError GetStatusNotification(out DN_EC_T_SB_STATUS_NTFY_DESC status)
            {
                status = new DN_EC_T_SB_STATUS_NTFY_DESC();
                status.dwSlaveCount = 1;
                status.dwResultCode = 0;
                var lastResult = ECError.EC_E_NOERROR;
                object data = new DN_EC_T_SB_STATUS_NTFY_DESC();
                if (captureFile.TryGetValue(AppStrings.ResourceStrings.SbStatusKey(), ref data))
                {
                    status = data as DN_EC_T_SB_STATUS_NTFY_DESC;
                    lastResult = ECError.EC_E_NOERROR;
                }
                return lastResult;
            }

            /// <summary>
            /// The address is used as the slave id in the per-slave key, and 0 is returned when
            /// nothing is stored.
            /// </summary>
            public uint GetSlaveStateCode(ushort address)
            {
                uint value = 0;
                object data = 0u;
                if (captureFile.TryGetValue((uint)address, AppStrings.ResourceStrings.SlaveValueKey(), ref data))
                    value = (uint)data;
                return value;
            }

            /// <summary>
            /// Returns the station address stored for the slave id at capture.
            /// </summary>
            public ECError GetSlaveCount(uint slaveId, out ushort stationAddress)
            {
                stationAddress = 0;
                var lastResult = ECError.EC_E_NOTFOUND;
                object data = 0u;
                if (captureFile.TryGetValue(slaveId, AppStrings.ResourceStrings.StationAddressKey(), ref data))
                {
                    stationAddress = (ushort)(uint)data;
                    lastResult = ECError.EC_E_NOERROR;
                }
                return lastResult;
            }

            /// <summary>
            /// The address is resolved to a slave id first: a fixed address through the
            /// station-address entry, and any other through the auto-increment entry.
            /// </summary>
            public ECError GetSlaveInfo(bool fixedAddressing, ushort address, out DN_EC_T_GET_SLAVE_INFO slaveInfo)
            {
                slaveInfo = null;
                var lastResult = ECError.EC_E_NOTFOUND;
                object data = new DN_EC_T_GET_SLAVE_INFO();
                if (captureFile.TryGetValueByStationAddress(fixedAddressing, address, AppStrings.ResourceStrings.SlaveInfoKey(), ref data))
                {
                    slaveInfo = data as DN_EC_T_GET_SLAVE_INFO;
                    lastResult = ECError.EC_E_NOERROR;
                }
                return lastResult;
            }

            /// <summary>
            /// A fixed address is resolved through the configured-address entry, which
            /// WriteToStream writes for every slave it finds.
            /// </summary>
            public ECError GetConfiguredSlaveInfo(bool fixedAddressing, ushort address, out DN_EC_T_CFG_SLAVE_INFO slaveInfo)
            {
                slaveInfo = null;
                var lastResult = ECError.EC_E_NOTFOUND;
                object data = new DN_EC_T_CFG_SLAVE_INFO();
                if (captureFile.TryGetValueByCfgAddress(fixedAddressing, address, AppStrings.ResourceStrings.CfgSlaveInfoKey(), ref data))
                {
                    slaveInfo = data as DN_EC_T_CFG_SLAVE_INFO;
                    lastResult = ECError.EC_E_NOERROR;
                }
                return lastResult;
            }

            public ECError GetBusSlaveInfo(bool fixedAddressing, ushort address, out DN_EC_T_BUS_SLAVE_INFO slaveInfo)
            {
                slaveInfo = null;
                var lastResult = ECError.EC_E_NOTFOUND;
                object data = new DN_EC_T_BUS_SLAVE_INFO();
                if (captureFile.TryGetValueByStationAddress(fixedAddressing, address, AppStrings.ResourceStrings.BusSlaveInfoKey(), ref data))
                {
                    slaveInfo = data as DN_EC_T_BUS_SLAVE_INFO;
                    lastResult = ECError.EC_E_NOERROR;
                }
                return lastResult;
            }

            /// <summary>
            /// Returns the stored counter, or 0 when it is missing; WriteToStream uses the larger
            /// of both counters as the number of slaves.
            /// </summary>
            public uint GetCycleCounter()
            {
                uint count = 0;
                object data = 0u;
                if (captureFile.TryGetValue(AppStrings.ResourceStrings.FrameCountKey(), ref data))
                    count = (uint)data;
                return count;
            }

            public uint GetWorkingCounter()
            {
                uint count = 0;
                object data = 0u;
                if (captureFile.TryGetValue(AppStrings.ResourceStrings.FrameErrorCountKey(), ref data))
                    count = (uint)data;
                return count;
            }

            /// <summary>
            /// The stored count is a ushort, and the template has the same type, so the unboxing
            /// below matches.
            /// </summary>
            public ECError GetSlaveAlStatus(bool fixedAddressing, ushort address, out ushort count)
            {
                count = 0;
                var lastResult = ECError.EC_E_NOTFOUND;
                object data = (ushort)0;
                if (captureFile.TryGetValueByStationAddress(fixedAddressing, address, AppStrings.ResourceStrings.SbMismatchCountKey(), ref data))
                {
                    count = (ushort)data;
                    lastResult = ECError.EC_E_NOERROR;
                }
                return lastResult;
            }

            public ECError GetSlaveAlStatusCode(bool fixedAddressing, ushort address, out ushort count)
            {
                count = 0;
                var lastResult = ECError.EC_E_NOTFOUND;
                object data = (ushort)0;
                if (captureFile.TryGetValueByStationAddress(fixedAddressing, address, AppStrings.ResourceStrings.SbExpectedMismatchCountKey(), ref data))
                {
                    count = (ushort)data;
                    lastResult = ECError.EC_E_NOERROR;
                }
                return lastResult;
            }

            /// <summary>
            /// Reports success even when nothing is stored, leaving varInfos null and the count at
            /// 0.
            /// </summary>
            public ECError GetProcessVarsEx(bool fixedAddressing, ushort address, ushort maxCount, out DN_EC_T_PROCESS_VAR_INFO_EX[] varInfos, out ushort count)
            {
                varInfos = null;
                count = 0;
                var lastResult = ECError.EC_E_NOERROR;
                object data = new DN_EC_T_PROCESS_VAR_INFO_EX[0];
                if (captureFile.TryGetValueByStationAddress(fixedAddressing, address, AppStrings.ResourceStrings.ProcessVarInfoExKey(), ref data))
                {
                    varInfos = (DN_EC_T_PROCESS_VAR_INFO_EX[])data;
                    count = (ushort)varInfos.Length;
                }
                return lastResult;
            }

            public ECError GetProcessVarsExAsync(bool fixedAddressing, ushort address, ushort maxCount, out DN_EC_T_PROCESS_VAR_INFO_EX[] varInfos, out ushort count)
            {
                varInfos = null;
                count = 0;
                var lastResult = ECError.EC_E_NOERROR;
                object data = new DN_EC_T_PROCESS_VAR_INFO_EX[0];
                if (captureFile.TryGetValueByStationAddress(fixedAddressing, address, AppStrings.ResourceStrings.ExpectedProcessVarInfoExKey(), ref data))
                {
                    varInfos = (DN_EC_T_PROCESS_VAR_INFO_EX[])data;
                    count = (ushort)varInfos.Length;
                }
                return lastResult;
            }

            public ECError GetProcessVars(bool fixedAddressing, ushort address, ushort maxCount, out DN_EC_T_PROCESS_VAR_INFO[] varInfos, out ushort count)
            {
                varInfos = null;
                count = 0;
                var lastResult = ECError.EC_E_NOERROR;
                object data = new DN_EC_T_PROCESS_VAR_INFO[0];
                if (captureFile.TryGetValueByStationAddress(fixedAddressing, address, AppStrings.ResourceStrings.ProcessVarInfoKey(), ref data))
                {
                    varInfos = (DN_EC_T_PROCESS_VAR_INFO[])data;
                    count = (ushort)varInfos.Length;
                }
                return lastResult;
            }

            public ECError GetProcessVarsAsync(bool fixedAddressing, ushort address, ushort maxCount, out DN_EC_T_PROCESS_VAR_INFO[] varInfos, out ushort count)
            {
                varInfos = null;
                count = 0;
                var lastResult = ECError.EC_E_NOERROR;
                object data = new DN_EC_T_PROCESS_VAR_INFO[0];
                if (captureFile.TryGetValueByStationAddress(fixedAddressing, address, AppStrings.ResourceStrings.ExpectedProcessVarInfoKey(), ref data))
                {
                    varInfos = (DN_EC_T_PROCESS_VAR_INFO[])data;
                    count = (ushort)varInfos.Length;
                }
                return lastResult;
            }

            public ECError GetAoeNetId(uint ctx, out DN_EC_T_AOE_NETID pNetId)
            {
                pNetId = null;
                return ECError.EC_E_NOTFOUND;
            }

            public ECError ExchangeAoeRequest(uint ctx, ref DN_EC_T_AOE_NETID pNetId, ushort wNetIdPort, uint indexGroup, uint indexOffset, uint dwDataLen, byte[] pbyData, out uint bytesRead, out uint errorCode, out uint cmdResult, uint timeout)
            {
                bytesRead = 0;
                errorCode = 0;
                cmdResult = 0;
                return ECError.EC_E_NOTFOUND;
            }

            public ECError SendAoeRequest(uint ctx, DN_EC_T_AOE_NETID pNetId, ushort wNetIdPort, uint indexGroup, uint indexOffset, uint dwDataLen, byte[] pbyData, out uint errorCode, out uint cmdResult, uint timeout)
            {
                errorCode = 0;
                cmdResult = 0;
                return ECError.EC_E_NOTFOUND;
            }

            public ECError SendAoeCommand(uint ctx, DN_EC_T_AOE_NETID pNetId, ushort wNetIdPort, uint indexGroup, uint indexOffset, uint dwReadLen, uint dwWriteLen, byte[] pbyData, out uint bytesRead, out uint errorCode, out uint cmdResult, uint timeout)
            {
                bytesRead = 0;
                errorCode = 0;
                cmdResult = 0;
                return ECError.EC_E_NOTFOUND;
            }

            /// <summary>
            /// Returns the MAC address stored at capture, with a null address when none was stored.
            /// </summary>
            public ECError GetMacAddress(out DN_ETHERNET_ADDRESS pMac)
            {
                pMac = null;

                var lastResult = ECError.EC_E_NOTFOUND;
                object data = new DN_ETHERNET_ADDRESS();
                if (captureFile.TryGetValue(AppStrings.ResourceStrings.EthernetAddressKey(), ref data))
                {
                    pMac = data as DN_ETHERNET_ADDRESS;
                    lastResult = ECError.EC_E_NOERROR;
                }

                return lastResult;
            }

            /// <summary>
            /// ReadObject also calls this to build the 0x100A version text.
            /// </summary>
            public virtual ECError GetMasterInfo(out DN_EC_T_MASTER_INFO pMasterInfo)
            {
                pMasterInfo = null;
                var lastResult = ECError.EC_E_NOTFOUND;
                object data = new DN_EC_T_MASTER_INFO();
                if (captureFile.TryGetValue(AppStrings.ResourceStrings.MasterInfoKey(), ref data))
                {
                    pMasterInfo = data as DN_EC_T_MASTER_INFO;
                    lastResult = ECError.EC_E_NOERROR;
                }

                return lastResult;
            }

            public ECError ExchangeSlaveData(uint clntId, byte[] pbyInBuf, ushort nInLen, out byte[] outBuf, ushort wLen, out uint outCnt)
            {
                outBuf = null;
                outCnt = 0;
                return ECError.EC_E_NOTFOUND;
            }

            public ECError WriteSlaveBuffer(byte[] pbyInBuf, ushort nInLen)
            {
                return ECError.EC_E_NOTFOUND;
            }

            public ECError Connect()
            {
                return ECError.EC_E_NOTFOUND;
            }

            public ECError GetDaqRecordStatistics(out DN_EC_T_DAQ_REC_STATISTIC oRecStat)
            {
                oRecStat = null;
                return ECError.EC_E_NOTFOUND;
            }

            public ECError StartDaq(uint dwTimeout)
            {
                return ECError.EC_E_NOTFOUND;
            }

            public ECError StopDaq(uint dwRecIdx)
            {
                return ECError.EC_E_NOTFOUND;
            }

            public ECError Flush()
            {
                return ECError.EC_E_NOTFOUND;
            }

            public ECError GetDaqMemoryInfo(out DN_EC_T_DAQ_MEMORY_INFO pMemInfo)
            {
                pMemInfo = null;
                return ECError.EC_E_NOTFOUND;
            }

            public ECError GetDaqMemoryVariables(out DN_EC_T_DAQ_MEMORY_VARIABLE[] pVars, uint dwVarsInBufLen)
            {
                pVars = null;
                return ECError.EC_E_NOTFOUND;
            }

            public ECError ReadDaqMemory(uint dwOffset, byte[] pbyData, uint dwLen)
            {
                return ECError.EC_E_NOTFOUND;
            }

            public ECError WriteDaqVariable(DN_EC_T_DAQ_MEMORY_VARIABLE pVar, byte[] pbyData, out string pszValue,
                uint dwLen)
            {
                pszValue = null;
                return ECError.EC_E_NOTFOUND;
            }

            public ECError SetDaqSampling(uint dwSec, uint dwUsec)
            {
                return ECError.EC_E_NOTFOUND;
            }

            /// <summary>
            /// Copies as many elements as the caller's arrays hold, so each stored array must have
            /// at least that many elements. Reports success even when nothing is stored.
            /// </summary>
            public ECError GetPerfMeasurements(uint startIndex, uint count, DN_EC_T_PERF_MEAS_VAL[] pValues, DN_EC_T_PERF_MEAS_HISTOGRAM[] pHistogram, uint dwTimeout)
            {
                var lastResult = ECError.EC_E_NOERROR;
                object data = new DN_EC_T_PERF_MEAS_VAL[0];
                object dataHG = new DN_EC_T_PERF_MEAS_HISTOGRAM[0];
                if (pValues != null && captureFile.TryGetValue(AppStrings.ResourceStrings.PerfMeasValuesKey(), ref data))
                {
                    Array.Copy((DN_EC_T_PERF_MEAS_VAL[])data, pValues, pValues.Length);
                    lastResult = ECError.EC_E_NOERROR;
                }
                if (pHistogram != null && captureFile.TryGetValue(AppStrings.ResourceStrings.PerfMeasHistogramKey(), ref dataHG))
                {
                    Array.Copy((DN_EC_T_PERF_MEAS_HISTOGRAM[])dataHG, pHistogram, pHistogram.Length);
                    lastResult = ECError.EC_E_NOERROR;
                }
                return lastResult;
            }

            /// <summary>
            /// Hands out the stored array itself, whatever the requested range and maximum are.
            /// </summary>
            public ECError GetPerfMeasurementInfo(uint startIndex, uint count, out DN_EC_T_PERF_MEAS_INFO[] pInfo, uint maxInfoEntries)
            {
                pInfo = null;
                var lastResult = ECError.EC_E_NOERROR;
                object data = new DN_EC_T_PERF_MEAS_INFO[0];
                if (captureFile.TryGetValue(AppStrings.ResourceStrings.PerfMeasInfoKey(), ref data))
                {
                    pInfo = (DN_EC_T_PERF_MEAS_INFO[])data;
                    lastResult = ECError.EC_E_NOERROR;
                }
                return lastResult;
            }

            public ECError GetPerfCounter(uint dwTimeout, out uint pdwEntries)
            {
                pdwEntries = 0;
                var lastResult = ECError.EC_E_NOERROR;
                object data = 0u;
                if (captureFile.TryGetValue(AppStrings.ResourceStrings.PerfMeasCountKey(), ref data))
                {
                    pdwEntries = (uint)data;
                    lastResult = ECError.EC_E_NOERROR;
                }
                return lastResult;
            }

            /// <summary>
            /// Both bounds stay 0, with EC_E_NOTFOUND, when the capture holds no range.
            /// </summary>
            public ECError GetTimestamps(out uint rangeStart, out uint rangeEnd)
            {
                rangeStart = 0;
                rangeEnd = 0;

                var lastResult = ECError.EC_E_NOTFOUND;
                object data = new uint[0];
                if (captureFile.TryGetValue(AppStrings.ResourceStrings.PerfMeasRangeKey(), ref data))
                {
                    var doc = (uint[])data;
                    rangeStart = doc[0];
                    rangeEnd = doc[1];

                    lastResult = ECError.EC_E_NOERROR;
                }

                return lastResult;
            }
        }

        #endregion
        #region object dictionary sources

        /// <summary>
        /// Reads the object dictionary from the live master: every call is passed on to the wrapper
        /// unchanged.
        /// </summary>
        private class MasterCoeSource : ICoeSource
        {
            private readonly NativeMaster masterWrapper;

            public MasterCoeSource(NativeMaster masterWrapper)
            {
                this.masterWrapper = masterWrapper;
            }

            public ECError ListCoeObjectsOf(uint slaveId, DN_EC_T_COE_ODLIST_TYPE listType, out ushort[] odList, uint odListSize, out uint actualOdListSize, uint dwTimeout)
            {
                return masterWrapper.ReadOdList(slaveId, listType, out odList, odListSize, out actualOdListSize, dwTimeout);
            }

            public ECError GetCoeObjectDescription(IntPtr handle, uint slaveId, ushort index, out DN_EC_T_COE_OBDESC pObDesc, uint dwTimeout)
            {
                return masterWrapper.GetObjectDescription(handle, slaveId, index, out pObDesc, dwTimeout);
            }

            public ECError GetCoeEntryDescription(IntPtr handle, uint slaveId, ushort index, byte subIndex, byte valInfo, out DN_EC_T_COE_ENTRYDESC pEntryDesc, uint dwTimeout)
            {
                return masterWrapper.GetEntryDescription(handle, slaveId, index, subIndex, valInfo, out pEntryDesc, dwTimeout);
            }
        }

        /// <summary>
        /// Answers object dictionary calls from the ESI description instead of the bus. The
        /// dictionary is built once in the constructor, and slave id, handle and timeout are
        /// ignored.
        /// </summary>
        private class EniCoeSource : ICoeSource
        {
            private readonly EcEniCoeOd od;

            public EniCoeSource(EcEniSlave slave)
            {
                EcEniCoeOdCreator odCreator = new EcEniCoeOdCreator(slave);
                od = odCreator.CreateOd(false);
            }

            public ECError ListCoeObjectsOf(uint slaveId, DN_EC_T_COE_ODLIST_TYPE listType, out ushort[] odList, uint odListSize, out uint actualOdListSize, uint dwTimeout)
            {
                // Every object index of the ESI dictionary is listed, whatever list type or size
                // is requested.
                odList = null;
                actualOdListSize = 0;

                if (od == null)
                    return ECError.EC_E_NOTFOUND;

                var list = new List<ushort>();
                foreach (var x in od.Objects)
                {
                    list.Add((ushort)x.Key);
                }

                odList = list.ToArray();
                actualOdListSize = (uint)list.Count;
                return ECError.EC_E_NOERROR;
            }

            public ECError GetCoeObjectDescription(IntPtr handle, uint slaveId, ushort index, out DN_EC_T_COE_OBDESC pObDesc, uint dwTimeout)
            {
                pObDesc = null;

                if (od == null || !od.Objects.ContainsKey(index))
                    return ECError.EC_E_NOTFOUND;

                var odObj = od.Objects[index];
                pObDesc = new DN_EC_T_COE_OBDESC();
                // The highest subindex is the number of entries minus one: four entries give 3.
                // Category, code and data type are not known and are set to 0.
                pObDesc.byMaxNumSubIndex = (byte)(odObj.Entries.Count - 1);
                pObDesc.byObjCategory = 0;
                pObDesc.byObjCode = 0;
                pObDesc.pchObName = odObj.Name;
                pObDesc.wDataType = 0;
                pObDesc.wObIndex = (ushort)odObj.Index;
                return ECError.EC_E_NOERROR;
            }

            public ECError GetCoeEntryDescription(IntPtr handle, uint slaveId, ushort index, byte subIndex, byte valInfo, out DN_EC_T_COE_ENTRYDESC pEntryDesc, uint dwTimeout)
            {
                pEntryDesc = null;

                if (od == null || !od.Objects.ContainsKey(index))
                    return ECError.EC_E_NOTFOUND;

                if (!od.Objects[index].Entries.ContainsKey(subIndex))
                    return ECError.EC_E_NOTFOUND;

                var odEntry = od.Objects[index].Entries[subIndex];
                pEntryDesc = new DN_EC_T_COE_ENTRYDESC();
                // A missing Flags block makes every flag false and the access byte 0.
                pEntryDesc.bObCanBeUsedForBackup = odEntry.Flags != null && (odEntry.Flags.Backup ?? false);
                pEntryDesc.bObCanBeUsedForSettings = odEntry.Flags != null && (odEntry.Flags.Setting ?? false);
                pEntryDesc.bRxPdoMapping = odEntry.Flags != null && odEntry.Flags.RxPdoMapping;
                pEntryDesc.bTxPdoMapping = odEntry.Flags != null && odEntry.Flags.TxPdoMapping;
                pEntryDesc.byObAccess = odEntry.Flags != null
                    ? Master.AccessMapper.ToAccessByte(odEntry.Flags.PreOpAccess, odEntry.Flags.SafeOpAccess, odEntry.Flags.OpAccess)
                    : (byte)0;
                pEntryDesc.byObSubIndex = (byte)odEntry.SubIndex;
                pEntryDesc.byValueInfo = 0;
                // A missing unit becomes 0.
                pEntryDesc.dwUnitType = (ushort)(odEntry.Unit ?? 0);
                pEntryDesc.szObName = odEntry.Name;
                pEntryDesc.wBitLen = (ushort)odEntry.BitSize;
                // The ESI value type is mapped to a data type number by the DataTypeMapper.
                pEntryDesc.wDataType = (ushort)Master.DataTypeMapper.ToDefType(odEntry.Value.Type);
                pEntryDesc.wObIndex = index;
                return ECError.EC_E_NOERROR;
            }
        }

        /// <summary>
        /// Lets CollectCoeObjectDictionary read from the master or from the ESI description with
        /// the same code.
        /// </summary>
        private interface ICoeSource
        {
            ECError ListCoeObjectsOf(uint slaveId, DN_EC_T_COE_ODLIST_TYPE listType, out ushort[] odList, uint odListSize, out uint actualOdListSize, uint dwTimeout);

            ECError GetCoeObjectDescription(IntPtr handle, uint slaveId, ushort index, out DN_EC_T_COE_OBDESC pObDesc, uint dwTimeout);

            ECError GetCoeEntryDescription(IntPtr handle, uint slaveId, ushort index, byte subIndex, byte valInfo, out DN_EC_T_COE_ENTRYDESC pEntryDesc, uint dwTimeout);
        }

        #endregion
        #region file content

        /// <summary>
        /// A temporary file opened for exclusive read and write and deleted when the stream is
        /// closed.
        /// </summary>
        private class TempFileStream : FileStream
        {
            public TempFileStream()
                : base(Path.GetTempFileName(), FileMode.Create, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose)
            {
            }
        }

        /// <summary>
        /// Replaces strings with short keys while saving and maps keys back to text while loading.
        /// The dictionary runs text to key in Store and key to text in Load(entries), so one
        /// instance should be used in one direction only.
        /// </summary>
        private class StringCache
        {
            private readonly Dictionary<string, string> cache;

            public StringCache()
            {
                cache = new Dictionary<string, string>();
            }

            /// <summary>
            /// Returns null for null. Equal texts always get the same key, and the key comes from
            /// the number of texts stored so far, so the third distinct text is given
            /// CacheKeyFormat filled with 2.
            /// </summary>
            public string Store(string text)
            {
                if (text != null)
                {
                    if (!cache.ContainsKey(text))
                        cache.Add(text, string.Format(AppStrings.ResourceStrings.CacheKeyFormat(), cache.Count));
                    text = cache[text];
                }
                return text;
            }

            /// <summary>
            /// Only text that starts with SpecialPrefix and is a known key is replaced; any other
            /// text is returned as stored.
            /// </summary>
            public string Load(string text)
            {
                if (text != null && text.StartsWith(AppStrings.ResourceStrings.SpecialPrefix()) && cache.ContainsKey(text))
                    text = cache[text];
                return text;
            }

            /// <summary>
            /// Overwrites entries with one pair per cached text, key first and the original text as
            /// value.
            /// </summary>
            public void Store(List<EcConfiguration.KeyValue<string, string>> entries)
            {
                entries.Clear();
                foreach (var text in cache.Keys)
                {
                    var entry = new EcConfiguration.KeyValue<string, string>();
                    entry.Key = cache[text];
                    entry.Value = text;
                    entries.Add(entry);
                }
            }

            /// <summary>
            /// A duplicate key in the file throws ArgumentException from Dictionary.Add, which Load
            /// reports as a failed load.
            /// </summary>
            public void Load(List<EcConfiguration.KeyValue<string, string>> entries)
            {
                foreach (var entry in entries)
                    cache.Add(entry.Key, entry.Value);
            }
        }

        /// <summary>
        /// The root object that Save serializes and Load deserializes: metadata, the snapshots, and
        /// the string cache their names and arguments refer to.
        /// </summary>
        public class DiagConfig
        {
            public EcConfiguration.Metadata Metadata { get; set; }

            public List<Snapshot> Snapshots { get; set; }

            public List<EcConfiguration.KeyValue<string, string>> Cache { get; set; }

            public DiagConfig()
            {
                Snapshots = new List<Snapshot>();
                Cache = new List<EcConfiguration.KeyValue<string, string>>();
            }
        }

        /// <summary>
        /// One captured value: Name is the key, and Args is the serialized text.
        /// </summary>
        public class Function
        {
            public string Name { get; set; }

            public string Args { get; set; }

            /// <summary>
            /// The part of Name before the first underscore, or the whole name when there is none:
            /// "abc_def" gives "abc".
            /// </summary>
            public string GroupName
            {
                get
                {
                    int index = Name.IndexOf('_');
                    if (index == -1)
                        return Name;
                    return Name.Substring(0, index);
                }
            }

            public override string ToString()
            {
                return Name;
            }
        }

        /// <summary>
        /// A named list of functions, built by Snapshot.GroupByFunctionName.
        /// </summary>
        internal class FunctionGroup
        {
            private string name;
            private List<Function> functions;

            public string GetName()
            {
                return name;
            }

            public void SetName(string value)
            {
                name = value;
            }

            public List<Function> GetFunctions()
            {
                return functions;
            }

            public void SetFunctions(List<Function> value)
            {
                functions = value;
            }

            public FunctionGroup()
            {
                SetFunctions(new List<Function>());
            }

            public override string ToString()
            {
                return GetName();
            }
        }

        /// <summary>
        /// The values captured at one moment, together with the settings used to capture them.
        /// Lookups go through a name cache that AddFunction maintains and GetFunction fills lazily.
        /// </summary>
        public class Snapshot
        {
            /// <summary>
            /// Maps names to functions. A deserialized snapshot starts with an empty cache even
            /// though Functions is filled.
            /// </summary>
            private readonly Dictionary<string, Function> functionCache = new Dictionary<string, Function>();

            public DateTime DateTime { get; set; }

            public CollectSettings CollectSettings { get; set; }

            public List<Function> Functions { get; set; }

            /// <summary>
            /// Groups are sorted by name. A function joins each group whose name equals its own or
            /// is followed by GroupSeparator, so a function can appear in more than one group.
            /// </summary>
            internal List<FunctionGroup> GroupByFunctionName()
            {
                var groups = new List<FunctionGroup>();
                var groupNames = Functions.Select(x => x.GroupName).ToList().Distinct().ToList();
                groupNames.Sort();
                foreach (var groupName in groupNames)
                {
                    var group = new FunctionGroup();
                    group.SetName(groupName);
                    foreach (var function in Functions)
                    {
                        if (function.Name.Equals(groupName) || function.Name.StartsWith(groupName + AppStrings.ResourceStrings.GroupSeparator()))
                            group.GetFunctions().Add(function);
                    }
                    groups.Add(group);
                }
                return groups;
            }

            public Snapshot()
            {
                CollectSettings = new CollectSettings();
                Functions = new List<Function>();
            }

            /// <summary>
            /// An existing name keeps its entry and gets the new data, so a key is stored only
            /// once.
            /// </summary>
            public void AddFunction(string funcName, string data)
            {
                var function = new Function { Name = funcName, Args = data };
                if (functionCache.ContainsKey(funcName))
                {
                    functionCache[funcName].Args = data;
                    return;
                }
                Functions.Add(function);
                functionCache.Add(funcName, function);
            }

            /// <summary>
            /// An empty cache is filled from Functions on first use. If a name occurs twice in the
            /// list, the first entry wins.
            /// </summary>
            public Function GetFunction(string funcName)
            {
                if (functionCache.Count == 0)
                {
                    foreach (var function in Functions)
                    {
                        if (!functionCache.ContainsKey(function.Name))
                            functionCache.Add(function.Name, function);
                    }
                }
                if (functionCache.ContainsKey(funcName))
                    return functionCache[funcName];
                return null;
            }

            /// <summary>
            /// Clearing the cache makes the next GetFunction rebuild it from Functions, which is
            /// needed after Functions was replaced or edited directly.
            /// </summary>
            public void ResetCache()
            {
                functionCache.Clear();
            }
        }

        /// <summary>
        /// Settings for naming capture files.
        /// </summary>
        public class Settings
        {
            public string Folder { get; set; }

            public string BaseFileName { get; set; }

            public string FileExtension { get; set; }

            public string Separator { get; set; }

            public bool AddDateToFileName { get; set; }

            public bool AddTimeToFileName { get; set; }

            public bool AddIpAddressToFileName { get; set; }

            public string IpAddress { get; set; }

            public Settings()
            {
                Folder = "";
                BaseFileName = AppStrings.ResourceStrings.DefaultBaseFileName();
                FileExtension = AppStrings.ResourceStrings.DefaultFileExtension();
                Separator = AppStrings.ResourceStrings.GroupSeparator();
                AddDateToFileName = true;
                AddTimeToFileName = true;
                AddIpAddressToFileName = true;
            }

            /// <summary>
            /// MemberwiseClone copies the fields shallowly, which is enough here because all fields
            /// are strings or bools.
            /// </summary>
            public Settings Clone()
            {
                return (Settings)MemberwiseClone();
            }

            public string GenerateFileName()
            {
                return GenerateFileName(DateTime.Now);
            }

            /// <summary>
            /// Joins the enabled parts in the order date, time, base name and IP address, each
            /// preceded by Separator, then adds the extension and removes the leading separator.
            /// With all parts enabled this gives date, time, base name and IP joined by Separator,
            /// then the extension. A non-empty Folder is combined in front.
            /// </summary>
            public string GenerateFileName(DateTime now)
            {
                string fileName = "";
                if (AddDateToFileName)
                    fileName = fileName + Separator + now.ToString(AppStrings.ResourceStrings.DateFormat());
                if (AddTimeToFileName)
                    fileName = fileName + Separator + now.ToString(AppStrings.ResourceStrings.TimeFormat());
                if (BaseFileName.Length > 0)
                    fileName = fileName + Separator + BaseFileName;
                if (AddIpAddressToFileName && IpAddress != null)
                    fileName = fileName + Separator + IpAddress;
                fileName = fileName + AppStrings.ResourceStrings.ExtensionSeparator() + FileExtension;
                fileName = fileName.Substring(Separator.Length);
                if (Folder.Length <= 0)
                    return fileName;
                return Path.Combine(Folder, fileName);
            }
        }

        /// <summary>
        /// What WriteToStream collects. The settings are saved with each snapshot, and the stub
        /// reads EepromSize and EscRegisterSize from them again to rebuild its keys.
        /// </summary>
        public class CollectSettings
        {
            public bool CollectProcessData { get; set; }

            public bool UseSdoInfoService { get; set; }

            public ushort EepromSize { get; set; }

            public ushort EscRegisterSize { get; set; }

            public string CollectCoeOdOfSlaves { get; set; }

            public string CollectCoeOdObjects { get; set; }

            public string CollectSoeOdOfSlaves { get; set; }

            public ushort AutomaticMaxCount { get; set; }

            public CollectSettings()
            {
                CollectProcessData = true;
                UseSdoInfoService = false;
                // Default sizes give a 138-byte EEPROM block and a 1040-byte ESC register block
                // once the padding is added.
                EepromSize = 134;
                EscRegisterSize = 1024;
                AutomaticMaxCount = 50;
                CollectCoeOdOfSlaves = "";
                CollectCoeOdObjects = "";
                CollectSoeOdOfSlaves = "";
            }

            /// <summary>
            /// Empty means no slave is selected, unlike CollectCoeOdObject.
            /// </summary>
            public bool CollectCoeOdOfSlave(uint physAddress)
            {
                return IsInList(CollectCoeOdOfSlaves, physAddress);
            }

            /// <summary>
            /// Empty means every object is collected.
            /// </summary>
            public bool CollectCoeOdObject(uint index)
            {
                if (string.IsNullOrEmpty(CollectCoeOdObjects))
                    return true;
                return IsInList(CollectCoeOdObjects, index);
            }

            /// <summary>
            /// Returns only the entries that start with SpecialPrefix, with that first character
            /// removed, as single values or inclusive ranges. Returns null when the list is empty
            /// or holds AllMarker. Entries that do not parse, or that have more than one dash, are
            /// ignored.
            /// </summary>
            public uint[] GetSpecialCoeOdObjects()
            {
                var objects = CollectCoeOdObjects;
                if (string.IsNullOrEmpty(objects))
                    return null;
                if (objects.Equals(AppStrings.ResourceStrings.AllMarker()))
                    return null;

                var result = new List<uint>();
                foreach (var part in objects.Split(';'))
                {
                    if (!part.StartsWith(AppStrings.ResourceStrings.SpecialPrefix()))
                        continue;
                    var bounds = part.Substring(1).Split('-');
                    if (bounds.Length > 2)
                        continue;
                    if (bounds.Length == 2)
                    {
                        var first = EcXmlUtility.ParseHexUInt32B(bounds[0].Trim(), null, null);
                        var last = EcXmlUtility.ParseHexUInt32B(bounds[1].Trim(), null, null);
                        if (first.HasValue && last.HasValue)
                        {
                            // Both ends are included: bounds that parse to 10 and 12 add 10, 11
                            // and 12.
                            for (uint index = first.Value; index <= last.Value; index++)
                                result.Add(index);
                        }
                    }
                    else
                    {
                        var single = EcXmlUtility.ParseHexUInt32B(bounds[0].Trim(), null, null);
                        if (single.HasValue)
                            result.Add(single.Value);
                    }
                }
                return result.ToArray();
            }

            public bool CollectSoeOdOfSlave(uint physAddress)
            {
                return IsInList(CollectSoeOdOfSlaves, physAddress);
            }

            /// <summary>
            /// Matches value against a semicolon-separated list of single values and inclusive
            /// ranges "a-b". AllMarker matches everything, an empty list matches nothing, and
            /// entries starting with SpecialPrefix are skipped here.
            /// </summary>
            private static bool IsInList(string list, uint value)
            {
                if (string.IsNullOrEmpty(list))
                    return false;
                if (list.Equals(AppStrings.ResourceStrings.AllMarker()))
                    return true;

                foreach (var part in list.Split(';'))
                {
                    if (part.StartsWith(AppStrings.ResourceStrings.SpecialPrefix()))
                        continue;
                    var bounds = part.Split('-');
                    if (bounds.Length > 2)
                        continue;
                    if (bounds.Length == 2)
                    {
                        var first = EcXmlUtility.ParseHexUInt32B(bounds[0].Trim(), null, null);
                        var last = EcXmlUtility.ParseHexUInt32B(bounds[1].Trim(), null, null);
                        if (first.HasValue && last.HasValue && value >= first.Value && value <= last.Value)
                            return true;
                    }
                    else
                    {
                        var single = EcXmlUtility.ParseHexUInt32B(bounds[0].Trim(), null, null);
                        if (single.HasValue && value == single.Value)
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Stored form of a list: the element type's full name and one serialized text per element.
        /// </summary>
        public class StringCollection
        {
            public string Name { get; set; }

            public List<string> Data { get; set; }
        }

        /// <summary>
        /// Stored form of an object: the type's full name and member name and text pairs.
        /// </summary>
        public class ComplexType
        {
            public string Name { get; set; }

            public List<EcConfiguration.KeyValue<string, string>> Data { get; set; }
        }

        /// <summary>
        /// Stored form of a value encoded by a SpecialTypeHandler, where Name selects the handler
        /// on reading.
        /// </summary>
        public class SpecialType
        {
            public string Name { get; set; }

            public string Data { get; set; }
        }

        /// <summary>
        /// Encoders for arrays stored as a single text value. TrySerialize asks them first, and
        /// TryDeserialize selects one by name.
        /// </summary>
        private abstract class SpecialTypeHandler
        {
            /// <summary>
            /// The order matters only for serializing, where the first handler that accepts the
            /// value wins; each accepts only its own element type.
            /// </summary>
            private static readonly SpecialTypeHandler[] handlers = new SpecialTypeHandler[]
            {
                new PrimitiveArrayConverter<byte>(AppStrings.ResourceStrings.ByteArrayTypeName()),
                new PrimitiveArrayConverter<ushort>(AppStrings.ResourceStrings.UShortArrayTypeName()),
                new PrimitiveArrayConverter<uint>(AppStrings.ResourceStrings.UIntArrayTypeName())
            };

            public abstract string GetName();

            public abstract bool TrySerialize(object value, out string data);

            public abstract bool TryDeserialize(string data, out object value);

            public static SpecialTypeHandler[] GetHandlers()
            {
                return handlers;
            }
        }

        /// <summary>
        /// Writes an array of T as its elements' text with ValueSeparator after each element, and
        /// reads it back by splitting on a space and converting each part.
        /// </summary>
        private class PrimitiveArrayConverter<T> : SpecialTypeHandler
        {
            private readonly string name;

            public PrimitiveArrayConverter(string name)
            {
                this.name = name;
            }

            /// <summary>
            /// Only NotSupportedException becomes false; any other exception from the converter
            /// goes up to the caller.
            /// </summary>
            private static bool TryConvert(string text, out T value)
            {
                value = default(T);
                try
                {
                    var converter = TypeDescriptor.GetConverter(typeof(T));
                    value = (T)converter.ConvertFromString(text);
                    return true;
                }
                catch (NotSupportedException)
                {
                    return false;
                }
            }

            public override string GetName()
            {
                return name;
            }

            /// <summary>
            /// Trim removes only white space at both ends. An empty array gives an empty string,
            /// which TryDeserialize rejects, so it is not read back as an array.
            /// </summary>
            public override bool TrySerialize(object value, out string data)
            {
                data = null;
                var values = value as T[];
                if (values == null)
                    return false;

                data = "";
                foreach (var item in values)
                {
                    data = data + item.ToString();
                    data = data + AppStrings.ResourceStrings.ValueSeparator();
                }
                data = data.Trim();
                return true;
            }

            /// <summary>
            /// Any part that does not convert fails the whole array, and value stays null.
            /// </summary>
            public override bool TryDeserialize(string data, out object value)
            {
                value = null;
                if (string.IsNullOrEmpty(data))
                    return false;

                var parts = data.Split(' ');
                if (parts.Length == 0)
                    return false;

                var values = new T[parts.Length];
                for (int i = 0; i < parts.Length; i++)
                {
                    if (!TryConvert(parts[i], out values[i]))
                        return false;
                }
                value = values;
                return true;
            }
        }

        #endregion
    }
}
