/*
 * Holds a copy of one dictionary entry under a DeviceTopology owner. The constructor sets the
 * owner and a fresh DataValue. CopyFrom then overwrites these fields from a source entry. The read
 * and decode overrides throw, so the copy never fetches data itself.
 */
namespace Nodes
{
    using System;
    using App.Engine;
    using Localization;
    using Topology;

    internal class TopologyEntry : Entry2
    {
        private DeviceTopology owner;

        public DeviceTopology Owner()
        {
            return this.owner;
        }

        protected void Children(DeviceTopology h)
        {
            this.owner = h;
        }

        public TopologyEntry(DeviceTopology h) : base(null)
        {
            // The owner is set before any copy, so Owner() returns it even if CopyFrom returns
            // early.
            this.Children(h);
            this.Value(new DataValue());
        }

        public override string ToString()
        {
            return string.Format(Messages.Ju(), this.Index(), this.Name());
        }

        public override void WriteSegment(byte h, uint j)
        {
            // TryReadSegment is overridden below to throw NotSupportedException, so this call ends
            // in that exception.
            this.TryReadSegment(h, j);
        }

        internal void CopyFrom(Entry2 h, bool j)
        {
            // When AssertArgument returns true for the null check, the entry keeps its constructor
            // values.
            if (EcResources.Logger.InternalError.AssertArgument(h != null, Messages.Hn()))
            {
                return;
            }
            this.Index(h.Index());
            this.Name(h.Name());
            this.SubIndex(h.SubIndex());
            this.Access(h.Access());
            this.Value(h.Value());
            this.Children(h.Children());
        }

        // block cascading obtainers
        #region action blockers
        public override bool TryReadSegment(byte h, uint j)
        {
            throw new NotSupportedException();
        }
        public override bool TryReadDescription(byte h, out uint j, out string k)
        {
            throw new NotSupportedException();
        }
        public override string DecodeString(byte[] h, bool j)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
