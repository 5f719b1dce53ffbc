using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using Localization;
using Logger = EcResources.Logger;

namespace EcEniEngine
{
    /// <summary>
    /// The process-wide catalogue of the device description files: which vendors, groups and
    /// devices the files of the description folder hold. It is kept in a cache file and rebuilt
    /// from the files when that is missing or of another format.
    /// </summary>
    internal class EcEsiCache
    {
        /// <summary>
        /// Created on the first GetInstance call and shared by the whole process after that.
        /// </summary>
        private static EcEsiCache s_Instance;

        private EcEsiCacheDb m_CacheDb;
        /// <summary>
        /// Within this class the set is only replaced, never edited, so a set handed out earlier
        /// does not follow a later load.
        /// </summary>
        private HashSet<DeviceIdentity> m_HiddenDevices = new HashSet<DeviceIdentity>();
        /// <summary>
        /// Keyed by file name and device index; cleared only when the catalogue is rebuilt.
        /// </summary>
        private readonly Dictionary<string, EsiFileContent> m_FileContents = new Dictionary<string, EsiFileContent>();

        public static EcEsiCache GetInstance()
        {
            if (s_Instance == null)
            {
                s_Instance = new EcEsiCache();
            }
            return s_Instance;
        }

        private EcEsiCache()
        {
        }

        private static IEcDataIo IoManager
        {
            get { return EcEniFile.GlobalIoManager; }
        }

        /// <summary>
        /// Null when the file access gives no cache file name.
        /// </summary>
        private static string CacheFileName
        {
            get
            {
                var fileIo = IoManager as IEcEniFileIo;
                return fileIo != null ? fileIo.EsiCacheFilename : null;
            }
        }

        public EcEsiCacheDb GetCacheDb()
        {
            return m_CacheDb;
        }

        public HashSet<DeviceIdentity> GetHiddenDevices()
        {
            return m_HiddenDevices;
        }

        public EcEsiCacheDb.DeviceRow FindDevice(uint vendorId, uint productCode, uint revisionNo)
        {
            // Without a loaded or built catalogue the lookup gives null.
            if (Logger.InternalError.Assert(m_CacheDb != null, Messages.InvalidCacheError()))
            {
                return null;
            }
            return m_CacheDb.FindByVendorIdProductCodeRevisionNo(vendorId, productCode, revisionNo);
        }

        /// <summary>
        /// Reads the cache file; a missing or outdated file is rebuilt from the description files
        /// unless tryOnly is set, in which case false is returned.
        /// </summary>
        public bool LoadCache(EcEniEngineApp engine, string esiLanguageTag, bool tryOnly)
        {
            string fileName = CacheFileName;
            try
            {
                bool valid = false;
                // A missing file takes the same path as one with another schema version.
                if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                {
                    var cacheDb = new EcEsiCacheDb();
                    try
                    {
                        using (var stream = File.OpenRead(fileName))
                        {
                            cacheDb.ReadXml(stream);
                        }
                        string schemaVersion = GetGeneralValue(cacheDb, Messages.EsiSchemaVersionKey());
                        valid = schemaVersion != null && schemaVersion.Equals(Messages.EsiSchemaVersion());
                    }
                    catch (Exception)
                    {
                        // Any read or parse failure only marks the file invalid, so a damaged
                        // cache is rebuilt rather than reported.
                        valid = false;
                    }
                    // Only a valid file replaces the catalogue in memory; otherwise the one
                    // already held stays until BuildCache replaces it.
                    if (valid)
                    {
                        m_CacheDb = cacheDb;
                    }
                }

                if (!valid)
                {
                    // With tryOnly nothing is rebuilt and the hidden set is not refreshed.
                    if (tryOnly)
                    {
                        return false;
                    }
                    BuildCache(engine, esiLanguageTag, null);
                }
                FillHiddenDevices();
            }
            catch (Exception ex)
            {
                engine.Notify(EcEniEngineCode.EErrLoadingEsiFileCacheFailed, ex.Message);
            }
            // True is returned even when loading or rebuilding failed; only tryOnly with an
            // unusable file gives false.
            return true;
        }

        /// <summary>
        /// Builds a new catalogue from every description file of the folder and writes it to the
        /// cache file.
        /// </summary>
        public void BuildCache(EcEniEngineApp engine, string esiLanguageTag, EcEsiManagerEsiReferenceHandler esiReferenceHandler)
        {
            m_CacheDb = new EcEsiCacheDb();
            m_FileContents.Clear();
            // LoadCache checks this row, so changing the schema version makes every existing cache
            // file be rebuilt.
            m_CacheDb.AddGeneralRow(Messages.EsiSchemaVersionKey(), Messages.EsiSchemaVersion());
            // The hash is taken before any file is parsed, by reading each file one extra time.
            m_CacheDb.AddGeneralRow(Messages.EsiHashCodeKey(), GenerateEsiSetHash(esiLanguageTag));

            HashSet<string> esiSet = IoManager.GetEsiSet();
            // Without a file set the catalogue stays empty apart from the two general rows, and
            // nothing is written to the cache file.
            if (esiSet == null)
            {
                engine.Notify(EcEniEngineCode.EErrReadingEsiDirectoryFailed);
                return;
            }

            using (var progress = EcProgressBar.Create(esiSet.Count))
            {
                foreach (string esiName in esiSet)
                {
                    try
                    {
                        if (EcEsiManager.IsEsiFileFromEsiSet(esiName, true))
                        {
                            AddToCache(engine, esiName, esiLanguageTag, esiReferenceHandler);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogManager.GlobalLogger.LogException(esiName, ex);
                        engine.Notify(EcEniEngineCode.EWrnParsingEsiFileFailed, esiName, ex.Message);
                    }
                    // Cancelling stops the build here: the partial catalogue stays in memory, but
                    // hidden devices are not refreshed and the file is not written.
                    if (!progress.Update())
                    {
                        return;
                    }
                }
            }
            // Filled before writing, so the set matches the catalogue even when writing the file
            // fails.
            FillHiddenDevices();

            string fileName = CacheFileName;
            if (!string.IsNullOrEmpty(fileName))
            {
                try
                {
                    // File.Create overwrites any existing cache file.
                    using (var stream = File.Create(fileName))
                    {
                        m_CacheDb.WriteXml(stream);
                    }
                }
                catch (Exception ex)
                {
                    engine.Notify(EcEniEngineCode.EErrLoadingEsiFileCacheFailed, ex.Message);
                }
            }
        }

        /// <summary>
        /// Null when it cannot be told (no catalogue, no stored hash or an unreadable file); true
        /// when the description files differ from those the catalogue was built from.
        /// </summary>
        public bool? WasCacheChanged(string esiLanguageTag)
        {
            if (m_CacheDb == null)
            {
                return null;
            }
            string hash = GenerateEsiSetHash(esiLanguageTag);
            // An empty hash means a file could not be read, so no comparison is made.
            if (hash.Length == 0)
            {
                return null;
            }
            string stored = GetGeneralValue(m_CacheDb, Messages.EsiHashCodeKey());
            if (stored == null)
            {
                return null;
            }
            return !stored.Equals(hash);
        }

        public EcEsiFile ParseEsiFile(EcEniEngineApp engine, string esiName, string esiLanguageTag,
            EcEsiManagerEsiReferenceHandler esiReferenceHandler, bool ignoreEsiSchema, EsiReferenceList infoReferences)
        {
            Stream stream = IoManager.GetReadEsiStream(esiName);
            // A file that gives no stream yields null without a notice.
            if (stream == null)
            {
                return null;
            }
            try
            {
                // The stream goes back to the IO manager even when parsing throws.
                return ParseEsiFile(engine, stream, esiName, esiLanguageTag, esiReferenceHandler, ignoreEsiSchema, infoReferences);
            }
            finally
            {
                IoManager.ReleaseStream(stream);
            }
        }

        /// <summary>
        /// Each schema set is tried in turn until one reads the file; the stream must be seekable.
        /// </summary>
        public EcEsiFile ParseEsiFile(EcEniEngineApp engine, Stream stream, string esiName, string esiLanguageTag,
            EcEsiManagerEsiReferenceHandler esiReferenceHandler, bool ignoreEsiSchema, EsiReferenceList infoReferences)
        {
            try
            {
                var esiFile = new EcEsiFile(engine, esiName, esiLanguageTag, esiReferenceHandler, infoReferences);
                bool nextSchema;
                if (ignoreEsiSchema)
                {
                    esiFile.Parse(null, stream, true, out nextSchema);
                    return esiFile;
                }
                XmlSchemaSet[] schemaSets = EsiSchemaSets.GetInstance().GetSchemaSets(EsiSchemaSets.SchemaKind.A);
                foreach (XmlSchemaSet schemaSet in schemaSets)
                {
                    // The flag is true only for the last schema set, so Parse is told when no
                    // further set remains.
                    esiFile.Parse(schemaSet, stream, ReferenceEquals(schemaSet, schemaSets[schemaSets.Length - 1]), out nextSchema);
                    // A false nextSchema ends the search; the same esiFile is reused for every
                    // try.
                    if (!nextSchema)
                    {
                        break;
                    }
                }
                return esiFile;
            }
            catch (Exception ex)
            {
                Logger.LogManager.GlobalLogger.LogException(esiName, ex);
                engine.Notify(EcEniEngineCode.EWrnParsingEsiFileFailed, esiName, ex.Message);
            }
            // Failures are logged and notified, then give null.
            return null;
        }

        public EsiFileContent ReadEsiFile(EcEniEngineApp engine, string esiName, uint deviceIdx)
        {
            // Each device index of a file gets its own entry, and each entry holds the whole
            // document.
            string key = esiName + Messages.PathSeparator() + deviceIdx;
            EsiFileContent content;
            if (m_FileContents.TryGetValue(key, out content))
            {
                return content;
            }

            Stream stream = IoManager.GetReadEsiStream(esiName);
            if (stream == null)
            {
                return null;
            }
            try
            {
                content = ReadEsiFile(engine, stream, esiName, deviceIdx, null);
            }
            finally
            {
                IoManager.ReleaseStream(stream);
            }
            // A failed read is not stored, so the next call tries the file again.
            if (content != null)
            {
                m_FileContents.Add(key, content);
            }
            return content;
        }

        /// <summary>
        /// The whole file as a document together with the position of the device meant in it.
        /// </summary>
        public EsiFileContent ReadEsiFile(EcEniEngineApp engine, Stream stream, string esiName, uint deviceIdx, EsiReferenceList infoReferences)
        {
            try
            {
                var document = new XmlDocument();
                document.Load(stream);
                return new EsiFileContent(esiName, deviceIdx, document);
            }
            catch (Exception ex)
            {
                Logger.LogManager.GlobalLogger.LogException(esiName, ex);
                engine.Notify(EcEniEngineCode.EErrReadingEsiFileFailed, esiName, ex.Message);
            }
            finally
            {
                // Position is reset even after a failure, so the caller can read the stream again
                // from the start.
                if (stream.CanSeek)
                {
                    stream.Position = 0;
                }
            }
            return null;
        }

        private void AddToCache(EcEniEngineApp engine, string esiName, string esiLanguageTag, EcEsiManagerEsiReferenceHandler esiReferenceHandler)
        {
            EcEsiFile esiFile = ParseEsiFile(engine, esiName, esiLanguageTag, esiReferenceHandler, false, null);
            // A file without devices adds nothing, not even its file, vendor and group rows.
            if (esiFile == null || esiFile.Devices == null || esiFile.Devices.Count == 0)
            {
                return;
            }

            // File names match without regard to case, so the same file under another casing adds
            // no second row.
            EcEsiCacheDb.FileRow fileRow = m_CacheDb.File.FirstOrDefault(f => f.FileName.Equals(esiName, StringComparison.OrdinalIgnoreCase));
            if (fileRow == null)
            {
                fileRow = m_CacheDb.NewFileRow();
                fileRow.FileName = esiName;
                // FileVersion is left unset unless it is above zero.
                if (esiFile.Vendor.FileVersion > 0)
                {
                    fileRow.FileVersion = esiFile.Vendor.FileVersion;
                }
                m_CacheDb.AddFileRow(fileRow);
            }

            foreach (string reference in esiFile.References)
            {
                // Each reference is kept once per file, compared without regard to case.
                if (!m_CacheDb.Reference.Any(r => r.FileId == fileRow.FileId && r.ReferenceName.Equals(reference, StringComparison.OrdinalIgnoreCase)))
                {
                    m_CacheDb.AddReferenceRow(fileRow.FileId, reference);
                }
            }

            uint vendorId = esiFile.Vendor.Id;
            // The first file naming a vendor sets its name; later files can only add a missing
            // image.
            EcEsiCacheDb.VendorRow vendorRow = m_CacheDb.FindByVendorId(vendorId);
            if (vendorRow == null)
            {
                vendorRow = m_CacheDb.NewVendorRow();
                vendorRow.VendorId = vendorId;
                vendorRow.VendorName = esiFile.Vendor.Name;
                vendorRow.ImageId = m_CacheDb.AddImageRow(esiFile.Vendor.ImageData);
                m_CacheDb.AddVendorRow(vendorRow);
            }
            else if (vendorRow.ImageId <= 0)
            {
                vendorRow.ImageId = m_CacheDb.AddImageRow(esiFile.Vendor.ImageData);
            }

            foreach (EcEsiFile.Group group in esiFile.Groups)
            {
                // Groups are keyed by group id and vendor, so equal ids of two vendors stay apart.
                EcEsiCacheDb.GroupRow groupRow = m_CacheDb.FindByGroupIdVendorId(group.Id, vendorId);
                if (groupRow == null)
                {
                    groupRow = m_CacheDb.NewGroupRow();
                    groupRow.GroupId = group.Id;
                    groupRow.VendorId = vendorId;
                    groupRow.Description = group.Description;
                    groupRow.ImageId = m_CacheDb.AddImageRow(group.ImageData);
                    m_CacheDb.AddGroupRow(groupRow);
                }
                else if (groupRow.ImageId <= 0)
                {
                    groupRow.ImageId = m_CacheDb.AddImageRow(group.ImageData);
                }
            }

            foreach (EcEsiFile.Device device in esiFile.Devices)
            {
                EcEsiCacheDb.DeviceRow existing = m_CacheDb.FindByVendorIdProductCodeRevisionNo(vendorId, device.ProductCode, device.RevisionNo);
                if (existing != null)
                {
                    // Within one file only the first of two equal devices counts; across files
                    // the rest of the later file is left out.
                    if (Path.GetFileName(esiName).Equals(Path.GetFileName(existing.FileRow.FileName)))
                    {
                        if (esiReferenceHandler != null)
                            esiReferenceHandler.OnInvalidDeviceFound(esiName, vendorId, device.ProductCode, device.RevisionNo, device.Name, existing.Name);
                        else
                            engine.Notify(EcEniEngineCode.EWrnDuplicateEsiDeviceInEsiFound, Path.GetFileName(esiName), vendorId, device.ProductCode, device.RevisionNo, device.Name, existing.Name);
                        continue;
                    }
                    if (esiReferenceHandler != null)
                        esiReferenceHandler.OnDuplicateDeviceFound(esiName, existing.FileRow.FileName, vendorId, device.ProductCode, device.RevisionNo, device.Name, existing.Name);
                    else
                        engine.Notify(EcEniEngineCode.EInfDuplicateEsiDeviceFound, Path.GetFileName(esiName), Path.GetFileName(existing.FileRow.FileName), vendorId, device.ProductCode, device.RevisionNo, device.Name, existing.Name);
                    // Rows already added from this file stay in the catalogue.
                    return;
                }

                EcEsiCacheDb.DeviceRow deviceRow = m_CacheDb.NewDeviceRow();
                deviceRow.VendorId = vendorId;
                deviceRow.ProductCode = device.ProductCode;
                deviceRow.RevisionNo = device.RevisionNo;
                deviceRow.Name = device.Name;
                deviceRow.DeviceIdx = device.IdxCnt;
                deviceRow.FileId = fileRow.FileId;
                deviceRow.Physics = device.Physics;
                deviceRow.Description = device.Description;
                deviceRow.Url = device.Url;
                deviceRow.ImageId = m_CacheDb.AddImageRow(device.ImageData);
                deviceRow.GroupId = device.GroupId;

                // A device whose group the file does not declare goes to the vendor's unknown
                // group.
                if (!m_CacheDb.ContainsGroup(deviceRow.GroupId, vendorId))
                {
                    engine.Notify(EcEniEngineCode.EWrnEsiDeviceGroupNotFound, deviceRow.GroupId, device.Name);
                    deviceRow.GroupId = Messages.UnknownGroup();
                    if (!m_CacheDb.ContainsGroup(deviceRow.GroupId, vendorId))
                    {
                        EcEsiCacheDb.GroupRow groupRow = m_CacheDb.NewGroupRow();
                        groupRow.GroupId = deviceRow.GroupId;
                        groupRow.VendorId = vendorId;
                        groupRow.Description = Messages.UnknownGroupDescription();
                        m_CacheDb.AddGroupRow(groupRow);
                    }
                }
                m_CacheDb.AddDeviceRow(deviceRow);

                // An empty part of a hidden type is the device's own value.
                foreach (EcEsiFile.Device.HideType hideType in device.HideTypes)
                {
                    // A hide type with both parts empty would name the device itself and is
                    // skipped.
                    if (string.IsNullOrEmpty(hideType.ProductCode) && string.IsNullOrEmpty(hideType.RevisionNo))
                        continue;
                    EcEsiCacheDb.HideTypeRow hideRow = m_CacheDb.NewHideTypeRow();
                    hideRow.DeviceId = deviceRow.DeviceId;
                    hideRow.ProductCode = string.IsNullOrEmpty(hideType.ProductCode) ? deviceRow.ProductCode : EcXmlUtility.ParseHexUInt32(hideType.ProductCode);
                    hideRow.RevisionNo = string.IsNullOrEmpty(hideType.RevisionNo) ? deviceRow.RevisionNo : EcXmlUtility.ParseHexUInt32(hideType.RevisionNo);
                    m_CacheDb.AddHideTypeRow(hideRow);
                }

                foreach (EcEsiFile.Device.SubDevice subDevice in device.SubDevices)
                {
                    EcEsiCacheDb.SubDeviceRow subDeviceRow = m_CacheDb.NewSubDeviceRow();
                    subDeviceRow.DeviceId = deviceRow.DeviceId;
                    subDeviceRow.ProductCode = EcXmlUtility.ParseHexUInt32B(subDevice.ProductCode);
                    // A missing revision becomes 0, while the other parsed values may stay null.
                    subDeviceRow.RevisionNo = EcXmlUtility.ParseHexUInt32B(subDevice.RevisionNo) ?? 0u;
                    subDeviceRow.PreviousDevice = EcXmlUtility.ParseHexUInt32B(subDevice.PreviousDevice);
                    subDeviceRow.PreviousPortNo = EcXmlUtility.ParseHexUInt32B(subDevice.PreviousPortNo);
                    m_CacheDb.AddSubDeviceRow(subDeviceRow);
                }
            }
        }

        private void FillHiddenDevices()
        {
            if (m_CacheDb == null)
            {
                m_HiddenDevices = new HashSet<DeviceIdentity>();
                return;
            }
            // An inner join: a device hides only the identities listed under it, always under its
            // own vendor id.
            m_HiddenDevices = new HashSet<DeviceIdentity>(
                from EcEsiCacheDb.DeviceRow device in m_CacheDb.Device
                join EcEsiCacheDb.HideTypeRow hideType in m_CacheDb.HideType on device.DeviceId equals hideType.DeviceId
                select new DeviceIdentity(device.VendorId, hideType.ProductCode, hideType.RevisionNo));
        }

        private static string GetGeneralValue(EcEsiCacheDb cacheDb, string key)
        {
            // The first row with the key wins; null when there is none.
            return cacheDb.General.Where(g => g.Key.Equals(key)).Select(g => g.Value).FirstOrDefault();
        }

        /// <summary>
        /// A hash over the engine version, the language and every description file in set order;
        /// empty when a file cannot be read.
        /// </summary>
        private static string GenerateEsiSetHash(string esiLanguageTag)
        {
            HashSet<string> esiSet = IoManager.GetEsiSet();
            if (esiSet == null)
            {
                return string.Empty;
            }

            // The engine version and language are part of the hash, so a change of either also
            // counts as a changed file set.
            string text = EcEniEngineDefaults.AssemblyVersionString + Messages.PathSeparator() + esiLanguageTag + Messages.PathSeparator();
            foreach (string esiName in esiSet)
            {
                Stream stream = IoManager.GetReadEsiStream(esiName);
                if (stream == null)
                {
                    return string.Empty;
                }
                var memoryStream = new MemoryStream();
                EcXmlUtility.CopyStream(stream, memoryStream);
                IoManager.ReleaseStream(stream);

                // Each file is hashed on its own and its hex digest appended; the joined text is
                // hashed at the end.
                text += EcXmlUtility.ToHexBinary(EcHash.Compute(memoryStream.ToArray())) + Messages.PathSeparator();
            }
            return EcHash.Compute(text);
        }

        /// <summary>
        /// Vendor id, product code and revision of a device.
        /// </summary>
        public class DeviceIdentity
        {
            public uint VendorId { get; private set; }
            public uint ProductCode { get; private set; }
            public uint RevisionNo { get; private set; }

            public DeviceIdentity(uint vendorId, uint productCode, uint revisionNo)
            {
                VendorId = vendorId;
                ProductCode = productCode;
                RevisionNo = revisionNo;
            }

            /// <summary>
            /// Equal when all three numbers match; an object of another type is never equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                var other = obj as DeviceIdentity;
                return other != null && other.VendorId == VendorId && other.ProductCode == ProductCode && other.RevisionNo == RevisionNo;
            }

            public override int GetHashCode()
            {
                // Equal identities give equal hashes, and high bits of the shifted values are
                // dropped. Example: vendor 2, product 0x10, revision 1 gives 2 ^ 0x1000 ^ 0x10000
                // = 0x11002.
                return (int)(VendorId ^ (ProductCode << 8) ^ (RevisionNo << 16));
            }
        }
    }
}
