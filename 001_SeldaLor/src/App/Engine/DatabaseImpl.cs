using System;
using System.Collections.Generic;
using System.Linq;
using Topology;
using App.Upgrade;
using DeviceRow = EcEniEngine.EcEsiCacheDb.DeviceRow;
using SubDeviceRow = EcEniEngine.EcEsiCacheDb.SubDeviceRow;

namespace App.Engine
{
    /// <summary>
    /// Builds aggregated device topologies from the ESI cache
    /// </summary>
    internal class TopologyBuilder
    {
        private readonly EsiCache m_cache;

        /// <summary>
        /// Constructor
        /// </summary>
        public TopologyBuilder()
        {
            m_cache = EsiCache.GetInstance();
        }

        /// <summary>
        /// Update aggregate device
        /// </summary>
        public void BuildGroups()
        {
            // The inner join drops devices that have no sub-device rows, so only devices with at
            // least one sub-device become groups; each group keeps its sub-device rows in a list.
            List<DeviceGroup> devRowsAggregeted =
                (from DeviceRow dev in m_cache.GetCacheDb().Device
                 join SubDeviceRow sub in m_cache.GetCacheDb().SubDevice on dev.DeviceId equals sub.DeviceId
                 group sub by dev into grouping
                 select new DeviceGroup { Device = grouping.Key, SubDevices = grouping.ToList() }).ToList();

            // Only groups where some sub-device carries a product code are built into stacks; the
            // ToList copy fixes the set before the loop.
            foreach (DeviceGroup devGroup in (from g in devRowsAggregeted where g.SubDevices.Any(sub => !sub.IsProductCodeNull()) select g).ToList())
            {
                // create aggregate device instance
                TopologyNode aggParent = CreateAggregateStack(devRowsAggregeted, devGroup);

                // convert physics
                string phys = Localization.Messages.N();
                string physics = aggParent.Slave.Device.Physics;
                // The result starts with the messages text, then the first physics character of
                // the root device, or a space when its physics string is empty.
                phys += (physics.Length > 0 ? physics[0] : ' ').ToString();
                // Free ports of the whole tree are appended in slot order, and the walk descends
                // into each linked child, so the string follows the device tree depth first.
                aggParent.AppendPhysics(ref phys);

                // set derived physics
                aggParent.Slave.Device.AggregatePhysics = phys;
            }
        }

        /// <summary>
        /// Create aggregate stack
        /// </summary>
        /// <param name="devRowsAggregeted">Device lists which is aggregated</param>
        /// <param name="dev">Aim to create device</param>
        /// <returns>Aggregate stack which contains root device</returns>
        private TopologyNode CreateAggregateStack(List<DeviceGroup> devRowsAggregeted, DeviceGroup dev)
        {
            List<TopologyNode> aggStackList = new List<TopologyNode>();

            // create parent device
            aggStackList.Add(new TopologyNode(dev, null));

            // create child device
            foreach (SubDeviceRow child in dev.SubDevices)
            {
                // device reference
                DeviceRow findDevice = m_cache.GetCacheDb().FindByDeviceId(child.DeviceId);
                if (findDevice != null)
                {
                    // A missing product code is looked up as zero.
                    DeviceRow device = m_cache.FindDevice(findDevice.VendorId, (uint)(child.ProductCode.HasValue ? (int)child.ProductCode.Value : 0), child.RevisionNo);
                    if (device != null)
                    {
                        // find exist
                        DeviceGroup aggFindDevice = devRowsAggregeted.FirstOrDefault(aggFind => aggFind.Device == device);
                        if (aggFindDevice == null)
                        {
                            aggFindDevice = new DeviceGroup();
                            aggFindDevice.Device = device;
                        }

                        aggStackList.Add(new TopologyNode(aggFindDevice, null));
                    }
                }
            }

            // link up aggregate device from parent/child relation
            for (int stackIndex = 1; stackIndex < aggStackList.Count; stackIndex++)
            {
                // find child stack device from hierarchy
                var devStack = aggStackList[stackIndex];

                // find device in already created aggregate device
                SubDeviceRow stackChildDev = null;
                if (devStack.Slave.SubDevices != null)
                {
                    stackChildDev = devStack.Slave.SubDevices.FirstOrDefault();
                }

                TopologyNode parent;
                int connId;

                // Without a previous device and port on the child's first sub-device, the node is
                // hung on the free port of the entry just before it whose physics letter matches
                // the child's first physics letter.
                if (stackChildDev == null || stackChildDev.IsPreviousDeviceNull() || stackChildDev.IsPreviousPortNoNull())
                {
                    // When previous information is crappy, we use physics
                    parent = aggStackList[stackIndex - 1];
                    // This indexes character zero without a length check, so a device here needs a
                    // non-empty physics string.
                    connId = parent.FindPortIndex(devStack.Slave.Device.Physics[0], true);
                    if (connId < 0)
                    {
                        // A node with no matching free port stays unlinked and its physics is left
                        // out of the aggregate string.
                        continue;
                    }
                }
                else
                {
                    int prevDevice = stackChildDev.PreviousDevice.HasValue ? (int)stackChildDev.PreviousDevice.Value : 0;
                    // PreviousDevice indexes into this stack list, where zero is the root; values
                    // past the end are skipped. A negative value would not be caught here.
                    if (prevDevice >= aggStackList.Count)
                    {
                        continue;
                    }

                    parent = aggStackList[prevDevice];
                    // Port numbers 1 to 3 map to slots 1, 2, 0; anything else gives -1 and the
                    // node is skipped.
                    connId = PortMapper.PhysicsPortToSlot(stackChildDev.PreviousPortNo.HasValue ? (int)stackChildDev.PreviousPortNo.Value : 0);
                    if (connId < 0)
                    {
                        continue;
                    }
                }

                parent.Children[connId] = devStack;
            }

            // The list always holds the root, so this always returns entry zero.
            return aggStackList.Count > 0 ? aggStackList[0] : null;
        }
    }

    /// <summary>Aggregated set of a device and its sub devices</summary>
    internal class DeviceGroup : IDisposable
    {
        /// <summary>Root object</summary>
        public DeviceRow Device;

        /// <summary>Child object</summary>
        public List<SubDeviceRow> SubDevices;

        /// <summary>Destructor</summary>
        public void Dispose()
        {
            return;
        }
    }

    /// <summary>Stack for aggregated device last chain</summary>
    internal class TopologyNode : TreeNode<DeviceGroup>
    {
        /// <summary>Constructor</summary>
        /// <param name="obj">Device data contents</param>
        /// <param name="parent">Parent instance</param>
        public TopologyNode(DeviceGroup obj, TreeNode<DeviceGroup> parent)
            : base(obj, 3, parent)
        {
        }

        /// <summary>
        /// Gets index by physics name
        /// </summary>
        /// <param name="phys">Physics</param>
        /// <param name="bFree">free content get</param>
        /// <returns>Index</returns>
        public int FindPortIndex(char phys, bool bFree)
        {
            // Character zero of physics is the device's own type; characters 1 to 3 are the types
            // of ports 1 to 3, e.g. "ABBC" gives port 1 'B', port 2 'B', port 3 'C'.
            string physics = this.Slave.Device.Physics;
            for (int conn = 0; conn < 3; conn++)
            {
                if (conn + 1 >= physics.Length)
                {
                    // A physics string shorter than the port number ends the search, so later
                    // ports are never checked.
                    return -1;
                }
                if (physics[conn + 1] == phys)
                {
                    // When a free port is asked for, a port of the right type whose slot is
                    // already taken is passed over and the next matching port is tried.
                    if (bFree && (this.Children[conn] != null))
                    {
                        continue;
                    }
                    return PortMapper.PhysicsPortToSlot(conn + 1);
                }
            }

            return -1;
        }

        /// <summary>Set aggregate physics of all device tree layer</summary>
        /// <param name="phys">Physics</param>
        public void AppendPhysics(ref string phys)
        {
            for (int portId = 0; portId < this.Children.Count; portId++)
            {
                TopologyNode stackDevice = (this.Children[portId] as TopologyNode);

                // Port number for 1 based
                int physId = PortMapper.SlotToPhysicsPort(portId);

                if (stackDevice == null)
                {
                    if (physId > 0)
                    {
                        if (physId < this.Slave.Device.Physics.Length)
                        {
                            char physType = this.Slave.Device.Physics[physId];
                            // Ports marked with a space are absent and add nothing.
                            if (physType != ' ')
                            {
                                phys = phys + physType.ToString();
                            }
                        }
                    }
                }
                else
                {
                    stackDevice.AppendPhysics(ref phys);
                }
            }
        }
    }

    /// <summary>Mapping for port number and index value</summary>
    internal class PortMapper
    {
        /// <summary>
        /// Convert index value from physics port number
        /// </summary>
        /// <param name="nIndex">Physics port number</param>
        /// <returns>Index value</returns>
        public static int PhysicsPortToSlot(int nIndex)
        {
            switch (nIndex)
            {
                // Port 3 is placed in slot 0; PhysicsPortToSlot and SlotToPhysicsPort must stay
                // inverses of each other.
                case 1:
                    return 1;
                case 2:
                    return 2;
                case 3:
                    return 0;
                default:
                    return -1;
            }
        }

        /// <summary>Convert physics internal expression from index</summary>
        /// <param name="nIndex">Index value</param>
        /// <returns>Index number of physics internal expression</returns>
        public static int SlotToPhysicsPort(int nIndex)
        {
            switch (nIndex)
            {
                case 0:
                    return 3;
                case 1:
                    return 1;
                case 2:
                    return 2;
                default:
                    return -1;
            }
        }
    }
}
