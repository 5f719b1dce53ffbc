using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using App.Engine;
using EcResources;
using Logger = EcResources.Logger;

namespace EcEniEngine
{
	/// <summary>
	///   Reads information from an EtherCAT slave information file (ESI)
	/// </summary>
	public class EcEsiManager
	{
		#region Public Members

		/// <summary>
		/// Sentinel meaning every vendor. A vendor that really has this id cannot be selected on
		/// its own where the value is treated as a wildcard.
		/// </summary>
		public const uint AllVendorsId = uint.MaxValue;
		public IEcDataIo IoManager => EcEniFile.GlobalIoManager;
        /// <summary>
        /// True once a cache is loaded, even if it holds no devices.
        /// </summary>
        public bool IsAnyDeviceAvailable { get { return CacheDb != null; } }

		#endregion

		#region

		private readonly EcEniEngineApp m_Engine;

        /// <summary>
        /// Fetched from the shared cache singleton on every access, so all managers see the same
        /// cache and each call sees the current one.
        /// </summary>
        internal EcEsiCacheDb CacheDb => EcEsiCache.GetInstance().GetCacheDb();
        internal HashSet<EcEsiCache.DeviceIdentity> HiddenDevices => EcEsiCache.GetInstance().GetHiddenDevices();

		/// <summary>
		/// Private; instances come from Create.
		/// </summary>
		private EcEsiManager(EcEniEngineApp engine)
		{
			if (Logger.InternalError.AssertArgument(engine != null, za.aoq.ll()))
				return;

			m_Engine = engine;

		}

		public static EcEsiManager Create(EcEniEngineApp eniEngine)
		{
			// When the assertion reports failure, no manager is created and null is returned.
			if (Logger.InternalError.AssertArgument(eniEngine != null, za.aoq.ll()))
				return null;

			return new EcEsiManager(eniEngine);
		}

		public bool LoadCache(string esiLanguageTag = "1033", bool tryOnly = false)
		{
			return EcEsiCache.GetInstance().LoadCache(m_Engine, esiLanguageTag, tryOnly);
		}

		public void BuildCache(
			string esiLanguageTag = "1033",
			EcEsiManagerEsiReferenceHandler esiReferenceHandler = null)
		{
			EcEsiCache.GetInstance().BuildCache(m_Engine, esiLanguageTag, esiReferenceHandler);
		}

		public bool? WasCacheChanged(string esiLanguageTag = "1033")
		{
			return EcEsiCache.GetInstance().WasCacheChanged(esiLanguageTag);
		}

		/// <summary>
		/// Collects the problems found per file while adding ESI files, without duplicates.
		/// </summary>
		public class AddEsiResult
		{
			public List<File> Files { get; set; }

			public class File
			{
				public string Name { get; set; }
				public List<Entry> Enties { get; set; }

				public File()
				{
					Enties = new List<Entry>();
				}
			}

			public enum EType
			{
				ENotFound,
				ERefNotFound,
				EInvalid,
				EDuplicateDevice,
				ERefInvalid
			}

			public class Entry
			{
				public EType Type { get; set; }

				public object[] ArgList { get; set; }
			}

			/// <summary>
			/// One file is created per given name, in the given order. A name listed twice gives
			/// two files, but Add only ever fills the first.
			/// </summary>
			public AddEsiResult(IEnumerable<string> files)
			{
				Files = new List<File>();

				foreach (string file in files)
				{
					Files.Add(new File { Name = file });
				}
			}


			public void Add(string fileName, EType type, object[] argList)
			{

				foreach (File file in Files)
				{
					if (!file.Name.Equals(fileName))
						continue;

					// An entry counts as a duplicate when its type matches and either both
					// argument lists are null, or both have the same length and equal ToString
					// values at every index. Duplicates are not added again.
					if (file.Enties.Any(entry => entry.Type == type && (entry.ArgList == null && argList == null ||
					                                                    (entry.ArgList != null && argList != null &&
					                                                     entry.ArgList.Length == argList.Length &&
					                                                     !entry.ArgList.Where((t, i) =>
							                                                     !t.ToString().Equals(argList[i].ToString()))
						                                                     .Any()))))
						return;

					file.Enties.Add(new Entry { Type = type, ArgList = argList });

					// Only the first file with the given name receives the entry. A name that is
					// not in the list is ignored.
					break;
				}
			}
		}

		/// <summary>
		///   parse the given file name as ESI file and create cache entry if necessary
		///   if one or more references in the Esi XML file are not found error will be notified
		/// </summary>
		/// <param name="esiName"> the full path name to the file</param>
		/// <param name="esiLanguageTag"> the prefered language tag of the parsed file</param>
		/// <param name="esiReferenceHandler"> a method that will be called for each ESI reference delcaration found</param>
		/// <param name="ignoreEsiSchema"> true to disable schema check</param>
		/// <param name="infoReferences"> if not null, each file found in msi will be put in this instance</param>
		/// <returns> an instance of the parsed file </returns>
		public EcEsiFile ParseEsiFile(string esiName, string esiLanguageTag = "1033",
			EcEsiManagerEsiReferenceHandler esiReferenceHandler = null, bool ignoreEsiSchema = false, EsiReferenceList infoReferences = null)
		{
			return EcEsiCache.GetInstance().ParseEsiFile(m_Engine, esiName, esiLanguageTag, esiReferenceHandler, ignoreEsiSchema, infoReferences);
		}

		internal EsiFileContent ReadEsiFile(Stream stream, string fileName, uint version, EsiReferenceList infoReferences)
		{
			return EcEsiCache.GetInstance().ReadEsiFile(m_Engine, stream, fileName, version, infoReferences);
		}


		/// <summary>
		///   parse the given stream as ESI file and create cache entry if necessary
		///   if one or more references in the Esi XML file are not found error will be notified
		/// </summary>
		/// <param name="esiName"> the name of the file to save in member</param>
		/// <param name="stream">the stream of the ESI file</param>
		/// <param name="esiLanguageTag">the prefered language tag of the parsed file</param>
		/// <param name="esiReferenceHandler"> a method that will be called for each ESI reference delcaration found</param>
		/// <param name="ignoreEsiSchema"> true to disable schema check</param>
		/// <param name="infoReferences"> if not null, each file found in msi will be put in this instance</param>
		/// <returns>an instance of the parsed file </returns>
		public EcEsiFile ParseEsiFile(Stream stream, string esiName, string esiLanguageTag = "1033",
			EcEsiManagerEsiReferenceHandler esiReferenceHandler = null, bool ignoreEsiSchema = false, EsiReferenceList infoReferences = null)
		{
			return EcEsiCache.GetInstance().ParseEsiFile(m_Engine, stream, esiName, esiLanguageTag, esiReferenceHandler, ignoreEsiSchema, infoReferences);
		}

		/// <summary>
		///   Get the slave type from a given vendor id, product code and revision no
		/// </summary>
		/// <param name="vendorId"> VendorId of the device </param>
		/// <param name="productCode"> ProductCode of the device </param>
		/// <param name="revisionNo"> RevisionNo of the device </param>
		/// <returns> the slave type name or null if not found </returns>
		public string GetSlaveType(uint vendorId, uint productCode, uint revisionNo)
		{

            EcEsiCacheDb.DeviceRow deviceRow = FindDeviceRow(vendorId, productCode, revisionNo);

            if (deviceRow == null)
            {
                return null;
            }

            return deviceRow.Name;
		}

        internal EcEsiCacheDb.DeviceRow FindDeviceRow(uint vendorId, uint productCode, uint revisionNo)
        {
            return EcEsiCache.GetInstance().FindDevice(vendorId, productCode, revisionNo);
        }

        internal EsiFileContent ReadEsiFile(String name, uint version)
        {
            return EcEsiCache.GetInstance().ReadEsiFile(m_Engine, name, version);
        }

		/// <summary>
		///   Find the name of ESI file by id
		/// </summary>
		/// <param name="fileId"> id of esi file</param>
		/// <returns> file name </returns>
		public string FindEsiFileNameByFileId(int fileId)
		{
			// Like the other cache lookups, this returns null when no cache is loaded.
			if (Logger.InternalError.Assert(CacheDb != null, za.aoq.lM()))
				return null;

			IEnumerable<string> nameList = from EcEsiCacheDb.FileRow file
				in CacheDb.File
			                               where file.FileId == fileId
			                               select file.FileName;

			return nameList.FirstOrDefault();
		}

		/// <summary>
		///   Get a vendor list from available cache
		/// </summary>
		/// <param name="vendorId"> if set it will only retrieve the vendor</param>
		/// <returns> list of vendors </returns>
		public Vendor[] GetAllVendors(uint? vendorId = null)
		{
			if (Logger.InternalError.Assert(CacheDb != null, za.aoq.lm()))
				return null;

			// A null vendorId returns every vendor. Results are ordered by vendor name.
			var vendors = (from EcEsiCacheDb.VendorRow vendRow
					in CacheDb.Vendor
				               where vendorId == null || vendRow.VendorId == vendorId.Value
				               orderby vendRow.VendorName
				               select vendRow).Select(CreateVendor);

			return vendors.ToArray();
		}

		/// <summary>
		///   Get all device groups for a specific vendor
		/// </summary>
		/// <param name="vendorId"> id of vendor </param>
		/// <returns> list of device groups </returns>
		public DeviceGroup[] GetDeviceGroupsOfVendor(uint vendorId)
		{
			if (Logger.InternalError.Assert(CacheDb != null, za.aoq.lN()))
				return null;

			var deviceGroups = from EcEsiCacheDb.GroupRow grp
				in CacheDb.Group
			                   where
				                   grp.VendorId == vendorId
			                   select CreateDeviceGroup(grp);

			return deviceGroups.ToArray();
		}

		/// <summary>
		///   Get the image from cache
		/// </summary>
		/// <param name="imageId"> id of image </param>
		/// <returns> byte array of image data </returns>
		public byte[] GetImageData(int imageId)
		{
			if (Logger.InternalError.Assert(CacheDb != null, za.aoq.ln()))
				return null;

			EcEsiCacheDb.ImageRow imageRow = CacheDb.Image.FirstOrDefault(img => img.ImageId == imageId);

			if (imageRow == null)
				return null;

			return imageRow.ImageData;
		}


		/// <summary>
		///   Get ESI file from cache by ID
		/// </summary>
		/// <param name="fileId">id of the device</param>
		/// <returns>ESI file or null if not found</returns>
		public EsiFile GetFileById(int fileId)
		{
			if (Logger.InternalError.Assert(CacheDb != null, za.aoq.lO()))
				return null;

			EcEsiCacheDb.FileRow fileRow = CacheDb.File.FirstOrDefault(x => x.FileId == fileId);

			if (fileRow == null)
				return null;

			return CreateEsiFile(fileRow);
		}

		/// <summary>
		///   Get a vendor from available cache by id
		/// </summary>
		/// <param name="vendorId"> id of the vendor </param>
		/// <returns> vendor informations or null if not found </returns>
		public Vendor GetVendorById(uint vendorId)
		{
			if (Logger.InternalError.Assert(CacheDb != null, za.aoq.lO()))
				return null;

			EcEsiCacheDb.VendorRow vendor = CacheDb.Vendor.FirstOrDefault(v => v.VendorId == vendorId);

			if (vendor == null)
				return null;

			return CreateVendor(vendor);
		}

		/// <summary>
		///   Get device group by vendor id and device group id
		/// </summary>
		/// <param name="vendorId"> vendor Id </param>
		/// <param name="groupId"> device group id </param>
		/// <returns> device group if found, else null </returns>
		public DeviceGroup GetDeviceGroupByVendorIdAndGroupId(uint vendorId, string groupId)
		{
			if (Logger.InternalError.Assert(CacheDb != null, za.aoq.lo()))
				return null;

			// Group ids are compared with string.Equals, which is ordinal and case-sensitive.
			EcEsiCacheDb.GroupRow group = CacheDb.Group.FirstOrDefault(x => x.VendorId == vendorId && x.GroupId.Equals(groupId));
			if (group == null)
				return null;

			return CreateDeviceGroup(group);
		}

		/// <summary>
		///   Get all slave types in available cache
		/// </summary>
		/// <returns> device(s) array </returns>
		public Device[] GetAllDevices()
		{
			if (Logger.InternalError.Assert(CacheDb != null, za.aoq.lP()))
				return null;

			// The join keeps only devices whose vendor has a vendor row.
			var devicesByRevisionNoDescending = CacheDb.Vendor.Cast<EcEsiCacheDb.VendorRow>().Join(CacheDb.Device.Cast<EcEsiCacheDb.DeviceRow>(),
                k => k.VendorId,
                l => l.VendorId,
                (k, l) => l);

            var deviceRows = devicesByRevisionNoDescending.ToList();

			return deviceRows.Select(CreateDevice).ToArray();
		}


		public Device[] GetDevicesByVendorId(uint vendorId)
		{
			return GetDevices(vendorId, null, null);
		}

		/// <summary>
		///   Get the available device list from a given vendor id
		/// </summary>
		/// <param name="vendorId"> VendorId of the device </param>
		/// <param name="productCode"> ProductCode of the device, if not set all product codes will be returned </param>
		/// <param name="revisionNo"> RevisionNo of the device, if not set all RevisionNos will be returned </param>
		/// <returns> Device(s) that fit the parameters </returns>
		public Device[] GetDevices(uint vendorId, uint? productCode, uint? revisionNo)
		{
			if (Logger.InternalError.Assert(CacheDb != null, za.aoq.lp()))
				return null;

			var deviceRowsVend = CacheDb.Vendor.Cast<EcEsiCacheDb.VendorRow>().Where(x => x.VendorId == vendorId);
			var deviceRowsDev = CacheDb.Device.Cast<EcEsiCacheDb.DeviceRow>();

			List<EcEsiCacheDb.DeviceRow> deviceRowsByRevision = deviceRowsVend.Join(deviceRowsDev,
                k => k.VendorId,
                l => l.VendorId,
                (k, l) => l)
                    .Where(x => (!productCode.HasValue || productCode.Value == x.ProductCode) && (!revisionNo.HasValue || revisionNo.Value == x.RevisionNo))
                    .ToList();

			return deviceRowsByRevision.Select(CreateDevice).ToArray();
		}

		/// <summary>
		///   Get ESI file list from available in cache
		/// </summary>
		/// <param name="vendorId"> filter for vendor</param>
		/// <returns> list of ESI files </returns>
		public EsiFile[] GetEsiFilesByVendorId(uint vendorId)
		{
			if (Logger.InternalError.Assert(CacheDb != null, za.aoq.lQ()))
				return null;

			// Devices are grouped by file name, so each file is listed once however many devices
			// it declares. Files declaring no device of the selected vendors are not listed.
			var device = from vend in CacheDb.Vendor.Cast<EcEsiCacheDb.VendorRow>()
			             join dev in CacheDb.Device.Cast<EcEsiCacheDb.DeviceRow>() on vend.VendorId equals dev.VendorId
			             join f in CacheDb.File.Cast<EcEsiCacheDb.FileRow>() on dev.FileId equals f.FileId
			             where vendorId == AllVendorsId || vend.VendorId == vendorId
			             group dev by new { f.FileName }
				into grp
				select grp.FirstOrDefault();

            System.Collections.Generic.IEnumerable<EcEsiCacheDb.DeviceRow> tmp2 = device.AsEnumerable();
			if (tmp2 == null)
				return null;

			var list = new List<EsiFile>();

			foreach (EcEsiCacheDb.DeviceRow row in tmp2)
			{
				if (row == null || row.FileRow == null)
					continue;

				list.Add(CreateEsiFile(row.FileRow));
			}
			return list.ToArray();
		}



		/// <summary>
		///   Get the available device list in a given esi file id
		/// </summary>
		/// <param name="esiFileId">esi File Id of the device</param>
		/// <returns> Device(s) that fit the parameters </returns>
		public Device[] GetDevicesByEsiFile(int esiFileId)
		{
			if (Logger.InternalError.Assert(CacheDb != null, za.aoq.lq()))
				return null;

			// Grouping by vendor, product code and revision number keeps one row per device
			// identity, even if the joins produce it more than once.
			var device = from vend in CacheDb.Vendor.Cast<EcEsiCacheDb.VendorRow>()
			             join dev in CacheDb.Device.Cast<EcEsiCacheDb.DeviceRow>() on vend.VendorId equals dev.VendorId
			             join file in CacheDb.File.Cast<EcEsiCacheDb.FileRow>() on dev.FileId equals file.FileId
			             where esiFileId == file.FileId
			             group dev by new { dev.VendorId, dev.ProductCode, dev.RevisionNo }
				into grp
				select grp.FirstOrDefault();

			var deviceRowsByRevision = device.ToList();

			return deviceRowsByRevision.Select(CreateDevice).ToArray();
		}


		/// <summary>
		///   Get all references which are refered to by the esi file with the given filename.
		/// </summary>
		/// <param name="file">filename </param>
		/// <param name="unUsedOnly">returns all references or unused references only</param>
		/// <returns>references or unused references, null if no cache loaded, empty array if file or references not found</returns>
		public IEnumerable<string> GetReferencesByFile(string file, bool unUsedOnly = false)
		{
			if (Logger.InternalError.Assert(CacheDb != null, za.aoq.lR()))
				return null;

			// A file that is not in the cache gives an empty array. A missing cache gives null.
			EcEsiCacheDb.FileRow fileRow = CacheDb.File.Cast<EcEsiCacheDb.FileRow>().Where(k => k.FileName.Equals(file)).FirstOrDefault();

			if (fileRow == null)
			{
				return new string[0];
			}

			// The query is deferred and runs only when the caller enumerates the result. Null
			// reference names are replaced, so no entry is null.
			IEnumerable<string> refTmp = from reference
				in CacheDb.Reference.Cast<EcEsiCacheDb.ReferenceRow>().Where(k => fileRow.FileId == k.FileId)
				                         select string.Copy(reference.ReferenceName ?? za.aoq.d());

			if (unUsedOnly)
			{
				var refArr = new List<string>();

				string[] arrtmp = refTmp.ToArray();

				foreach (string refName in arrtmp)
				{
					// A reference counts as unused when no other file holds a reference with the
					// same name, compared case-insensitively under the current culture.
					IEnumerable<string> tmp = from reference
							in CacheDb.Reference.Cast<EcEsiCacheDb.ReferenceRow>().Where(k => fileRow.FileId != k.FileId)
                                              where string.Equals(reference.ReferenceName, refName, StringComparison.CurrentCultureIgnoreCase)
                                              select string.Copy(reference.FileId + za.aoq.lt() + reference.ReferenceName);

					if (!tmp.Any())
						// not found in list means not used
						refArr.Add(refName);
				}

				return refArr;
			}
			else
				return refTmp;
		}

		/// <summary>
		///   Get all module references which are refered to by the esi file with the given filename.
		/// </summary>
		/// <param name="fileName">filename</param>
		/// <returns>references, null if file not found, empty array if no references found</returns>
		public string[] GetModuleReferencesOfDevice(string fileName)
		{
			EsiFileContent esiFile = ReadEsiFile(fileName, 0);

			if (esiFile == null)
				return null;

			List<EsiFileReference> moduleResult = esiFile.GetModuleReferences();

			return moduleResult.Select(x => x.ReferenceName).ToArray();
		}

		/// <summary>
		///   Get all object dictionary references which are refered to by the esi file with the given filename.
		/// </summary>
		/// <param name="fileName">filename</param>
		/// <returns>references, null if file not found, empty array if no references found</returns>
		public string[] GetObjectDictionaryReferencesOfDevice(string fileName)
		{
			EsiFileContent esiFile = ReadEsiFile(fileName, 0);

			if (esiFile == null)
				return null;

			List<EsiFileReference> objectDictionaryResult = esiFile.GetObjectDictionaryReferences();

			return objectDictionaryResult.Select(x => x.ReferenceName).ToArray();
		}

		/// <summary>
		///   Get all diagnostic file references which are refered to by the esi file with the given filename.
		/// </summary>
		/// <param name="fileName">filename</param>
		/// <returns>references, null if file not found, empty array if no references found</returns>
		public string[] GetDiagFileReferencesOfDevice(string fileName)
		{
			EsiFileContent esiFile = ReadEsiFile(fileName, 0);

			if (esiFile == null)
				return null;

			List<EsiFileReference> diagFileResult = esiFile.GetDiagFileReferences();

			return diagFileResult.Select(x => x.ReferenceName).ToArray();
		}

		/// <summary>
		///   Get device by vendor id, product code and revision no
		/// </summary>
		/// <param name="vendorId"> vendor Id </param>
		/// <param name="productCode"> product code </param>
		/// <param name="revisionNo"> revision no </param>
		/// <returns> device information or null if not found </returns>
		public Device GetDevice(uint vendorId, uint productCode, uint revisionNo)
		{
            EcEsiCacheDb.DeviceRow deviceRow = FindDeviceRow(vendorId, productCode, revisionNo);

            if (deviceRow == null)
            {
                return null;
            }

            return CreateDevice(deviceRow);
		}


        private Device CreateDevice(EcEsiCacheDb.DeviceRow k)
        {
            // FileId is read through the related file row, so every device row must have one. The
            // nullable columns are tested first because reading a DBNull column through a typed
            // accessor throws.
            var device = new Device(this)
            {
                Id = k.DeviceId,
                FileId = k.FileRow.FileId,
                Name = k.Name,
                Description = k.Description,
                VendorId = k.VendorId,
                ProductCode = k.ProductCode,
                RevisionNo = k.RevisionNo,
                ImageId = k.ImageId,
                Physics = k.Physics,
                AggregatePhysics = (k.IsAggregatePhysicsNull() ? null : k.AggregatePhysics),
                GroupId = k.GroupId,
                Url = (k.IsUrlNull() ? null : k.Url)
            };
            return device;
        }

        private Vendor CreateVendor(EcEsiCacheDb.VendorRow k)
        {
            var vendor = new Vendor(this)
            {
                Id = k.VendorId,
                Name = k.VendorName,
                ImageId = k.ImageId
            };

            return vendor;
        }

        private static EsiFile CreateEsiFile(EcEsiCacheDb.FileRow k)
        {
            var esiFile =  new EsiFile()
            {
                Id = k.FileId,
                Path = k.FileName,
                Version = k.FileVersion
            };

            // FileName is the part after the last platform directory separator. For example, on
            // Windows a path ending in "\esi\dev.xml" gives "dev.xml". A path without that
            // separator is kept whole.
            esiFile.FileName = esiFile.Path;
            if (esiFile.FileName.LastIndexOf(System.IO.Path.DirectorySeparatorChar) != -1)
                esiFile.FileName = esiFile.FileName.Substring(esiFile.FileName.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
            return esiFile;
        }

        private DeviceGroup CreateDeviceGroup(EcEsiCacheDb.GroupRow k)
        {
            var deviceGroup = new DeviceGroup(this)
            {
                Id = k.GroupId,
                Name = k.Description,
                ImageId = k.ImageId
            };

            return deviceGroup;
        }

        #endregion

        #region Static Helper Functions

        public static bool IsEsiFile(string file)
		{
			string msg;
			int line, pos;

			return IsEsiFile(file, out msg, out line, out pos);
		}

		public static bool IsEsiFile(string file, out string errmsg, out int line, out int pos)
		{
			errmsg = za.aoq.d();
			line = 0;
			pos = 0;

			try
			{
				// Any failure to open the file yields false, with errmsg, line and pos left at
				// their initial values. Failures while parsing are reported through the stream
				// check.
				using (var s = System.IO.File.OpenRead(file))
				{
					return IsEsiFile(s, out errmsg, out line, out pos);
				}
			}
			catch (Exception)
			{
			}

			return false;
		}

		public static bool IsEsiFileFromEsiSet(string file, bool fastCheck)
		{
			Stream stream = null;
			try
			{
				// The stream comes from the global IO manager and must be handed back through
				// ReleaseStream, which the finally block does on every path. A missing stream or
				// any exception yields false.
				stream = EcEniFile.GlobalIoManager.GetReadEsiStream(file);
				if (stream == null)
					return false;

				return fastCheck ? IsEsiFileFast(stream) : IsEsiFile(stream);
			}
			catch (Exception)
			{
			}
			finally
			{
				if (stream != null)
					EcEniFile.GlobalIoManager.ReleaseStream(stream);
			}

			return false;
		}

		private static bool IsEsiFileFast(Stream stream)
		{
			// The stream is rewound to the start, so it must be seekable.
			stream.Position = 0;

			using (var streamReader = new StreamReader(stream, Encoding.Default))
			{
				string line;
				// The first line holding one of the three markers decides: the first marker means
				// an ESI file, and the other two mean it is not one. A stream with none of them is
				// not an ESI file. Encoding.Default is the system ANSI code page.
				while ((line = streamReader.ReadLine()) != null)
				{
					if (line.IndexOf(za.aoq.lr()) != -1)
						return true;
					if (line.IndexOf(za.aoq.lS()) != -1)
						return false;
					if (line.IndexOf(za.aoq.ls()) != -1)
						return false;
				}
			}
			return false;
		}

		private static bool IsEsiFile(Stream stream)
		{
			string msg;
			int line, pos;

			return IsEsiFile(stream, out msg, out line, out pos);
		}

		private static bool IsEsiFile(Stream stream, out string errmsg, out int line, out int pos)
		{
			XmlReader reader = null;
			errmsg = za.aoq.d();
			line = 0;
			pos = 0;

			try
			{
				// Reads from the stream's current position. Unlike the fast check, this does not
				// rewind the stream.
				reader = XmlReader.Create(new StreamReader(stream));
				// Skips the declaration, comments and whitespace, so the document is loaded from
				// the root element.
				reader.MoveToContent();

				var document = new XPathDocument(reader);
				var navigator = document.CreateNavigator();
				var resultDevice = navigator.SelectSingleNode(za.aoq.lT());

				// True only when the XPath query finds a node.
				return resultDevice != null;
			}
			catch (Exception e)
			{
				errmsg = e.Message;
				var li = reader as IXmlLineInfo;
				// Line and position come from the reader at the point of failure. If the reader
				// was never created, they stay 0.
				if (li != null && li.HasLineInfo())
				{
					line = li.LineNumber;
					pos = li.LinePosition;
				}
				return false;
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}
		}

		#endregion

		/// <summary>
		///   Add esi reference to esi file
		/// </summary>
		/// <param name="esiName">esi file name</param>
		/// <param name="reference">esi reference to add</param>
		public bool AddEsiReference(string esiName, string reference)
		{
			try
			{
				// A failure is reported to the engine with the reference, the file name and the
				// message, and false is returned.
				return IoManager.AddEsiReference(esiName, reference);
			}
			catch (Exception ex)
			{
				m_Engine.Notify(EcEniEngineCode.EWrnAddingEsiReferenceFailed, reference, esiName, ex.Message);
			}

			return false;
		}

		#region private helpers

		private bool MatchesInFilter(PortPhysicsString deviceFilt, PhaseKind[] inFilter)
		{
            // A null input filter matches every device, as a null output filter does.
            return inFilter == null || inFilter.Any(deviceFilt.IsHead);
		}

		private bool MatchesOutFilter(PortPhysicsString deviceFilt, PhaseKind[] outFilter)
		{
			// Matches when at least one requested port gives an output match other than None.
			return outFilter == null || outFilter.Any(port => deviceFilt.PositionOf(port) != ResultKind.Result0);
		}

		private bool MatchesAggregatePhysics(string aggrPhysics, PhaseKind[] physicsArr)
		{
			// A null filter matches. Otherwise some character of the aggregate string must equal
			// the physics character of a requested port.
			return physicsArr == null || aggrPhysics.Any(aggr => physicsArr.Any(port => PortIndexConverter.GetKindCode(port) == aggr));
		}

		private bool MatchesFilters(string physics, string aggregatePhysics, PhaseKind[] inFilter, PhaseKind[] outFilter)
		{
			var deviceFilt = new PortPhysicsString();
			deviceFilt.SetFromString(physics);

			bool ok = MatchesInFilter(deviceFilt, inFilter);

			// A device with aggregate physics is checked against the output filter through those
			// characters, not through the output ports parsed from its physics.
			if (aggregatePhysics == null)
			{
				ok = ok && MatchesOutFilter(deviceFilt, outFilter);
			}
			else
			{
				if (aggregatePhysics.Length < 1)
					return false;

				// The first character of the aggregate physics is skipped and the rest is matched
				// against the output filter. Example: "ABC" is checked as "BC". An empty string
				// matches nothing.
				aggregatePhysics = aggregatePhysics.Substring(1);
				ok = ok && MatchesAggregatePhysics(aggregatePhysics, outFilter);
			}

			return ok;
		}

		private bool IsVendorMatch(uint id1, uint id2)
		{
			// AllVendorsId in the first argument acts as a wildcard.
			return (id1 == AllVendorsId) || (id2 == id1);
		}

		public bool Contains(string source, string toCheck, StringComparison comp)
		{
			// A missing text counts as a match, so a device with a null description matches every
			// search text.
			if (source == null || toCheck == null)
				return true;

			return source.IndexOf(toCheck, comp) >= 0;
		}

		private bool MatchesSearchCriterion(EcEsiCacheDb.DeviceRow dr, string searchCriterion)
		{
			// Null matches every device. An empty string does too, since IndexOf of an empty
			// string returns 0.
			if (searchCriterion == null)
				return true;

			return (Contains(dr.Description, searchCriterion, StringComparison.OrdinalIgnoreCase) ||
			        Contains(dr.Name, searchCriterion, StringComparison.OrdinalIgnoreCase));
		}

		private IEnumerable<EcEsiCacheDb.DeviceRow> GetDeviceRows(uint vendorId, bool showHiddenDevices, PhaseKind[] inFilter, PhaseKind[] outFilter,
			string searchCriterion = null)
		{
			if (CacheDb == null)
				return null;

		    // Without showHiddenDevices, devices whose vendor id, product code and revision number
		    // are in the hidden set are removed before grouping.
		    IEnumerable<EcEsiCacheDb.DeviceRow> deviceInterim = (showHiddenDevices
                ? CacheDb.Device.Cast<EcEsiCacheDb.DeviceRow>().Select(x => x)
                : CacheDb.Device.Cast<EcEsiCacheDb.DeviceRow>().Where(x => !HiddenDevices.Contains(new EcEsiCache.DeviceIdentity(x.VendorId, x.ProductCode, x.RevisionNo))));

			// Rows are grouped by vendor, product code, description and revision number. When
			// hidden devices are not shown, the revision key is the constant 1, so every revision
			// of the same product and description falls into one group. The join drops devices
			// whose vendor has no vendor row.
			var deviceRowsByRevision =
				from y
					in
					CacheDb.Vendor.Cast<EcEsiCacheDb.VendorRow>()
						.Join(deviceInterim, c => c.VendorId, c => c.VendorId,
							(vendorRow, deviceRow) => new
							{
								VendorRow = vendorRow,
								DeviceRow = deviceRow
							})
				where IsVendorMatch(vendorId, y.DeviceRow.VendorId) && MatchesFilters(y.DeviceRow.Physics,
					      (y.DeviceRow.IsAggregatePhysicsNull() ? null : y.DeviceRow.AggregatePhysics), inFilter, outFilter) &&
				      MatchesSearchCriterion(y.DeviceRow, searchCriterion)
				group y.DeviceRow by new { y.DeviceRow.VendorId, y.DeviceRow.ProductCode, RevisionNo = showHiddenDevices ? y.DeviceRow.RevisionNo : 1u,
				                           Description = y.DeviceRow.Description
				};

			// Each group yields its highest revision. Example: revisions 1, 2 and 3 of one product
			// with the same description give one device with revision 3 when hidden devices are
			// not shown, and three devices when they are.
			return deviceRowsByRevision.Select(x => x.OrderByDescending(d => d.RevisionNo).FirstOrDefault());
		}

		/// <summary>
		///   Get the available device list from a given vendor id
		/// </summary>
		/// <param name="vendorId"> VendorId of the device </param>
		/// <param name="inFilter"> Filter of devices by input port type</param>
		/// <param name="outFilter"> Filter of devices by output port type</param>
		/// <param name="showHiddenDevices">true if all needed should be returned and not only the latest revision no. </param>
		/// <param name="searchCriterion"> filter </param>
		/// <returns> device array </returns>
		public Device[] GetDevicesBySearchCriterion(uint vendorId, bool showHiddenDevices, EcEniSlave.SlavePort.PortType[] inFilter,
			EcEniSlave.SlavePort.PortType[] outFilter, string searchCriterion = null)
		{
			// Null port filters are passed on as null. The result is null when no cache is loaded.
			IEnumerable<EcEsiCacheDb.DeviceRow> deviceInterim = GetDeviceRows(vendorId, showHiddenDevices, inFilter != null ? inFilter.Select(EcEniSlave.SlavePort.ToPortTypeKind).ToArray() : null,
				outFilter != null ? outFilter.Select(EcEniSlave.SlavePort.ToPortTypeKind).ToArray() : null, searchCriterion);

			return deviceInterim != null ? deviceInterim.Select(CreateDevice).ToArray() : null;
		}

		#endregion

		#region MyRegion

		public class Vendor
		{
			private readonly EcEsiManager m_Parent;

			private byte[] m_ImageData;

			internal Vendor(EcEsiManager parent)
			{
				m_Parent = parent;
			}

			public uint Id { get; set; }

			public string Name { get; set; }

			public int ImageId { get; set; }

			/// <summary>
			/// The image is fetched on first access and kept. A null result is not kept, so the
			/// lookup is repeated on the next access.
			/// </summary>
			public byte[] ImageData => m_ImageData ?? (m_ImageData = m_Parent.GetImageData(ImageId));
		}

		public class EsiFile
		{
			public int Id { get; set; }
			public string Path { get; set; }
			public string FileName { get; set; }
			public int? Version { get; set; }
		}

		public class Device
		{
			private readonly EcEsiManager m_Parent;
            private EsiFile m_File;
			private Vendor m_Vendor;
			private byte[] m_ImageData;
			private DeviceGroup m_Group;

            internal Device(EcEsiManager parent)
			{
				m_Parent = parent;
			}

			public int Id { get; set; }
			public int FileId { get; set; }
			public string Name { get; set; }
			public string Description { get; set; }
			public uint VendorId { get; set; }
			public uint ProductCode { get; set; }
			public uint RevisionNo { get; set; }
			public int ImageId { get; set; }
			public string Physics { get; set; }
			public string AggregatePhysics { get; set; }
			public string GroupId { get; set; }
			public string Url { get; set; }
			/// <summary>
			/// Each related object is looked up on first access and kept. Null results are fetched
			/// again on the next access.
			/// </summary>
			public EsiFile File => m_File ?? (m_File = m_Parent.GetFileById(FileId));
			public Vendor Vendor => m_Vendor ?? (m_Vendor = m_Parent.GetVendorById(VendorId));

			public byte[] ImageData => m_ImageData ?? (m_ImageData = m_Parent.GetImageData(ImageId));

			public DeviceGroup Group => m_Group ?? (m_Group = m_Parent.GetDeviceGroupByVendorIdAndGroupId(VendorId, GroupId));
		}

		public class DeviceGroup
		{
			private readonly EcEsiManager m_Parent;
			private byte[] m_ImageData;

            internal DeviceGroup(EcEsiManager parent)
			{
				m_Parent = parent;
			}

			public string Id { get; set; }
			public string Name { get; set; }
			public int ImageId { get; set; }

			public byte[] ImageData => m_ImageData ?? (m_ImageData = m_Parent.GetImageData(ImageId));
		}

		/// <summary>
		/// Discards every notification, for parsing when no reports are needed.
		/// </summary>
		internal class EmptyEsiReferenceHandler : EcEsiManagerEsiReferenceHandler
		{
			public override void OnEsiReferenceFound(string esiFile, string reference)
			{
			}

			public override void OnInvalidEsiFound(string esiFile, int line, int pos, string message)
			{
			}

			public override void OnDuplicateDeviceFound(string esiFile, string otherEsiFile, uint vendorId, uint productCode, uint revisionNo,
				string name, string otherName)
			{
			}

			public override void OnInvalidDeviceFound(string esiFile, uint vendorId, uint productCode, uint revisionNo, string name, string message)
			{
			}

			public override void OnInvalidEsiReferenceFound(string esiFile, string reference, int line, int pos, string message)
			{
			}
		}

		#endregion
	}
}
