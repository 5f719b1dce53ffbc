/*
 * Builds and serves an in-memory database of device description files, checking their XML against
 * schema sets compiled from a data IO source and from two embedded folders. LoadCache either reads
 * a saved cache image from the configured file path or calls RebuildCache, which hashes the
 * current file set, runs AddToCache over each file to add file, reference, vendor, group, device,
 * sub-device and hide-type rows, and then writes the database to a byte buffer and, when a path is
 * set, to disk. Separately, GetEsiFile and ParseEsiStream stream one file, pick out a single
 * device by index and pull in its linked config, module and dictionary files, memoizing each
 * parsed document in ParseCaches until the next rebuild. ParseSoemWapper and ParseEsiStream try
 * the schema sets of one kind in order and move on to the next set only after an
 * XmlSchemaValidationException from a set that is not the last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using App.Diagnostics;
using App.Engine.Codec;
using EcEniEngine;
using EcResources;
using Topology;
using Messages = Localization.Messages;

namespace App.Engine
{
    /// <summary>
    /// Singleton: the constructor is private, so GetInstance is the only way to get an instance,
    /// and it also loads the schema groups before anything can parse.
    /// </summary>
    internal class EsiCache
    {
        /// <summary>
        /// Equals uint.MaxValue (4294967295).
        /// </summary>
        public const uint UnknownId = 0xFFFFFFFF;
        public const string UnknownGroupName = "[Unknown Group]";
        public const string EsiVersion = "9";
        /// <summary>
        /// Resource names of the schema files; the loaders below take the names they load from
        /// Messages instead.
        /// </summary>
        private const String EcEsiBaseSchemaResName = "EtherCATBase.xsd";
        private const String EcEsiInfoSchemaResName = "EtherCATInfo.xsd";
        private const String EcEsiModuleSchemaResName = "EtherCATModule.xsd";
        private const String EcEsiDictSchemaResName = "EtherCATDict.xsd";
        private const String EcEsiConfigSchemaResName = "EtherCATConfig.xsd";
        private const String EcEsiInputSchemaResName = "EtherCATInput.xsd";
        private const String EcEsiDiagSchemaResName = "EtherCATDiag.xsd";

        /// <summary>
        /// Created lazily by GetInstance and kept for the process lifetime.
        /// </summary>
        private static EsiCache _sInstance;
        /// <summary>
        /// The order matters: groups are appended in this order, so the old folder's sets are tried
        /// before the new folder's when a file is checked.
        /// </summary>
        private readonly String[] _mSchemaDirs = {Messages.OldEsiFilesFolderName(), Messages.NewEsiFilesFolderName()};
        /// <summary>
        /// One group per schema source: the data IO group comes first when the data IO reports a
        /// schema path, followed by one group for each folder in _mSchemaDirs.
        /// </summary>
        private readonly List<SchemaSetGroup> _mCachedSchemaSets;
        /// <summary>
        /// Memoized parse results keyed by symbol or path; they live until RebuildCache calls
        /// ClearAll.
        /// </summary>
        private readonly ParseCaches _mCachedStreams = new ParseCaches();
        /// <summary>
        /// Collects the errors from each schema set attempt, so the error from the first set can be
        /// reported after all sets fail. ParseSoemWapper and ParseEsiStream share it and each
        /// clears it on entry.
        /// </summary>
        private readonly ErrorLog _mValidationEventHandlerCollector = new ErrorLog();
        /// <summary>
        /// Raw bytes of the cache image, filled from disk once by OpenEsiCache or replaced by
        /// RebuildCache.
        /// </summary>
        private byte[] _mEsiCacheBuffer;
        private EcEsiCacheDb _mEsiCacheDb;
        /// <summary>
        /// Keys of the hidden device types; stays null until FillHiddenDevice runs at the end of
        /// LoadCache.
        /// </summary>
        private HashSet<DeviceKey> _mHiddenDevice;
        /// <summary>
        /// Static, so it is shared by every caller; null or empty turns off both reading and
        /// writing the cache file.
        /// </summary>
        private static String _sCacheFilePath;

        /// <summary>
        /// Lazy creation without locking; LoadSchemaGroups runs exactly once, right after
        /// construction, before the instance is handed out.
        /// </summary>
        public static EsiCache GetInstance()
        {
            if (_sInstance == null)
            {
                _sInstance = new EsiCache();
                _sInstance.LoadSchemaGroups();
            }

            return _sInstance;
        }

        /// <summary>
        /// Asks CoreSession on every call, so a data IO swapped in the session is picked up by the
        /// next file operation.
        /// </summary>
        public IEcDataIo GetDataIo()
        {
            return CoreSession.GetDataIo();
        }

        public EcEsiCacheDb GetCacheDb()
        {
            return _mEsiCacheDb;
        }

        private void SetCacheDb(EcEsiCacheDb value)
        {
            _mEsiCacheDb = value;
        }

        /// <summary>
        /// Returns the hidden device set filled by FillHiddenDevice, or null before the first
        /// LoadCache.
        /// </summary>
        public HashSet<DeviceKey> GetDeviceKeys()
        {
            return _mHiddenDevice;
        }

        private void SetDeviceKeys(HashSet<DeviceKey> value)
        {
            _mHiddenDevice = value;
        }

        public static String GetCacheFilePath()
        {
            return _sCacheFilePath;
        }

        public static void SetCacheFilePath(String value)
        {
            _sCacheFilePath = value;
        }

        private EsiCache()
        {
            _mCachedSchemaSets = new List<SchemaSetGroup>();
        }

        /// <summary>
        /// Reads the cache file only while no buffer exists, so later changes to the file on disk
        /// are not seen until the buffer is replaced. Each call wraps the same bytes in a new
        /// MemoryStream positioned at 0, so callers read independently. It returns null when there
        /// is no buffer and no readable cache file.
        /// </summary>
        private Stream OpenEsiCache()
        {
            if (_mEsiCacheBuffer == null &&
                !string.IsNullOrEmpty(GetCacheFilePath()) &&
                File.Exists(GetCacheFilePath()))
            {
                _mEsiCacheBuffer = File.ReadAllBytes(GetCacheFilePath());
            }

            return _mEsiCacheBuffer == null ? null : new MemoryStream(_mEsiCacheBuffer);
        }

        /// <summary>
        /// Walks the groups in list order and takes the set of the requested kind from each group
        /// that has one. For example, with both folder groups loaded and a data IO group present,
        /// Info returns two sets (old folder, then new folder), because the data IO group has no
        /// Info set.
        /// </summary>
        internal XmlSchemaSet[] GetSchemaSets(SchemaKind type)
        {
            var schemaList = new List<XmlSchemaSet>();
            foreach (var ssc in _mCachedSchemaSets)
            {
                if (type == SchemaKind.Info && ssc.GetInfoSet() != null)
                {
                    schemaList.Add(ssc.GetInfoSet());
                }
                else if(type == SchemaKind.Module && ssc.GetModuleSet() != null)
                {
                    schemaList.Add(ssc.GetModuleSet());
                }
                else if (type == SchemaKind.Dict && ssc.GetDictSet() != null)
                {
                    schemaList.Add(ssc.GetDictSet());
                }
                else if (type == SchemaKind.Config && ssc.GetConfigSet() != null)
                {
                    schemaList.Add(ssc.GetConfigSet());
                }
                else if (type == SchemaKind.Base && ssc.GetBaseSet() != null)
                {
                    schemaList.Add(ssc.GetBaseSet());
                }
            }
            return schemaList.ToArray();
        }

        /// <summary>
        /// Builds one compiled set from several schema streams. A null folderName reads through the
        /// data IO; otherwise it reads from embedded resources under that folder. If any single
        /// stream is missing or fails, the whole set is discarded and null is returned.
        /// </summary>
        private XmlSchemaSet LoadXmlSchemaSet(String[] names, String folderName = null)
        {
            // With a null resolver, includes and imports are not fetched from outside, so each
            // names array passed in lists the dependent schemas together with the main one.
            var schemaSet = new XmlSchemaSet {XmlResolver = null};
            foreach (var name in names)
            {
                Stream stream = null;
                // Stays empty on the data IO branch, so the log message there carries no resource
                // path.
                var errorMsgSchemaFilePath = Messages.Empty();
                try
                {
                    if (folderName == null)
                    {
                        stream = GetDataIo().GetReadSchemaStream(name);
                        if (stream == null)
                        {                        
                            // Throwing turns a missing stream into the catch path, so it is logged
                            // and null returned like any other load error.
                            throw new FileNotFoundException(Messages.StreamIsNull() + name + Messages.TextWithDotAndSpace());
                        }
                        schemaSet.Add(null, XmlReader.Create(new StreamReader(stream)));
                    }
                    else // Relative File
                    {
                        // The message path is updated before each lookup, so a logged failure
                        // names the last resource location tried.
                        errorMsgSchemaFilePath = Messages.SchemaFileInEmbeddedResourceV1() + folderName + Messages.Slash() + name;
                        stream = EcResourcesHelper.GetEmbeddedResourceStream(Messages.EmbeddingSchemaFolderId() + folderName, name);
                        if (stream == null)
                        {
                            errorMsgSchemaFilePath = Messages.SchemaFileInEmbeddedResourceV2() + folderName + Messages.Slash() + name;
                            // Falls back to a second resource-name prefix when the first lookup
                            // finds nothing.
                            stream = EcResourcesHelper.GetEmbeddedResourceStream(Messages.EmbeddingSchemaFolderIdWithManifestDoublePrefix() + folderName, name);
                        }
                        if (stream == null)
                        {
                            throw new FileNotFoundException(Messages.StreamInFolderNotFound() + folderName + Messages.Slash() + name + Messages.TextWithDotAndSpace());
                        }
                        schemaSet.Add(null, XmlReader.Create(new StreamReader(stream)));
                    }
                }
                catch (Exception ex)
                {
                    EcResources.Logger.LogManager.GlobalLogger.LogException(Messages.LoadingSchemaException() + errorMsgSchemaFilePath + Messages.ExceptionSuffix(), ex);
                    // Returning from inside the loop drops any schemas already added; the finally
                    // block below still releases the current stream.
                    return null;
                }
                finally
                {
                    if (stream != null)
                    {
                        GetDataIo().ReleaseStream(stream);
                    }
                }
            }

            try
            {
                // Compile resolves cross-references between the added schemas; a failure here
                // returns null without logging.
                schemaSet.Compile();
            }
            catch (Exception)
            {
                return null;
            }
            return schemaSet;
        }

        /// <summary>
        /// The data IO group gets only Base, Module and Config sets, so Info and Dict lookups are
        /// served by the folder groups alone. Groups are appended even when some of their sets came
        /// back null, and GetSchemaSets skips those nulls.
        /// </summary>
        public void LoadSchemaGroups()
        {
            if (GetDataIo().GetSchemaPath() != null)
            {
                var csContainer = new SchemaSetGroup();
                csContainer.SetBaseSet(LoadXmlSchemaSet(new[] { Messages.SchemaSubFolderName(), Messages.BaseResGroupOne(), Messages.BaseResGroupThree() }));
                csContainer.SetModuleSet(LoadXmlSchemaSet(new[] { Messages.SchemaSubFolderName(), Messages.BaseResGroupFour() }));
                csContainer.SetConfigSet(LoadXmlSchemaSet(new[] { Messages.SchemaSubFolderName(), Messages.BaseResGroupFive() }));

                _mCachedSchemaSets.Add(csContainer);
            }

            foreach (var folder in _mSchemaDirs)
            {
                var csContainer = new SchemaSetGroup();
                csContainer.SetBaseSet(LoadXmlSchemaSet(new[] { Messages.SchemaSubFolderName(), Messages.BaseResGroupOne(), Messages.BaseResGroupThree() }, folder));
                csContainer.SetInfoSet(LoadXmlSchemaSet(new[] { Messages.BaseResGroupTwo() }, folder));
                csContainer.SetDictSet(LoadXmlSchemaSet(new[] { Messages.BaseResGroupSix() }, folder));
                csContainer.SetModuleSet(LoadXmlSchemaSet(new[] { Messages.SchemaSubFolderName(), Messages.BaseResGroupFour() }, folder));
                csContainer.SetConfigSet(LoadXmlSchemaSet(new[] { Messages.SchemaSubFolderName(), Messages.BaseResGroupFive() }, folder));

                _mCachedSchemaSets.Add(csContainer);
            }
        }

        /// <summary>
        /// Case-insensitive match on the reference name. The default fileId of -1 matches a
        /// reference in any file; otherwise only rows of that file count.
        /// </summary>
        private EcEsiCacheDb.ReferenceRow FindReference(string reference, int fileId = -1)
        {
            return GetInstance().GetCacheDb().Reference
                .Cast<EcEsiCacheDb.ReferenceRow>()
                .Where(r => (fileId == -1 || r.FileId == fileId) && r.ReferenceName.Equals(reference, StringComparison.OrdinalIgnoreCase))
                .FirstOrDefault();
        }

        /// <summary>
        /// Parses one file and merges its rows into the cache database in a fixed order: file,
        /// references, vendor, groups, devices. Devices need their vendor and group rows in place
        /// first, because a device whose group is missing is moved to the fallback group.
        /// </summary>
        private void AddToCache(CoreRoot log, String path, String languageId, EcEsiManagerEsiReferenceHandler refHandler)
        {
            // The full path is kept for messages and for the file-name comparison in the duplicate
            // check.
            var corruptedSymbol = path;
            var ret = ReadEsiDocument(log, path, languageId, refHandler);
            // A file with no devices adds nothing at all, not even a file row.
            if (ret.GetTags().Count == 0)
            {
                return;
            }

            // The path match ignores case, so the same file under a different casing reuses its
            // existing row.
            var fileRow = GetInstance().GetCacheDb().File.Cast<EcEsiCacheDb.FileRow>().Where(f => f.FileName.Equals(path, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            if (fileRow == null)
            {
                fileRow = GetCacheDb().NewFileRow();
                fileRow.FileName = path;
                // FileVersion is set only for a positive order value; otherwise the column keeps
                // its default.
                if (ret.GetResult().GetOrder() > 0)
                {
                    fileRow.FileVersion = ret.GetResult().GetOrder();
                }
                GetCacheDb().AddFileRow(fileRow);
            }

            #region Reference

            foreach (var reference in ret.GetReferences())
            {
                // Adds the reference only if this file does not already have it, so repeated names
                // in one file give one row.
                if (!(FindReference(reference, fileRow.FileId) != null))
                {
                    GetCacheDb().AddReferenceRow(fileRow.FileId, reference);
                }
            }

            #endregion

            #region Vendor

            // Vendors are keyed by the hash value; the first file that names a vendor sets its
            // name and image.
            if (!GetCacheDb().ContainsVendor(ret.GetResult().GetHash()))
            {
                var vendorRow = GetCacheDb().NewVendorRow();
                vendorRow.VendorId = ret.GetResult().GetHash();
                vendorRow.VendorName = ret.GetResult().GetUrl();
                vendorRow.ImageId = GetCacheDb().AddImageRow(ret.GetResult().GetContent());
                GetCacheDb().AddVendorRow(vendorRow);
            }
            else
            {
                // The vendor image might be missed while the vendor is from configuration file.
                var vendorRow = GetCacheDb().FindByVendorId(ret.GetResult().GetHash());
                // An ImageId of zero or below counts as no image, so a later file can supply the
                // missing one.
                if (vendorRow.ImageId <= 0)
                {
                    vendorRow.ImageId = GetCacheDb().AddImageRow(ret.GetResult().GetContent());
                }
            }

            #endregion

            #region Group
            foreach (var group in ret.GetResources())
            {
                // Groups are keyed by the pair of group key and vendor, so the same group key
                // under two vendors gives two rows.
                if (!GetCacheDb().ContainsGroup(@group.GetKey(), ret.GetResult().GetHash()))
                {
                    var groupRow = GetCacheDb().NewGroupRow();
                    groupRow.GroupId = @group.GetKey();
                    groupRow.VendorId = ret.GetResult().GetHash();
                    groupRow.Description = @group.GetValue();
                    groupRow.ImageId = GetCacheDb().AddImageRow(@group.GetData());
                    GetCacheDb().AddGroupRow(groupRow);
                }
                else
                {
                    // The group image might be missed while the group is from configuration file.
                    var groupRow = GetCacheDb().FindByGroupIdVendorId(@group.GetKey(), ret.GetResult().GetHash());
                    if (groupRow.ImageId <= 0)
                    {
                        groupRow.ImageId = GetCacheDb().AddImageRow(@group.GetData());
                    }
                }
            }
            #endregion

            #region Device
            // Identification strings of devices already reported as repeated inside this file,
            // used to report each one once.
            var corruptedDevices = new List<string>();

            foreach (var device in ret.GetTags())
            {
                // A device is identified by vendor, product code and revision; any existing row
                // with the same triple counts as a clash.
                var existingDevice = FindDevice(ret.GetResult().GetHash(), device.GetSourceHash(), device.GetTargetHash());
                if (existingDevice != null)
                {
                    var pathEsiFileName = Path.GetFileName(corruptedSymbol);
                    var cachingEsiFileName = Path.GetFileName(existingDevice.FileRow.FileName);
                    // Only file names are compared, not directories, using an ordinal
                    // case-sensitive Equals, so the same file name in two folders is treated as
                    // the same file.
                    if (pathEsiFileName != null && cachingEsiFileName != null && pathEsiFileName.Equals(cachingEsiFileName))
                    {
                        // 1. 2 device nodes with equal ProductCode, RevisionNo are within the same esi file and only the first one is valid
                        var corruptedDevice = string.Format(Messages.DeviceIdentification(), ret.GetResult().GetHash(), device.GetSourceHash(), device.GetTargetHash());

                        // The first repeat was already reported, so later repeats of the same
                        // triple are skipped silently.
                        if (corruptedDevices.Any(d => d.Equals(corruptedDevice)))
                        {
                            // Suppress all the error messages starts from the second.
                            continue;
                        }

                        if (refHandler != null)
                        {
                            // With a handler, the report goes to the handler instead of the log.
                            refHandler.OnInvalidDeviceFound(corruptedSymbol, ret.GetResult().GetHash(), device.GetSourceHash(), device.GetTargetHash(), device.GetText(), existingDevice.Name);
                        }
                        else
                        {
                            log.Publish(EcEniEngineCode.EWrnDuplicateEsiDeviceInEsiFound, Path.GetFileName(corruptedSymbol), ret.GetResult().GetHash(), device.GetSourceHash(), device.GetTargetHash(), device.GetText(), existingDevice.Name);
                        }
                        corruptedDevices.Add(corruptedDevice);
                        // The repeated device is skipped and the first entry is kept.
                        continue;
                    }

                    // 2. 2 device nodes with equal ProductCode, RevisionNo are in separated esi files. Report incident.
                    if (refHandler != null)
                    {
                        // A clash with another file ends processing of this whole file: devices
                        // after this one are not added.
                        refHandler.OnDuplicateDeviceFound(corruptedSymbol, existingDevice.FileRow.FileName, ret.GetResult().GetHash(), device.GetSourceHash(), device.GetTargetHash(), device.GetText(), existingDevice.Name);
                        return;
                    }
                    else
                    {
                        log.Publish(EcEniEngineCode.EInfDuplicateEsiDeviceFound, Path.GetFileName(corruptedSymbol), Path.GetFileName(existingDevice.FileRow.FileName), ret.GetResult().GetHash(), device.GetSourceHash(), device.GetTargetHash(), device.GetText(), existingDevice.Name);
                        return;
                    }
                }

                // The sub-device and hide-type rows take DeviceId from this row before it is
                // added; they are added only after the device row itself.
                var deviceRow = GetCacheDb().NewDeviceRow();

                // device 
                deviceRow.ProductCode = device.GetSourceHash();
                deviceRow.RevisionNo = device.GetTargetHash();
                deviceRow.Name = device.GetText();
                deviceRow.DeviceIdx = device.GetPosition();
                deviceRow.VendorId = ret.GetResult().GetHash();
                deviceRow.FileId = fileRow.FileId;
                deviceRow.Physics = device.GetId();

                var grp = device.GetContent();
                var subDevices = new List<EcEsiCacheDb.SubDeviceRow>();
                var hides = new List<EcEsiCacheDb.HideTypeRow>();
                // hidden devices
                {
                    // Each hide entry names a product code and revision of a device type to hide.
                    foreach (var hide in device.GetVariables())
                    {
                        var sProductCode = hide.GetName();
                        var sRevisionNo = hide.GetValue();
                        // An entry with both parts empty is skipped.
                        if (string.IsNullOrEmpty(sProductCode) && string.IsNullOrEmpty(sRevisionNo)) // just to be sure
                            continue;

                        var hideRow = GetCacheDb().NewHideTypeRow();
                        hideRow.DeviceId = deviceRow.DeviceId;
                        // An empty part falls back to this device's own value; for example an
                        // entry with no product code and revision 2 hides this product code at
                        // revision 2.
                        hideRow.ProductCode = string.IsNullOrEmpty(sProductCode) ? deviceRow.ProductCode : EniFileWriter.ParseUInt(sProductCode, null, null);
                        hideRow.RevisionNo = string.IsNullOrEmpty(sRevisionNo) ? deviceRow.RevisionNo : EniFileWriter.ParseUInt(sRevisionNo, null, null);
                        hides.Add(hideRow);
                    }
                }
                
                // sub device
                {
                    // Sub-device entries carry product code, revision and previous device and
                    // port; a null part leaves that column at its default.
                    foreach (var subDevice in device.GetHeaders())
                    {
                        var sProductCode = subDevice.GetName();
                        var sRevisionNo = subDevice.GetValue();
                        var sPreviousDevice = subDevice.GetPrefix();
                        var sPreviousPortNo = subDevice.GetSuffix();

                        var subDeviceRow = GetCacheDb().NewSubDeviceRow();
                        subDeviceRow.DeviceId = deviceRow.DeviceId;
                        if (sProductCode != null)
                        {
                            subDeviceRow.ProductCode = EniFileWriter.ParseUInt(sProductCode, null, null);
                        }
                        if (sRevisionNo != null)
                        {
                            subDeviceRow.RevisionNo = EniFileWriter.ParseUInt(sRevisionNo, null, null);
                        }
                        if (sPreviousDevice != null)
                        {
                            subDeviceRow.PreviousDevice = EniFileWriter.ParseUInt(sPreviousDevice, null, null);
                        }
                        if (sPreviousPortNo != null)
                        {
                            subDeviceRow.PreviousPortNo = EniFileWriter.ParseUInt(sPreviousPortNo, null, null);
                        }
                        subDevices.Add(subDeviceRow);
                    }
                }

                // others
                deviceRow.Description = device.GetFallback();
                // The image is stored as its own row and referenced by id.
                deviceRow.ImageId = GetCacheDb().AddImageRow(device.GetData());
                deviceRow.Url = device.GetCondition();

                // A device whose group was not declared for its vendor is logged and put in the
                // fallback group, which is created on demand.
                if (GetCacheDb().ContainsGroup(grp, ret.GetResult().GetHash()))
                {
                    deviceRow.GroupId = grp;
                    deviceRow.VendorId = ret.GetResult().GetHash();
                }
                else
                {
                    log.Publish(EcEniEngineCode.EWrnEsiDeviceGroupNotFound, corruptedSymbol, deviceRow.Name, grp);
                    AddFallbackGroup(ret.GetResult().GetHash());
                    deviceRow.GroupId = Messages.UnknownGroup();
                    deviceRow.VendorId = ret.GetResult().GetHash();
                }

                // Sub-device and hide rows are added after the device row they refer to.
                GetCacheDb().AddDeviceRow(deviceRow);

                foreach (var subDeviceRow in subDevices)
                {
                    GetCacheDb().AddSubDeviceRow(subDeviceRow);
                }

                foreach (var hideRow in hides)
                {
                    GetCacheDb().AddHideTypeRow(hideRow);
                }
            }
            #endregion
        }

        /// <summary>
        /// Opens a relative file through the data IO and parses one section of it with the given
        /// schema kind. All failures, including a missing stream, return null; they are published
        /// only when log is non-null.
        /// </summary>
        private XPathNavigator ParseSoemWapper(CoreRoot log, String filePath, String fileSymbol, SchemaKind type, String section)
        {
            Stream stream = null;
            try
            {
                stream = GetDataIo().GetReadRelativeFileStream(filePath, fileSymbol);
                if (stream == null)
                {
                    throw new FileNotFoundException();
                }

                // A return from inside the try still runs the finally block, so the stream is
                // released after parsing.
                return ParseSoemWapper(log, stream, filePath, type, section);
            }
            catch (Exception ex)
            {
                if (log != null) // For validating vendor specific config file the log is NULL because it will be done after all.
                {
                    log.Publish(EcEniEngineCode.EWrnProcessingExtModuleFailed, filePath, ex.Message);
                }
            }
            finally
            {
                GetDataIo().ReleaseStream(stream);
            }
            return null;
        }

        /// <summary>
        /// Tries each schema set of the kind in turn on the same stream and returns the navigator
        /// of the requested section from the first set that reads it.
        /// </summary>
        private XPathNavigator ParseSoemWapper(CoreRoot log, Stream stream, string symbol, SchemaKind type, string section)
        {
            XmlReader reader = null;
            // Cleared so errors from an earlier parse are not reported for this one.
            _mValidationEventHandlerCollector.Clear(); 
            var cssca = GetSchemaSets(type);
            foreach (var sca in cssca)
            {
                // New settings on each pass, so only the current schema set is used for
                // validation.
                var readerConfig = new XmlReaderSettings
                {
                    ValidationType = ValidationType.Schema,
                    IgnoreWhitespace = true,
                    IgnoreComments = true,
                    ValidationFlags = XmlSchemaValidationFlags.ReportValidationWarnings
                };
                readerConfig.Schemas.Add(sca);

                try
                {
                    reader = XmlReader.Create(stream, readerConfig);
                    // If the section element is not found, the reader is not on an element and
                    // ReadSubtree throws, which lands in the catch below.
                    reader.ReadToDescendant(section);
                    var doc = new XPathDocument(reader.ReadSubtree());
                    var itorm = doc.CreateNavigator().SelectSingleNode(section);
                    return itorm;
                }
                catch (Exception ex)
                {
                    if (log != null)
                    {
                        var lineNumber = 0;
                        var linePosition = 0;
                        // Line info is read only if the reader provides it; otherwise 0,0 is
                        // recorded.
                        var li = reader as IXmlLineInfo;
                        if (li != null && li.HasLineInfo())
                        {
                            lineNumber = li.LineNumber;
                            linePosition = li.LinePosition;
                        }
                        _mValidationEventHandlerCollector.Add(lineNumber, linePosition, ex);

                        // Only a schema validation error from a set that is not the last moves on
                        // to the next set; any other error ends the loop.
                        if (!ReferenceEquals(sca, cssca[cssca.Length - 1]) && ex is XmlSchemaValidationException)
                        {
                            continue;
                        }

                        // Reports the first recorded error, which comes from the earliest set
                        // tried. For example, if the old folder's set and then the new folder's
                        // set both fail, the old set's message is published.
                        _mValidationEventHandlerCollector.GetFirst(out lineNumber, out linePosition, out ex);

                        // Runs only when log is non-null; with a null log the error is dropped and
                        // only the first set is tried.
                        log.Publish(EcEniEngineCode.EWrnParsingExtModuleFailed, symbol, ex.Message, lineNumber, linePosition);
                    }
                }
                finally
                {
                    // Rewinding lets the next schema set, or the next caller, read the stream from
                    // the start.
                    stream.Position = 0;
                }

                // Reached after a non-retried error; the method then returns null.
                break;
            }

            return null;
        }

        /// <summary>
        /// Returns the vendor section of a linked config file, memoized in navigatorCache by
        /// symbol. The first parse also gathers the module-related files it links to into ret,
        /// before the navigator is stored.
        /// </summary>
        private XPathNavigator ParseFilesWithCache(CoreRoot log, Category2 ret, String symbol, String path, EsiStreamStore mapping)
        {
            // A null symbol returns null without touching the cache.
            if (symbol == null) // This happen in configuration if a device does not have a File element
            {
                return null;
            }

            XPathNavigator doc;
            if (_mCachedStreams.navigatorCache.ContainsKey(symbol))
            {
                doc = _mCachedStreams.navigatorCache[symbol];
            }
            else
            {
                // A stream supplied in mapping takes priority over reading the file through the
                // data IO.
                if (mapping != null && mapping.Contains(symbol))
                {
                    doc = ParseSoemWapper(log, mapping[symbol], symbol, SchemaKind.Base, Messages.VendorElementName());
                    if (doc == null)
                    {
                        return null;
                    }
                }
                else
                {
                    // Passes symbol as the file path and path as the file symbol of the file-based
                    // overload.
                    doc = ParseSoemWapper(log, symbol, path, SchemaKind.Base, Messages.VendorElementName());
                    if (doc == null)
                    {
                        return null;
                    }
                }

                ParseModuleRelatedFileWithCache(log, ret, doc, path, mapping);
                _mCachedStreams.navigatorCache.Add(symbol, doc);
            }

            return doc;
        }

        /// <summary>
        /// Follows the module file reference under an extension node and appends an entry to ret's
        /// module files. The entry is appended even if parsing failed, with a null navigator, so
        /// the symbol is still listed.
        /// </summary>
        private void LinkFilesWithCache(CoreRoot log, Category2 ret, XPathNavigator doc, String path, EsiStreamStore mapping)
        {
            var xPathNavigator = doc.SelectSingleNode(Messages.ModuleFileXPath());
            if (xPathNavigator == null)
            {
                return;
            }

            // Whitespace is stripped from the element text before it is used as a file symbol and
            // cache key.
            var file = EniFileWriter.RemoveWhitespace(xPathNavigator.Value);
            var moduleEntry = ParseModuleFileWithCache(log, file, path, mapping, false);
            var files = ret.GetModuleFiles();

            var associatedFile = new EsiEntry();
            associatedFile.Navigator = moduleEntry == null ? null : moduleEntry.GetNavigator();
            associatedFile.Symbol = file;
            files.Add(associatedFile);
        }

        /// <summary>
        /// Reads the file attribute of a dictionary node and appends an entry whose Definition is
        /// the loaded dictionary, or null if loading failed. An empty or missing attribute adds
        /// nothing.
        /// </summary>
        private void ParseSingleFileWithCache(CoreRoot log, Category2 ret, XPathNavigator doc, String path, EsiStreamStore mapping)
        {
            var fileName = EniFileWriter.RemoveWhitespace(doc.GetAttribute(Messages.FileAttributeName(), Messages.Empty()));
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            var dictionaryEntry = ParseModuleFileWithCache(log, fileName, path, mapping, true);
            var files = ret.GetModuleFiles();

            var associatedFile = new EsiEntry();
            associatedFile.Definition = dictionaryEntry == null ? null : dictionaryEntry.GetSchemaEntry();
            associatedFile.Symbol = fileName;
            files.Add(associatedFile);
        }

        /// <summary>
        /// Follows the config file reference under an extension node and appends an entry to ret's
        /// extension files, with a null navigator if that file could not be parsed.
        /// </summary>
        private void ParseExtensionFileWithCache(CoreRoot log, Category2 ret, XPathNavigator doc, String path, EsiStreamStore mapping)
        {
            var xPathNavigator = doc.SelectSingleNode(Messages.ExtensionFileXPath());
            if (xPathNavigator == null)
            {
                return;
            }

            var file = EniFileWriter.RemoveWhitespace(xPathNavigator.Value);
            var files = ret.GetExtensionFiles();

            var associatedFile = new EsiEntry();
            associatedFile.Navigator = ParseConfigFileWithCache(log, file, path, mapping);
            associatedFile.Symbol = file;
            files.Add(associatedFile);
        }

        /// <summary>
        /// For each module node in the document, handles its extension node (module file, then
        /// config file) and its dictionary node, each appending to ret.
        /// </summary>
        private void ParseModuleRelatedFileWithCache(CoreRoot log, Category2 ret, XPathNavigator doc, String path, EsiStreamStore mapping)
        {
            var indexes = doc.Select(Messages.ModuleXPath());
            while (indexes.MoveNext())
            {
                if (indexes.Current == null)
                {
                    continue;
                }
                var extensionNode = indexes.Current.SelectSingleNode(Messages.ExtensionNodeXPath());
                if (extensionNode != null)
                {
                    LinkFilesWithCache(log, ret, extensionNode, path, mapping);
                    ParseExtensionFileWithCache(log, ret, extensionNode, path, mapping);
                }
                var dictionaryNode = indexes.Current.SelectSingleNode(Messages.DictionaryNodeXPath());
                if (dictionaryNode != null)
                {
                    ParseSingleFileWithCache(log, ret, dictionaryNode, path, mapping);
                }
            }
        }

        /// <summary>
        /// Returns a memoized parse of a linked file. With isDictionary it loads a
        /// DictionaryDefinition through ModuleBuilder; otherwise it parses the module section
        /// against the Module schemas. Only successful results go into entryCache, so a failed file
        /// is tried again on the next call.
        /// </summary>
        private ParsedEntry ParseModuleFileWithCache(CoreRoot log, String symbol, String path, EsiStreamStore mapping, bool isDictionary = false)
        {
            if (symbol == null)
            {
                return null;
            }

            ParsedEntry entry;
            if (_mCachedStreams.entryCache.ContainsKey(symbol))
            {
                entry = _mCachedStreams.entryCache[symbol];
            }
            else
            {
                if (mapping != null && mapping.Contains(symbol))
                {
                    if (isDictionary)
                    {
                        var definition = ModuleBuilder.LoadStream(log, mapping[symbol], path);
                        if (definition == null)
                        {
                            return null;
                        }
                        entry = new ParsedEntry(definition);
                    }
                    else
                    {
                        var navigator = ParseSoemWapper(log, mapping[symbol], path, SchemaKind.Module, Messages.ModuleSectionName());
                        if (navigator == null)
                        {
                            return null;
                        }
                        entry = new ParsedEntry(navigator);
                    }
                }
                else if (isDictionary)
                {
                    var definition = ModuleBuilder.LoadRelative(log, symbol, path);
                    if (definition == null)
                    {
                        return null;
                    }
                    entry = new ParsedEntry(definition);
                }
                else
                {
                    var navigator = ParseSoemWapper(log, symbol, path, SchemaKind.Module, Messages.ModuleSectionName());
                    if (navigator == null)
                    {
                        return null;
                    }
                    entry = new ParsedEntry(navigator);
                }

                _mCachedStreams.entryCache.Add(symbol, entry);
            }

            return entry;
        }

        /// <summary>
        /// Materializes the vendor subtree at the reader's current position, keyed by the file path
        /// in the same navigatorCache that ParseFilesWithCache keys by symbol.
        /// </summary>
        private XPathNavigator ParseVendorWithCache(CoreRoot log, Category2 ret, String path, XmlReader reader, EsiStreamStore mapping)
        {
            if (path == null)
            {
                return null;
            }

            XPathNavigator doc;
            if (_mCachedStreams.navigatorCache.ContainsKey(path))
            {
                doc = _mCachedStreams.navigatorCache[path];
            }
            else
            {
                // ReadSubtree consumes the vendor element, so the caller's read loop continues
                // after it.
                doc = new XPathDocument(reader.ReadSubtree()).CreateNavigator();
                doc = doc.SelectSingleNode(Messages.VendorElementName());
                // Module-related files are gathered only on the first parse of this path.
                ParseModuleRelatedFileWithCache(log, ret, doc, path, mapping);
                _mCachedStreams.navigatorCache.Add(path, doc);
            }

            return doc;
        }

        /// <summary>
        /// Returns the config section of a linked file, validated against the Config schemas and
        /// memoized in navigatorByName; failures are not cached.
        /// </summary>
        private XPathNavigator ParseConfigFileWithCache(CoreRoot log, String symbol, String path, EsiStreamStore mapping)
        {
            if (symbol == null)
            {
                return null;
            }

            XPathNavigator doc;
            if (_mCachedStreams.navigatorByName.ContainsKey(symbol))
            {
                doc = _mCachedStreams.navigatorByName[symbol];
            }
            else
            {
                if (mapping != null && mapping.Contains(symbol))
                {
                    var navigator = ParseSoemWapper(log, mapping[symbol], path, SchemaKind.Config, Messages.ConfigSectionName());
                    if (navigator == null)
                    {
                        return null;
                    }
                    doc = navigator;
                }
                else
                {
                    var navigator = ParseSoemWapper(log, symbol, path, SchemaKind.Config, Messages.ConfigSectionName());
                    if (navigator == null)
                    {
                        return null;
                    }
                    doc = navigator;
                }

                _mCachedStreams.navigatorByName.Add(symbol, doc);
            }

            return doc;
        }

        /// <summary>
        /// Opens the file through the data IO and parses it; any failure is published and null is
        /// returned, and the stream is released either way.
        /// </summary>
        private Category2 ReadEsiFile(CoreRoot log, String path, uint deviceIdx)
        {
            Stream stream = null;
            try
            {
                stream = GetDataIo().GetReadEsiStream(path);
                if (stream == null)
                {
                    throw new FileNotFoundException();
                }

                return ParseEsiStream(log, stream, path, deviceIdx);
            }
            catch (Exception ex)
            {
                log.Publish(EcEniEngineCode.EErrReadingEsiFileFailed, ex.Message);
            }
            finally
            {
                GetDataIo().ReleaseStream(stream);
            }
            return null;
        }

        /// <summary>
        /// Reads the file as a stream of elements without validation and fills a Category2 with its
        /// linked config files, its vendor section and the deviceIdx-th device, together with that
        /// device's module, config and dictionary files.
        /// </summary>
        internal Category2 ParseEsiStream(CoreRoot log, Stream stream, string path, uint deviceIdx, EsiStreamStore mapping = null)
        {
            // With no schema groups at all, nothing is parsed.
            if (_mCachedSchemaSets.Count == 0)
            {
                return null;
            }

            XmlReader reader = null;
            var count = 0U;

            var ret = new Category2();
            var readerConfig = new XmlReaderSettings()
            {
                ValidationType = ValidationType.None,
                IgnoreWhitespace = true,
                IgnoreComments = true
            };

            // Cleared so errors from an earlier parse are not reported for this one.
            _mValidationEventHandlerCollector.Clear(); 
            var cssca = GetInstance().GetSchemaSets(SchemaKind.Info);
            foreach (var sca in cssca)
            {
                // Read from esi file 
                readerConfig.Schemas.Add(sca);

                try
                {
                    reader = XmlReader.Create(stream, readerConfig);
                    while (reader.Read())
                    {
                        if (reader.NodeType != XmlNodeType.Element)
                        {
                            continue;
                        }

                        // For a config file element, the extra Read moves onto its text content,
                        // which becomes the file symbol.
                        if (reader.Name.Equals(Messages.ConfigFileElementName()))
                        {
                            reader.Read();
                            var subFile = EniFileWriter.RemoveWhitespace(reader.Value);
                            var configFile = new EsiEntry();
                            configFile.Navigator = ParseFilesWithCache(log, ret, subFile, path, mapping);
                            configFile.Symbol = subFile;
                            ret.GetFiles().Add(configFile);
                        }
                        else if (reader.Depth == 3 && reader.Name.Equals(Messages.DeviceElementName()))
                        {
                            // The index is zero-based: deviceIdx 1 selects the second device
                            // element found at depth 3. The others are only counted.
                            if (deviceIdx == count)
                            {
                                var doc = new XPathDocument(reader.ReadSubtree());
                                ret.Navigator = doc.CreateNavigator().SelectSingleNode(Messages.DeviceElementName());
                                var esiSubnode = ret.Navigator.SelectSingleNode(Messages.ExtensionNodeXPath());
                                if (esiSubnode != null)
                                {
                                    LinkFilesWithCache(log, ret, esiSubnode, path, mapping);
                                    ParseExtensionFileWithCache(log, ret, esiSubnode, path, mapping);
                                }
                                var node = ret.Navigator.SelectSingleNode(Messages.DictionaryNodeXPath());
                                if (node != null)
                                {
                                    ParseSingleFileWithCache(log, ret, node, path, mapping);
                                }
                            }

                            count++;
                        }
                        else if (reader.Depth == 2 && reader.Name.Equals(Messages.VendorElementName()))
                        {
                            var vendorPath = Path.GetFileName(path);
                            var vendorFile = new EsiEntry();
                            vendorFile.Navigator = ParseVendorWithCache(log, ret, path, reader, mapping);
                            vendorFile.Symbol = vendorPath;
                            ret.GetFiles().Add(vendorFile);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // No line info is read here, so the recorded entry always carries 0,0.
                    var lineNumber = 0;
                    var linePosition = 0;

                    _mValidationEventHandlerCollector.Add(lineNumber, linePosition, ex);

                    // Same rule as in ParseSoemWapper: only a validation error from a set that is
                    // not the last moves on to the next set.
                    if (!ReferenceEquals(sca, cssca[cssca.Length - 1]) && ex is XmlSchemaValidationException)
                    {
                        continue;
                    }

                    _mValidationEventHandlerCollector.GetFirst(out lineNumber, out linePosition, out ex);

                    log.Publish(EcEniEngineCode.EErrReadingEsiFileFailed, ex.Message);
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }

                    // Rewinding lets a later pass or caller read the stream from the start.
                    stream.Position = 0;
                }
                // Reached after the first pass that does not move on, including a pass whose error
                // was just published.
                return ret;
            }
            // Reached when there are no Info schema sets, for example when neither folder group
            // loaded one.
            return null;
        }

        /// <summary>
        /// Joins device rows with their hide-type rows; each key pairs the device's vendor with the
        /// hidden product code and revision.
        /// </summary>
        private void FillHiddenDevice()
        {
            // Fill hidden esi device list 
            SetDeviceKeys(new HashSet<DeviceKey>(from EcEsiCacheDb.DeviceRow ed in GetInstance().GetCacheDb().Device
                                                 join EcEsiCacheDb.HideTypeRow ht in GetInstance().GetCacheDb().HideType
                                                 on ed.DeviceId equals ht.DeviceId
                                                 select new DeviceKey(ed.VendorId, ht.ProductCode, ht.RevisionNo)));
        }


        /// <summary>
        /// Makes the cache database ready and returns false only when lazy is set and the saved
        /// cache is missing or unusable. Otherwise it rebuilds as needed and returns true, even
        /// after an error, which is published instead of thrown.
        /// </summary>
        public Boolean LoadCache(CoreRoot log, string languageId = "1033", bool lazy = false)
        {
            // With no schema groups, it returns true without creating a database.
            if (_mCachedSchemaSets.Count == 0)
            {
                // no schema sets to internalize?
                return true;
            }

            Stream stream = null;
            try
            {
                stream = OpenEsiCache();
                if (stream == null)
                {
                    if (lazy)
                    {
                        return false;
                    }
                    // The null handler is passed so that duplicate and invalid device reports go
                    // to it rather than to log.
                    RebuildCache(log, languageId, new CoreRecord.NullEsiHandler());
                }
                else
                {
                    SetCacheDb(new EcEsiCacheDb());

                    // Just to be sure that the cached file is valid
                    var resetCache = false;
                    try
                    {
                        GetCacheDb().ReadXml(stream);
                        // A cache written under another schema version, or one without a version
                        // row, is treated as invalid.
                        var schemaVersion = GetInstance().GetCacheDb().General.Cast<EcEsiCacheDb.GeneralRow>().Where(g => g.Key.Equals(Messages.EsiSchemaVersionKey())).Select(g => g.Value).FirstOrDefault();
                        if (schemaVersion == null || !schemaVersion.Equals(Messages.EsiSchemaVersion()))
                        {
                            resetCache = true;
                        }
                    }
                    catch (Exception) // Something wrong with the cached file. Create new one.
                    {
                        resetCache = true;
                    }

                    if (resetCache)
                    {
                        if (lazy)
                        {
                            return false;
                        }
                        // The stream is closed before RebuildCache replaces the buffer that it
                        // reads from.
                        stream.Close();
                        // No handler is passed here, so duplicate reports during this rebuild are
                        // published to log.
                        RebuildCache(log, languageId);
                    }
                }

                // Runs after both the load path and the rebuild path, so the hidden set matches
                // the database in use.
                FillHiddenDevice();
            }
            catch (Exception ex)
            {
                log.Publish(EcEniEngineCode.EErrLoadingEsiFileCacheFailed, ex.Message);
            }
            finally
            {
                GetDataIo().ReleaseStream(stream);
            }

            return true;
        }

        /// <summary>
        /// Adds the fallback group for a vendor once; later calls for the same vendor return early.
        /// </summary>
        private void AddFallbackGroup(uint vendorId)
        {
            if (GetCacheDb().ContainsGroup(Messages.UnknownGroup(), vendorId))
            {
                return;
            }
            var groupRow = GetCacheDb().NewGroupRow();
            groupRow.GroupId = Messages.UnknownGroup();
            groupRow.VendorId = vendorId;
            groupRow.Description = Messages.UnknownGroupDescription();
            GetCacheDb().AddGroupRow(groupRow);
        }

        /// <summary>
        /// The assertion guards languageId; when it returns true the method returns null before any
        /// stream is opened. A file the data IO cannot open also gives null.
        /// </summary>
        public EsiParser ReadEsiDocument(CoreRoot log, string path, String languageId = "1033", EcEsiManagerEsiReferenceHandler refHandler = null, bool isVerificationFile = false, EsiStreamStore mapping = null)
        {
            if (EcResources.Logger.InternalError.Assert(languageId != null, Messages.EmptyLanguageError()))
            {
                return null;
            }

            // Open read stream
            var stream = GetDataIo().GetReadEsiStream(path);
            if (stream == null)
            {
                return null;
            }

            var ret = ParseEsiDocument(log, stream, path, languageId, refHandler, isVerificationFile, mapping);
            GetDataIo().ReleaseStream(stream);

            return ret;
        }

        /// <summary>
        /// Parses an open stream into an EsiParser, or returns null after logging and publishing if
        /// the parser throws.
        /// </summary>
        public EsiParser ParseEsiDocument(CoreRoot log, Stream stream, String path, String languageId = "1033", EcEsiManagerEsiReferenceHandler refHandler = null, Boolean isVerificationFile = false, EsiStreamStore mapping = null)
        {
            if (EcResources.Logger.InternalError.Assert(languageId != null, Messages.EmptyLanguageError()))
            {
                return null;
            }

            try
            {
                var ret = new EsiParser(log, path, languageId, refHandler, mapping);
                // Verification files are parsed with no schema set and are marked as the last
                // attempt.
                if (isVerificationFile)
                {
                    var result = new bool();
                    ret.ParseDocument(null, stream, true, out result);
                    return ret;
                }

                var cssca = GetSchemaSets(SchemaKind.Base);
                foreach (var sca in cssca)
                {
                    bool result;
                    // The last-set flag is true only for the final set. The loop stops as soon as
                    // ParseDocument reports a false result.
                    ret.ParseDocument(sca, stream, ReferenceEquals(sca, cssca[cssca.Length - 1]), out result);
                    if(!result)
                    {
                        break;
                    }
                }
                return ret;

            }
            catch (Exception ex)
            {
                EcResources.Logger.LogManager.GlobalLogger.LogException(Messages.EsiFileMalformed() + path + Messages.ExceptionSuffix(), ex);
                log.Publish(EcEniEngineCode.EWrnParsingEsiFileFailed, path, Messages.Empty());
            }

            return null;
        }

        /// <summary>
        /// Hashes a string built from the assembly version, the language id and the hex hash of
        /// each file in the set, with a separator after each part. For two files it is version,
        /// separator, language, separator, hash1, separator, hash2, separator. Any change to a
        /// file, to the language or to the assembly version changes the result.
        /// </summary>
        private String GenerateEsiSetHashValue(string languageId = "1033")
        {
            var esiSet = GetDataIo().GetEsiSet();
            if (esiSet == null)
            {
                // Empty means the hash could not be built; IsCacheStale turns that into null.
                return Messages.Empty();
            }

            var sb = EcEniEngineDefaults.AssemblyVersionString + Messages.PathSeparator() + languageId + Messages.PathSeparator();
            foreach (var item in esiSet)
            {
                var fs = GetDataIo().GetReadEsiStream(item);
                if (fs == null)
                {
                    // A single unreadable file makes the whole hash empty.
                    return Messages.Empty();
                }

                var msInput = new MemoryStream();
                EniFileWriter.CopyStream(fs, msInput);
                GetDataIo().ReleaseStream(fs);

                var hv = EcHash.Compute(msInput.ToArray());

                sb += Topology.ValueConverter.ToHexString(hv);
                sb += Messages.PathSeparator();
            }

            var totalHash = EcHash.Compute(sb);
            return totalHash;
        }

        /// <summary>
        /// Three outcomes: null when either hash is unavailable, true when the stored hash differs
        /// from the current one, and false when they match.
        /// </summary>
        public Boolean? IsCacheStale(String languageId = "1033")
        {
            var nHash = GenerateEsiSetHashValue(languageId);
            if (nHash.Length == 0)
            {
                return null;
            }

            // Reads the hash that RebuildCache stored; requires a database to be loaded.
            var recordHash = GetInstance().GetCacheDb().General.Cast<EcEsiCacheDb.GeneralRow>().Where(g => g.Key.Equals(Messages.EsiHashCodeKey())).Select(g => g.Value).FirstOrDefault();
            if (recordHash == null)
            {
                return null;
            }
            return !recordHash.Equals(nHash);
        }

        /// <summary>
        /// Replaces the database with a fresh one built from every file in the current set, then
        /// refreshes the buffer and the cache file.
        /// </summary>
        public void RebuildCache(CoreRoot log, String languageId, EcEsiManagerEsiReferenceHandler refHandler = null)
        {
            if (EcResources.Logger.InternalError.Assert(languageId != null, Messages.CacheLanguageError()))
            {
                return;
            }

            SetCacheDb(new EcEsiCacheDb());
            // The version row is checked by LoadCache and the hash row by IsCacheStale.
            GetCacheDb().AddGeneralRow(Messages.EsiSchemaVersionKey(), Messages.EsiSchemaVersion());
            GetCacheDb().AddGeneralRow(Messages.EsiHashCodeKey(), GenerateEsiSetHashValue(languageId));

            var esiPathSet = GetDataIo().GetEsiSet();
            if (esiPathSet == null)
            {
                // Without a file set the method stops early; the new database then holds only the
                // two general rows and the buffer and file are left unchanged.
                log.Publish(EcEniEngineCode.EErrReadingEsiDirectoryFailed);
                return;
            }

            using (var counter = ProfileScope.Begin(esiPathSet.Count))
            {
                foreach (var path in esiPathSet)
                {
                    // Files rejected by this check are skipped without a message.
                    if (!CoreRecord.IsEsiFileValid(path, true))
                    {
                        continue;
                    }
               
                    try
                    {
                        // Each file is parsed on its own, so an exception in one file is logged
                        // and the loop goes on with the next.
                        AddToCache(log, path, languageId, refHandler);
                    }
                    catch (Exception ex)
                    {
                        EcResources.Logger.LogManager.GlobalLogger.LogException(Messages.EsiParseFailed() + path + Messages.ExceptionSuffix(), ex);
                        log.Publish(EcEniEngineCode.EWrnParsingEsiFileFailed, path, Messages.Empty());
                    }
                    // A false from Next stops the rebuild right here, before the topology groups
                    // are built, the parse caches are cleared and the result is written out.
                    if (!counter.Next())
                    {
                        return;
                    }
                }
            }

            // Groups are built only after every file's rows are present.
            var topologyBuilder = new TopologyBuilder();
            topologyBuilder.BuildGroups();
            // Dropping the memoized navigators keeps later lookups from using documents parsed
            // before this rebuild.
            _mCachedStreams.ClearAll();

            var ms = new MemoryStream();
            GetCacheDb().WriteXml(ms);
            GetDataIo().ReleaseStream(ms);

            // ToArray still returns the bytes of a closed MemoryStream, so reading the buffer
            // after the release works.
            _mEsiCacheBuffer = ms.ToArray();
            // The file is written whenever a cache path is set, replacing any existing cache
            // file, and the in-memory buffer is always refreshed.
            if (!string.IsNullOrEmpty(GetCacheFilePath()))
            {
                File.WriteAllBytes(GetCacheFilePath(), _mEsiCacheBuffer);
            }
        }

        /// <summary>
        /// Memoizes whole-file reads by path and device index; a failed read is not stored, so it
        /// is tried again on the next call.
        /// </summary>
        public Category2 GetEsiFile(CoreRoot log, String path, uint deviceIdx)
        {
            var key = new EsiFileKey(path, deviceIdx);
            Category2 file;
            if (_mCachedStreams.fileCache.ContainsKey(key))
            {
                file = _mCachedStreams.fileCache[key];
            }
            else
            {
                file = ReadEsiFile(log, path, deviceIdx);
                if (file != null)
                {
                    _mCachedStreams.fileCache.Add(key, file);
                }
            }
            return file;
        }

        /// <summary>
        /// The assertion guards a missing database; when it returns true, null is returned as if no
        /// device matched.
        /// </summary>
        public EcEsiCacheDb.DeviceRow FindDevice(uint vendorId, UInt32 productCode, UInt32 revNo)
        {
            if (EcResources.Logger.InternalError.Assert(GetCacheDb() != null, Messages.InvalidCacheError()))
            {
                return null;
            }
            return GetCacheDb().FindByVendorIdProductCodeRevisionNo(vendorId, productCode, revNo);
        }

        /// <summary>
        /// Cache key for GetEsiFile. It has no Equals of its own, so the fileCache dictionary must
        /// use EsiFileKeyComparer.
        /// </summary>
        private class EsiFileKey
        {
            private readonly string _path;
            private readonly uint _deviceIdx;

            public EsiFileKey(string path, uint deviceIdx)
            {
                _path = path;
                _deviceIdx = deviceIdx;
            }

            public class EsiFileKeyComparer : IEqualityComparer<EsiFileKey>
            {
                /// <summary>
                /// Two null paths are equal and a null path never equals a non-null one; non-null
                /// paths are compared with ordinal, case-sensitive Equals, then the device indexes.
                /// </summary>
                public bool Equals(EsiFileKey x, EsiFileKey y)
                {
                    if (x._path != null && y._path != null)
                    {
                        if (!x._path.Equals(y._path))
                        {
                            return false;
                        }
                    }
                    else if (x._path != y._path)
                    {
                        return false;
                    }
                    return x._deviceIdx == y._deviceIdx;
                }

                public int GetHashCode(EsiFileKey obj)
                {
                    // Unchecked arithmetic lets the multiplications wrap instead of throwing; a
                    // null path adds 0, matching the null handling in Equals.
                    unchecked
                    {
                        var hash = 1374496523 * -1521134295;
                        hash = (hash + (obj._path != null ? obj._path.GetHashCode() : 0)) * -1521134295;
                        return hash + obj._deviceIdx.GetHashCode();
                    }
                }
            }
        }

        /// <summary>
        /// Value key of vendor, product code and revision, used in the hidden device set.
        /// </summary>
        public class DeviceKey
        {
            private readonly uint _vendorId;
            private readonly uint _productCode;
            private readonly uint _revNo;

            public DeviceKey(uint vendorId, uint productCode, uint revNo)
            {
                _vendorId = vendorId;
                _productCode = productCode;
                _revNo = revNo;
            }

            /// <summary>
            /// obj must be a non-null DeviceKey; the cast throws for other types and the field read
            /// fails for null.
            /// </summary>
            public override bool Equals(object obj)
            {
                var udobj = (DeviceKey)obj;
                return udobj._vendorId == _vendorId && 
                       udobj._productCode == _productCode && 
                       udobj._revNo == _revNo;
            }
            public override int GetHashCode()
            {
                // Combines the three fields in unchecked arithmetic so overflow wraps; equal keys
                // give equal hashes.
                unchecked
                {
                    var hash = 1374496523 * -1521134295;
                    hash = (hash + _vendorId.GetHashCode()) * -1521134295;
                    hash = (hash + _productCode.GetHashCode()) * -1521134295;
                    return hash + _revNo.GetHashCode();
                }
            }
        }

        /// <summary>
        /// Holds exactly one of a navigator or a dictionary definition, depending on the
        /// constructor used; the other stays null.
        /// </summary>
        private class ParsedEntry
        {
            private XPathNavigator _mNavigator;
            private DictionaryDefinition _mSchemaEntry;

            public XPathNavigator GetNavigator()
            {
                return _mNavigator;
            }

            private void SetNavigator(XPathNavigator value)
            {
                _mNavigator = value;
            }

            public DictionaryDefinition GetSchemaEntry()
            {
                return _mSchemaEntry;
            }

            private void SetSchemaEntry(DictionaryDefinition value)
            {
                _mSchemaEntry = value;
            }

            public ParsedEntry(XPathNavigator navigator)
            {
                SetNavigator(navigator);
            }

            public ParsedEntry(DictionaryDefinition schemaEntry)
            {
                SetSchemaEntry(schemaEntry);
            }
        }

        /// <summary>
        /// Four memo tables: fileCache by path and device index, navigatorCache by symbol or vendor
        /// path, entryCache by module or dictionary symbol, and navigatorByName by config symbol.
        /// </summary>
        private class ParseCaches
        {
            public readonly Dictionary<EsiFileKey, Category2> fileCache;
            public readonly Dictionary<string, XPathNavigator> navigatorCache;
            public readonly Dictionary<string, ParsedEntry> entryCache;
            public readonly Dictionary<string, XPathNavigator> navigatorByName;

            public ParseCaches()
            {
                // The comparer is needed because EsiFileKey does not override Equals or
                // GetHashCode.
                fileCache = new Dictionary<EsiFileKey, Category2>(new EsiFileKey.EsiFileKeyComparer());
                navigatorCache = new Dictionary<string, XPathNavigator>();
                entryCache = new Dictionary<string, ParsedEntry>();
                navigatorByName = new Dictionary<string, XPathNavigator>();
            }

            public void ClearAll()
            {
                fileCache.Clear();
                navigatorCache.Clear();
                entryCache.Clear();
                navigatorByName.Clear();
            }
        }

        /// <summary>
        /// Holds one compiled set per schema kind for a single source; any of them may be null when
        /// its load failed or was not attempted.
        /// </summary>
        private class SchemaSetGroup
        {
            private XmlSchemaSet _mBaseSet;
            private XmlSchemaSet _mInfoSet;
            private XmlSchemaSet _mModuleSet;
            private XmlSchemaSet _mDictSet;
            private XmlSchemaSet _mConfigSet;

            public XmlSchemaSet GetBaseSet()
            {
                return _mBaseSet;
            }

            public void SetBaseSet(XmlSchemaSet value)
            {
                _mBaseSet = value;
            }

            public XmlSchemaSet GetInfoSet()
            {
                return _mInfoSet;
            }

            public void SetInfoSet(XmlSchemaSet value)
            {
                _mInfoSet = value;
            }

            public XmlSchemaSet GetModuleSet()
            {
                return _mModuleSet;
            }

            public void SetModuleSet(XmlSchemaSet value)
            {
                _mModuleSet = value;
            }

            public XmlSchemaSet GetDictSet()
            {
                return _mDictSet;
            }

            public void SetDictSet(XmlSchemaSet value)
            {
                _mDictSet = value;
            }

            public XmlSchemaSet GetConfigSet()
            {
                return _mConfigSet;
            }

            public void SetConfigSet(XmlSchemaSet value)
            {
                _mConfigSet = value;
            }
        }

        /// <summary>
        /// Picks which set of each SchemaSetGroup GetSchemaSets returns.
        /// </summary>
        internal enum SchemaKind
        {
            Base = 0,
            Info = 1,
            Module = 2,
            Dict = 3,
            Config = 4,
        }
    }
}
