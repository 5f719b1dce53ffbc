namespace Topology
{
    using System.Collections.Generic;
    using App.Engine;
    using App.Ethercat.Configuration;
    using Localization;
    using Nodes;

    /// <summary>
    /// Model of one slave's entries, keyed by entry index in ascending order, tied to the session
    /// it was built in and the slave's address.
    /// </summary>
    internal class DeviceTopology
    {
        /// <summary>
        /// Filled only by the builder; callers receive this same dictionary, so any change they
        /// make to it changes the model.
        /// </summary>
        private SortedDictionary<uint, TopologyEntry> children;
        private EngineSession master;
        private uint address;
        private readonly ObjectDictionary objectDictionary;

        public SortedDictionary<uint, TopologyEntry> GetChildren()
        {
            return this.children;
        }

        private void SetChildren(SortedDictionary<uint, TopologyEntry> o)
        {
            this.children = o;
        }

        public EngineSession GetMaster()
        {
            return this.master;
        }

        public void SetMaster(EngineSession o)
        {
            this.master = o;
        }

        public uint GetAddress()
        {
            return this.address;
        }

        private void SetAddress(uint o)
        {
            this.address = o;
        }

        /// <summary>
        /// Private so that instances come only from Create, which fills the children once the
        /// dictionary has been read.
        /// </summary>
        private DeviceTopology(EngineSession o, uint p, ObjectDictionary q)
        {
            this.SetChildren(new SortedDictionary<uint, TopologyEntry>());
            this.SetMaster(o);
            this.SetAddress(p);
            this.objectDictionary = q;
        }

        /// <summary>
        /// Returns null when the slave is null or its dictionary cannot be built, so callers must
        /// check the result.
        /// </summary>
        public static DeviceTopology Create(SeldaLor.UpgradeV30.SeldaLor.EcSlave o, bool p = false)
        {
            TopologyBuilder builder = new TopologyBuilder(o.Device, o.Address);
            return builder.BuildTopology(o, p);
        }

        // internal classes
        #region TopologyBuilder
        /// <summary>
        /// A class that builds the entry topology of a slave.
        /// </summary>
        private class TopologyBuilder
        {
            // fields
            private readonly SeldaLor.UpgradeV30.SeldaLor.EcDevice device;
            private readonly uint address;

            /// <summary>
            /// Initializes a new TopologyBuilder instance using the provided parameters.
            /// </summary>
            /// <param name="o">The parent device of interest.</param>
            /// <param name="p">The address of the slave.</param>
            public TopologyBuilder(SeldaLor.UpgradeV30.SeldaLor.EcDevice o, uint p)
            {
                this.device = o;
                this.address = p;
            }

            /// <summary>
            /// Builds the entry topology of the given slave.
            /// </summary>
            /// <param name="o">The slave of interest.</param>
            /// <param name="p">Flag passed on to the dictionary build and to each entry copy.</param>
            /// <returns>The topology, or null on failure.</returns>
            public DeviceTopology BuildTopology(SeldaLor.UpgradeV30.SeldaLor.EcSlave o, bool p = false)
            {
                // AssertArgument returns true when the check fails, which here means a null slave.
                if (EcResources.Logger.InternalError.AssertArgument(o != null, Messages.yo()))
                {
                    return null;
                }

                // create vessel
                EngineSession group = this.device.GetProjectFile();

                // build the object dictionary of the slave
                DictionaryBuilder builder = new DictionaryBuilder(o.GetEniSlave());
                // The flag reaches both the dictionary build and every entry copy, so both see the
                // same setting.
                ObjectDictionary readout = builder.Build(p);
                if (readout == null)
                {
                    // catastrophic failure
                    return null;
                }

                // generate group
                DeviceTopology topology = new DeviceTopology(group, this.address, readout);

                // SortedDictionary.Add throws on a repeated key, so the dictionary's entry keys
                // must be distinct; a throw here leaves the partly built topology unreturned.
                foreach (KeyValuePair<uint, Entry2> kvp in readout.Entries())
                {
                    // create channel
                    TopologyEntry entry = new TopologyEntry(topology);

                    // copy entry data
                    entry.CopyFrom(kvp.Value, p);

                    // transfer channel
                    topology.GetChildren().Add(kvp.Key, entry);
                }

                // return group vessel
                return topology;
            }
        }
        #endregion
    }
}
