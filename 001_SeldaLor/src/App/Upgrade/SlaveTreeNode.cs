/*
 * Models one slave as a tree node with three child slots and keeps two records of its place in
 * step. One record is the tree links, Parent and Children. The other is the slave's configuration:
 * HasPreviousPort and Version store which node the slave hangs below and through which channel,
 * and Profile.Sequence on a group head counts the nodes of its group. RebuildChains builds the
 * links from the stored configuration, TryConnect writes configuration and links when a node is
 * attached, and the detach, move and validation methods adjust or check Sequence counts as
 * subtrees move. Mode2, Mode3 and Mode4 pair with Channel1, Channel2 and Channel0 in both
 * directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using App.Diagnostics;
using App.Engine;
using Localization;
using Topology;

namespace App.Upgrade
{
    using EcEniEngine;

    internal class SlaveTreeNode : IPhysicalNode, IDisposable
    {
        /// <summary>
        /// The base receives 3, matching the three child slots, indices 0 to 2, that the rest of
        /// the class reads and writes.
        /// </summary>
        public SlaveTreeNode(EcEniSlave slave, IPhysicalNode parentNode):base(slave,3,parentNode) {}
        /// <summary>
        /// Only clears references: child slots are set to null without disposing the children, and
        /// methods that check Slave, such as TryConnect and GetTailSlave, then return early.
        /// </summary>
        public void Dispose()
        {
            for (int i = 0; i < Children.Count; i++)
            {
                Children[i] = null;
            }
            Parent = null;
            Slave = null;
        }
        /// <summary>
        /// Requires IsConnectedTo and a slot index of 0 to 2 for this node, then moves the given
        /// slave's subtree into the slot index returned by FindSlaveWithFreePort for this node's
        /// head port.
        /// </summary>
        public bool TryInsertSlave(EcEniSlave slave)
        {
            if (!IsConnectedTo(slave)) { return false; }
            int idx = GetSlotIndex();
            if (idx < 0 || idx >= 3) { return false; }
            int index;
            EcEniSlave parent = slave.GetPhysicalNode().FindSlaveWithFreePort(Slave.GetPortPhysicsString().HeadPort(), out index);
            if (parent == null) { return false; }
            // Counted before MoveNode, so IsInsertedBelow gets the subtree size as it was before
            // the move.
            uint txSDOsCount = (uint)slave.GetPhysicalNode().SelfAndDescendants().Count();
            MoveNode(slave.GetPhysicalNode(), parent.GetPhysicalNode(), index);
            return IPhysicalNode.IsInsertedBelow(Slave, slave, txSDOsCount, index);
        }
        /// <summary>
        /// With oldCopy true, the saved Sequence is written back after FindNthSlave, so this
        /// slave's own count is unchanged even if the detach lowered it, and the node is added back
        /// under its parent; with oldCopy false, the subtree size is taken off the group head's
        /// Sequence.
        /// </summary>
        public void UpdateLinks(bool oldCopy) 
        {
            if (Slave == null) return;
            // Captured before the detach, so the later Add uses the parent this node had on entry.
            var parent = GetParentNode();
            if (oldCopy) 
            {
                var newCopy = Slave.GetSlaveContext().Configuration;
                newCopy.HasPreviousPort = false;
                uint tCount = newCopy.Profile.Sequence;
                FindNthSlave(newCopy.Profile.Sequence);
                newCopy.Profile.Sequence = tCount;
                Parent = parent;
                parent.Children.Add(this);
            } 
            else {
            EcEniSlave headOfGroup = Slave.GetHeadOfGroup();
            if (headOfGroup == null) return;
            if (!(headOfGroup.GetPhysicalNode() is SlaveTreeNode)) return;
                int refCount = SelfAndDescendants().Count();
                // A result of zero or less leaves the head unchanged. Example: Sequence 5 with a
                // subtree of 3 becomes 2; with a subtree of 5 it stays 5.
                int newCount = (int)headOfGroup.GetSlaveContext().Configuration.Profile.Sequence - refCount;
                if(newCount > 0) headOfGroup.GetSlaveContext().Configuration.Profile.Sequence = (uint)newCount;
            }
        }
        /// <summary>
        /// With enable true this only reports whether a target slave was found and makes no change
        /// itself; with enable false it records the link in the configuration and moves the node. A
        /// node that is not free, because it is already linked or sits in the parent's slot 1,
        /// returns true at once.
        /// </summary>
        public bool TryConnect(bool enable) {
            if (Slave == null) { return false; }
            var parent = GetParentNode();
            bool groupItemToAdd = IsSlotFree();
            if (!groupItemToAdd) { return true; }
            int index;
            bool needsRemoveFromOA;
            // The first search accepts only nodes whose slave has no group head or whose head has
            // no Extension.
            EcEniSlave item = FindInsertionSlave(out index, out needsRemoveFromOA, Slave.GetPortPhysicsString().HeadPort(), x => x.Slave.GetHeadOfGroup() == null || x.Slave.GetHeadOfGroup().GetSlaveContext().Configuration.Profile.Extension == null);
            // try any item otherwise
            if (item == null) item = FindInsertionSlave(out index, out needsRemoveFromOA, Slave.GetPortPhysicsString().HeadPort(), null);
            if (enable) 
            {
                return item != null;
            } 
            else {
            if (item != null)
            {
                CommandQueue cp = Slave.GetSlaveContext().Configuration;
                // needsRemoveFromOA is true when the parent's slot 1 was empty and the parent
                // itself is the target; then no previous-port link is recorded.
                cp.HasPreviousPort = !needsRemoveFromOA;
                if (cp.HasPreviousPort)
                {
                    // Address and Key are written only when the stored address differs; Key uses
                    // the same Mode and Channel pairs that RebuildChainsCore reads, and any other
                    // channel leaves Key as it was.
                    if (cp.Version.Version != item.GetSlaveContext().Configuration.Address)
                    {
                        cp.Version.Version = item.GetSlaveContext().Configuration.Address;
                        switch ((ChannelKind)index)
                        {
                            case ChannelKind.Channel1: cp.Version.Key = ModeCode.Mode2; break;
                            case ChannelKind.Channel2: cp.Version.Key = ModeCode.Mode3; break;
                            case ChannelKind.Channel0: cp.Version.Key = ModeCode.Mode4; break;
                        }
                    }
                }
                // When the target is the parent itself, this node is taken out of the parent's
                // children before it is put into that parent's slot 1; otherwise it is removed
                // only after being placed below the target.
                if (needsRemoveFromOA) { parent.Children.Remove(this); }
                item.GetPhysicalNode().PutInSlot(this, index);
            }
            else
            {
                return false;
            }
            if (!needsRemoveFromOA) { parent.Children.Remove(this); }
            }
            return true;
        }
        /// <summary>
        /// Removable when its own Sequence is 0 or it has no Extension; when the Assert call on
        /// Slave returns true, false is returned.
        /// </summary>
        public bool IsRemovable() {
            if(EcResources.Logger.InternalError.Assert(Slave != null)) { return false; }
            return Slave.GetSlaveContext().Configuration.Profile.Sequence == 0 || Slave.GetSlaveContext().Configuration.Profile.Extension == null;
        }
        /// <summary>
        /// The explicit Predicate&lt;TreeNode&lt;EcEniSlave&gt;&gt; selects the overload taking
        /// that type, not the one that walks SelfAndDescendants; the match is by reference to item.
        /// </summary>
        public EcEniSlave FindByNode(IPhysicalNode item) 
        {
            return DetachMatchingChild(new Predicate<TreeNode<EcEniSlave>>(x => x == item));
        }
        public EcEniSlave DetachMatchingChild(Predicate<TreeNode<EcEniSlave>> filter = null) {
            if (Slave == null) return null;
            return NextOrSelf(x => x.Slave.Copy().GetPhysicalNode(), filter).Slave;
        }
        public EcEniSlave GetTailSlave() 
        {
            if (Slave == null) return null;
            return NextOrSelf(x => x.Slave.Copy().GetPhysicalNode(), null).Slave;
        }
        /// <summary>
        /// Detaches the first entry past the first that meets criteria, or every child when none
        /// does, then lowers the group head's Sequence by the counted entries and returns this
        /// node's slave, not the detached one.
        /// </summary>
        public EcEniSlave DetachMatchingChild(Predicate<IPhysicalNode> criteria) {
            if(Slave == null) return null;
            IPhysicalNode item = null;
            int count = 0;
            // The first entry of SelfAndDescendants() is never tested, but it is counted. Example:
            // with SelfAndDescendants() = [n0, n1, n2, n3] and a match on n2, count is 3 at the
            // break and 2 after the decrement below.
            foreach(IPhysicalNode mbx in SelfAndDescendants()) {
                if (count++ == 0) continue;
                if (criteria(mbx)) {
                        item = mbx;
                        break;
                }
            }
            if (item != null)
            {
                DetachNode(item);
                count--;
            }
            else
            {
                // No match: count holds every entry of SelfAndDescendants(), and all of them are taken off the
                // group count.
                DetachChildren();
            }
            ReduceGroupCount(Slave, (uint)count);
            return Slave;
        }
        /// <summary>
        /// Subtracts only when a head exists, its Sequence is nonzero and count does not exceed it,
        /// so the unsigned value never wraps. Example: Sequence 4 with count 4 gives 0; with count
        /// 5 it stays 4.
        /// </summary>
        static void ReduceGroupCount(EcEniSlave compareToSlave, uint count) 
        {
            if(EcResources.Logger.InternalError.AssertArgument(compareToSlave != null)) { return; }
            var headOfGroup = compareToSlave.GetHeadOfGroup();
            if(headOfGroup == null) return;
            var oldMbx = headOfGroup.GetSlaveContext().Configuration.Profile;
            if (oldMbx.Sequence != 0 && count <= oldMbx.Sequence) 
            {
                oldMbx.Sequence = oldMbx.Sequence - count;
            }
        }
        public EcEniSlave FindSameGroupSlave() 
        {
            // Detaches the first entry past the first whose slave has the same head port as this
            // node's.
            return DetachMatchingChild(new Predicate<IPhysicalNode>(HasSameHeadPort));
        }
        public EcEniSlave FindSameGroupChild() 
        {
            // As FindSameGroupSlave, but the entry's Parent must also be this node.
            return DetachMatchingChild(new Predicate<IPhysicalNode>(IsDirectChildWithSameHeadPort));
        }
        /// <summary>
        /// The predicate shares one counter and is called only for entries after the first, so idx
        /// 1 matches the second entry. Example: idx 2 tests n1 with count 0, then n2 with count 1,
        /// which matches. The idx 0 guard keeps idx - 1 from wrapping in unsigned arithmetic.
        /// </summary>
        public EcEniSlave FindNthSlave(uint idx) 
        {
            if(idx == 0) return null;
            int count = 0;
            return DetachMatchingChild(new Predicate<IPhysicalNode>(x => count++ == idx - 1));
        }
        /// <summary>
        /// The predicate never matches, so for a node with a slave this takes the no-match path:
        /// DetachChildren runs and the head's Sequence drops by the number of entries in
        /// SelfAndDescendants.
        /// </summary>
        public EcEniSlave FindFirstChild() 
        {
            return DetachMatchingChild(new Predicate<IPhysicalNode>(x => false));
        }
        /// <summary>
        /// Each query passes two predicates to FindDescendants and casts the results; the first
        /// here keeps nodes whose Parent is this node and whose head port matches this node's.
        /// </summary>
        public IEnumerable<IPhysicalNode> ChildrenInGroup() 
        {
            return FindDescendants(IsChildWithSameHeadPort, null).Cast<IPhysicalNode>();
        }
        public IEnumerable<IPhysicalNode> OccupiedChildren() 
        {
            // Keeps nodes whose Parent is this node and whose head port is not Phase1.
            return FindDescendants(IsChildWithoutPhase1Head, null).Cast<IPhysicalNode>();
        }
        public IEnumerable<IPhysicalNode> ChildrenInRange() 
        {
            // The first predicate tests for a nonzero Sequence and the second for a missing
            // Extension.
            return FindDescendants(x => x.Slave.GetSlaveContext().Configuration.Profile.Sequence != 0, x => x.Slave.GetSlaveContext().Configuration.Profile.Extension == null).Cast<IPhysicalNode>();
        }
        /// <summary>
        /// Walks SelfAndDescendants() from the end. A node with a positive count must close off exactly that many
        /// nodes still open at that point. Example: counts read from the end as 0, 2 give index 2
        /// at the second node, which matches and resets. A count larger than the open nodes fails.
        /// After a counted node without Extension, any further non-null node fails.
        /// </summary>
        public bool ValidateChain(bool checkHead = false) 
        {
            bool outOfCondition = false;
            int index = 0;
            foreach (var mbx in Enumerable.Reverse(SelfAndDescendants())) 
            {
                // Null entries and entries without a slave are skipped and do not add to index.
                if (mbx == null || mbx.Slave == null) continue;
                if (outOfCondition) 
                {
                    return false;
                }
                // With checkHead set and a group head for this node, every slave walked must have
                // a group head too.
                if (checkHead && Slave.GetHeadOfGroup() != null)
                {
                    if (mbx.Slave.GetHeadOfGroup() == null)
                    {
                        return false;
                    }
                }
                index++;
                var tDelay = mbx.Slave.GetSlaveContext().Configuration.Profile;
                if (tDelay.Sequence > 0)
                {
                        if (tDelay.Sequence == index) 
                        {
                            index = 0;
                        } 
                        else if (tDelay.Sequence < index) 
                        {
                            index -= (int)tDelay.Sequence;
                        } 
                        else 
                        {
                            return false;
                        }
                    if (tDelay.Extension == null) { outOfCondition = true; }   
                }
            }
            return true;
        }
        /// <summary>
        /// Walks Parent links up to the root without testing this node itself, and fails on the
        /// first ancestor with a positive Sequence and an Extension set.
        /// </summary>
        public bool IsAncestorChainFree() 
        {
            IPhysicalNode mbx = this;
            while (mbx.Parent != null) 
            {
                mbx = (IPhysicalNode)mbx.Parent;
                var value = mbx.Slave.GetSlaveContext().Configuration.Profile;
                if(value.Sequence > 0 && value.Extension != null)
                {
                    return false;
                }
            }
            return true;        
        }
        /// <summary>
        /// The parent's slot 1 is cast to SlaveTreeNode, so a node of another type there throws
        /// InvalidCastException; the slot counts as free when this slave has no previous-port link
        /// and is not that slot-1 node.
        /// </summary>
        public bool IsSlotFree() {
            var parent = GetParentNode();
            if(EcResources.Logger.InternalError.Assert(Slave != null)) { return false; }
            var parentMbx = (SlaveTreeNode)parent.Children[1];
            return !Slave.GetSlaveContext().Configuration.HasPreviousPort && !ReferenceEquals(this, parentMbx);
        }
        /// <summary>
        /// Walks from the end; once refHead is passed, counts the following entries in that
        /// reversed order until one has a positive Sequence, and returns the count if that Sequence
        /// covers it, else 0. Example: a, refHead, b with Sequence 0, c with Sequence 3 gives 2.
        /// Without refHead or a later counted entry the result is 0.
        /// </summary>
        public int CountShiftForNode(SlaveTreeNode refHead) {
            int jumpCount = 0;
            bool jump = false;
            foreach (var mbx in Enumerable.Reverse(SelfAndDescendants())) 
            {
                if (jump) 
                {
                    jumpCount++;
                    var oaMbx = mbx.Slave.GetSlaveContext().Configuration.Profile;
                    if (oaMbx.Sequence > 0) 
                    {
                        return (oaMbx.Sequence >= jumpCount) ? jumpCount : 0;
                    }
                }
                if (ReferenceEquals(refHead, mbx)) 
                {
                    jump = true;
                }
            }
            return 0;
        }
        /// <summary>
        /// With no explicit out-of-sync and myIndex 0 or 1, the node may join only if each occupied
        /// slot after myIndex belongs to the same group head; myIndex 0 checks slots 1 and 2.
        /// Otherwise the answer is whether that group head has an Extension.
        /// </summary>
        public bool CanShareGroup(EcEniSlave headSlave, bool hasExplicitOutOfSync, int myIndex)
        {
            if (EcResources.Logger.InternalError.AssertArgument(headSlave != null, Messages.aBe())) { return false; }

            var canStartOutOfSync = true;
            var headOfGroup = headSlave.GetHeadOfGroup();
            if (!hasExplicitOutOfSync && myIndex < 2) 
            {
                for (int i = myIndex + 1; i < 3; i++)
                {
                    var item = headSlave.GetPhysicalNode().Children[i];
                    if (item != null)
                    {
                        var otherHead = item.Slave.GetHeadOfGroup();
                        if (otherHead == null || !ReferenceEquals(otherHead, headOfGroup))
                        {
                            canStartOutOfSync = false;
                            break;
                        }
                    }
                }
            } else {
                canStartOutOfSync = headOfGroup.GetSlaveContext().Configuration.Profile.Extension != null;
            }
            return canStartOutOfSync;
        }
        /// <summary>
        /// Takes this subtree's size off the old group head unless that head is this node. If the
        /// new parent has no group, this slave's own Sequence is cleared when it belonged to
        /// another head. Otherwise the subtree is added to the new head's Sequence when newParent
        /// is neither last of its group nor head of a single group and CanShareGroup allows it.
        /// </summary>
        void UpdateGroupCounts(EcEniSlave newParent, int parentIndex) 
        {
            int count = 0;
            var oldGroup = Slave.GetHeadOfGroup();
            if (oldGroup != null && !ReferenceEquals(oldGroup.GetPhysicalNode(), this) && oldGroup.GetPhysicalNode() is SlaveTreeNode)
            {
                count = SelfAndDescendants().Count();
                var newOaCount = (int)oldGroup.GetSlaveContext().Configuration.Profile.Sequence - count;
                if(newOaCount > 0) oldGroup.GetSlaveContext().Configuration.Profile.Sequence = (uint)newOaCount;
            }
            var newGroup = newParent.GetHeadOfGroup();
            if (newGroup == null) {
                if (oldGroup != null && !ReferenceEquals(oldGroup.GetPhysicalNode(), this)) 
                {
                    Slave.GetSlaveContext().Configuration.Profile.Sequence = 0;
                }
                return;
            }
            bool hasExplicitOutOfSync = newGroup.GetSlaveContext().Configuration.Profile.Extension != null;
            // The size from the first step is reused, so the subtree is counted only once.
            if (count == 0) { count = SelfAndDescendants().Count(); }
            if (!newParent.IsLastOfGroup() && !newParent.IsHeadOfSingleGroup()) 
            {
                if (CanShareGroup(newParent, hasExplicitOutOfSync, parentIndex)) 
                {
                    var doa = newGroup.GetSlaveContext().Configuration.Profile;
                    doa.Sequence = doa.Sequence + (uint)count;
                    Slave.GetSlaveContext().Configuration.Profile.Sequence = 0; // is managed by head instead
                }
            }
        } 
        /// <summary>
        /// Moves this node into the slot for subIndex, under newParent when one is given and
        /// otherwise under the same parent. Group counts are updated while Parent still refers to
        /// the old parent. The old slot is cleared before the new one is set, so when old and new
        /// slot are the same under one parent the node stays in place.
        /// </summary>
        public void SetPort(ResultKind subIndex, EcEniSlave newParent = null) {
            int newIdx = (int)PortIndexConverter.ToPortIndex(subIndex);
            int idx = GetSlotIndex();
            if (idx < 0 || idx >= 3) { return; }
            TreeNode<EcEniSlave> oldParent = Parent;
            if (newParent != null) {
                UpdateGroupCounts(newParent, newIdx);
                Parent = newParent.GetPhysicalNode();
            }
            oldParent.Children[idx] = null;
            Parent.Children[newIdx] = this;
        }
        /// <summary>
        /// Returns Result0 when the slave is in none of the three slots.
        /// </summary>
        public ResultKind GetPortOf(EcEniSlave slave) 
        {
            for (int i = 0; i < 3; i++) {
                if(Children[i] != null && Children[i].Slave == slave) {
                    return PortPhysicsString.IndexToPosition(i);
                }
            }
            return ResultKind.Result0;
        }
        /// <summary>
        /// Requires a SlaveTreeNode behind item and a free port there for this node's head port;
        /// the found index is not used, and the result then depends only on both head ports
        /// matching.
        /// </summary>
        public bool IsConnectedTo(EcEniSlave item) 
        {
            if (item == null || !(item.GetPhysicalNode() is SlaveTreeNode)) return false;
            int index;
            var parent = item.GetPhysicalNode().FindSlaveWithFreePort(Slave.GetPortPhysicsString().HeadPort(), out index);
            if (parent == null)
            {
                return false;
            }
            return item.GetPortPhysicsString().HeadPort() == Slave.GetPortPhysicsString().HeadPort();
        }
        /// <summary>
        /// If the parent's slot 1 is empty, the parent's slave is returned with subIndex 1 and
        /// hasNotEntry true, without applying criteria; otherwise the search starts at the slot-1
        /// node.
        /// </summary>
        EcEniSlave FindInsertionSlave(out int subIndex, out bool hasNotEntry, PhaseKind coeMode, Predicate<IPhysicalNode> criteria = null) {
            var parent = GetParentNode();
            SlaveTreeNode pMbx = (SlaveTreeNode)(parent.Children[1]);
            hasNotEntry = false;
            if (pMbx == null) {
                hasNotEntry = true;
                subIndex = 1;
                return parent.Slave;
            }
            return pMbx.FindSlaveWithFreePort(coeMode, out subIndex, criteria);
        }
        /// <summary>
        /// Runs in two passes so every address is in the lookup before links are made, since a
        /// slave may point to one later in the list. The first pass gives reserved-address slaves
        /// addresses counting up from 65536 and keeps the first node for each address. The second
        /// pass puts unlinked slaves under serGrpSlave and places each linked one, under the node
        /// whose address it stores, in the slot its Key names.
        /// </summary>
        static void RebuildChainsCore(List<EcEniSlave> slaves, SlaveSlotList serGrpSlave)
        {
            var coeMode = serGrpSlave.Slave.GetEniDocument().GetSession();
            var lookup = new Dictionary<uint, SlaveTreeNode>();
            uint addr = 65536;
            foreach (var item in slaves)
            {
                if (item.GetSlaveContext().EsiInfo.IsAddressReserved)
                {
                    item.GetSlaveContext().Configuration.Address = addr++;
                }
                if(!lookup.ContainsKey(item.GetSlaveContext().Configuration.Address)) lookup.Add(item.GetSlaveContext().Configuration.Address, (SlaveTreeNode)item.GetPhysicalNode());
            }
            // The counter restarts at 65536 for slaves whose stored link address is 0.
            addr = 65536;
            foreach (var mbx in slaves)
            {
                SlaveTreeNode grp = (SlaveTreeNode)mbx.GetPhysicalNode();
                if (!mbx.GetSlaveContext().Configuration.HasPreviousPort)
                {
                    serGrpSlave.Children.Add(mbx.GetPhysicalNode());
                    continue;
                }
                if (mbx.GetSlaveContext().Configuration.Version.Version == 0)
                {
                    mbx.GetSlaveContext().Configuration.Version.Version = addr++;
                }
                var pMbx = mbx.GetSlaveContext().Configuration.Version;
                if (!lookup.ContainsKey(pMbx.Version))
                {
                    // An unknown link address records an error and ends the rebuild; slaves
                    // already handled stay linked and later ones are not processed.
                    serGrpSlave.Slave.GetEniDocument().Master.Services.AddError(EcEniEngineCode.EDebug, Messages.aBF() + pMbx.Version + Messages.aBf() + mbx.GetSlaveContext().Configuration.Address);
                    return;
                }
                var refMbx = lookup[pMbx.Version];
                ChannelKind ypIdx;
                switch (pMbx.Key)
                {
                    case ModeCode.Mode2: ypIdx = ChannelKind.Channel1; break;
                    case ModeCode.Mode3: ypIdx = ChannelKind.Channel2; break;
                    case ModeCode.Mode4: ypIdx = ChannelKind.Channel0; break;
                    // A Key other than Mode2, Mode3 or Mode4 throws ArgumentOutOfRangeException.
                    default: throw new System.ArgumentOutOfRangeException();
                }
                refMbx.Children[(int)ypIdx] = grp;
                grp.Parent = refMbx;
            }
        }
        internal static void RebuildChains(List<EcEniSlave> slaves, SlaveSlotList serGrpSlave) { RebuildChainsCore(slaves, serGrpSlave); }
        private bool HasSameHeadPort(IPhysicalNode mbx)
        {
            return mbx.Slave.GetPortPhysicsString().HeadPort() == Slave.GetPortPhysicsString().HeadPort();
        }
        /// <summary>
        /// Same test as IsChildWithSameHeadPort, but it takes IPhysicalNode so it fits the
        /// DetachMatchingChild overload used by FindSameGroupChild.
        /// </summary>
        private bool IsDirectChildWithSameHeadPort(IPhysicalNode mbx)
        {
            return mbx.Slave.GetPortPhysicsString().HeadPort() == Slave.GetPortPhysicsString().HeadPort() && ReferenceEquals(mbx.Parent, this);
        }
        private bool IsChildWithSameHeadPort(TreeNode<EcEniSlave> mbx)
        {
            return mbx.Slave.GetPortPhysicsString().HeadPort() == Slave.GetPortPhysicsString().HeadPort() && ReferenceEquals(mbx.Parent, this);
        }
        private bool IsChildWithoutPhase1Head(TreeNode<EcEniSlave> slave)
        {
            return slave.Slave.GetPortPhysicsString().HeadPort() != PhaseKind.Phase1 && ReferenceEquals(slave.Parent, this);
        }
    }

}
