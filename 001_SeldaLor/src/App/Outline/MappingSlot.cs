using App.Diagnostics;
using App.Engine;
using App.Engine.Codec;

namespace App.Outline
{
    /// <summary>
    /// One place of the process image: the variable block of one image of a slave, or, for a
    /// combined (read-write) slot, the blocks of both images at the same place.
    /// </summary>
    internal class MappingSlot
    {
        private uint offset;
        private GroupKind? kind;

        public MappingSlot(bool combine)
        {
            IsCombined = combine;
        }

        /// <summary>
        /// Set when the slot's blocks share one command that reads and writes.
        /// </summary>
        public bool IsCombined { get; private set; }

        /// <summary>
        /// The first block added.
        /// </summary>
        public VariableBlock Mapping { get; private set; }

        /// <summary>
        /// The block of the other image of a combined slot, or null.
        /// </summary>
        public VariableBlock Secondary { get; private set; }

        /// <summary>
        /// The slave of the slot.
        /// </summary>
        public Context Owner
        {
            get { return Mapping != null ? Mapping.Owner : null; }
        }

        /// <summary>
        /// The logical address the slot's data gets in a combined command.
        /// </summary>
        public ulong LogicalAddress { get; set; }

        public void Add(VariableBlock block)
        {
            if (Mapping == null)
            {
                Mapping = block;
            }
            else
            {
                Secondary = block;
            }
        }

        /// <summary>
        /// The bit offset of the slot in the frame; the blocks start there.
        /// </summary>
        public uint Offset
        {
            get { return offset; }
            set
            {
                offset = value;
                Mapping.BitOffset = value;
                if (Secondary != null)
                {
                    Secondary.BitOffset = value;
                }
            }
        }

        /// <summary>
        /// The bits the slot takes: the longer of its blocks.
        /// </summary>
        public uint Size
        {
            get
            {
                uint size = Mapping != null ? Mapping.BitLength : 0u;
                if (Secondary != null && Secondary.BitLength > size)
                {
                    size = Secondary.BitLength;
                }
                return size;
            }
        }

        /// <summary>
        /// The kind of command the slot goes into: Group1 reads and writes (both images), Group3
        /// reads the first image, Group2 writes the second. Unless set, it follows the blocks.
        /// </summary>
        public GroupKind Kind
        {
            get
            {
                if (kind.HasValue)
                {
                    return kind.Value;
                }
                if (Secondary != null)
                {
                    return GroupKind.Group1;
                }
                return Mapping != null && Mapping.Region == Region.Second ? GroupKind.Group2 : GroupKind.Group3;
            }
            set { kind = value; }
        }

        /// <summary>
        /// What the slave adds to the working counter of the command: 1 for reading, 2 for
        /// writing in a command that does both, 1 for a command that only writes.
        /// </summary>
        public uint WorkingCounter
        {
            get
            {
                if (Kind != GroupKind.Group1)
                {
                    return 1u;
                }
                uint count = 0u;
                foreach (VariableBlock block in new[] { Mapping, Secondary })
                {
                    if (block != null)
                    {
                        count += block.Region == Region.Second ? 2u : 1u;
                    }
                }
                return count;
            }
        }
    }
}
