/*
 * Holds an in-memory set of tables describing devices, vendors, groups, images, files, references,
 * sub-devices, hidden types and key/value settings, and saves or loads them as one XML document
 * through XmlSerializer. Callers build rows with the New*Row methods, some of which stamp the next
 * id from a per-table counter, and then append them with the Add*Row methods. The counters are
 * public properties, so they are written and read with the tables. ReadXml replaces every list and
 * counter from a freshly deserialized instance and then points each DeviceRow back at this
 * instance, which its lookup properties need. All lookups are linear scans that return the first
 * match in list order, or null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace EcEniEngine
{
    /// <summary>
    /// Each nested row class is one table record; because the list properties carry XmlElement,
    /// every row is written as a repeated sibling element directly under the root, with no wrapper
    /// element per table.
    /// </summary>
    [XmlRoot("DevicesDataSet")]
    public class EcEsiCacheDb
    {
        public class GeneralRow
        {
            [XmlElement("Key")]
            public string Key { get; set; }
            [XmlElement("Value")]
            public string Value { get; set; }
        }

        public class VendorRow
        {
            [XmlElement("VendorID")]
            public uint VendorId { get; set; }
            [XmlElement("VendorName")]
            public string VendorName { get; set; }
            [XmlElement("ImageID")]
            public int ImageId { get; set; }
        }

        public class GroupRow
        {
            [XmlElement("GroupID")]
            public string GroupId { get; set; }
            [XmlElement("VendorID")]
            public uint VendorId { get; set; }
            [XmlElement("ImageID")]
            public int ImageId { get; set; }
            [XmlElement("Description")]
            public string Description { get; set; }
        }

        public class ImageRow
        {
            [XmlElement("ImageID")]
            public int ImageId { get; set; }
            /// <summary>
            /// XmlSerializer writes a byte array as base64 text.
            /// </summary>
            [XmlElement("ImageData")]
            public byte[] ImageData { get; set; }
        }

        public class FileRow
        {
            [XmlElement("FileID")]
            public int FileId { get; set; }
            [XmlElement("FileName")]
            public string FileName { get; set; }
            /// <summary>
            /// Nullable, so a file row can exist without a version.
            /// </summary>
            [XmlElement("FileVersion")]
            public int? FileVersion { get; set; }
        }

        public class ReferenceRow
        {
            [XmlElement("ReferenceID")]
            public int ReferenceId { get; set; }
            [XmlElement("FileID")]
            public int FileId { get; set; }
            [XmlElement("ReferenceName")]
            public string ReferenceName { get; set; }
        }

        public class HideTypeRow
        {
            [XmlElement("DeviceID")]
            public int DeviceId { get; set; }
            [XmlElement("ProductCode")]
            public uint ProductCode { get; set; }
            [XmlElement("RevisionNo")]
            public uint RevisionNo { get; set; }
        }

        public class SubDeviceRow
        {
            [XmlElement("DeviceID")]
            public int DeviceId { get; set; }
            [XmlElement("PreviousDevice")]
            public uint? PreviousDevice { get; set; }
            [XmlElement("PreviousPortNo")]
            public uint? PreviousPortNo { get; set; }
            [XmlElement("ProductCode")]
            public uint? ProductCode { get; set; }
            [XmlElement("RevisionNo")]
            public uint RevisionNo { get; set; }

            /// <summary>
            /// The Is*Null helpers report whether an optional column is absent, i.e. the nullable
            /// property holds no value.
            /// </summary>
            public bool IsProductCodeNull()
            {
                return (ProductCode == null);
            }

            public bool IsPreviousDeviceNull()
            {
                return (PreviousDevice == null);
            }

            public bool IsPreviousPortNoNull()
            {
                return (PreviousPortNo == null);
            }
        }

        public class DeviceRow
        {
            /// <summary>
            /// Back-reference used by the lookup members below; it is a private field, so
            /// XmlSerializer neither writes nor restores it.
            /// </summary>
            EcEsiCacheDb mEsiCacheDb = null;

            /// <summary>
            /// Used by XmlSerializer, which needs a parameterless constructor; rows made this way
            /// stay detached until SetEcEsiCacheDb is called, and reading VendorRow, GroupRow,
            /// FileRow or GetImageData before that dereferences a null owner.
            /// </summary>
            public DeviceRow()
            {
                mEsiCacheDb = null;
            }
            
            public DeviceRow(EcEsiCacheDb esiCacheDb)
            {
                mEsiCacheDb = esiCacheDb;
            }

            public void SetEcEsiCacheDb(EcEsiCacheDb esiCacheDb)
            {
                mEsiCacheDb = esiCacheDb;
            }

            [XmlElement("DeviceID")]
            public int DeviceId { get; set; }
            [XmlElement("VendorID")]
            public uint VendorId { get; set; }
            [XmlElement("ProductCode")]
            public uint ProductCode { get; set; }
            [XmlElement("RevisionNo")]
            public uint RevisionNo { get; set; }
            [XmlElement("Name")]
            public string Name { get; set; }
            [XmlElement("FileID")]
            public int FileId { get; set; }
            [XmlElement("DeviceIdx")]
            public uint DeviceIdx { get; set; }
            [XmlElement("Description")]
            public string Description { get; set; }
            [XmlElement("ImageID")]
            public int ImageId { get; set; }
            [XmlElement("Physics")]
            public string Physics { get; set; }
            [XmlElement("AggregatePhysics")]
            public string AggregatePhysics { get; set; }
            [XmlElement("GroupID")]
            public string GroupId { get; set; }
            [XmlElement("Url")]
            public string Url { get; set; }

            /// <summary>
            /// Resolves the vendor by scanning the owner's Vendor list for the first row with the
            /// same VendorId; null when none matches.
            /// </summary>
            public EcEsiCacheDb.VendorRow VendorRow
            {
                get
                {
                    return mEsiCacheDb.Vendor.FirstOrDefault(row => (row.VendorId == VendorId));
                }
            }

            public EcEsiCacheDb.GroupRow GroupRow
            {
                get
                {
                    // Both keys must match, so the same group id under two vendors gives two
                    // distinct group rows; string Equals here is an ordinal comparison.
                    return mEsiCacheDb.Group.FirstOrDefault(row => (row.GroupId.Equals(GroupId) && (row.VendorId == VendorId)));
                }
            }

            public EcEsiCacheDb.FileRow FileRow
            {
                get
                {
                    return mEsiCacheDb.File.FirstOrDefault(row => (row.FileId == FileId));
                }
            }

            public byte[] GetImageData(int imageId)
            {
                // Delegates to the owner, so ids of 0 or below and unknown ids both give null.
                return mEsiCacheDb.GetImageData(imageId);
            }

            public bool IsUrlNull()
            {
                return (Url == null);
            }

            public bool IsAggregatePhysicsNull()
            {
                return (AggregatePhysics == null);
            }
        }

        /// <summary>
        /// One list per table; these are the backing stores of the serialized list properties
        /// below.
        /// </summary>
        List<DeviceRow> mDevices;
        List<VendorRow> mVendors;
        List<GroupRow> mGroups;
        List<ImageRow> mImages;
        List<ReferenceRow> mReferences;
        List<FileRow> mFiles;
        List<GeneralRow> mGenerals;
        List<SubDeviceRow> mSubDevices;
        List<HideTypeRow> mHideTypes;
        /// <summary>
        /// Each counter holds the last id issued for its table, not the next one.
        /// </summary>
        int mUniqueDeviceId;
        int mUniqueFileId;
        int mUniqueReferenceId;
        int mUniqueImageId;

        [XmlElement("Device")]
        public List<DeviceRow> Device
        {
            get { return mDevices; }
            set { mDevices = value; }
        }

        [XmlElement("Vendor")]
        public List<VendorRow> Vendor
        {
            get { return mVendors; }
            set { mVendors = value; }
        }

        [XmlElement("Group")]
        public List<GroupRow> Group
        {
            get { return mGroups; }
            set { mGroups = value; }
        }

        [XmlElement("Image")]
        public List<ImageRow> Image
        {
            get { return mImages; }
            set { mImages = value; }
        }

        [XmlElement("Reference")]
        public List<ReferenceRow> Reference
        {
            get { return mReferences; }
            set { mReferences = value; }
        }

        [XmlElement("File")]
        public List<FileRow> File
        {
            get { return mFiles; }
            set { mFiles = value; }
        }

        [XmlElement("General")]
        public List<GeneralRow> General
        {
            get { return mGenerals; }
            set { mGenerals = value; }
        }

        [XmlElement("SubDevice")]
        public List<SubDeviceRow> SubDevice
        {
            get { return mSubDevices; }
            set { mSubDevices = value; }
        }

        [XmlElement("HideType")]
        public List<HideTypeRow> HideType
        {
            get { return mHideTypes; }
            set { mHideTypes = value; }
        }

        public int UniqueDeviceId
        {
            get { return mUniqueDeviceId; }
            set { mUniqueDeviceId = value; }
        }

        public int UniqueFileId
        {
            get { return mUniqueFileId; }
            set { mUniqueFileId = value; }
        }

        public int UniqueReferenceId
        {
            get { return mUniqueReferenceId; }
            set { mUniqueReferenceId = value; }
        }

        public int UniqueImageId
        {
            get { return mUniqueImageId; }
            set { mUniqueImageId = value; }
        }

        /// <summary>
        /// Pre-increment: on a fresh instance the counter is 0, so the first id returned is 1 and 0
        /// is never issued, which lets 0 act as the "no image" value in AddImageRow and
        /// GetImageData.
        /// </summary>
        private int NextDeviceId()
        {
            return ++UniqueDeviceId;
        }

        private int NextFileId()
        {
            return ++UniqueFileId;
        }

        private int NextReferenceId()
        {
            return ++UniqueReferenceId;
        }

        private int NextImageId()
        {
            return ++UniqueImageId;
        }

        /// <summary>
        /// Every list starts empty rather than null, so Add and Find calls work before any ReadXml.
        /// </summary>
        public EcEsiCacheDb()
        {
            Device = new List<DeviceRow>();
            SubDevice = new List<SubDeviceRow>();
            Reference = new List<ReferenceRow>();
            File = new List<FileRow>();
            Vendor = new List<VendorRow>();
            Group = new List<GroupRow>();
            Image = new List<ImageRow>();
            General = new List<GeneralRow>();
            HideType = new List<HideTypeRow>();
        }

        public void ReadXml(Stream stream)
        {
            // FromTypes returns one serializer per type passed; with a single type, index 0 is the
            // serializer for this class.
            var xmlSerializer = XmlSerializer.FromTypes(new Type[]{typeof(EcEsiCacheDb)})[0];
            EcEsiCacheDb esiCacheDb = xmlSerializer.Deserialize(stream) as EcEsiCacheDb;
            // A null result leaves this instance untouched.
            if (esiCacheDb == null) return;

            Device = esiCacheDb.Device;
            SubDevice = esiCacheDb.SubDevice;
            Reference = esiCacheDb.Reference;
            File = esiCacheDb.File;
            Image = esiCacheDb.Image;
            Vendor = esiCacheDb.Vendor;
            Group = esiCacheDb.Group;
            General = esiCacheDb.General;
            HideType = esiCacheDb.HideType;
            // Copying the counters keeps later New*Row ids continuing after the loaded values,
            // e.g. a stored UniqueDeviceId of 7 makes the next NewDeviceRow id 8, so loaded and
            // new rows do not share ids.
            UniqueDeviceId = esiCacheDb.UniqueDeviceId;
            UniqueFileId = esiCacheDb.UniqueFileId;
            UniqueReferenceId = esiCacheDb.UniqueReferenceId;
            UniqueImageId = esiCacheDb.UniqueImageId;

            // Deserialized rows were built with the parameterless constructor and have no owner;
            // attaching them here makes their lookups search this instance's lists, which now hold
            // the loaded rows.
            foreach (EcEsiCacheDb.DeviceRow deviceRow in Device)
            {
                deviceRow.SetEcEsiCacheDb(this);
            }
        }

        public void WriteXml(Stream stream)
        {
            var xmlSerializer = XmlSerializer.FromTypes(new Type[] { typeof(EcEsiCacheDb) })[0];
            // Writes all nine tables and the four counters; the DeviceRow back-references are
            // private and so are left out.
            xmlSerializer.Serialize(stream, this);
        }

        public EcEsiCacheDb.DeviceRow FindByDeviceId(int device)
        {
            return Device.FirstOrDefault(row => (row.DeviceId == device));
        }

        public EcEsiCacheDb.VendorRow FindByVendorId(uint vendor)
        {
            return Vendor.FirstOrDefault(row => (row.VendorId == vendor));
        }

        public EcEsiCacheDb.GroupRow FindByGroupIdVendorId(string groupId, uint vendorId)
        {
            // Same two-key match as DeviceRow.GroupRow; the first match in list order wins.
            return Group.FirstOrDefault(row => (row.GroupId.Equals(groupId) && (row.VendorId == vendorId)));
        }

        public EcEsiCacheDb.DeviceRow FindByVendorIdProductCodeRevisionNo(uint vendorId, uint productCode, uint revisionNo)
        {
            // Exact match on all three values; if several devices share them, the earliest added
            // row is returned.
            return Device.FirstOrDefault(row => ((row.VendorId == vendorId) && (row.ProductCode == productCode) && (row.RevisionNo == revisionNo)));
        }

        /// <summary>
        /// The Add*Row methods do not reject duplicates, so callers can use these checks first;
        /// otherwise lookups only ever see the first of the duplicates.
        /// </summary>
        public bool ContainsVendor(uint vendor)
        {
            return (FindByVendorId(vendor) != null);
        }

        public bool ContainsGroup(string groupId, uint vendorId)
        {
            return (FindByGroupIdVendorId(groupId, vendorId) != null);
        }

        /// <summary>
        /// Keys are not checked for uniqueness; repeated keys give several General rows.
        /// </summary>
        public void AddGeneralRow(string key, string value)
        {
            General.Add(new GeneralRow()
            {
                Key = key,
                Value= value
            });
        }

        /// <summary>
        /// Unlike NewDeviceRow and NewFileRow, this issues no id; the caller fills in GroupId and
        /// VendorId before AddGroupRow.
        /// </summary>
        public EcEsiCacheDb.GroupRow NewGroupRow()
        {
            return new GroupRow();
        }

        public void AddGroupRow(EcEsiCacheDb.GroupRow row)
        {
            Group.Add(row);
        }

        /// <summary>
        /// Deduplicates by content: if a stored image has the same bytes, its id is reused, so
        /// adding identical data twice returns the same id and stores one row. Null data yields 0,
        /// the id GetImageData treats as no image.
        /// </summary>
        public int AddImageRow(byte[] data)
        {
            if (data == null) return 0;

            // SequenceEqual compares byte by byte, so this scan costs time proportional to the
            // number and size of stored images.
            EcEsiCacheDb.ImageRow imageRow = Image.FirstOrDefault(row => row.ImageData.SequenceEqual(data));
            if (imageRow != null) return imageRow.ImageId;
            
            var imageId = NextImageId();
            // The row keeps the caller's array, so changing it afterwards changes the stored
            // image.
            Image.Add(new ImageRow() { ImageId = imageId, ImageData = data });
            return imageId;
        }

        public byte[] GetImageData(int imageId)
        {
            // Ids of 0 or below never come from NextImageId, so they are answered with null
            // without scanning.
            if (imageId <= 0) return null;

            EcEsiCacheDb.ImageRow imageRow = Image.FirstOrDefault(row => (row.ImageId == imageId));
            if (imageRow != null) return imageRow.ImageData;
            
            return null;
        }

        /// <summary>
        /// The row gets its id and owner here but is not stored until AddDeviceRow; a row that is
        /// never added still uses up its id, leaving a gap.
        /// </summary>
        public EcEsiCacheDb.DeviceRow NewDeviceRow()
        {
            var row = new EcEsiCacheDb.DeviceRow(this);
            row.DeviceId = NextDeviceId();
            return row;
        }

        public void AddDeviceRow(EcEsiCacheDb.DeviceRow row)
        {
            Device.Add(row);
        }

        /// <summary>
        /// No id is assigned; the caller sets VendorId, which lookups use as the key.
        /// </summary>
        public EcEsiCacheDb.VendorRow NewVendorRow()
        {
            var row = new EcEsiCacheDb.VendorRow();
            return row;
        }

        public void AddVendorRow(EcEsiCacheDb.VendorRow row)
        {
            Vendor.Add(row);
        }

        /// <summary>
        /// Like NewDeviceRow, this stamps the next FileId, and the row must still be passed to
        /// AddFileRow to be stored.
        /// </summary>
        public EcEsiCacheDb.FileRow NewFileRow()
        {
            var row = new EcEsiCacheDb.FileRow();
            row.FileId = NextFileId();
            return row;
        }

        public void AddFileRow(EcEsiCacheDb.FileRow row)
        {
            File.Add(row);
        }

        /// <summary>
        /// Creates and stores the row in one step with the next reference id; fileId is stored as
        /// given and not checked against the File table.
        /// </summary>
        public void AddReferenceRow(int fileId, string referenceName)
        {
            var row = new ReferenceRow();
            row.ReferenceId = NextReferenceId();
            row.FileId = fileId;
            row.ReferenceName = referenceName;
            Reference.Add(row);
        }

        /// <summary>
        /// HideType and SubDevice rows get no generated id; the caller sets DeviceId and the other
        /// columns before adding.
        /// </summary>
        public EcEsiCacheDb.HideTypeRow NewHideTypeRow()
        {
            return new HideTypeRow();
        }

        public void AddHideTypeRow(EcEsiCacheDb.HideTypeRow row)
        {
            HideType.Add(row);
        }

        public EcEsiCacheDb.SubDeviceRow NewSubDeviceRow()
        {
            return new SubDeviceRow();
        }

        public void AddSubDeviceRow(EcEsiCacheDb.SubDeviceRow row)
        {
            // Appended as given, with no duplicate or reference check.
            SubDevice.Add(row);
        }
    }
}
