using System;
using System.Collections.Generic;
using System.Linq;
using App.Engine;
using EcEniEngine;

namespace App.Upgrade
{
    /// <summary>
    /// A slave's place in the physical topology: the node of its slave, the parent it is plugged
    /// into and one child slot per output port (SlaveSlotList has no fixed slots and grows).
    /// </summary>
    internal class IPhysicalNode : TreeNode<EcEniSlave>
    {
        /// <summary>
        /// A link from another node's output port to this node, besides the parent link.
        /// </summary>
        public class ChildPortLink
        {
            public TreeNode<EcEniSlave> Node { get; set; }

            public ResultKind Port { get; set; }
        }

        private readonly bool fixedSlots;
        private readonly List<ChildPortLink> portLoops = new List<ChildPortLink>();

        public IPhysicalNode(EcEniSlave slave, int slotCount, IPhysicalNode parent)
            : base(slave, slotCount, parent)
        {
            this.fixedSlots = slotCount >= 0;
        }

        /// <summary>
        /// The parent as a physical node, or null for a node that is not plugged in.
        /// </summary>
        public IPhysicalNode GetParentNode()
        {
            return this.Parent as IPhysicalNode;
        }

        /// <summary>
        /// The slot index of this node in its parent, or -1.
        /// </summary>
        public int GetSlotIndex()
        {
            if (this.Parent == null)
            {
                return -1;
            }

            return this.Parent.Children.IndexOf(this);
        }

        /// <summary>
        /// This node followed by every node below it, in port order.
        /// </summary>
        public IEnumerable<IPhysicalNode> SelfAndDescendants()
        {
            yield return this;
            foreach (TreeNode<EcEniSlave> child in this.Children.ToList())
            {
                IPhysicalNode node = child as IPhysicalNode;
                if (node == null)
                {
                    continue;
                }

                foreach (IPhysicalNode below in node.SelfAndDescendants())
                {
                    yield return below;
                }
            }
        }

        /// <summary>
        /// Takes item out of its parent's slot.
        /// </summary>
        public void DetachNode(IPhysicalNode item)
        {
            Detach(item);
        }

        /// <summary>
        /// Takes every child out of this node.
        /// </summary>
        public void DetachChildren()
        {
            foreach (TreeNode<EcEniSlave> child in this.Children.ToList())
            {
                if (child != null)
                {
                    Detach(child);
                }
            }
        }

        /// <summary>
        /// The node next gives for this node when filter accepts it (or there is no filter),
        /// otherwise this node.
        /// </summary>
        public IPhysicalNode NextOrSelf(Func<IPhysicalNode, IPhysicalNode> next, Predicate<TreeNode<EcEniSlave>> filter)
        {
            IPhysicalNode result = next(this);
            if (result == null || (filter != null && !filter(result)))
            {
                return this;
            }

            return result;
        }

        /// <summary>
        /// The nodes below this one that include accepts; the walk does not go below a node that
        /// stop accepts.
        /// </summary>
        public IEnumerable<TreeNode<EcEniSlave>> FindDescendants(Predicate<TreeNode<EcEniSlave>> include, Predicate<TreeNode<EcEniSlave>> stop)
        {
            foreach (TreeNode<EcEniSlave> child in this.Children.ToList())
            {
                if (child == null)
                {
                    continue;
                }

                if (include == null || include(child))
                {
                    yield return child;
                }

                IPhysicalNode node = child as IPhysicalNode;
                if (node == null || (stop != null && stop(child)))
                {
                    continue;
                }

                foreach (TreeNode<EcEniSlave> below in node.FindDescendants(include, stop))
                {
                    yield return below;
                }
            }
        }

        /// <summary>
        /// The first slave at or below this node that has a free output port of the given type;
        /// index is that port's slot, or -1 when there is none.
        /// </summary>
        public EcEniSlave FindSlaveWithFreePort(PhaseKind headPort, out int index, Predicate<IPhysicalNode> criteria = null)
        {
            foreach (IPhysicalNode node in this.SelfAndDescendants())
            {
                if (node.Slave == null || (criteria != null && !criteria(node)))
                {
                    continue;
                }

                for (int i = 0; i < node.Children.Count && i < PortPhysicsString.PortCount; i++)
                {
                    if (node.Children[i] == null && node.Slave.GetPortPhysicsString().GetPortAt(PortPhysicsString.IndexToPosition(i)) == headPort)
                    {
                        index = i;
                        return node.Slave;
                    }
                }
            }

            index = -1;
            return null;
        }

        /// <summary>
        /// Moves node into slot index of newParent.
        /// </summary>
        public static void MoveNode(IPhysicalNode node, IPhysicalNode newParent, int index)
        {
            Detach(node);
            newParent.PutInSlot(node, index);
        }

        /// <summary>
        /// True when inserted now hangs below slave in the tree.
        /// </summary>
        public static bool IsInsertedBelow(EcEniSlave slave, EcEniSlave inserted, uint count, int index)
        {
            TreeNode<EcEniSlave> node = inserted.GetPhysicalNode();
            while (node != null)
            {
                node = node.Parent;
                if (node != null && ReferenceEquals(node.Slave, slave))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Puts node into slot index of this node (appended when index is past the slots of a
        /// node without fixed slots).
        /// </summary>
        public void PutInSlot(IPhysicalNode node, int index)
        {
            if (index >= this.Children.Count && !this.fixedSlots)
            {
                this.Children.Add(node);
            }
            else
            {
                this.Children[index] = node;
            }

            node.Parent = this;
        }

        /// <summary>
        /// Links from other nodes' ports to this node.
        /// </summary>
        public IEnumerable<ChildPortLink> GetPortLoops()
        {
            return this.portLoops;
        }

        public bool CanAppendSlaves()
        {
            return !this.fixedSlots || this.Children.Any(child => child == null);
        }

        public bool CanAppendSlave(EcEniSlave newSlave, ResultKind portId)
        {
            return newSlave != null && this.FindSlot(newSlave, portId) >= 0;
        }

        /// <summary>
        /// Plugs newSlave into the given port; Result0 takes the first free port that matches the
        /// new slave's head port, or else the first free port.
        /// </summary>
        public bool AppendSlave(EcEniSlave newSlave, ResultKind portId)
        {
            if (newSlave == null || newSlave.GetPhysicalNode() == null)
            {
                return false;
            }

            int slot = this.FindSlot(newSlave, portId);
            if (slot < 0)
            {
                return false;
            }

            MoveNode(newSlave.GetPhysicalNode(), this, slot);
            return true;
        }

        /// <summary>
        /// Plugs the first slave into the given port and every further slave behind the one
        /// before it.
        /// </summary>
        public bool AppendSlaves(List<EcEniSlave> newSlaves, ResultKind portId)
        {
            IPhysicalNode parent = this;
            ResultKind port = portId;
            foreach (EcEniSlave newSlave in newSlaves)
            {
                if (!parent.AppendSlave(newSlave, port))
                {
                    return false;
                }

                parent = newSlave.GetPhysicalNode();
                port = ResultKind.Result0;
            }

            return true;
        }

        /// <summary>
        /// Puts the slaves between this node and what hangs at the given port; that node moves
        /// behind the last inserted slave.
        /// </summary>
        public bool InsertAfter(List<EcEniSlave> newSlaves, ResultKind portId)
        {
            if (newSlaves == null || newSlaves.Count == 0)
            {
                return false;
            }

            int slot = portId == ResultKind.Result0 ? this.Children.FindIndex(child => child != null) : PortPhysicsString.PositionToIndex(portId);
            IPhysicalNode old = (slot >= 0 && slot < this.Children.Count) ? this.Children[slot] as IPhysicalNode : null;
            if (old != null)
            {
                Detach(old);
            }

            if (!this.AppendSlaves(newSlaves, slot >= 0 ? PortPhysicsString.IndexToPosition(slot) : portId))
            {
                return false;
            }

            if (old != null)
            {
                return newSlaves.Last().GetPhysicalNode().AppendSlave(old.Slave, ResultKind.Result0);
            }

            return true;
        }

        private int FindSlot(EcEniSlave newSlave, ResultKind portId)
        {
            if (!this.fixedSlots)
            {
                return this.Children.Count;
            }

            if (portId != ResultKind.Result0)
            {
                int index = PortPhysicsString.PositionToIndex(portId);
                return (index < this.Children.Count && this.Children[index] == null) ? index : -1;
            }

            int free = -1;
            for (int i = 0; i < this.Children.Count; i++)
            {
                if (this.Children[i] != null)
                {
                    continue;
                }

                if (this.Slave != null && this.Slave.GetPortPhysicsString().GetPortAt(PortPhysicsString.IndexToPosition(i)) == newSlave.GetPortPhysicsString().HeadPort())
                {
                    return i;
                }

                if (free < 0)
                {
                    free = i;
                }
            }

            return free;
        }

        private static void Detach(TreeNode<EcEniSlave> node)
        {
            TreeNode<EcEniSlave> parent = node.Parent;
            if (parent != null)
            {
                int index = parent.Children.IndexOf(node);
                if (index >= 0)
                {
                    if (parent is IPhysicalNode && !((IPhysicalNode)parent).fixedSlots && index >= PortPhysicsString.PortCount)
                    {
                        parent.Children.RemoveAt(index);
                    }
                    else
                    {
                        parent.Children[index] = null;
                    }
                }
            }

            node.Parent = null;
        }
    }
}
