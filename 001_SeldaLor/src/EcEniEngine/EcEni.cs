/*
 * Wraps an ENI engine app and an ESI manager behind EcEniFile, which owns one device and a cache
 * of ESI slave descriptions, and turns engine notifications into error strings. Slave lookups go
 * through EsiSlaveCacheImpl. Entries with UniqueId 0 stand for descriptions found by vendor,
 * product code and revision, numbered entries are found by id, and fake entries are found by a
 * path built from that identity. A cache miss falls back to the device loading a description, and
 * CreateEsiSlave then falls back to a dummy slave that is itself cached. Lookups hand out copies
 * made by the device unless forTryOnly asks for the cached instance, and a Modified flag decides
 * when the serialized cache bytes and the engine's module cache are rebuilt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Serialization;

namespace EcEniEngine
{
    // EniFactory wrapper (ENI engine wrapper)
    // =============================================================================
    // =============================================================================

    public abstract class EcProgress
    {
        /// <summary>
        /// Each subclass defines what the bool results mean; this class itself only keeps track of
        /// which reporter is current.
        /// </summary>
        public abstract void UseProgress(int start, int end);
        public abstract bool SetProgress(int value);
        public abstract bool UpdateProgress();
        public abstract bool CancelPressed();
        public abstract void EnableLongTimeNotification();

        /// <summary>
        /// Static, so there is one slot for the whole process; assigning Current replaces any
        /// reporter already set, and assigning null clears it.
        /// </summary>
        static EcProgress _current;

        public static EcProgress Current
        {
            get { return _current; }
            set { _current = value; }
        }

        /// <summary>
        /// True whenever a reporter is installed, whether or not it has started or been cancelled.
        /// </summary>
        public static bool IsRunning()
        {
            return  Current != null;
        }
    }
    // =========================================================================
    public class EcEniFile : IDisposable
    {
        /// <summary>
        /// Gets every engine notification that HideErrors does not suppress, including codes that
        /// are never added to the error list.
        /// </summary>
        public interface IErrorHandler
        {
            void HandleEniEngineNotification(EcEniEngineCode code, params object[] args);
        };

        /// <summary>
        /// May be null; then notifications are recorded only in the error list.
        /// </summary>
        readonly IErrorHandler _errorHandler;

        /// <summary>
        /// Static and shared by all EcEniFile instances; only a constructor given a non-null
        /// manager sets it, so an instance built without one keeps whatever an earlier instance
        /// installed.
        /// </summary>
        static IEcDataIo _ioManager;

        // eni engine app instance
        EcEniEngineApp _eniFactory;
        // esi manager instance
        EcEsiManager _esiManager;
        // language which is used to display esi texts
        string _languageTag;
        // the eni engine error list
        List<string> _eniFactoryErrors;
        // the slaves and board modules container
        EcEniDevice _device;
        // the esi file cache
        EsiSlaveCacheImpl _esiSlaveCache;
        // indicates that engine notifications are suppressed
        bool _hideErrors;

        public EcEniEngineApp EniEngine
        {
            get
            {
                return _eniFactory;
            }
            private set
            {
                _eniFactory = value;
            }
        }

        public EcEsiManager EsiManager
        {
            get
            {
                return _esiManager;
            }
            private set
            {
                _esiManager = value;
            }
        }

        public string LanguageTag
        {
            get
            {
                return _languageTag;
            }
            set
            {
                _languageTag = value;
            }
        }

        /// <summary>
        /// Filled by OnEngineNotification with formatted messages and emptied by Clear.
        /// </summary>
        public List<string> EniEngineErrors
        {
            get
            {
                return _eniFactoryErrors;
            }
            private set
            {
                _eniFactoryErrors = value;
            }
        }

        public EcEniDevice Device
        {
            get
            {
                return _device;
            }
            private set
            {
                _device = value;
            }
        }

        public EsiSlaveCacheImpl EsiSlaveCache
        {
            get
            {
                return _esiSlaveCache;
            }
            private set
            {
                _esiSlaveCache = value;
            }
        }

        /// <summary>
        /// While true, OnEngineNotification drops notifications entirely: the handler is not called
        /// and nothing is added to the error list.
        /// </summary>
        public bool HideErrors
        {
            get
            {
                return _hideErrors;
            }
            set
            {
                _hideErrors = value;
            }
        }

        /// <summary>
        /// Yields null, after logging through the assert, while no instance has yet been given an
        /// IO manager.
        /// </summary>
        public static IEcDataIo GlobalIoManager
        {
            get
            {
                // The assert call yields true when its condition is false, which is why the early
                // return sits inside the if; the other guards in this class follow the same
                // pattern.
                if (EcResources.Logger.InternalError.AssertArgument(_ioManager != null, "ioManager is null"))
                {
                    return null;
                }

                return _ioManager;
            }
        }

        /// <summary>
        /// Each step takes the object built before it: the manager is created on the engine, the
        /// device on this file, and the cache on that device, so the order can't be rearranged.
        /// </summary>
        public EcEniFile(IErrorHandler errorHandler = null, IEcDataIo ioManager = null)
        {
            if (ioManager != null)
            {
                _ioManager = ioManager;
            }

            _errorHandler = errorHandler;
            EniEngineErrors = new List<string>();
            // Defaults to "en"; set LanguageTag before parsing, since CreateEsiSlaveFromEsiFile
            // passes it to the ESI parser.
            LanguageTag = "en";
            EniEngine = new EcEniEngineApp();
            // Hooked before the manager and device are built, so any notification raised while
            // building them is already routed through OnEngineNotification.
            EniEngine.SetNotificationHandler(OnEngineNotification);
            EsiManager = EcEsiManager.Create(EniEngine);
            Device = EcEniDevice.CreateDevice(this);
            EsiSlaveCache = new EsiSlaveCacheImpl(Device);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the managed path does work; the engine and manager are just dropped, while the
        /// cache is cleared before the device it refers to is disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            EniEngine = null;
            EsiManager = null;
            EsiSlaveCache.Dispose();
            EsiSlaveCache = null;
            Device.Dispose();
            Device = null;
        }

        /// <summary>
        /// Forwards the code and its arguments to the handler first, then records an error string
        /// only for high codes.
        /// </summary>
        void OnEngineNotification(EcEniEngineCode d, params object[] args)
        {
            if (_hideErrors)
            {
                return;
            }

            if (_errorHandler != null)
            {
                _errorHandler.HandleEniEngineNotification(d, args);
            }

            // Example: a code whose numeric value is 350 reaches the handler only, while one of
            // 400 or more is also formatted, with its name used as the format string for args, and
            // stored.
            if((int)d < 400)
            {
                return;
            }

            // Add error status string
            _eniFactoryErrors.Add(string.Format(EcEniEngineCodeHelper.GetName(d), args));
        }

        /// <summary>
        /// Empties the engine's module cache; cached slaves are left alone, so ReloadEsiData(true)
        /// pairs this with clearing trained module ids.
        /// </summary>
        public void ClearModulesCache()
        {
            if (EcResources.Logger.InternalError.AssertArgument(EniEngine != null, "EniEngine is null"))
            {
                return;
            }

            EniEngine.GetEsiHandling().ClearCache();
        }

        /// <summary>
        /// Overwrites this engine's module cache with another instance's; only the instance is
        /// null-checked, so its EniEngine must still be set, which it no longer is after Dispose.
        /// </summary>
        public void CopyModulesCache(EcEniFile appInstance)
        {
            if (EcResources.Logger.InternalError.AssertArgument(appInstance != null, "appInstance is null"))
            {
                return;
            }

            if (EcResources.Logger.InternalError.AssertArgument(EniEngine != null, "EniEngine is null"))
            {
                return;
            }

            EniEngine.GetEsiHandling().CopyFrom(appInstance.EniEngine.GetEsiHandling());
        }

        /// <summary>
        /// Repacks the engine's module cache against this file's device.
        /// </summary>
        public void RepackModulesCache()
        {
            if (EcResources.Logger.InternalError.AssertArgument(EniEngine != null, "EniEngine is null"))
            {
                return;
            }

            // Only this file's device is passed, so repacking keeps what its slaves use.
            var devices = new List<EcEniDevice>() { Device };

            EniEngine.GetEsiHandling().RepackCache(devices);
        }

        /// <summary>
        /// Starts over with a new device and a cache bound to it; the engine, ESI manager, language
        /// tag and module cache stay, so module data survives a Clear.
        /// </summary>
        public void Clear()
        {
            EniEngineErrors.Clear();
            Device = EcEniDevice.CreateDevice(this);
            EsiSlaveCache.Clear(Device);
        }

        /// <summary>
        /// Leaves ignoreUniqueId false, so only UniqueId 0 entries match; a miss may load a
        /// description through the device and cache it.
        /// </summary>
        public EcEniSlave FindEsiSlave(uint vendorId, uint productCode, uint? revisionNo, bool forTryOnly = false)
        {
            return EsiSlaveCache.FindEsiSlave(vendorId, productCode, revisionNo, forTryOnly);
        }

        /// <summary>
        /// Unlike FindEsiSlave, a loaded description that is not valid yields null, and fake
        /// entries for the identity are left in place.
        /// </summary>
        public EcEniSlave FindEsiSlaveOnly(uint vendorId, uint productCode, uint? revisionNo, bool forTryOnly = false)
        {
            return EsiSlaveCache.FindEsiSlaveOnly(vendorId, productCode, revisionNo, forTryOnly);
        }

        /// <summary>
        /// Matches on the fake path built from the identity, whatever the entry's UniqueId.
        /// </summary>
        public EcEniSlave FindFakeEsiSlave(uint vendorId, uint productCode, uint? revisionNo, bool forTryOnly = false)
        {
            return EsiSlaveCache.FindFakeEsiSlave(vendorId, productCode, revisionNo, forTryOnly);
        }

        /// <summary>
        /// True when a UniqueId 0 entry with exactly this identity or a fake entry for it is
        /// cached.
        /// </summary>
        public bool IsEsiSlaveAvailable(EcEniSlave slave)
        {
            return EsiSlaveCache.IsEsiSlaveAvailable(slave);
        }

        /// <summary>
        /// Never returns null, since a dummy slave stands in for a missing description.
        /// </summary>
        public EcEniSlave CreateEsiSlave(uint vendorId, uint productCode, uint? revisionNo)
        {
            // look up the esi file cache
            var esiSlave = FindEsiSlave(vendorId, productCode, revisionNo);

            // A hit is a copy made by the device, but on a miss the dummy itself is cached and
            // returned, so later changes to it change the cache entry.
            if (esiSlave == null)
            {
                // we have no cached esi file for the specified product code and revision no
                esiSlave = CreateDummySlave(vendorId, productCode, revisionNo);
                EsiSlaveCache.Add(esiSlave);
            }

            return esiSlave;
        }

        /// <summary>
        /// Like CreateEsiSlave(vendorId, productCode, revisionNo); a cached ESI slave created
        /// from the ESI cache device deviceId is preferred (devices of one identity in one file).
        /// With forTryOnly the cached slave itself is returned instead of a copy.
        /// </summary>
        public EcEniSlave CreateEsiSlave(uint vendorId, uint productCode, uint? revisionNo, int? deviceId, bool forTryOnly)
        {
            // Only UniqueId 0 entries with this DeviceId are considered; a null deviceId or no
            // match falls through to the identity lookup.
            var esiSlave = deviceId == null ? null : EsiSlaveCache.FindEsiSlaveByDeviceId(deviceId.Value, forTryOnly);
            if (esiSlave != null)
            {
                return esiSlave;
            }

            // forTryOnly is passed on here too, so with it set a hit is the cached instance, not a
            // copy.
            esiSlave = FindEsiSlave(vendorId, productCode, revisionNo, forTryOnly);
            if (esiSlave == null)
            {
                esiSlave = CreateDummySlave(vendorId, productCode, revisionNo);
                EsiSlaveCache.Add(esiSlave);
            }

            return esiSlave;
        }

        // create a dummy esi file because no esi file can be found 
        public EcEniSlave CreateDummySlave(uint vendorId, uint productCode, uint? revisionNo)
        {
            // Only the identity is filled in: vendor into File.Id, product code into EsiInfo.Index
            // and revision, possibly null, into EsiInfo.Limit; this method assigns no path, ESI
            // data or station address.
            var esiSlave = new EcEniSlave(Device);
            esiSlave.GetSlaveContext().File.Id = vendorId;
            esiSlave.GetSlaveContext().EsiInfo.Index = productCode;
            esiSlave.GetSlaveContext().EsiInfo.Limit = revisionNo;

            return esiSlave;
        }

        /// <summary>
        /// Any exception from opening or parsing the file becomes null, and the using block closes
        /// the file either way.
        /// </summary>
        public EcEniSlave CreateEsiSlaveFromEsiFile(string filename, uint vendorId, uint productCode, uint revisionNo)
        {
            try
            {
                // import esi data into eni document
                using (var stream = File.OpenRead(filename))
                {
                    return CreateEsiSlaveFromEsiFile(stream, filename, vendorId, productCode, revisionNo, null);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null on a parse failure, a missing vendor, a vendor id mismatch or no device
        /// with exactly this product code and revision; otherwise it builds, initializes and caches
        /// a slave and returns that cached instance, not a copy.
        /// </summary>
        public EcEniSlave CreateEsiSlaveFromEsiFile(Stream stream, string fileName, uint vendorId, uint productCode, uint revisionNo, EsiReferenceList infoReferences, bool ignoreEsiSchema = false)
        {
            if (EcResources.Logger.InternalError.Assert(stream != null, "stream is null"))
                return null;
            
            // parse esi file
            var esiFile = EsiManager.ParseEsiFile(stream, fileName, LanguageTag, null, ignoreEsiSchema, infoReferences);
            if (EcResources.Logger.InternalError.AssertArgument(esiFile != null, "The ESI file could not be parsed (Maybe the file contains errors)"))
            {
                // parsing of the esi file failed
                return null;
            }

            if (EcResources.Logger.InternalError.AssertArgument(esiFile.Vendor != null, "There is no vendor information in the ESI file"))
            {
                return null;
            }

            // check sdb file vendor id
            if (esiFile.Vendor.Id != vendorId)
                return null;

            // find matching device which matches specified product code and revision no
            var device = esiFile.Devices.FirstOrDefault(d => d.ProductCode == productCode && 
                                                                d.RevisionNo == revisionNo);
            // When several devices share the product code and revision, FirstOrDefault took the
            // first one listed in the file.
            if (device == null)
            {
                // no matching device found
                return null;
            }

            // create new slave
            var esiSlave = new EcEniSlave(Device);

            // assign esi file name
            var esiInfo = esiSlave.GetSlaveContext().File;
            // Real entries keep the ESI file name as Path, while fake entries are recognized by a
            // path built with BuildFakeSlaveName.
            esiInfo.Path = fileName;

            // assign physics
            esiSlave.GetPortPhysicsString().SetFromString(device.Physics);

            // assign esi data
            esiInfo.Kind = EsiManager.ReadEsiFile(stream, fileName, device.IdxCnt, infoReferences)?.ToCategory();

            // assign vendor
            esiInfo.Id = esiFile.Vendor.Id;
            esiInfo.Name = esiFile.Vendor.Name;

            // assign icon image
            esiSlave.IconAsBytes = device.ImageData;

            // assign station address
            esiSlave.GetSlaveContext().Config.PhysAddress = Device.NextStationAddress;

            // The shared error list is emptied first, so that only errors raised by
            // applying the description defaults are copied to this slave.
            Device.AppInstance.EniEngineErrors.Clear();
            // Applies the description's defaults using the selection mode from the document
            // options; errors raised here land in the app instance's error list.
            esiSlave.GetSlaveContext().ApplySelection(esiSlave.GetEniDocument().Options.SelectionMode, false);

            // Errors are moved, not copied, so the shared list is empty again for the next slave.
            if (Device.AppInstance.EniEngineErrors.Count > 0)
            {
                // copy esi error list
                esiSlave.EniEngineErrors.AddRange(Device.AppInstance.EniEngineErrors);
                Device.AppInstance.EniEngineErrors.Clear();
            }

            // The finishing steps run only after the defaults are applied and their errors
            // collected.
            esiSlave.GetSlaveContext().Update();
            esiSlave.Init();
            esiSlave.GenerateDefaultSlaveName();

            // add new esi slave to cache
            EsiSlaveCache.Add(esiSlave);

            return esiSlave;
        }

        /// <summary>
        /// Drops a real description and keeps a fake one for the same identity, so the identity
        /// still counts as known.
        /// </summary>
        public void RemoveEsiSlaveFromCache(EcEniSlave slave)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slave!=null, "slave is null"))
            {
                return;
            }

            // fake slaves can't be removed from cache because the fake slave is the indicator that not valid esi information is available
            if (slave.IsFakeEsiSlave)
            {
                // The fake entry is the marker that no valid description exists, so removing it
                // would lose that information.
                return;
            }

            // remove original esi information
            EsiSlaveCache.Remove(slave);
            // recreate fake esi slave info
            var esiSlave = FindFakeEsiSlave(slave.VendorId, slave.ProductCode, slave.RevisionNo, true);
            // forTryOnly true returns the cached fake itself; only when none exists is a copy of
            // the removed slave added in its place.
            if (esiSlave == null)
            {
                esiSlave = EcEniSlave.CreateCopyOfSlave(Device.Document, slave);
                EsiSlaveCache.Add(esiSlave);
            }

            // repack module description file
            RepackModulesCache();
        }

        #region GeniAccess

        /// <summary>
        /// Passes on the device's result, so false means the ENI could not be written.
        /// </summary>
        public bool Write(string file)
        {
            return Device.GenerateEni(file);
        }

        #endregion

        /// <summary>
        /// Takes EcEniFile, so it is an overload and not an override of object.Equals; default
        /// equality elsewhere does not use it.
        /// </summary>
        public bool Equals(EcEniFile file)
        {
            if (EcResources.Logger.InternalError.AssertArgument(file != null, "file is null"))
            {
                return false;
            }

            // compare slave count
            if (Device.Groups.Count != file.Device.Groups.Count)
            {
                return false;
            }

            // Both ENI outputs are generated into memory and compared; a failure to generate
            // either one gives false rather than an exception.
            byte[] a;
            
            using (MemoryStream mem = new MemoryStream())
            {
                // create byte array
                if (!Device.GenerateEni(mem))
                {
                    return false;
                }
                
                a = mem.ToArray();
            }

            byte[] b;

            using (MemoryStream mem = new MemoryStream())
            {
                // create byte array
                if (!file.Device.GenerateEni(mem))
                {
                    return false;
                }

                b = mem.ToArray();
            }

            // The length check returns early for outputs of different sizes before the
            // byte-by-byte comparison.
            return a.Length == b.Length && a.SequenceEqual(b);
        }

        #region cached esi access
        /// <summary>
        /// Holds the cached ESI slaves of one device together with a serialized image of them and a
        /// counter for handing out unique ids.
        /// </summary>
        public class EsiSlaveCacheImpl : IDisposable
        {
            /// <summary>
            /// Device that copies and loads slaves; Clear rebinds it and Dispose drops it.
            /// </summary>
            EcEniDevice _device;
            /// <summary>
            /// UniqueId 0 marks descriptions found by identity, a nonzero id marks an entry found
            /// by id, and fake entries are told apart by their path.
            /// </summary>
            List<EcEniSlave> _slaveCache;
            /// <summary>
            /// Serialized, normalized bytes of cache entries, filled lazily by
            /// FindEsiSlaveByContent.
            /// </summary>
            Dictionary<EcEniSlave, byte[]> _slaveBytesCache;
            /// <summary>
            /// Highest id handed out or loaded; 0 after Clear.
            /// </summary>
            uint _lastEsiSlaveId;
            /// <summary>
            /// Last serialized image of the cache; null means it has to be built.
            /// </summary>
            byte[] _repackedModules;
            bool _modified;

            /// <summary>
            /// Pre-increments, so after Clear the first id is 1; 0 is never handed out and keeps
            /// meaning "no id".
            /// </summary>
            public uint NextUniqueId
            {
                get
                {
                    return ++_lastEsiSlaveId;
                }
            }

            /// <summary>
            /// Within this class Add, Remove, Set, both ReloadEsiData overloads and a load in
            /// FindEsiSlave set it, while Clear and SetAsBytes reset it.
            /// </summary>
            public bool Modified
            {
                get
                {
                    return _modified;
                }

                set
                {
                    _modified = value;
                }
            }


            public int Count
            {
                get
                {
                    return _slaveCache.Count;    
                }
            }

            /// <summary>
            /// Starts from the same empty state Clear produces.
            /// </summary>
            public EsiSlaveCacheImpl(EcEniDevice device)
            {
                Clear(device);
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Empties the cache, then drops the device reference.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (!disposing)
                {
                    return;
                }

                Clear(_device);
                _device = null;
            }

            /// <summary>
            /// Replaces the lists instead of emptying them, so a list handed out earlier by Get
            /// keeps its old contents.
            /// </summary>
            public void Clear(EcEniDevice device)
            {
                Modified = false;
                _device = device;
                _slaveCache = new List<EcEniSlave>();
                _slaveBytesCache = new Dictionary<EcEniSlave, byte[]>();
                _repackedModules = null;
                _lastEsiSlaveId = 0;
            }

            /// <summary>
            /// The given slave is not stored; a copy carrying the id is added and returned.
            /// </summary>
            public EcEniSlave Add(uint esiSlaveId, EcEniSlave slave)
            {
                var esiSlaveNew = slave.Copy();
                esiSlaveNew.UniqueId = esiSlaveId;
                Add(esiSlaveNew);

                return esiSlaveNew;
            }

            /// <summary>
            /// Duplicates are not checked, so adding the same identity twice gives two entries, and
            /// identity lookups return the first.
            /// </summary>
            public void Add(EcEniSlave slave)
            {
                Modified = true;
                _slaveCache.Add(slave);
            }

            /// <summary>
            /// Marks the cache modified even when the slave was not in it.
            /// </summary>
            public void Remove(EcEniSlave slave)
            {
                Modified = true;
                _slaveCache.Remove(slave);
            }

            /// <summary>
            /// Throws for an index outside 0 to Count - 1.
            /// </summary>
            public EcEniSlave Get(int idx)
            {
               return _slaveCache[idx];
            }

            /// <summary>
            /// Returns the live list, so changes made through it skip the Modified flag.
            /// </summary>
            public List<EcEniSlave> Get()
            {
                return _slaveCache;
            }

            /// <summary>
            /// Rebuilds the image when none exists or the cache changed, optionally repacking the
            /// module cache first; Modified is not reset here, so while it stays true each call
            /// serializes again.
            /// </summary>
            public byte[] GetAsBytes(bool repackModulesCache = true)
            {
                if (_repackedModules == null || Modified)
                {
                    if (repackModulesCache)
                    {
                        RepackModulesCache();
                    }

                    using (var mem = new MemoryStream())
                    {
                        EcEniSlaveCacheSerializer.Serialize(_device.AppInstance, mem);
                        _repackedModules = mem.ToArray();
                    }
                }

                return _repackedModules;
            }

            /// <summary>
            /// Repacks only when the image is missing or the cache changed, by calling the app
            /// instance's RepackModulesCache.
            /// </summary>
            public void RepackModulesCache()
            {
                if (_repackedModules == null || Modified)
                {
                    _device.AppInstance.RepackModulesCache();
                }
            }

            /// <summary>
            /// Reloads the defaults of the entry behind this slave, matched by id or by identity;
            /// if no entry matches, nothing happens.
            /// </summary>
            public void ReloadEsiData(EcEniSlave slave)
            {
                var esiSlave = FindOrgEsiSlave(slave);
                if (esiSlave != null)
                {
                    esiSlave.ReloadEsiDefaults();
                    Modified = true;
                }
            }

            /// <summary>
            /// Checks that every non-fake entry can still be loaded by identity; an empty cache, or
            /// one holding only fake entries, gives true.
            /// </summary>
            public bool CanReloadEsiData()
            {
                foreach (EcEniSlave slave in _slaveCache)
                {
                    if (slave.IsFakeEsiSlave)
                    {
                        continue;
                    }

                    // The last argument true asks the device for a try-only load; the result is
                    // only checked for null, then dropped.
                    EcEniSlave esiSlave = EcEniSlave.CreateSlave(_device, 
                                                                    slave.VendorId, 
                                                                    slave.ProductCode, 
                                                                    slave.RevisionNo, 
                                                                    true); 
                    if (esiSlave == null)
                    {
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// Reloads the defaults of every entry, fake ones included, and refuses to run when any
            /// real entry can no longer be loaded.
            /// </summary>
            public void ReloadEsiData(bool resetModulesCache)
            {
                if (EcResources.Logger.InternalError.Assert(CanReloadEsiData(), "Reload not possible because esi information lost due to esi update"))
                {
                    return;
                }

                // Clearing the module cache and the trained ids must happen together and before
                // the reload, because the rebuilt module cache assigns new module ids.
                if (resetModulesCache)
                {
                    // clear the slave modules cache.modules.xml
                    _device.AppInstance.ClearModulesCache();
                    // clear trained file id because the modules.xml file will be recreated and modules will get diferent ids
                    _device.AppInstance.EniEngine.GetEsiHandling().ClearAllTrainedModuleIds(true);
                }

                foreach (EcEniSlave esiSlave in _slaveCache)
                {
                    esiSlave.ReloadEsiDefaults();
                }

                Modified = true;
            }

            /// <summary>
            /// Writes the cache contents, sorted by Type, and the module cache keys to the trace
            /// output, framed by start and end lines.
            /// </summary>
            public void Dump(string name = "")
            {
                System.Diagnostics.Trace.WriteLine("Esi Slave Cache Start: " + name);
                
                // Goes through the app instance's cache rather than this list.
                var slaveCache = _device.AppInstance.EsiSlaveCache.Get();

                var esiSlaves = slaveCache.OrderBy(esiSlave => esiSlave.Type).ToList();

                System.Diagnostics.Trace.WriteLine("Slave Cache Size: " + esiSlaves.Count);
                
                foreach (var esiSlave in esiSlaves)
                {
                    System.Diagnostics.Trace.WriteLine("Esi: " + esiSlave.Type);
                }

                // Lists the engine's module cache keys after the slave entries.
                var moduleCache = _device.AppInstance.EniEngine.GetEsiHandling().GetModuleCache();
                
                System.Diagnostics.Trace.WriteLine("Modules Cache Size: " + moduleCache.Count);
                if (moduleCache.Count > 0)
                {
                    foreach (var item in moduleCache)
                    {
                        System.Diagnostics.Trace.WriteLine("Esi: " + item.Key);
                    }
                }

                System.Diagnostics.Trace.WriteLine("Esi Slave Cache End");
            }

            /// <summary>
            /// Saves the XML form of the cache to the given path; errors from saving are not
            /// caught.
            /// </summary>
            public void DumpToFile(string fname)
            {
                var doc = GetAsXmlDocument();
                doc.Save(fname);
            }

            /// <summary>
            /// Produces the XML form through the serializer, without touching the byte image or the
            /// Modified flag.
            /// </summary>
            public XmlDocument GetAsXmlDocument()
            {
                // get the contents of the esi file cache as xml node
                return EcEniSlaveCacheSerializer.Serialize(_device.AppInstance);
            }

            /// <summary>
            /// Returns the serializer's V3.0 form of the cache without changing the cache itself.
            /// </summary>
            public byte[] UpgradeToV30()
            {
                // get the contents of the esi file cache upgraded to the V3.0 format
                return EcEniSlaveCacheSerializer.UpgradeToV30(_device.AppInstance);
            }

            #region Serializer

            /// <summary>
            /// Adopts the given list itself rather than a copy, then moves the id counter past
            /// every id in it.
            /// </summary>
            public void Set(List<EcEniSlave> esiSlaves)
            {
                Modified = true;
                _slaveCache = esiSlaves;
                UpdateLastEsiSlaveId();
            }

            /// <summary>
            /// After Set marks the cache modified, the input bytes are kept as the image and
            /// Modified is reset, so GetAsBytes returns these same bytes until the next change.
            /// </summary>
            public void SetAsBytes(byte[] esiSlaves)
            {
                // assign cache contents to the esi file cache
                Set(EcEniSlaveCacheSerializer.Deserialize(_device.AppInstance, esiSlaves));
                _repackedModules = esiSlaves;
                Modified = false;
            }

            /// <summary>
            /// Leaves Modified true, so the next GetAsBytes serializes anew.
            /// </summary>
            public void SetAsXmlDocument(XmlDocument esiSlaves)
            {
                // assign cache contents to the esi file cache
                Set(EcEniSlaveCacheSerializer.Deserialize(_device.AppInstance, esiSlaves));
            }

            #endregion

            /// <summary>
            /// Example: entries with ids 0, 3 and 7 set the counter to 7, so NextUniqueId returns 8
            /// next.
            /// </summary>
            void UpdateLastEsiSlaveId()
            {
                _lastEsiSlaveId = 0;
                foreach (EcEniSlave esiSlave in _slaveCache)
                {
                    if (esiSlave.UniqueId > _lastEsiSlaveId)
                    {
                        _lastEsiSlaveId = esiSlave.UniqueId;
                    }
                }
            }

            /// <summary>
            /// Serializes a normalized copy of the slave; with cacheResult set, a slave's bytes are
            /// computed once and reused on later calls.
            /// </summary>
            byte[] GetAsBytes(EcEniSlave slave, bool cacheResult)
            {
                if(cacheResult && _slaveBytesCache.ContainsKey(slave))
                {
                    return _slaveBytesCache[slave];
                }

                // Fields that differ between placed copies of one description (id, address, name,
                // file path, identification settings) are blanked, so two such copies serialize to
                // the same bytes.
                EcEniSlave slave2 = slave.Copy();
                slave2.UniqueId = 0;
                slave2.Address = 0;
                slave2.Name = "";
                
                slave2.GetSlaveContext().File.Path = "";
                slave2.SettingsData.Settings.IdentificationActive = false;
                slave2.SettingsData.Settings.IdentificationValue = null;
                slave2.SettingsData.Settings.IdentificationAdo = 0;

                var slave2data = slave2.SerializeToBytes();

                if(cacheResult)
                {
                    _slaveBytesCache.Add(slave, slave2data);
                }

                return slave2data;
            }

            /// <summary>
            /// Among entries with the same identity, returns the first whose normalized bytes equal
            /// the slave's, or null.
            /// </summary>
            public EcEniSlave FindEsiSlaveByContent(EcEniSlave slave)
            {
                // The probe slave is not cached, since its content may change between calls, while
                // cache entries at 810 are cached.
                var slavebytes = GetAsBytes(slave, false);
                var esiSlaves = _slaveCache.Where(s => s.VendorId == slave.VendorId && 
                                                       s.ProductCode == slave.ProductCode && 
                                                       s.RevisionNo == slave.RevisionNo);
                
                foreach (var esiSlave in esiSlaves)
                {
                    var esiSlavebytes = GetAsBytes(esiSlave, true);

                    if (slavebytes.SequenceEqual(esiSlavebytes))
                    {
                        return esiSlave;
                    }
                }

                return null;
            }

            /// <summary>
            /// Id 0 gives null, because 0 marks entries found by identity and not by id.
            /// </summary>
            public EcEniSlave FindEsiSlaveById(uint uniqueId, bool forTryOnly = false)
            {
                if(uniqueId == 0)
                {
                    return null;
                }

                var esiSlave = _slaveCache.FirstOrDefault(d => d.UniqueId == uniqueId);
                if (esiSlave != null)
                {
                    return forTryOnly ? esiSlave : _device.CopySlave(esiSlave);
                }
                return null;
            }

            /// <summary>
            /// Returns the cached entry itself, never a copy: by id when the slave has one, else
            /// the UniqueId 0 entry with the exact same revision.
            /// </summary>
            public EcEniSlave FindOrgEsiSlave(EcEniSlave slave)
            {
                if(slave.UniqueId > 0)
                {
                    return _slaveCache.FirstOrDefault(d => d.UniqueId == slave.UniqueId);
                }

                return _slaveCache.FirstOrDefault(d => d.UniqueId == 0 && 
                                                              d.VendorId == slave.VendorId && 
                                                              d.ProductCode == slave.ProductCode && 
                                                              d.RevisionNo == slave.RevisionNo);
            }

            /// <summary>
            /// A null revisionNo matches any revision, taking the first in list order;
            /// ignoreUniqueId lets numbered entries match as well.
            /// </summary>
            public EcEniSlave FindEsiSlave(uint vendorId, uint productCode, uint? revisionNo, bool forTryOnly = false, bool ignoreUniqueId = false)
            {
                // look up the esi file cache for the matching esi file
                var esiSlave = _slaveCache.FirstOrDefault(d => ((ignoreUniqueId || d.UniqueId == 0) &&
                                                               d.VendorId == vendorId && 
                                                               d.ProductCode == productCode && 
                                                               (revisionNo == null || d.RevisionNo == revisionNo.Value)));
                
                // Hits return a device copy unless forTryOnly is set.
                if(esiSlave != null)
                {
                    return forTryOnly ? esiSlave : _device.CopySlave(esiSlave);
                }

                // try to load the corresponding SDB file from the ESI database               
                esiSlave = _device.CreateSlave(vendorId, productCode, revisionNo, false);
                
                // Marks the cache modified even when the loaded description turns out invalid and
                // is not added.
                if (esiSlave != null)
                {
                    Modified = true;
                    // succeeded, remove fake esi info for this device
                    var fakeEsiSlave = FindFakeEsiSlave(vendorId, productCode, revisionNo, true);

                    // forTryOnly true yielded the cached fake itself, so that instance is what
                    // gets removed once a real description is available.
                    if(fakeEsiSlave != null)
                    {
                        _slaveCache.Remove(fakeEsiSlave);
                    }

                    // only add if valid because we need to retry the xml file after error is corrected
                    if (esiSlave.IsEsiInfoValid)
                    {
                        Add(esiSlave);
                    }
                }

                // An invalid loaded description is still returned but not cached, so the next
                // lookup tries to load it again.
                if (esiSlave == null)
                {
                    return null;
                }

                return forTryOnly ? esiSlave : _device.CopySlave(esiSlave);
            }

            /// <summary>
            /// The cached ESI slave created from the ESI cache device deviceId (a copy unless
            /// forTryOnly); null when none is cached.
            /// </summary>
            public EcEniSlave FindEsiSlaveByDeviceId(int deviceId, bool forTryOnly = false)
            {
                // Only UniqueId 0 entries are searched, so numbered entries with the same DeviceId
                // are skipped.
                var esiSlave = _slaveCache.FirstOrDefault(d => d.UniqueId == 0 && d.DeviceId == deviceId);
                if (esiSlave == null)
                {
                    return null;
                }
                return forTryOnly ? esiSlave : _device.CopySlave(esiSlave);
            }

            /// <summary>
            /// Like FindEsiSlave but without removing fakes; a loaded description that is not valid
            /// is neither cached nor returned.
            /// </summary>
            public EcEniSlave FindEsiSlaveOnly(uint vendorId, uint productCode, uint? revisionNo, bool forTryOnly = false)
            {
                // look up the esi file cache for the matching esi file
                var esiSlave = _slaveCache.FirstOrDefault(d => d.UniqueId == 0 && 
                                                               d.VendorId == vendorId && 
                                                               d.ProductCode == productCode && 
                                                               (revisionNo == null || d.RevisionNo == revisionNo));
                if(esiSlave != null)
                {
                    return forTryOnly ? esiSlave : _device.CopySlave(esiSlave);
                }

                // try to load the xml file from the xml file database
                esiSlave = _device.CreateSlave(vendorId, productCode, revisionNo, forTryOnly);

                // forTryOnly is also passed to the device load, unlike in FindEsiSlave.
                if(esiSlave != null && esiSlave.IsEsiInfoValid)
                {
                    Add(esiSlave);
                }

                // A null or invalid load gives null.
                if (esiSlave == null || !esiSlave.IsEsiInfoValid)
                {
                    return null;
                }

                return forTryOnly ? esiSlave : _device.CopySlave(esiSlave);
            }

            /// <summary>
            /// Entries without a path are skipped; UniqueId plays no part in the match.
            /// </summary>
            public EcEniSlave FindFakeEsiSlave(uint vendorId, uint productCode, uint? revisionNo, bool forTryOnly = false)
            {
                // look up the esi file cache for the matching esi file
                var esiSlave = _slaveCache.FirstOrDefault(d => d.GetSlaveContext().File.Path != null &&
                                                               d.GetSlaveContext().File.Path.Equals(EcEniSlave.BuildFakeSlaveName(vendorId, productCode, revisionNo)));
                if(esiSlave != null)
                {
                    return forTryOnly ? esiSlave : _device.CopySlave(esiSlave);
                }
                
                return null;
            }

            /// <summary>
            /// Checks for a real UniqueId 0 entry with the exact identity first, then for a fake
            /// entry built from the same identity; either one counts.
            /// </summary>
            public bool IsEsiSlaveAvailable(EcEniSlave slave)
            {
                // look up the esi file cache for the original esi file
                if (_slaveCache.FirstOrDefault(d => d.UniqueId == 0 && 
                                                   d.VendorId == slave.VendorId && 
                                                   d.ProductCode == slave.ProductCode && 
                                                   d.RevisionNo == slave.RevisionNo) != null)
                {
                    return true;
                }

                // look up the esi file cache for the fake esi file
                if (_slaveCache.FirstOrDefault(d => d.GetSlaveContext().File.Path != null &&
                                                   d.GetSlaveContext().File.Path.Equals(EcEniSlave.BuildFakeSlaveName(slave.VendorId, slave.ProductCode, slave.RevisionNo))) != null)
                {
                    return true;
                }
        
                return false;
            }
        }
        #endregion
    }
}
