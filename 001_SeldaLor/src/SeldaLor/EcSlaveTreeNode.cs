namespace SeldaLor
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    using EcEniEngine;
    using EcResources;
    using EcResources.Properties;
    using Logger = EcResources.Logger;

    #endregion

    // ####################################################################

    /// <summary>
    /// This class represents a node of the tree of EtherCAT slaves.
    /// </summary>
    public class EcSlaveTreeNode:
        IDisposable
    {
        // ----------------------------------------------------------------

        #region Constructors

        private EcSlaveTreeNode()
        {
            childNodes = new List<EcSlaveTreeNode>();
        }

        // ----------------------------------------------------------------

        private EcSlaveTreeNode(EcSlaveTreeNode parent, EcSlave slave)
        {
            this.Parent = parent;
            this.Slave = slave;

            childNodes = new List<EcSlaveTreeNode>();
        }

        #endregion

        // ----------------------------------------------------------------

        #region Public Methods

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // There is no finalizer here, so this call only matters for derived classes.
            GC.SuppressFinalize(this);
        }

        // ----------------------------------------------------------------

        /// <summary>
        /// Create a classic view of the EtherCAT master
        /// </summary>
        /// <param name="device">Enable device where the master is represented</param>
        /// <returns>Return the root node of the EtherCAT master</returns>
        public static EcSlaveTreeNode CreateClassicView(EcDevice device)
        {
            if (Logger.InternalError.AssertArgument(device != null, EcResources.Properties.Resources.NullPointer))
            {
                return null;
            }

            EcPerfMon.Enter(EcResources.Properties.Resources.EcSlTrNodeView);

            // One cache per view build. Parent lookups are reused within the build but never
            // outlive it.
            var slCache = new ParentLookup();
            // The root's Slave comes from the device. The root is the only node built without a
            // Parent.
            var rootNode = new EcSlaveTreeNode() { Slave = device.GetRootSlave() };

            // Bus-order slaves go in first, nested by port kind. The disabled and unconnected
            // lists that follow are then placed relative to the children already attached to the
            // root.
            rootNode.Attach(slCache, device.ProcessImage.GetSlavesInBusOrder());
            // With allSlaves false, these slaves may nest under a root child found by Address, or
            // under the last Ethernet or Fast Hot Connect slave in this list.
            rootNode.Attach(slCache, GetDisabledSlaves(device), false);
            rootNode.Attach(slCache, device.UnconnectedSlaves, false);

            EcPerfMon.Leave();

            return rootNode;
        }

        // ----------------------------------------------------------------

        /// <summary>
        /// Create a flat view of the EtherCAT master
        /// </summary>
        /// <param name="device">Enable device where the master is represented</param>
        /// <returns>Return the root node of the EtherCAT master</returns>
        public static EcSlaveTreeNode CreateFlatView(EcDevice device)
        {
            if (Logger.InternalError.AssertArgument(device != null, EcResources.Properties.Resources.NullPointer))
            {
                return null;
            }

            EcPerfMon.Enter(EcResources.Properties.Resources.EcSlTrNodeFlatten);

            var slCache = new ParentLookup();
            var rootNode = new EcSlaveTreeNode() { Slave = device.GetRootSlave() };

            // With allSlaves true, every bus-order slave becomes a direct child of the root.
            rootNode.Attach(slCache, device.ProcessImage.GetSlavesInBusOrder(), true);
            rootNode.Attach(slCache, GetDisabledSlaves(device), true);
            // Unconnected slaves are the only list still allowed to nest in the flat view.
            rootNode.Attach(slCache, device.UnconnectedSlaves, false);

            EcPerfMon.Leave();

            return rootNode;
        }

        // ----------------------------------------------------------------

        private static IEnumerable<EcSlave> GetDisabledSlaves(EcDevice device)
        {
            // Copied to an array so the enumeration works on a snapshot of the device's disabled
            // list.
            return device.DisabledSlaves.ToArray ();
        }

        // ----------------------------------------------------------------

        private void Attach(ParentLookup slCache, IEnumerable<EcSlave> slaves, bool allSlaves)
        {
            // Tracks the most recent Ethernet or Fast Hot Connect slave placed under this node.
            // Later slaves with another input port type nest under it until a slave of that other
            // type is attached here directly, which resets it to null.
            EcSlaveTreeNode lastEnableSwitchNode = null;
            foreach (EcSlave slave in slaves)
            {
                // Create the node for this slave
                var node = new EcSlaveTreeNode(this, slave);

                // A slave goes straight under this node when its input port is Ethernet or Fast
                // Hot Connect, when allSlaves is true, or when no such slave has been attached yet
                // in this call. So with allSlaves true the result is flat.
                if ( slave.IsInputPortTypeEthernet () || 
                     slave.IsInputPortTypeFastHotConnect()   ||
                     allSlaves                         ||
                     lastEnableSwitchNode == null )
                {
                    // Attach the node to its parent
                    childNodes.Add(node);

                    // Check if this slave is an enable switch
                    if (slave.IsInputPortTypeEthernet())
                    {
                        lastEnableSwitchNode = node;
                    }
                    else if (slave.IsInputPortTypeFastHotConnect())
                    {
                        lastEnableSwitchNode = node;
                    }
                    else
                    {
                        lastEnableSwitchNode = null;
                    }
                }
                else
                {
                    // Find the node where we should attach "node" to.
                    // It could be a parent of this slave's parent.
                    EcSlaveTreeNode newParentNode = lastEnableSwitchNode;

                    // Null here means the walk reached the root or found no parent. In that case
                    // the node falls back to lastEnableSwitchNode, which is never null in this
                    // branch.
                    EcSlave parentSlave = GetLastParentSlave (slCache, slave);

                    if (parentSlave != null)
                    {
                        // Only this node's children and their direct children are searched, and
                        // slaves are matched by Address. The first child that is the parent slave,
                        // or directly holds it, becomes the new parent.
                        foreach (var n in Children)
                        {
                            // If we are not currently looking at the parent node
                            if (n.Slave.Address != parentSlave.Address)
                            {
                                // check if *n is a parent of  parent
                                if (!n.Children.Any(e => e.Slave.Address == parentSlave.Address))
                                {
                                    // If not, try the next one.
                                    continue;
                                }
                            }

                            // This node should be the parent of "node"
                            newParentNode = n;
                            break;
                        }
                    }

                    // Attach the node to its parent
                    node.Parent = newParentNode;
                    newParentNode.childNodes.Add(node);
                }
            }
        }

        // ----------------------------------------------------------------

        /// <summary>
        /// Walks up the parents of the given slave and returns the first one
        /// whose domain type differs from the domain type of its child.
        /// </summary>
        /// <param name="slCache">Cache of the parent slaves</param>
        /// <param name="slave">Given slave</param>
        /// <returns>Return the found parent, or null if the root is reached</returns>
        private EcSlave GetLastParentSlave (ParentLookup slCache, EcSlave slave)
        {
            var parentSlave = slCache.GetParent(slave);

            // Each pass checks one link of the chain: the current slave against its own parent.
            // The slave then moves up one level, so the port kind being compared changes as the
            // walk climbs.
            for ( ; ; )
            {
                if (parentSlave == null ||   // no parent slave
                    parentSlave.IsRootSlave) // or we have got the root slave
                {
                    // Reaching the root or a missing parent ends the walk with null. Callers treat
                    // that as "attach at top level".
                    return null;
                }

                bool isBaseDomain = slave.IsInputPortTypeEthernet() || slave.IsInputPortTypeFastHotConnect();
                bool isParentBaseDomain = parentSlave.IsInputPortTypeEthernet() || parentSlave.IsInputPortTypeFastHotConnect();

                if (isBaseDomain != isParentBaseDomain)
                {
                    // found it!
                    return parentSlave;
                }

                // The parent is read from the cache a second time to step up. A null parent stops
                // the next pass at the null check above.
                slave = slCache.GetParent(slave);
                parentSlave = slCache.GetParent(slave);
            }
        }

        // ----------------------------------------------------------------

        private void Attach( ParentLookup slCache, IEnumerable<EcSlave> slaves)
        {
            // All nodes are created before any parent is resolved. That way a parent listed after
            // its child in bus order can still be found.
            var tmp_nodes = new List<EcSlaveTreeNode>();

            foreach (EcSlave slave in slaves)
            {
                // Create the node for this slave
                var node = new EcSlaveTreeNode(null, slave);

                tmp_nodes.Add(node);
            }

            // For each node, find parent
            foreach (var node in tmp_nodes)
            {
                var firstParent = GetLastParentSlave (slCache, node.Slave);

                if (firstParent != null)
                {
                    // Slaves are matched by reference here, not by Address. Only nodes from this
                    // same batch can become parents.
                    var findParentNode = tmp_nodes.FirstOrDefault(n => (n.Slave == firstParent));

                    // A node whose parent slave is outside this batch is dropped. It is not
                    // attached anywhere, and its Parent stays null.
                    if (findParentNode == null)
                    {
                        // The first parent was not found, skip the node
                        continue;
                    }

                    // Nested nodes get their real parent set here. They were created with null, so
                    // Parent is only meaningful once attached.
                    node.Parent = findParentNode;
                    findParentNode.childNodes.Add(node);
                }
                else
                {
                    // No parent found attach the node on the root node
                    node.Parent = this;
                    this.childNodes.Add(node);
                }
            }
        }

        // ----------------------------------------------------------------

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing">True if called from Dispose()</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only a call from Dispose() releases the tree. Children are disposed recursively
            // before the lists and links are cleared.
            if (disposing == false)
            {
                return;
            }

            // Disposing of the children 
            foreach (EcSlaveTreeNode child in Children)
            {
                if (child != null)
                {
                    child.Dispose();
                }
            }

            // Clearing the list after the loop is required: Children wraps childNodes, so clearing
            // it during the loop would break the enumeration.
            childNodes.Clear();
            this.Slave = null;
            this.Parent = null;
        }

        // ----------------------------------------------------------------

        /// <summary>
        /// Gets the item information.
        /// </summary>
        /// <returns>Item information.</returns>
        public string ToString()
        {
            return string.Format("Slave name:{0}, {1} dependants child", this.Slave, childNodes.Count);
        }

        #endregion

        // ----------------------------------------------------------------

        #region Public Properties

        /// <summary>
        /// Gets children nodes.
        /// </summary>
        /// <value>Children nodes.</value>
        public ReadOnlyCollection<EcSlaveTreeNode> Children
        {
            get
            {
                return childNodes.AsReadOnly();
            }
        }

        // ----------------------------------------------------------------

        /// <summary>
        /// Gets the parent node.
        /// </summary>
        /// <value>Parent node.</value>
        public EcSlaveTreeNode Parent
        {
            get
            {
                return parentNode;
            }

            private set
            {
                parentNode = value;
            }
        }

        // ----------------------------------------------------------------

        /// <summary>
        /// Gets the linked slave.
        /// </summary>
        /// <value>The slave linked to this node.</value>
        public EcSlave Slave
        {
            get
            {
                return linkedSlave;
            }

            private set
            {
                linkedSlave = value;
            }
        }

        #endregion

        // ################################################################

        #region not public

        private class ParentLookup
        {
            #region Public Methods

            public EcSlave GetParent(EcSlave slave)
            {
                // Null parents are cached too, so a slave without a parent is only looked up once.
                if(cache.ContainsKey(slave))
                {
                    return cache[slave];
                }

                var parent = EcProcessImage.GetParentSlave(slave);

                cache.Add(slave, parent);

                return parent;
            }

            #endregion

            // ################################################################

            #region Attributes

            private readonly Dictionary<EcSlave, EcSlave> cache = new Dictionary<EcSlave, EcSlave>();

            #endregion
        }

        // ################################################################

        #endregion

        // ################################################################

        #region Attributes

        /// <summary>
        /// The children of this node.
        /// </summary>
        private readonly List<EcSlaveTreeNode> childNodes;

        /// <summary>
        /// The parent of this node.
        /// Can only be null for the root node.
        /// </summary>
        private EcSlaveTreeNode parentNode;

        /// <summary>
        /// The slave connected to this node.
        /// Can be null for the root node.
        /// </summary>
        private EcSlave linkedSlave;

        #endregion

        // ################################################################
    }
}
