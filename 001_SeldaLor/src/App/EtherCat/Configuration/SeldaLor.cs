/*
 * Sets up an EtherCAT engine session and builds per-slave trees of object-dictionary records.
 * EngineSession owns the configuration, the core session, the EMI manager and an optional ESI
 * finder, and passes engine and core codes on to one optional listener. Core codes go through a
 * multicast handler chain that the suspended flag can silence. DeviceTree2 reads a slave's
 * dictionary with OdReader and copies each record into a TopologyNode, and each record segment
 * into a ChildNode, in a sorted map keyed like the source. Nodes hold a reference back to their
 * tree, and children hold one back to their node.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using EcResources;
using Logger = EcResources.Logger;

#region App.Ethercat.Configuration

namespace App.Ethercat.Configuration
{
    using App.Engine;

    /// <summary>
    /// Holds the objects of one session and is their single owner: Dispose releases the core, the
    /// devices and the configuration in a fixed order.
    /// </summary>
    internal class EngineSession : CoreSession.ICoreSession, IDisposable
    {
        /// <summary>
        /// The listener gets engine codes through OnNotify and core codes through ForwardCoreCode,
        /// which the constructor places in the notify chain.
        /// </summary>
        public interface IEngineListener
        {
            void ReceiveEngineCode(EcEniEngine.EcEniEngineCode p0, params object[] args);
            void ReceiveCoreCode(SeldaLor.UpgradeV30.SeldaLor.SeldaLorCode p0, params object[] args);
        }

        /// <summary>
        /// Its signature matches ForwardCoreCode, so that method can be the first entry in the
        /// chain.
        /// </summary>
        internal delegate void NotifyHandler(SeldaLor.UpgradeV30.SeldaLor.SeldaLorCode p0, params object[] args);

        /// <summary>
        /// This multicast chain is null when it holds no handlers. Add and Remove replace it as a
        /// whole, so a reader always sees a complete chain.
        /// </summary>
        private NotifyHandler notifyHandler;

        private readonly IEngineListener listener;

        private CoreSession core;

        private SeldaLor.UpgradeV30.SeldaLor.EcEmiManager emiManager;

        private SeldaLor.UpgradeV30.SeldaLor.EcConfiguration configuration;

        private SeldaLor.UpgradeV30.SeldaLor.IEcEsiFinder esiFinder;

        /// <summary>
        /// While true, RaiseCoreCode drops codes. They are not queued, so codes raised during
        /// suspension never reach any handler.
        /// </summary>
        private bool suspended;

        internal CoreSession GetCore()
        {
            return this.core;
        }

        public SeldaLor.UpgradeV30.SeldaLor.EcEmiManager GetEmiManager()
        {
            return this.emiManager;
        }

        public SeldaLor.UpgradeV30.SeldaLor.EcConfiguration GetConfiguration()
        {
            return this.configuration;
        }

        /// <summary>
        /// This is static and forwards to the static CoreSession.GetDataIo, so it ignores the
        /// dataIo given to this instance's constructor.
        /// </summary>
        public static EcEniEngine.IEcDataIo GetDataIo()
        {
            return CoreSession.GetDataIo();
        }

        public SeldaLor.UpgradeV30.SeldaLor.IEcEsiFinder GetEsiFinder()
        {
            return this.esiFinder;
        }

        public void SetEsiFinder(SeldaLor.UpgradeV30.SeldaLor.IEcEsiFinder finder)
        {
            this.esiFinder = finder;
        }

        /// <summary>
        /// This and GetCoreRecord go through GetCore, so they need a live core and only work before
        /// Dispose sets it to null.
        /// </summary>
        public CoreRoot GetRoot()
        {
            return this.GetCore().GetRoot();
        }

        public CoreRecord GetCoreRecord()
        {
            return this.GetCore().GetRecord();
        }

        /// <summary>
        /// The order matters. The configuration and the forwarding handler are set up before the
        /// CoreSession is built, so the CoreSession receives a session whose configuration is
        /// already present and whose codes already reach the listener. Both listener and dataIo may
        /// be null. A null listener makes OnNotify and ForwardCoreCode do nothing.
        /// </summary>
        public EngineSession(IEngineListener listener = null, EcEniEngine.IEcDataIo dataIo = null)
        {
            this.listener = listener;
            this.SetConfiguration(SeldaLor.UpgradeV30.SeldaLor.EcConfiguration.Create(this));
            this.AddNotifyHandler(new NotifyHandler(this.ForwardCoreCode));
            this.SetCore(new CoreSession(this, dataIo));
            this.SetEmiManager(new SeldaLor.UpgradeV30.SeldaLor.EcEmiManager());
            // Load runs inside the constructor, so anything it throws reaches whoever creates the
            // session.
            this.GetEmiManager().Load();
        }

        public bool IsSuspended()
        {
            return this.suspended;
        }

        public void SetSuspended(bool value)
        {
            this.suspended = value;
        }

        /// <summary>
        /// This loop adds without a lock. It combines the handler with the chain it last read and
        /// swaps the result in only if the field still holds that chain. If another thread changed
        /// the field in between, CompareExchange returns the newer chain and the loop retries with
        /// it. Adding the same handler twice puts it in the chain twice, and it is then called
        /// twice per code.
        /// </summary>
        internal void AddNotifyHandler(NotifyHandler handler)
        {
            NotifyHandler previous;
            NotifyHandler current = this.notifyHandler;
            do
            {
                previous = current;
                NotifyHandler combined = (NotifyHandler)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange<NotifyHandler>(ref this.notifyHandler, combined, previous);
            }
            while (!object.ReferenceEquals(current, previous));
        }

        /// <summary>
        /// Delegate.Remove takes out the last occurrence of the handler. A handler that is not in
        /// the chain leaves the chain unchanged, and removing the only handler leaves the field
        /// null.
        /// </summary>
        internal void RemoveNotifyHandler(NotifyHandler handler)
        {
            NotifyHandler previous;
            NotifyHandler current = this.notifyHandler;
            do
            {
                previous = current;
                NotifyHandler remaining = (NotifyHandler)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange<NotifyHandler>(ref this.notifyHandler, remaining, previous);
            }
            while (!object.ReferenceEquals(current, previous));
        }

        /// <summary>
        /// The suspended check comes first. Each handler in the chain then runs in the order it was
        /// added, starting with ForwardCoreCode unless it has been removed.
        /// </summary>
        internal void RaiseCoreCode(SeldaLor.UpgradeV30.SeldaLor.SeldaLorCode code, params object[] args)
        {
            if (!this.IsSuspended())
            {
                if (this.notifyHandler != null)
                {
                    this.notifyHandler(code, args);
                }
            }
        }

        /// <summary>
        /// With disposing false nothing is released. Otherwise the core is disposed and dropped,
        /// the EMI manager reference is dropped, each device is disposed, the device list is
        /// emptied and the configuration is dropped.
        /// </summary>
        protected virtual void ReleaseResources(bool disposing)
        {
            if (!disposing)
            {
                return;
            }
            this.GetCore().Dispose();
            this.SetCore(null);
            this.SetEmiManager(null);
            foreach (SeldaLor.UpgradeV30.SeldaLor.EcDevice device in this.GetConfiguration().Devices)
            {
                device.Dispose();
            }
            this.GetConfiguration().Devices.Clear();
            this.SetConfiguration(null);
        }

        public void Dispose()
        {
            this.ReleaseResources(true);
            GC.SuppressFinalize((object)this);
        }

        /// <summary>
        /// Unlike RaiseCoreCode, this ignores the suspended flag and reaches the listener whenever
        /// one is set.
        /// </summary>
        public void OnNotify(EcEniEngine.EcEniEngineCode code, params object[] args)
        {
            if (this.listener != null)
            {
                this.listener.ReceiveEngineCode(code, args);
            }
        }

        /// <summary>
        /// Reaches the listener only through the notify chain, so suspension and
        /// RemoveNotifyHandler both cut it off.
        /// </summary>
        public void ForwardCoreCode(SeldaLor.UpgradeV30.SeldaLor.SeldaLorCode code, params object[] args)
        {
            if (this.listener != null)
            {
                this.listener.ReceiveCoreCode(code, args);
            }
        }

        private void SetCore(CoreSession value)
        {
            this.core = value;
        }

        private void SetEmiManager(SeldaLor.UpgradeV30.SeldaLor.EcEmiManager value)
        {
            this.emiManager = value;
        }

        private void SetConfiguration(SeldaLor.UpgradeV30.SeldaLor.EcConfiguration value)
        {
            this.configuration = value;
        }
    }
}

#endregion

#region Topology

namespace Topology
{
    using App.Ethercat.Configuration;
    using App.Outline;
    using App.SlaveConfiguration;

    /// <summary>
    /// Maps each dictionary key to a TopologyNode built from the matching record. It also keeps the
    /// session, the slave address and the source folder.
    /// </summary>
    internal class DeviceTree2
    {
        /// <summary>
        /// Carries the device and the address into the tree that BuildFromSlave creates.
        /// </summary>
        private class DeviceTreeBuilder
        {
            private readonly SeldaLor.UpgradeV30.SeldaLor.EcDevice device;

            private readonly uint address;

            public DeviceTreeBuilder(SeldaLor.UpgradeV30.SeldaLor.EcDevice device, uint address)
            {
                this.device = device;
                this.address = address;
            }

            /// <summary>
            /// The guard returns null when AssertArgument yields true for the non-null check. The
            /// two CopyFrom methods use the same pattern.
            /// </summary>
            public DeviceTree2 BuildFromSlave(SeldaLor.UpgradeV30.SeldaLor.EcSlave slave, bool withDefaultMapping = false)
            {
                if (Logger.InternalError.AssertArgument(slave != null, Localization.Messages.SlaveArgumentNotNull()))
                {
                    return null;
                }
                // The session comes from the device's project file, so the tree ties to the
                // session that owns the device rather than to the slave.
                EngineSession engine = this.device.GetProjectFile();
                OdReader reader = new OdReader(slave.GetEniSlave());
                Folder folder = reader.BuildDictionary(withDefaultMapping);
                // A slave whose dictionary cannot be built yields no tree rather than an empty
                // one.
                if (folder == null)
                {
                    return null;
                }
                DeviceTree2 tree = new DeviceTree2(engine, this.address, folder);
                // Each entry keeps its folder key. SortedDictionary.Add throws ArgumentException
                // if a key repeats, so the build depends on unique folder keys.
                foreach (KeyValuePair<uint, FileRecord> entry in folder.Entries)
                {
                    TopologyNode node = new TopologyNode(tree);
                    node.CopyFrom(entry.Value, withDefaultMapping);
                    tree.GetEntries().Add(entry.Key, node);
                }
                return tree;
            }

            public DeviceTree2 BuildFromDevice(bool withDefaultMapping = false)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The sorted map makes RefreshAll and any other enumeration visit nodes in ascending key
        /// order, for example 0x1000 before 0x6000.
        /// </summary>
        private SortedDictionary<uint, TopologyNode> entries;

        private EngineSession engine;

        /// <summary>
        /// This is 0 for a device-built tree and the slave's own address for a slave-built one.
        /// </summary>
        private uint address;

        private readonly Folder folder;

        public EngineSession GetEngine()
        {
            return this.engine;
        }

        public uint GetAddress()
        {
            return this.address;
        }

        private DeviceTree2(EngineSession engine, uint address, Folder folder)
        {
            this.SetEntries(new SortedDictionary<uint, TopologyNode>());
            this.SetEngine(engine);
            this.SetAddress(address);
            this.folder = folder;
        }

        public static DeviceTree2 CreateFromDevice(SeldaLor.UpgradeV30.SeldaLor.EcDevice device, bool withDefaultMapping = false)
        {
            return new DeviceTree2.DeviceTreeBuilder(device, 0u).BuildFromDevice(withDefaultMapping);
        }

        /// <summary>
        /// slave.Device and slave.Address are read before any null check, so the slave must not be
        /// null here even though BuildFromSlave checks for it.
        /// </summary>
        public static DeviceTree2 CreateFromSlave(SeldaLor.UpgradeV30.SeldaLor.EcSlave slave, bool fromSlave, bool withDefaultMapping = false)
        {
            DeviceTree2.DeviceTreeBuilder builder = new DeviceTree2.DeviceTreeBuilder(slave.Device, slave.Address);
            if (!fromSlave)
            {
                return builder.BuildFromDevice(withDefaultMapping);
            }
            return builder.BuildFromSlave(slave, withDefaultMapping);
        }

        /// <summary>
        /// Calls Validate on each node in key order. Validate works on the node's segments only and
        /// does not change the map.
        /// </summary>
        public void RefreshAll()
        {
            foreach (KeyValuePair<uint, TopologyNode> entry in this.GetEntries())
            {
                entry.Value.Validate();
            }
        }

        public bool IsAddressPresent(uint address, bool deep, bool exact = false)
        {
            throw new NotSupportedException();
        }

        public bool AttachNode(nint handle, TopologyNode node, ushort index, bool replace = false, bool notify = false)
        {
            throw new NotSupportedException();
        }

        public SortedDictionary<uint, TopologyNode> GetEntries()
        {
            return this.entries;
        }

        private void SetEntries(SortedDictionary<uint, TopologyNode> value)
        {
            this.entries = value;
        }

        public void SetEngine(EngineSession value)
        {
            this.engine = value;
        }

        private void SetAddress(uint value)
        {
            this.address = value;
        }
    }
}

#endregion

#region App.SlaveConfiguration

namespace App.SlaveConfiguration
{
    using App.Outline;
    using Topology;

    /// <summary>
    /// Holds a copy of one FileRecord inside a DeviceTree2. The base is built with null, and
    /// CopyFrom fills in the fields.
    /// </summary>
    internal class TopologyNode : FileRecord
    {
        private DeviceTree2 tree;

        /// <summary>
        /// This is separate from base.Key. CopyFrom sets base.Key only, so this field changes only
        /// through the Key(uint) setter.
        /// </summary>
        private uint key;

        public DeviceTree2 GetTree()
        {
            return this.tree;
        }

        public uint Key()
        {
            return this.key;
        }

        public TopologyNode(DeviceTree2 tree)
            : base(null)
        {
            this.SetTree(tree);
        }

        /// <summary>
        /// Shows base.Key, not the separate key field, together with the name and the segment
        /// count.
        /// </summary>
        public override string ToString()
        {
            return string.Format(Localization.Messages.TopologyNodeFormat(), base.Key, this.Name, this.Segments.Count);
        }

        public override void Validate()
        {
            foreach (KeyValuePair<uint, Segment> entry in this.Segments)
            {
                entry.Value.IsValid();
            }
        }

        protected void SetTree(DeviceTree2 value)
        {
            this.tree = value;
        }

        public void Key(uint value)
        {
            this.key = value;
        }

        /// <summary>
        /// Copies the key, name and size, then wraps each source segment in a ChildNode owned by
        /// this node. With withDefaultMapping and more than one source segment, the method adds a
        /// default child after the first copy and returns. Example: for segments keyed 0, 2 and 5,
        /// the node ends up with 0 and the default under key 1, and segments 2 and 5 are never
        /// copied.
        /// </summary>
        internal void CopyFrom(FileRecord record, bool withDefaultMapping)
        {
            if (Logger.InternalError.AssertArgument(record != null, Localization.Messages.RecordArgumentNotNull()))
            {
                return;
            }
            base.Key = record.Key;
            this.Name = record.Name;
            this.Size = record.Size;
            foreach (KeyValuePair<uint, Segment> entry in record.Segments)
            {
                ChildNode child = new ChildNode(this);
                child.CopyFrom(entry.Value);
                this.Segments.Add(entry.Key, child);
                if (withDefaultMapping && record.Segments.Count > 1)
                {
                    // The default child has no parent, unlike the copied children, and it is
                    // stored under its Offset of 1.
                    ChildNode defaultNode = new ChildNode(null);
                    defaultNode.Alignment = 0u;
                    defaultNode.Length = 0u;
                    defaultNode.Description = Localization.Messages.DefaultMappingName();
                    ((Segment)defaultNode).Offset = 1u;
                    this.Segments.Add(((Segment)defaultNode).Offset, defaultNode);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Holds a copy of one Segment, with a reference to the TopologyNode that holds it.
    /// </summary>
    internal class ChildNode : Segment
    {
        private TopologyNode parent;

        public TopologyNode GetParent()
        {
            return this.parent;
        }

        /// <summary>
        /// Fresh Header and Flags values keep these fields set on a child that is never copied
        /// into. CopyFrom replaces them with the source's values.
        /// </summary>
        public ChildNode(TopologyNode parent)
        {
            this.SetParent(parent);
            this.Header = new PropertyValue();
            this.Flags = new FileFlags();
        }

        public override bool IsValid()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// On a null source the guard returns before any field is written, so the constructor
        /// defaults stay in place.
        /// </summary>
        internal void CopyFrom(Segment source)
        {
            if (Logger.InternalError.AssertArgument(source != null, Localization.Messages.SegmentArgumentNotNull()))
            {
                return;
            }
            base.Offset = source.Offset;
            this.Description = source.Description;
            this.Length = source.Length;
            // Labels, Header and Flags are assigned from the source rather than rebuilt, so the
            // child holds whatever values the source segment holds.
            this.Labels = source.Labels;
            this.Alignment = source.Alignment;
            this.Header = source.Header;
            this.Flags = source.Flags;
        }

        public override bool TryRead(out uint value, out string text)
        {
            throw new NotSupportedException();
        }

        public override string ReadText(byte[] data, bool unicode)
        {
            throw new NotSupportedException();
        }

        protected void SetParent(TopologyNode value)
        {
            this.parent = value;
        }
    }
}

#endregion
