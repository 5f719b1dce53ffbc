using System.Collections.Generic;
using System.Linq;
using App.Diagnostics;
using App.Engine.Codec;
using Topology;

namespace App.Outline
{
    /// <summary>
    /// The process variables of one slave that go through one sync unit of one image: the
    /// sections the layout places together.
    /// </summary>
    internal class VariableBlock
    {
        private uint bitOffset;

        public VariableBlock(Context owner, int index)
        {
            Owner = owner;
            Index = index;
            Sections = new List<Section>();
        }

        /// <summary>
        /// The slave the variables belong to.
        /// </summary>
        public Context Owner { get; private set; }

        /// <summary>
        /// The index of the sync unit of the owner the variables go through.
        /// </summary>
        public int Index { get; private set; }

        public List<Section> Sections { get; set; }

        /// <summary>
        /// Set when the variables are bound to the sync unit, clear when they are placed apart.
        /// </summary>
        public bool IsMapped { get; set; }

        /// <summary>
        /// The image of the variables: that of the first section.
        /// </summary>
        public Region Region
        {
            get { return Sections.Count > 0 ? Sections[0].Source.Kind : Region.First; }
        }

        /// <summary>
        /// The sync unit the variables go through, or null when the owner has none at Index.
        /// </summary>
        public PdoEntry2 SyncUnit
        {
            get
            {
                List<PdoEntry2> units = Owner.EsiInfo.Templates;
                return Index >= 0 && Index < units.Count ? units[Index] : null;
            }
        }

        /// <summary>
        /// The summed bit length of the variables.
        /// </summary>
        public uint BitLength
        {
            get { return (uint)Sections.Sum(section => section.Export.Sum(record => (long)record.Item.BitLength)); }
        }

        /// <summary>
        /// 1 when the variables may be packed at any bit, 8 when they start on a byte.
        /// </summary>
        public uint Alignment
        {
            get { return BitLength % 8u == 0u ? 8u : 1u; }
        }

        /// <summary>
        /// The bit offset of the variables in the frame; setting it lays the sections out one
        /// after the other from there.
        /// </summary>
        public uint BitOffset
        {
            get { return bitOffset; }
            set
            {
                bitOffset = value;
                uint start = value;
                foreach (Section section in Sections)
                {
                    section.Start = start;
                    start += (uint)section.Export.Sum(record => (long)record.Item.BitLength);
                }
            }
        }

        /// <summary>
        /// True when a section of the block comes from the PDO with the given index.
        /// </summary>
        public bool Contains(int index)
        {
            return Sections.Any(section => section.Source.Sequence == (uint)index);
        }
    }
}
