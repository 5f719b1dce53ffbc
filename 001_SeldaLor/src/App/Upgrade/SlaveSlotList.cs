using System.Collections.Generic;
using System.Linq;
using App.Engine;
using EcEniEngine;
using Topology;

namespace App.Upgrade
{
    class SlaveSlotList : IPhysicalNode
    {
        public SlaveSlotList(EcEniSlave h) : base(h, -1, null)
        {
            InitializeSlots();
        }

        // method to clear the collection and add three null items
        public void InitializeSlots()
        {
            // Afterwards the collection holds exactly three nulls at indexes 0 to 2, so appended
            // nodes start at index 3.
            Children.Clear();
            Children.Add(null);
            Children.Add(null);
            Children.Add(null);
        }

        // method to re-add the current nodes after the reserved slots
        public void Rearrange()
        {
            List<TreeNode<EcEniSlave>> list = new List<TreeNode<EcEniSlave>>();
            // The copy is taken before InitializeSlots clears the collection; without it the
            // current nodes would be lost.
            list.AddRange(Children.Where(n => n != null));
            InitializeSlots();
            if (list.Count > 0)
            {
                // The first node takes slot 1 when its slave has a previous port, no profile or no extension;
                // otherwise it is appended after the reserved slots.
                if (list[0].Slave.GetSlaveContext().Configuration.HasPreviousPort || list[0].Slave.GetSlaveContext().Configuration.Profile == null || list[0].Slave.GetSlaveContext().Configuration.Profile.Extension == null)
                {
                    // move the first node to slot 1
                    Children[1] = list[0];
                    // Removed so it is not appended a second time.
                    list.RemoveAt(0);
                }
                // appends the remaining nodes to collection
                Children.AddRange(list);

                // links every non-null node to this list
                foreach (SlaveTreeNode d in Children.Cast<SlaveTreeNode>().Where(h => h != null))
                {
                    d.Parent = this;
                }
            }
        }
    }
}
