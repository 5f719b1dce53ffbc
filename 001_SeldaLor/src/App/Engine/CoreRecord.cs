/*
 * Wraps a shared ESI cache and answers lookups over its vendor, device, group, file, image and
 * reference tables, turning cache rows into the small VendorInfo, GroupInfo, FileInfo and
 * DeviceQuery objects. Every cache query re-reads the cache from the EsiCache singleton and
 * returns null when the cache is missing, so callers must handle null. Load, rebuild, stale-check
 * and ESI import calls are handed to that singleton together with the CoreRoot given to Create.
 * The returned wrapper objects keep a reference back to this instance and fetch their file,
 * vendor, group or image through it on first read. Static helpers decide whether a file or stream
 * is ESI, either by scanning for text markers or by a full XML parse. Device searches filter rows
 * by vendor, port physics, I/O ports and keyword, and collapse revisions unless an exact revision
 * is requested.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

namespace App.Engine
{
    using EcEniEngine;
    using App.Diagnostics;
    using App.Engine.Codec;
    using EcResources;
    using Logger = EcResources.Logger;
    using EcEniEngineCode = EcEniEngine.EcEniEngineCode;
    using StringId = global::Localization.Messages;

    /// <summary>
    /// The ESI Mananger Object used for ESI-related operations(Finding/managing/applying) 
    /// </summary>

    internal class CoreRecord
    {
        /// <summary>
        /// Equal to UInt32.MaxValue; IsMatch and FilesOfVendor treat it as a wildcard, so passing
        /// it as a vendor id matches every vendor row instead of one.
        /// </summary>
        public const UInt32 AnyIdValue = 4294967295u;

        /// <summary>
        /// Set only by the constructor. It is passed to every EsiCache call that loads, rebuilds or
        /// parses, and AddReference uses it to publish its warning.
        /// </summary>
        private readonly CoreRoot m_root;

        /// <summary>
        /// Data access used for ESI streams and references
        /// </summary>
        public IEcDataIo DataIo { get { return CoreSession.GetDataIo(); } }

        /// <summary>
        /// True if the ESI cache is available
        /// </summary>
        public bool HasCache { get { return Cache != null; } }

        /// <summary>
        /// Fetched again from the EsiCache singleton on every access, so HasCache and each query's
        /// null check see the singleton's current state. A method that reads Cache several times
        /// reads it through the singleton each time.
        /// </summary>
        internal EcEsiCacheDb Cache { get { return EsiCache.GetInstance().GetCacheDb(); } }

        /// <summary>
        /// Read from the singleton on each access. Only IsNotExcluded consults it, and only when
        /// FilterDevices runs without an exact revision number.
        /// </summary>
        internal HashSet<EsiCache.DeviceKey> ExcludedDevices { get { return EsiCache.GetInstance().GetDeviceKeys(); } }

        private CoreRecord(CoreRoot root)
        {
            // When the assertion helper returns true for the null-root check, the constructor
            // returns before assigning m_root, which is then left null.
            if (Logger.InternalError.AssertArgument(root != null, StringId.ErrInvalidRootArgument()))
            {
                return;
            }

            m_root = root;
        }

        public static CoreRecord Create(CoreRoot root)
        {
            // The constructor is private, so this is the only way to get an instance. The same
            // root check runs here first, and null is returned instead of an instance when the
            // helper returns true.
            if (Logger.InternalError.AssertArgument(root != null, StringId.ErrInvalidRootArgument()))
            {
                return null;
            }

            return new CoreRecord(root);
        }

        /// <summary>
        /// Contains vendor information
        /// </summary>
        public class VendorInfo
        {
            private readonly CoreRecord m_EsiMgr;
            /// <summary>
            /// Filled on the first read of Image by looking up ImageId through the owning
            /// CoreRecord. A null result is not stored, so each later read repeats the lookup until
            /// an image is found.
            /// </summary>
            private byte[] m_image;

            /// <summary>
            /// Vendor Id
            /// </summary>

            public UInt32 VendorId { get; set; }

            /// <summary>
            /// Vendor name
            /// </summary>

            public String VendorName { get; set; }

            /// <summary>
            /// ID of the image associated with this vendor
            /// </summary>
            public Int32 ImageId { get; set; }

            /// <summary>
            /// Image associated with the vendor
            /// </summary>

            public byte[] Image { get { return m_image ?? (m_image = m_EsiMgr.ImageDataById(ImageId)); } }

            /// <summary>
            /// Only CoreRecord constructs vendor wrappers (GetVendor), so the back-reference used
            /// by Image always points at the instance that produced the row.
            /// </summary>
            internal VendorInfo(CoreRecord esiMgr)
            {
                m_EsiMgr = esiMgr;
            }
        }

        /// <summary>
        /// Contains ESI file information
        /// </summary>
        public class FileInfo
        {
            /// <summary>
            /// File Id
            /// </summary>
            public Int32 FileId { get; set; }

            /// <summary>
            /// File path as stored in the cache
            /// </summary>
            public String FileName { get; set; }

            /// <summary>
            /// File name without the directory
            /// </summary>
            public String FileBaseName { get; set; }

            /// <summary>
            /// File version
            /// </summary>
            public Int32? OptionalRevision { get; set; }
        }

        /// <summary>
        /// Contains device group information
        /// </summary>
        public class GroupInfo
        {
            private readonly CoreRecord m_EsiMgr;
            /// <summary>
            /// Cached in the same way as the vendor image: loaded on first read of Image and
            /// retried on later reads while the lookup returns null.
            /// </summary>
            private byte[] m_groupImage;

            /// <summary>
            /// Device group Id
            /// </summary>
            public String GroupId { get; set; }

            /// <summary>
            /// Device group description
            /// </summary>
            public String Description { get; set; }

            /// <summary>
            /// ID of the image associated with this device group
            /// </summary>
            public Int32 ImageId { get; set; }

            /// <summary>
            /// Image associated with the device group
            /// </summary>
            /// <returns></returns>
            public byte[] Image { get { return m_groupImage ?? (m_groupImage = m_EsiMgr.ImageDataById(ImageId)); } }

            internal GroupInfo(CoreRecord esiMgr)
            {
                m_EsiMgr = esiMgr;
            }
        }

        /// <summary>
        /// Contains device information
        /// </summary>
        public class DeviceQuery
        {
            private readonly CoreRecord m_EsiMgr;
            /// <summary>
            /// Each of these four fields is filled on the first read of File, Vendor, Image or
            /// Group, using the id properties set by GetDevice, and is then reused. A lookup that
            /// returns null is not remembered, so it is attempted again on every read. Group is
            /// looked up by VendorId plus GroupId, because GroupById only matches a group id within
            /// one vendor.
            /// </summary>
            private FileInfo m_fileInformation;
            private VendorInfo m_vendorInfo;
            private byte[] m_deviceImage;
            private GroupInfo m_groupInfo;

            /// <summary>
            /// Device ID
            /// </summary>
            public Int32 DeviceId { get; set; }

            /// <summary>
            /// ID of the ESI file this device is a part of
            /// </summary>
            public Int32 FileId { get; set; }

            /// <summary>
            /// Device name
            /// </summary>
            public String Name { get; set; }

            /// <summary>
            /// Device description
            /// </summary>
            public String Description { get; set; }

            /// <summary>
            /// Vendor ID of this device..combined with product code and revision number
            /// to create e unique ID for this device
            /// </summary>
            public UInt32 VendorId { get; set; }

            /// <summary>
            /// Product code for this device..combined with vendor id and revision number
            /// to create e unique ID for this device
            /// </summary>
            public UInt32 ProductCode { get; set; }

            /// <summary>
            /// Revision number for this device..combined with vendor id and product code
            /// to create e unique ID for this device
            /// </summary>
            public UInt32 RevisionNo { get; set; }

            /// <summary>
            /// Image id 
            /// </summary>
            public Int32 ImageId { get; set; }

            /// <summary>
            /// network interface information
            /// </summary>
            public string Physics { get; set; }

            /// <summary>
            /// HGs port information
            /// </summary>
            public string AggregatePhysics { get; set; }

            /// <summary>
            ///  Device group
            /// </summary>
            public string GroupId { get; set; }

            /// <summary>
            /// Product URL.
            /// </summary>
            public string Url { get; set; }

            /// <summary>
            /// File information related to the ESI file this device is a part of
            /// </summary>
            public FileInfo File
            { get { return m_fileInformation ?? (m_fileInformation = m_EsiMgr.FileById(FileId)); } }

            /// <summary>
            /// Vendor info
            /// </summary>
            public VendorInfo Vendor
            { get { return m_vendorInfo ?? (m_vendorInfo = m_EsiMgr.VendorById(VendorId)); } }

            /// <summary>
            /// Device image
            /// </summary>
            public byte[] Image { get { return m_deviceImage ?? (m_deviceImage = m_EsiMgr.ImageDataById(ImageId)); } }

            /// <summary>
            /// Group info
            /// </summary>
            public GroupInfo Group
            { get { return m_groupInfo ?? (m_groupInfo = m_EsiMgr.GroupById(VendorId, GroupId)); } }

            /// <summary>
            /// GetDevice builds every instance and copies the row's columns into the properties
            /// afterwards, so the lazy lookups above depend on those ids being set.
            /// </summary>
            internal DeviceQuery(CoreRecord esiMgr)
            {
                m_EsiMgr = esiMgr;
            }
        }

        /// <summary>
        /// Set of rules grouped by key
        /// </summary>
        public class RuleSet
        {
            public List<RuleGroup> Groups { get; set; }

            public RuleSet(IEnumerable<string> keys)
            {
                // One group is created per key, in the order the keys are enumerated. Duplicate
                // keys give duplicate groups, and AddRule only ever fills the first group with a
                // given key.
                Groups = new List<RuleGroup>();
                foreach (string key in keys)
                {
                    Groups.Add(new RuleGroup { Key = key });
                }
            }

            /// <summary>
            /// Adds a rule to the group with the given key unless an equal rule exists already
            /// </summary>
            public void AddRule(string key, RuleKind kind, object[] arguments)
            {
                // Only the first group whose key equals the given key is searched and extended. If
                // no group has that key, the method returns without adding anything and without
                // reporting it.
                foreach (RuleGroup group in Groups)
                {
                    if (group.Key.Equals(key))
                    {
                        foreach (RuleEntry entry in group.Entries)
                        {
                            // Entries of a different kind never count as duplicates, so the same
                            // arguments may be stored once per RuleKind.
                            if (entry.Kind == kind)
                            {
                                // Two null argument arrays count as equal, so a second
                                // null-argument rule of the same kind is dropped.
                                if (entry.Arguments == null && arguments == null)
                                {
                                    return;
                                }

                                if (entry.Arguments != null && arguments != null && entry.Arguments.Length == arguments.Length)
                                {
                                    // Arguments are compared position by position through
                                    // ToString, not by type. For example, an existing Primary
                                    // entry with {1, "a"} and a new Primary rule with {"1", "a"}
                                    // give "1"=="1" and "a"=="a", so the new rule is treated as a
                                    // duplicate and not added. Each argument's ToString is called,
                                    // so elements are expected to be non-null.
                                    if (!entry.Arguments.Where((x, i) => !x.ToString().Equals(arguments[i].ToString())).Any())
                                    {
                                        return;
                                    }
                                }
                            }
                        }

                        // Reached only when no entry of this kind had equal arguments. An array of
                        // a different length, or a null array paired with a non-null one, counts
                        // as a new rule.
                        group.Entries.Add(new RuleEntry { Kind = kind, Arguments = arguments });
                        return;
                    }
                }
            }

            public class RuleEntry
            {
                public RuleKind Kind { get; set; }

                public object[] Arguments { get; set; }
            }

            public class RuleGroup
            {
                public string Key { get; set; }

                public List<RuleEntry> Entries { get; set; }

                public RuleGroup()
                {
                    // Entries starts out as an empty list so that AddRule can iterate and append
                    // without a null check.
                    Entries = new List<RuleEntry>();
                }
            }

            public enum RuleKind
            {
                Primary = 0,
                Secondary = 1,
                Tertiary = 2,
                Quaternary = 3,
                Quinary = 4,
            }
        }

        /// <summary>
        /// Event handler that allows clients to register for
        /// received ESI notifications from the <code>EcEsiManager</code>
        /// </summary>
        internal class NullEsiHandler : EcEsiManagerEsiReferenceHandler
        {
            /// <summary>
            /// Every override in this handler has an empty body, so passing it where a handler is
            /// expected discards all reference, invalid-ESI and duplicate-device notifications.
            /// </summary>
            public override void OnEsiReferenceFound(String filePath, String esiReference)
            {
                // No implementation
            }

            public override void OnInvalidEsiFound(String filePath, int lineNumber,
                                                   int charPosition, String errorMessage)
            {
                // No implementation
            }

            public override void OnDuplicateDeviceFound(
                                                        string filePath,
                                                        string deviceName,
                                                        uint vendorId,
                                                        uint productCode,
                                                        uint revisionNo,
                                                        string deviceDescOld,
                                                        string deviceDescNew)
            {
                // No implementation
            }

            public override void OnInvalidDeviceFound(
                                                      string filePath,
                                                      uint vendorId,
                                                      uint productCode,
                                                      uint revisionNo,
                                                      string deviceName,
                                                      string deviceDesc)
            {
                // No implementation
            }

            public override void OnInvalidEsiReferenceFound(string filePath,
                                                            string name, int lineNumber, int
                                                                                               charPosition, string message)
            {
                // No implementation
            }
        }

        public bool Load(string language = "1033", bool force = false)
        {
            // Hands off to the cache singleton with this instance's root. The language string and
            // force flag are passed through unchanged, and the singleton's result is returned as
            // is.
            return EsiCache.GetInstance().LoadCache(m_root, language, force);
        }

        public void Reload(string language = "1033", EcEsiManagerEsiReferenceHandler handler = null)
        {
            // Rebuilds the cache through the singleton. The handler may be null; NullEsiHandler
            // can be passed to ignore notifications explicitly.
            EsiCache.GetInstance().RebuildCache(m_root, language, handler);
        }

        public bool? Validate(string language = "1033")
        {
            // Returns the singleton's IsCacheStale result unchanged, so true means the called
            // method judged the cache stale, and null is passed through to the caller.
            return EsiCache.GetInstance().IsCacheStale(language);
        }

        public EsiParser ImportEsi(string filePath, string language = "1033", EcEsiManagerEsiReferenceHandler handler = null, bool strict = false, EsiStreamStore store = null)
        {
            // Reads an ESI document from a path through the singleton, passing the strict flag and
            // optional stream store along.
            return EsiCache.GetInstance().ReadEsiDocument(m_root, filePath, language, handler, strict, store);
        }

        internal Category2 ImportStream(Stream stream, string name, uint referenceId, EsiStreamStore store)
        {
            // Parses an already open stream into a Category2, keyed by name and reference id. No
            // language or handler is involved, unlike ImportStreamWithHandler below.
            return EsiCache.GetInstance().ParseEsiStream(m_root, stream, name, referenceId, store);
        }

        public EsiParser ImportStreamWithHandler(Stream stream, string name, string language = "1033", EcEsiManagerEsiReferenceHandler handler = null, bool strict = false, EsiStreamStore store = null)
        {
            // Stream counterpart of ImportEsi: the same language, handler, strict and store
            // arguments, but read from the given stream under the given name.
            return EsiCache.GetInstance().ParseEsiDocument(m_root, stream, name, language, handler, strict, store);
        }

        internal EcEsiCacheDb.DeviceRow FindDeviceRow(uint vendorId, uint productCode, uint revisionNo)
        {
            // Needs an exact vendor/product/revision triple. DeviceNameOf and FindDevice both
            // build on this and return null when no row is found.
            return EsiCache.GetInstance().FindDevice(vendorId, productCode, revisionNo);
        }

        internal Category2 FindDocument(string name, uint referenceId)
        {
            // The Entry* methods call this with reference id 0u and return null when no document
            // is found.
            return EsiCache.GetInstance().GetEsiFile(m_root, name, referenceId);
        }

        /// <summary>
        /// Gets the name of an ESI file
        /// </summary>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public string FileNameById(int fileId)
        {
            // This check pattern repeats in every cache query: if the assertion helper returns
            // true for a missing cache, the method returns null rather than touching the tables.
            if (Logger.InternalError.Assert(Cache != null, StringId.ErrCacheMissingFileName()))
            {
                return null;
            }

            // The first row with the given id wins; when none has it, FirstOrDefault gives null.
            return Cache.File
                .Cast<EcEsiCacheDb.FileRow>()
                .Where(x => x.FileId == fileId)
                .Select(x => x.FileName)
                .FirstOrDefault();
        }

        public string DeviceNameOf(uint vendorId, uint productCode, uint revisionNo)
        {
            // Goes straight to the exact-match row lookup, so only the name column is read and no
            // DeviceQuery wrapper is built.
            var device = FindDeviceRow(vendorId, productCode, revisionNo);
            if (device == null)
            {
                return null;
            }

            return device.Name;
        }

        /// <summary>
        /// Gets vendor information
        /// </summary>
        /// <param name="inVendorId"></param>
        /// <returns></returns>
        public VendorInfo[] Vendors(UInt32? inVendorId = null)
        {
            // A null vendor id disables the filter and returns every vendor. The result is sorted
            // by VendorName, and each row is wrapped through GetVendor so its image can be loaded
            // lazily.
            if (Logger.InternalError.Assert(
                                            Cache != null, StringId.ErrCacheMissingVendors()))
            {
                return null;
            }

            // get results
            return Cache.Vendor
                .Cast<EcEsiCacheDb.VendorRow>()
                .Where(x => !inVendorId.HasValue || x.VendorId == inVendorId.Value)
                .OrderBy(x => x.VendorName)
                .Select(x => GetVendor(x))
                .ToArray();
        }

        /// <summary>
        /// Gets device group information
        /// </summary>
        /// <param name="inVendorId"></param>
        /// <returns></returns>
        public GroupInfo[] GroupsOfVendor(UInt32 inVendorId)
        {
            // Returns the groups of one vendor in table order, with no sorting. A vendor with no
            // groups gives an empty array, not null.
            if (Logger.InternalError.Assert(
                                            Cache != null, StringId.ErrCacheMissingGroups()))
            {
                return null;
            }
            return Cache.Group
                .Cast<EcEsiCacheDb.GroupRow>()
                .Where(x => x.VendorId == inVendorId)
                .Select(x => GetDeviceGroup(x))
                .ToArray();
        }

        /// <summary>
        /// Gets image data
        /// </summary>
        /// <param name="imageId"></param>
        /// <returns></returns>
        public byte[] ImageDataById(int imageId)
        {
            if (Logger.InternalError.Assert(
                                            Cache != null, StringId.ErrCacheMissingImage()))
            {
                return null;
                                            }

            // get first image
            var imageRow = Cache.Image.FirstOrDefault(x => x.ImageId == imageId);
            if (imageRow == null)
            {
                return null;
                                        }

            return imageRow.ImageData;
        }

        /// <summary>
        /// Gets ESI file info
        /// </summary>
        /// <param name="inFileId"></param>
        /// <returns></returns>
        public FileInfo FileById(int inFileId)
        {
            // A missing cache and an unknown file id both give null. GetFile also computes the
            // base name.
            if (Logger.InternalError.Assert(
                                            Cache != null, StringId.ErrCacheMissingEntry()))
            {
                return null;
            }

            // get first file
            var file = Cache.File.FirstOrDefault(x => x.FileId == inFileId);
            if (file == null)
            {
                return null;
            }

            return GetFile(file);
        }

        /// <summary>
        /// Get vendor info
        /// </summary>
        /// <param name="vendorId"></param>
        /// <returns></returns>
        public VendorInfo VendorById(uint vendorId)
        {
            if (Logger.InternalError.Assert(
                                            Cache != null, StringId.ErrCacheMissingEntry()))
            {
                return null;
            }

            // get first vendor
            var vendor = Cache.Vendor.FirstOrDefault(x => x.VendorId == vendorId);
            if (vendor == null)
            {
                return null;
            }

            return GetVendor(vendor);
        }

        /// <summary>
        /// Get device group
        /// </summary>
        /// <param name="inVendorId"></param>
        /// <param name="inGroupId"></param>
        /// <returns></returns>
        public GroupInfo GroupById(uint inVendorId, String inGroupId)
        {
            if (Logger.InternalError.Assert(
                                            Cache != null, StringId.ErrCacheMissingGroup()))
            {
                return null;
            }

            // Both parts must match: a group id is looked up only among the given vendor's groups,
            // and compared case-sensitively with Equals.
            var group = Cache.Group.FirstOrDefault(
                                                          x => x.VendorId == inVendorId && x.GroupId.Equals(inGroupId));
            if (group == null)
            {
                return null;
            }

            return GetDeviceGroup(group);
        }

        /// <summary>
        /// Gets all devices that belong to a known vendor
        /// </summary>
        /// <returns></returns>
        public DeviceQuery[] AllDevices()
        {
            // Despite listing all devices, the join below only yields devices whose VendorId has a
            // row in the vendor table. A device whose vendor id matches two vendor rows appears
            // once per matching row.
            if (Logger.InternalError.Assert(
                                            Cache != null, StringId.ErrCacheMissingDevices()))
            {
                return null;
            }

            // The join is materialized with ToList before each row is wrapped in a DeviceQuery.
            return Cache.Vendor.Cast<EcEsiCacheDb.VendorRow>()
                .Join(Cache.Device.Cast<EcEsiCacheDb.DeviceRow>(), x => x.VendorId, y => y.VendorId, (x, y) => y)
                .ToList()
                .Select(x => GetDevice(x))
                .ToArray();
        }

        public DeviceQuery[] DevicesOfVendor(uint vendorId)
        {
            // Null product code and revision act as wildcards, so every device of the vendor is
            // returned.
            return DevicesByCodes(vendorId, null, null);
        }

        /// <summary>
        /// Gets the devices of a vendor, optionally restricted to a product code and revision number
        /// </summary>
        public DeviceQuery[] DevicesByCodes(uint vendorId, uint? productCode, uint? revisionNo)
        {
            if (Logger.InternalError.Assert(
                                            Cache != null, StringId.ErrCacheMissingDevicesByCode()))
            {
                return null;
            }

            // Each null code is a wildcard. For example, DevicesByCodes(2, 16, null) keeps vendor
            // 2's rows whose ProductCode is 16, at every revision, while DevicesByCodes(2, 16, 3)
            // keeps only revision 3.
            return Cache.Vendor.Cast<EcEsiCacheDb.VendorRow>()
                .Where(x => x.VendorId == vendorId)
                .Join(Cache.Device.Cast<EcEsiCacheDb.DeviceRow>(), x => x.VendorId, y => y.VendorId, (x, y) => y)
                .Where(x => (!productCode.HasValue || productCode.Value == x.ProductCode) &&
                            (!revisionNo.HasValue || revisionNo.Value == x.RevisionNo))
                .ToList()
                .Select(x => GetDevice(x))
                .ToArray();
        }

        /// <summary>
        /// Gets the ESI files that contain devices of a vendor
        /// </summary>
        public FileInfo[] FilesOfVendor(uint vendorId)
        {
            if (Logger.InternalError.Assert(
                                            Cache != null, StringId.ErrCacheMissingFiles()))
            {
                return null;
            }

            // Devices are joined to their vendor and file rows, and then grouped by file name so
            // that each file contributes one device. That device's FileRow becomes the FileInfo.
            // Passing AnyIdValue lists the files of all vendors.
            var devices =
                (from EcEsiCacheDb.VendorRow ven in Cache.Vendor
                 join EcEsiCacheDb.DeviceRow dev in Cache.Device on ven.VendorId equals dev.VendorId
                 join EcEsiCacheDb.FileRow file in Cache.File on dev.FileId equals file.FileId
                 where vendorId == AnyIdValue || ven.VendorId == vendorId
                 group dev by new { file.FileName } into grp
                 select grp.FirstOrDefault()).AsEnumerable();

            if (devices == null)
            {
                return null;
            }

            var files = new List<FileInfo>();
            foreach (var device in devices)
            {
                // Skips groups that yielded no device or a device with no file row, so the array
                // only holds real files.
                if (device != null && device.FileRow != null)
                {
                    files.Add(GetFile(device.FileRow));
                }
            }

            return files.ToArray();
        }

        /// <summary>
        /// Gets the devices of an ESI file, one per vendor/product code/revision combination
        /// </summary>
        public DeviceQuery[] DevicesOfFile(int fileId)
        {
            if (Logger.InternalError.Assert(
                                            Cache != null, StringId.ErrCacheMissingFileDevices()))
            {
                return null;
            }

            // Joins devices to vendors and files, keeps the given file, and keeps one row per
            // vendor/product/revision triple. A device listed twice in the same file therefore
            // appears once.
            return (from EcEsiCacheDb.VendorRow ven in Cache.Vendor
                    join EcEsiCacheDb.DeviceRow dev in Cache.Device on ven.VendorId equals dev.VendorId
                    join EcEsiCacheDb.FileRow file in Cache.File on dev.FileId equals file.FileId
                    where fileId == file.FileId
                    group dev by new { dev.VendorId, dev.ProductCode, dev.RevisionNo } into grp
                    select grp.FirstOrDefault())
                .ToList()
                .Select(x => GetDevice(x))
                .ToArray();
        }

        /// <summary>
        /// Gets the references of an ESI file
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="exclusiveOnly">only return references that no other file uses</param>
        /// <returns></returns>
        public IEnumerable<string> ReferencedFiles(string fileName, bool exclusiveOnly = false)
        {
            if (Logger.InternalError.Assert(
                                            Cache != null, StringId.ErrCacheMissingReferences()))
            {
                return null;
            }

            // The file name must match exactly (String.Equals, case-sensitive). An unknown file
            // gives an empty array rather than null.
            var file = Cache.File
                .Cast<EcEsiCacheDb.FileRow>()
                .Where(x => x.FileName.Equals(fileName))
                .FirstOrDefault();
            if (file == null)
            {
                return new string[0];
            }

            // This query is deferred: it is evaluated against the cache only when the caller
            // enumerates it, and each name is formatted with the reference label format.
            var references = Cache.Reference
                .Cast<EcEsiCacheDb.ReferenceRow>()
                .Where(x => file.FileId == x.FileId)
                .Select(x => string.Format(StringId.ReferenceLabelFormat(), x.ReferenceName));

            if (exclusiveOnly)
            {
                var result = new List<string>();
                // The names are copied into an array first, then each one is checked against the
                // reference rows of every other file.
                foreach (var referenceName in Cache.Reference.Cast<EcEsiCacheDb.ReferenceRow>().Where(x => file.FileId == x.FileId).Select(x => x.ReferenceName).ToArray())
                {
                    // Other files' references are compared ignoring case under the current
                    // culture, so "A.xml" in another file counts as a use of "a.xml". Only names
                    // that no other file uses are kept and formatted.
                    var usedElsewhere = Cache.Reference
                        .Cast<EcEsiCacheDb.ReferenceRow>()
                        .Where(x => !(file.FileId == x.FileId))
                        .Where(x => string.Equals(x.ReferenceName, referenceName, StringComparison.CurrentCultureIgnoreCase))
                        .Select(x => string.Format(StringId.ReferenceWithFileFormat(), x.FileId, x.ReferenceName))
                        .ToArray();

                    if (!usedElsewhere.Any())
                    {
                        result.Add(string.Format(StringId.ReferenceLabelFormat(), referenceName));
                    }
                }

                return result;
            }

            return references;
        }

        public string[] EntryValues(string name)
        {
            // Looks up the document with reference id 0u. A missing document gives null, otherwise
            // the Text of each value in the order Values() yields them.
            var category = FindDocument(name, 0u);
            if (category == null)
            {
                return null;
            }

            return category.Values().Select(x => x.Text).ToArray();
        }

        public string[] EntryNames(string name)
        {
            // Same lookup as EntryValues, but it returns the Text of each item from Names().
            var category = FindDocument(name, 0u);
            if (category == null)
            {
                return null;
            }

            return category.Names().Select(x => x.Text).ToArray();
        }

        public string[] EntryLabels(string name)
        {
            // Same lookup again, this time returning the Text of each item from Labels().
            var category = FindDocument(name, 0u);
            if (category == null)
            {
                return null;
            }

            return category.Labels().Select(x => x.Text).ToArray();
        }

        public DeviceQuery FindDevice(uint vendorId, uint productCode, uint revisionNo)
        {
            // Like DeviceNameOf, but it wraps the whole row so that file, vendor, group and image
            // can be reached lazily.
            var device = FindDeviceRow(vendorId, productCode, revisionNo);
            if (device == null)
            {
                return null;
            }

            return GetDevice(device);
        }

        /// <summary>
        /// Get device info
        /// </summary>
        /// <param name="deviceRow"></param>
        /// <returns></returns>
        DeviceQuery GetDevice(EcEsiCacheDb.DeviceRow deviceRow)
        {
            // The wrapper gets this instance as its back-reference, and its ids are copied here,
            // so that File, Vendor, Group and Image can be resolved later.
            var device = new DeviceQuery(this);
            device.DeviceId = deviceRow.DeviceId;
            // FileId comes from the row's parent file row, not from a column of the device row, so
            // a device row without a file row cannot be converted.
            device.FileId = deviceRow.FileRow.FileId;
            device.Name = deviceRow.Name;
            device.Description = deviceRow.Description;
            device.VendorId = deviceRow.VendorId;
            device.ProductCode = deviceRow.ProductCode;
            device.RevisionNo = deviceRow.RevisionNo;
            device.ImageId = deviceRow.ImageId;
            device.Physics = deviceRow.Physics;
            // The aggregate-physics and URL columns are tested with their Is...Null helpers before
            // being read, and a missing value becomes null. The other columns are read directly.
            device.AggregatePhysics = deviceRow.IsAggregatePhysicsNull() ? null : deviceRow.AggregatePhysics;
            device.GroupId = deviceRow.GroupId;
            device.Url = deviceRow.IsUrlNull() ? null : deviceRow.Url;

            return device;
        }

        /// <summary>
        /// Gets vendor info
        /// </summary>
        /// <param name="vendorRow"></param>
        /// <returns></returns>
        VendorInfo GetVendor(EcEsiCacheDb.VendorRow vendorRow)
        {
            // Copies the id, name and image id. The image bytes are fetched only when
            // VendorInfo.Image is read.
            var vendorInfo = new VendorInfo(this);
            vendorInfo.VendorId = vendorRow.VendorId;
            vendorInfo.VendorName = vendorRow.VendorName;
            vendorInfo.ImageId = vendorRow.ImageId;
            return vendorInfo;
        }

        /// <summary>
        /// GEt ESI file info
        /// </summary>
        /// <param name="fileRow"></param>
        /// <returns></returns>
        static FileInfo GetFile(EcEsiCacheDb.FileRow fileRow)
        {
            // FileVersion is assigned to the nullable OptionalRevision; the base name is derived
            // below.
            var fileInfo = new FileInfo
                               {
                                   FileId = fileRow.FileId,
                                   FileName = fileRow.FileName,
                                   OptionalRevision = fileRow.FileVersion
                               };

            // strip off the directory of the path and get just the base name
            fileInfo.FileBaseName = fileInfo.FileName;
            // Only Path.DirectorySeparatorChar is looked for. For example, with '/' as the
            // separator, "esi/dev.xml" has its last separator at index 3, and Substring(4) gives
            // "dev.xml". A name with no separator is kept whole.
            if (fileInfo.FileBaseName.LastIndexOf(Path.DirectorySeparatorChar) != -1)
            {
                fileInfo.FileBaseName = fileInfo.FileBaseName.Substring(
                                                                fileInfo.FileBaseName.LastIndexOf(Path.DirectorySeparatorChar) +
                                                                1);
                                        }

            return fileInfo;
        }

        /// <summary>
        /// Gets group infor
        /// </summary>
        /// <param name="groupRow"></param>
        /// <returns></returns>
        GroupInfo GetDeviceGroup(EcEsiCacheDb.GroupRow groupRow)
        {
            // Copies id, description and image id; the image is fetched later through
            // GroupInfo.Image.
            var groupInfo = new GroupInfo(this);
            groupInfo.GroupId = groupRow.GroupId;
            groupInfo.Description = groupRow.Description;
            groupInfo.ImageId = groupRow.ImageId;
            return groupInfo;
        }

        /// <summary>
        /// Validates an ESI file and returns true if its a valid file
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static bool IsEsiFile(string filePath)
        {
            // Initial values
            String @msg;
            int lineNumber;
            int charPosition;
            // The message and position outputs are discarded; only the pass or fail result is
            // returned.
            return TryParseEsiFile(filePath, out @msg, out lineNumber, out charPosition);
        }

        /// <summary>
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="msg"></param>
        /// <param name="lineNumber"></param>
        /// <param name="charPosition"></param>
        /// <returns></returns>
        public static bool TryParseEsiFile(
                                          string filePath, out String @msg, out int
                                                   lineNumber, out int charPosition)
        {
            // Initial values
            @msg = StringId.Empty();
            // The outputs are reset first, so a file that cannot be opened reports false with an
            // empty message and position 0/0.
            lineNumber = 0;
            charPosition = 0;

            try
            {
                // The using block closes the file stream after validation, whether or not the
                // stream is valid ESI.
                using (Stream fsFromFile = File.OpenRead(filePath))
                {
                    return IsValidEsiFile(fsFromFile, out @msg, out lineNumber, out charPosition);
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        public static bool IsEsiFileValid(string name, bool quick)
        {
            Stream stream = null;
        try
        {
                // The stream comes from the data-access layer. A null stream counts as not ESI,
                // and the finally block hands any stream back through ReleaseStream.
                stream = CoreSession.GetDataIo().GetReadEsiStream(name);
           if (stream == null) return false;
                // quick only scans the text for markers; otherwise the whole stream is parsed as
                // XML and checked for the ESI root node.
                return quick ? IsEsiByAttribute(stream) : IsValidEsiStrict(stream);
            }
            catch (Exception)
            {
            }
            finally
            {
                if (stream != null) CoreSession.GetDataIo().ReleaseStream(stream);
            }
            return false;
        }

        private static Boolean IsEsiByAttribute(Stream stream)
        {
            // Rewinds to the start so the scan does not depend on where earlier reads left the
            // stream; the stream must therefore be seekable.
            stream.Position = 0;
            using (var sr = new StreamReader(stream, System.Text.Encoding.Default))
            {
                String line;
                while ((line = sr.ReadLine()) != null)
                {
                    // Whichever marker appears first decides the result. An ESI marker gives true,
                    // and a device or slave marker seen before it gives false. If no line holds
                    // any marker, the loop ends and false is returned.
                    if (line.IndexOf(StringId.EsiIdentMarker()) != -1)
                    {
                        return true;
                    }

                    if (line.IndexOf(StringId.DeviceIdentMarker()) != -1)
                    {
                        return false;
                    }

                    if (line.IndexOf(StringId.SlaveIdentMarker()) != -1)
                    {
                        return false;
                    }
                }
            }
        return false;
        }
        private static Boolean IsValidEsiStrict(Stream stream)
        {
            String msg;
            int lineNumber, charPosition;
            // Full XML parse as in TryParseEsiFile, with the error message and position thrown
            // away.
            return IsValidEsiFile(stream, out msg, out lineNumber, out charPosition);
        }

        /// <summary>
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="msg"></param>
        /// <param name="lineNumber"></param>
        /// <param name="charPosition"></param>
        /// <returns></returns>
        static bool IsValidEsiFile(
                                   Stream stream, out String @msg, out int lineNumber,
                                   out int charPosition)
        {
            // Initial values
            XmlReader reader = null;
            // The outputs are reset so that a successful parse reports an empty message and
            // position 0/0.
            @msg = StringId.Empty();
            lineNumber = 0;
            charPosition = 0;

            try
            {
                // MoveToContent skips any prolog, so the XPathDocument is built from the root
                // element, and the document counts as ESI only if the root XPath selects a node.
                reader = XmlReader.Create(new StreamReader(stream));
                reader.MoveToContent();
                var doc = new XPathDocument(reader);
                var nav = doc.CreateNavigator();
                return nav.SelectSingleNode(StringId.EsiRootXPath()) != null;
            }
            catch (Exception ex)
            {
                // Any parse failure lands here: the exception text becomes the message, and the
                // reader's line info, when present, gives the position.
                @msg = ex.Message;

                // If XmlReader.Create itself threw, reader is still null and the position stays
                // 0/0.
                var info = reader as IXmlLineInfo;
                if (info != null && info.HasLineInfo())
                {
                    lineNumber = info.LineNumber;
                    charPosition = info.LinePosition;
                }

                return false;
            }
            finally
            {
                if (reader != null)
                {
                    // The reader is closed on both the success and the failure path.
                    reader.Close();
                }
            }
        }

        public bool AddReference(String filePath, String referenceFileName)
        {
            try
            {
                // A failure that throws is published on the root as a warning, with the reference
                // name, file path and exception message in that order, and false is returned. Only
                // exceptions lead to the warning; a false result from the data layer is simply
                // returned.
                return DataIo.AddEsiReference(filePath, referenceFileName);
            }
            catch (Exception ex)
            {
                m_root.Publish(EcEniEngineCode.EWrnAddingEsiReferenceFailed,
                               new object[] { referenceFileName, filePath, ex.Message });
            }

            return false;
        }

        // This function finds if any of the given ports is a head port of the physics
        bool ContainsHeadPort(PortPhysicsString physics, PhaseKind[] ports)
        {
            // A null port list means "any", as in IsPortMatch and IsIOPortMatch.
            return ports == null || ports.Any(physics.IsHead);
        }

        bool IsPortMatch(PortPhysicsString physics, PhaseKind[] ports)
        {
            // A null port list matches every device, so no physics check is made.
            if (ports == null)
            {
                return true;
            }
            else
            {
                // A requested port counts as present unless its position in the physics string is
                // ResultKind.Result0. One present port is enough.
                return ports.Any(x => !(physics.PositionOf(x) == ResultKind.Result0));
            }
        }

        bool IsIOPortMatch(string slaveIOPorts, PhaseKind[] ioPorts)
        {
            if (ioPorts == null)
            {
                return true;
            }
            else
            {
                // Each character of the I/O port string is compared with the kind code of every
                // requested port, and one match is enough. An empty string matches nothing.
                return slaveIOPorts.Any(c => ioPorts.Any(p => PortIndexConverter.GetKindCode(p) == c));
            }
        }

        bool FitsNetAndIO(String physics, String isAggregatePhysics, PhaseKind[] ports, PhaseKind[] ioPorts)
        {
            // Parses the network physics once; the head-port check and, when there is no aggregate
            // physics, the I/O check both use it.
            var m_ports = new PortPhysicsString();
            m_ports.SetFromString(physics);

            // Check network
            bool fitsPort = ContainsHeadPort(m_ports, ports);

            // Check I/O
            if (isAggregatePhysics == null)
            {
                // With no aggregate physics, the I/O ports are looked for in the network physics
                // itself.
                fitsPort = fitsPort && IsPortMatch(m_ports, ioPorts);
            }
            else
            {
                // Check I/O when it exists but is empty
                if (isAggregatePhysics.Length < 1)
                {
                    // Aggregate physics that is present but empty rejects the device, whatever was
                    // requested.
                    return false;
                }
                else
                {
                    // The first character is dropped before matching. For example, "abc" becomes
                    // "bc", and the device fits if any requested I/O port's kind code equals 'b'
                    // or 'c'.
                    isAggregatePhysics = isAggregatePhysics.Substring(1);
                    fitsPort = fitsPort && IsIOPortMatch(isAggregatePhysics, ioPorts);
                }
            }
            return fitsPort;
        }

        bool IsMatch(UInt32 pattern, UInt32 number)
        {
            // For example, pattern AnyIdValue matches every number, while pattern 2 matches only
            // 2.
            return (pattern == AnyIdValue) || (number == pattern);
        }

        public bool ContainsText(string string1, string string2, StringComparison comp)
        {
            // A null on either side counts as a match, so a device with no description still
            // passes the description part of the keyword test.
            return (string1 == null || string2 == null) || (string1.IndexOf(string2, comp) >= 0);
        }

        bool isDeviceMatch(EcEsiCacheDb.DeviceRow dev, String keyword)
                {
            // A null keyword disables the keyword filter. Otherwise the keyword must occur in the
            // description or the name, ignoring case by ordinal comparison.
            if (null == keyword)
{
                return true;
            }
            else
            {
                return (ContainsText(dev.Description, keyword, StringComparison.OrdinalIgnoreCase) || ContainsText(dev.Name, keyword, StringComparison.OrdinalIgnoreCase));
        }
        }

        bool IsNotExcluded(EcEsiCacheDb.DeviceRow dev)
        {
            // The key is built from the device's vendor id, product code and revision, and the
            // device is kept only when that triple is not in the excluded set.
            return !ExcludedDevices.Contains(new EsiCache.DeviceKey(dev.VendorId, dev.ProductCode, dev.RevisionNo));
        }

        /// <summary>
        /// Return all devices related to given criteria.
        /// </summary>
        /// <param name="inVendorIndex"></param>
        /// <param name="inExactRevisionNo"></param>
        /// <param name="inPattern"></param>
        /// <param name="inIoPattern"></param>
        /// <param name="inDeviceKeyword"></param>
        /// <returns></returns>
        IEnumerable<EcEsiCacheDb.DeviceRow> FilterDevices(UInt32 inVendorIndex, bool inExactRevisionNo, PhaseKind[] inPattern, PhaseKind[] inIoPattern, string inDeviceKeyword = null)
        {
            // Unlike the public queries, this method checks the cache without the assertion
            // helper, and FindDevices passes the null on.
            if (null == Cache)
            {
                return null;
            }

            // In the grouping below, the revision part of the key is the real revision only in
            // exact mode; otherwise it is the constant 1u, so all revisions collapse and the
            // highest one is kept. For example, revisions 1, 3 and 5 of vendor 2, product 16, with
            // one description give one row (revision 5) when not exact, and three rows when exact.
            // Description is part of the key, so the same product with two descriptions gives two
            // rows.
            IEnumerable<EcEsiCacheDb.DeviceRow> baseDevices;
            if (inExactRevisionNo)
            {
                // In exact mode every device row is considered, and the excluded set is ignored.
                baseDevices = Cache.Device.Cast<EcEsiCacheDb.DeviceRow>().Select(x => x);
            }
            else
            {
                // Excluded triples are dropped before grouping, so the highest revision kept is
                // the highest one that is not excluded.
                baseDevices = Cache.Device.Cast<EcEsiCacheDb.DeviceRow>().Where(IsNotExcluded);
            }

            //we'll select one device per vendor/product code combination, by
            //selecting the device with the highest revision number left over
            //after the group by operation
            return (from EcEsiCacheDb.VendorRow ven in Cache.Vendor
                    join EcEsiCacheDb.DeviceRow dev in baseDevices on ven.VendorId equals dev.VendorId
                    where IsMatch(inVendorIndex, dev.VendorId) &&
                          FitsNetAndIO(dev.Physics,
                                       dev.IsAggregatePhysicsNull() ? null : dev.AggregatePhysics, inPattern, inIoPattern) &&
                          isDeviceMatch(dev, inDeviceKeyword)
                    group dev by
                        new { dev.VendorId, dev.ProductCode, RevisionNo = inExactRevisionNo ? dev.RevisionNo : 1u, dev.Description } into grp
                    select grp.OrderByDescending(x => x.RevisionNo).FirstOrDefault()
                    );
        }

        /// <summary>
        /// Get all devices related to given criteria.
        /// </summary>
        /// <param name="inVendorIndex"></param>
        /// <param name="inExactRevisionNo"></param>
        /// <param name="inPattern"></param>
        /// <param name="inIoPattern"></param>
        /// <param name="inDeviceKeyword"></param>
        /// <returns></returns>
        public DeviceQuery[] FindDevices(UInt32 inVendorIndex, bool inExactRevisionNo, EcEniSlave.SlavePort.PortType[] inPattern,
                                       EcEniSlave.SlavePort.PortType[] inIoPattern, String inDeviceKeyword = null)
        {
            // Port types are converted to port kinds before filtering. A null pattern stays null
            // and matches every device.
            var devices = FilterDevices(inVendorIndex, inExactRevisionNo,
                                        inPattern != null ? inPattern.Select(x => EcEniSlave.SlavePort.ToPortTypeKind(x)).ToArray() : null,
                                        inIoPattern != null ? inIoPattern.Select(x => EcEniSlave.SlavePort.ToPortTypeKind(x)).ToArray() : null,
                                        inDeviceKeyword);

            // Null only when the cache is missing. The query returned by FilterDevices is deferred
            // and runs when it is enumerated below.
            if (devices == null)
            {
                return null;
            }

            // ToArray runs the deferred filter once and wraps each selected row in a DeviceQuery.
            return devices.Select(x => GetDevice(x)).ToArray();
            }
    }
}
