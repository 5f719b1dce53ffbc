using System.Collections.Generic;

namespace EcEniEngine
{
    /// <summary>
    /// The engine's own settings: the app it belongs to and the cache of the module descriptions
    /// read from description files.
    /// </summary>
    internal class Configuration
    {
        private readonly EcEniEngineApp m_App;

        internal Configuration()
        {
            this.Esi = new EsiHandling();
        }

        internal Configuration(EcEniEngineApp app) : this()
        {
            this.m_App = app;
        }

        internal EsiHandling Esi { get; private set; }

        /// <summary>
        /// Module descriptions by module type, and the ids the modules were trained with.
        /// </summary>
        internal class EsiHandling
        {
            private Dictionary<string, byte[]> m_ModuleCache = new Dictionary<string, byte[]>();

            private Dictionary<string, uint> m_TrainedModuleIds = new Dictionary<string, uint>();

            internal Dictionary<string, byte[]> GetModuleCache()
            {
                return this.m_ModuleCache;
            }

            internal void ClearCache()
            {
                this.m_ModuleCache.Clear();
            }

            internal void CopyFrom(EsiHandling other)
            {
                this.m_ModuleCache = new Dictionary<string, byte[]>(other.m_ModuleCache);
                this.m_TrainedModuleIds = new Dictionary<string, uint>(other.m_TrainedModuleIds);
            }

            /// <summary>
            /// Keeps only the modules that one of the given devices still uses.
            /// </summary>
            internal void RepackCache(IEnumerable<EcEniDevice> devices)
            {
                var used = new HashSet<string>();
                foreach (EcEniDevice device in devices)
                {
                    foreach (EcEniSlave slave in device.Slaves)
                    {
                        if (slave.MdpData == null)
                            continue;
                        foreach (EcEniSlaveMdp.SlotModule slotModule in slave.MdpData.SlotModulePairs)
                        {
                            if (slotModule.ModuleEntry != null && slotModule.ModuleEntry.ModuleType != null)
                                used.Add(slotModule.ModuleEntry.ModuleType);
                        }
                    }
                }
                foreach (string key in new List<string>(this.m_ModuleCache.Keys))
                {
                    if (!used.Contains(key))
                        this.m_ModuleCache.Remove(key);
                }
            }

            /// <summary>
            /// Forgets the trained ids; with clearCache the module descriptions go as well.
            /// </summary>
            internal void ClearAllTrainedModuleIds(bool clearCache)
            {
                this.m_TrainedModuleIds.Clear();
                if (clearCache)
                {
                    this.m_ModuleCache.Clear();
                }
            }
        }
    }
}
