/*
 * Turns configured devices and their slaves into a flat list of positioned diagram nodes.
 * TopologyItem.Create first builds a tree: a synthetic root, one master item per device, and slave
 * items linked to the slave their port A connects to. It also adds group items for hot-connect,
 * disabled, disconnected and line-crossed segment heads, and chains MDP slot items below their
 * gateway slave. Every item then fixes its sorted port order. LayoutBuilder.Layout splits flagged
 * branches into reference/link pairs, assigns port index tables, and walks the tree depth first in
 * port order, moving one shared cursor to place each item. CreateNodes copies each visited item,
 * in visiting order, into a Node.
 */
using System.Collections.Generic;
using System.Linq;
using EcEniEngine;
using EcResources.Logger;
using System;

namespace SeldaLor
{
    /// <summary>
    /// Only the static Create method is public; the nested types carry the settings, the geometry
    /// values and the output records it works with.
    /// </summary>
    public class EcTopology
    {
        /// <summary>
        /// Validates the input, builds the item tree, lays it out from the root and converts the
        /// visited items. The returned list is in depth-first drawing order, so every node follows
        /// its parent. The synthetic root is never part of it, because the walk starts at the
        /// root's children, the masters.
        /// </summary>
        public static List<Node> Create(List<EcDevice> devices, Settings settings)
        {
            // When an assertion call returns true, null is returned rather than an empty list; the
            // settings check below works the same way.
            if ( InternalError.AssertListArgument( devices, AppStrings.ResourceStrings.Fd() ) )
            {
                return null;
            }

            if ( InternalError.AssertArgument( settings != null, AppStrings.ResourceStrings.FE() ) )
            {
                return null;
            }

            // Always returns the synthetic root. Null entries in the list are skipped, so a list
            // holding only nulls gives a root without children and an empty result.
            var tree = TopologyItem.Create( devices );

            // Layout changes the tree it is given: it inserts reference and link items and fills
            // the port tables with Dictionary.Add. A tree can therefore only be laid out once with
            // fromRoot set.
            var printData = new LayoutBuilder( settings );
            printData.Layout( tree, true );

            return CreateNodes( printData );
        }

        private EcTopology()
        {
        }

        /// <summary>
        /// Builds one Node per item in the layout's visited list, keeping that order. Parent links
        /// become unique-address strings, and the port tables become separator-joined text. Port
        /// indices on both ends of the parent link, and of any redundant link, are computed by
        /// LayoutBuilder.GetPortIndex from the port tables filled during layout.
        /// </summary>
        private static List<Node> CreateNodes( LayoutBuilder layoutBuilder )
        {
            var nodes = new List<Node>();
            foreach ( var item in layoutBuilder.GetVisited() )
            {
                // Position and Size were stored on the item by PreDFS during the walk.
                // UniqueAddress is the key that ParentUniqueAddress and the redundancy text of
                // other nodes refer to.
                var node = new Node {UniqueAddress = item.GetUniqueAddress(), Position = item.GetPosition(), Size = item.GetSize()};
                node.NodeType = GetNodeType( item );
                node.Name = item.GetName();
                node.Type = item.GetType();
                node.Address = item.GetAddress();
                // Every item reached by the walk has a parent. Masters hang under the root, and
                // slaves, groups, slot items, references and links were given a parent before they
                // were added to a children list.
                node.ParentUniqueAddress = item.GetParent().GetUniqueAddress();
                node.PortNameToParent = item.GetParentPortName();
                // Index on the parent's side. A master itself gets 1. Under a master or a
                // line-crossed group it is 0, and under other groups and references it is 1.
                // Otherwise it is the parent's table value at the sorted position of the port this
                // item hangs on. Example: a four-port junction with ports A, B, C, D, enumerated
                // in that order and typed Ethernet, EBus, Ethernet, EBus, sorts them as A, C, B, D
                // with table 0:1, 1:8, 2:6, 3:4. A child on D, at sorted position 3, gets 4.
                node.PortIndexFromParent = layoutBuilder.GetPortIndex( item.GetParent(), item, false, false );
                // Index on the item's own upstream side. It is 0 for masters and references.
                // Otherwise it is the table value at port A's sorted position, or 0 when port A is
                // not sorted, as for group items, which have no ports. A plain two-port slave
                // sorted as A, B with table 0:1, 1:4 gets 1.
                node.PortIndexToParent = layoutBuilder.GetPortIndex( null, item, true, false );

                // Joins the sorted-position/index pairs in the dictionary's enumeration order. The
                // separator is only added between entries, so an item with an empty table gets an
                // empty string.
                node.PortMapping = string.Empty;
                foreach ( var pair in item.GetPortMapping() )
                {
                    if ( node.PortMapping.Length > 0 )
                    {
                        node.PortMapping += AppStrings.ResourceStrings.Fe();
                    }

                    node.PortMapping += string.Format( AppStrings.ResourceStrings.FF(), pair.Key, pair.Value );
                }

                // Port names are written with the short letters from PortNameToString, so a name
                // it does not know appears as a dash.
                node.SortedPorts = string.Empty;
                foreach ( var port in item.GetSortedPorts() )
                {
                    if ( node.SortedPorts.Length > 0 )
                    {
                        node.SortedPorts += AppStrings.ResourceStrings.Fe();
                    }

                    node.SortedPorts += TopologyItem.PortNameToString( port );
                }

                // Only items made from a slave with a redundant connection carry a RedundantLink.
                // The text holds the item's port, the target's unique address, the port on the
                // target and two indices. The target-side index is 1 when the target is a master
                // or a reference, or does not have that port sorted; otherwise it is the target's
                // table value. The own-side index is this item's table value for its redundant
                // port.
                if ( item.GetRedConnection() != null )
                {
                    var port = TopologyItem.PortNameToString( item.GetRedConnection().GetPort() );
                    var parentPort = TopologyItem.PortNameToString( item.GetRedConnection().GetParentPort() );
                    var indexFromParent = layoutBuilder.GetPortIndex( item.GetRedConnection().GetTarget(), item, true, true );
                    var indexToParent = layoutBuilder.GetPortIndex( null, item, false, true );
                    node.RedConnection = string.Format( AppStrings.ResourceStrings.Ff(), port, item.GetRedConnection().GetTarget().GetUniqueAddress(), parentPort, indexFromParent, indexToParent );
                }

                // Root, group, reference and link items have no device, so Device and Physics stay
                // null on their nodes. MDP slot items carry the slot object and a single backplane
                // port A.
                if ( item.GetDevice() != null )
                {
                    node.Device = item.GetDevice();
                    node.Physics = item.GetPhysics();
                }

                nodes.Add( node );
            }

            return nodes;
        }

        /// <summary>
        /// The first matching test wins, so the order matters. An MDP coupler with a backplane port
        /// is caught before IsMdpSlave, which accepts any item with a backplane port. A coupler
        /// without one (two Ethernet plus one EBus) reaches the later ECoupler test. The master,
        /// reference and special-state tests come after the shape tests but are never shadowed by
        /// them, because every shape predicate returns false for masters, references and special
        /// states.
        /// </summary>
        private static ENodeType GetNodeType( TopologyItem item )
        {
            // A null item is classed as EDefault. This is the case for the missing parent of a
            // master, passed in by GetShapeWidth.
            if ( item == null )
            {
                return ENodeType.EDefault;
            }

            if ( item.IsMdpCoupler() && item.CountBackplanePorts() > 0 )
            {
                return ENodeType.EMdpCoupler;
            }

            if ( item.IsMdpJunction() )
            {
                return ENodeType.EMdpJunction;
            }

            if ( item.IsEbusMdp() )
            {
                return ENodeType.EEBusMdp;
            }

            if ( item.IsMdpSlave() )
            {
                return ENodeType.EMdpSlave;
            }

            if ( item.IsMdpCoupler() && item.CountBackplanePorts() == 0 )
            {
                return ENodeType.ECoupler;
            }

            if ( item.IsEbusSlave() )
            {
                var slave = item.GetDevice() as EcSlave;
                // An EBus slave whose settings are flagged invisible gets its own type, so
                // Settings can give it its own shape width and height. Device objects that are not
                // EcSlave stay plain EBus slaves.
                if ( slave != null && slave.SettingsData.Settings.Invisible )
                {
                    return ENodeType.EInvisibleEbusSlave;
                }

                return ENodeType.EEbusSlave;
            }

            if ( item.IsJunction() )
            {
                return ENodeType.EJunction;
            }

            if ( item.IsEbusSpecial() )
            {
                return ENodeType.EEBusSpecial;
            }

            if ( item.IsMaster() )
            {
                return ENodeType.EMaster;
            }

            if ( item.IsReference() )
            {
                // References come in pairs from CreateReferences. The one under the master holds
                // the detached branch and is EReference. The link left at the original port has no
                // children and is EReferenceSmall.
                if ( item.GetChildren().Count <= 0 )
                {
                    return ENodeType.EReferenceSmall;
                }

                return ENodeType.EReference;
            }

            if ( item.IsSubdevice() )
            {
                return ENodeType.ESubdevice;
            }

            if ( item.IsMiiSpecial() )
            {
                return ENodeType.EMiiSpecial;
            }

            if ( item.IsThreePortWithPortD() )
            {
                return ENodeType.EThreePortWithPortD;
            }

            if ( item.IsHotConnect() )
            {
                return ENodeType.EHotConnect;
            }

            if ( item.IsDisabled() )
            {
                return ENodeType.EDisabled;
            }

            if ( item.IsDisconnected() )
            {
                return ENodeType.EDisconnected;
            }

            if ( item.IsLineCrossed() )
            {
                return ENodeType.ELineCrossed;
            }

            // Four-port items with three Ethernet ports reach this test unless an earlier one
            // matched, such as IsSubdevice when port A is EBus. Both junction tests give
            // EJunction.
            if ( item.IsEthernetJunction() )
            {
                return ENodeType.EJunction;
            }

            return ENodeType.EDefault;
        }

        #region Helper Class

        /// <summary>
        /// Layout parameters read by LayoutBuilder. The distances are added to or taken off the
        /// cursor in the same units as its fixed offsets (50, 30, 35, 20, 10). The Print variants
        /// of page width and top distance replace the normal ones when PrintMode is set. Shape
        /// sizes are looked up per node type.
        /// </summary>
        public class Settings
        {
            public int DeviceDistanceX { get; set; }
            public int DeviceDistanceY { get; set; }
            public int EbusDeviceDistanceX { get; set; }
            public int MaxPageWidth { get; set; }
            public int MaxPageWidthPrint { get; set; }
            public int DistanceTop { get; set; }
            public int DistanceTopPrint { get; set; }
            public int DistanceLeft { get; set; }
            public int DistanceLeftLink { get; set; }
            public int PageHeight { get; set; }
            public bool PrintMode { get; set; }
            public Dictionary<ENodeType, int> ShapeWidth { get; set; }
            public Dictionary<ENodeType, int> ShapeHeight { get; set; }

            /// <summary>
            /// Both shape dictionaries start empty, so every shape width and height is 0 until
            /// entries are added, at least one for EDefault.
            /// </summary>
            public Settings()
            {
                ShapeWidth = new Dictionary<ENodeType, int>();
                ShapeHeight = new Dictionary<ENodeType, int>();
            }
        }

        /// <summary>
        /// Mutable value type. LayoutBuilder changes the X and Y of its cursor in place, which
        /// works because the cursors are fields rather than properties. Each item receives its own
        /// copy when it is positioned.
        /// </summary>
        public struct Point
        {
            public int X;
            public int Y;

            public Point(int x = 0, int y = 0)
            {
                X = x;
                Y = y;
            }

            public override string ToString()
            {
                return string.Format( "X: {0}, Y: {1}", X, Y );
            }
        }

        /// <summary>
        /// Width and height of a node's shape, taken from Settings when the node is positioned and
        /// never changed afterwards.
        /// </summary>
        public struct Size
        {
            public int Width;
            public int Height;

            public Size(int width = 0, int height = 0)
            {
                Width = width;
                Height = height;
            }

            public override string ToString()
            {
                return string.Format( "X: {0}, Y: {1}", Width, Height );
            }
        }

        #endregion

        #region Node

        /// <summary>
        /// Flat output record for one visited item. Parent relations are given as unique-address
        /// strings, not object references. The port and redundancy fields hold numbers or
        /// preformatted text produced by CreateNodes.
        /// </summary>
        public class Node
        {
            public string UniqueAddress { get; set; }
            public string ParentUniqueAddress { get; set; }
            /// <summary>
            /// Port on the parent through which this node is reached. It is B for segment heads
            /// attached to a master or a group item, Backplane for MDP slot items, and the parent's
            /// own port for wired slaves. Link items copy it from the child they replace.
            /// </summary>
            public EcSlave.SlavePort.PortName PortNameToParent { get; set; }
            public int PortIndexFromParent { get; set; }
            public int PortIndexToParent { get; set; }
            /// <summary>
            /// Port description written while the tree is built, such as A=ETHERNET,B=EBUS, with a
            /// trailing comma.
            /// </summary>
            public string Physics { get; set; }
            public string Name { get; set; }
            public string Address { get; set; }
            public string Type { get; set; }
            public ENodeType NodeType { get; set; }
            public Point Position { get; set; }
            public Size Size { get; set; }
            public object Device { get; set; }
            public string RedConnection { get; set; }
            public string PortMapping { get; set; }
            public string SortedPorts { get; set; }

            public override string ToString()
            {
                return string.Format( "UniqueAddress: {0}, Position: {1}, Size: {2}", UniqueAddress, Position, Size );
            }
        }

        #endregion

        #region Tree

        /// <summary>
        /// Shape category chosen by GetNodeType. It is reported on each Node and is also the key of
        /// the Settings shape width and height dictionaries.
        /// </summary>
        public enum ENodeType
        {
            EDefault,
            ECoupler,
            EMdpCoupler,
            EEbusSlave,
            EJunction,
            EEBusSpecial,
            EMaster,
            EReference,
            EReferenceSmall,
            EEBusMdp,
            EMdpSlave,
            ESubdevice,
            EMiiSpecial,
            EThreePortWithPortD,
            EHotConnect,
            EDisabled,
            EDisconnected,
            ELineCrossed,
            EMdpJunction,
            EInvisibleEbusSlave,
        }

        /// <summary>
        /// Mutable tree item for a master, a slave, an MDP slot or a synthetic node. Parent links
        /// are set while items are created, and children lists are filled in a later pass.
        /// CreateOrdering then fixes the sorted ports and link flags, CreateReferences may rewire
        /// children, and AssignPortMapping fills the port table. The shape predicates look only at
        /// the port dictionary and the flags, not at the device object.
        /// </summary>
        private class TopologyItem
        {
            /// <summary>
            /// EcDevice for masters, EcSlave for slaves and the gateway slot object for slot items;
            /// synthetic items leave it null.
            /// </summary>
            private object m_Device;
            private TopologyItem m_Parent;
            private readonly List<TopologyItem> m_Children;
            /// <summary>
            /// Port name to type, filled by parsing the physics string. Masters and synthetic items
            /// keep it empty, so every count-based predicate sees them as items with no ports.
            /// </summary>
            private readonly Dictionary<EcSlave.SlavePort.PortName, EcSlave.SlavePort.PortType> m_Ports;
            private EcSlave.SlavePort.PortName m_ParentPortName;
            /// <summary>
            /// Set only for slaves that have a redundant connection; CreateNodes turns it into the
            /// RedConnection text.
            /// </summary>
            private RedundantLink m_RedConnection;
            private readonly string m_UniqueAddress;
            private string m_Name;
            private string m_Address;
            private string m_Type;
            private string m_Physics;
            private bool m_IsRoot;
            private bool m_IsMaster;
            private bool m_IsHotConnect;
            private bool m_IsDisabled;
            private bool m_IsDisconnected;
            private bool m_IsLineCrossed;
            /// <summary>
            /// Non-null only for the reference and link items made by CreateReferences. It points
            /// at the detached child and is all that IsReference tests.
            /// </summary>
            private TopologyItem m_RedundantParent;
            /// <summary>
            /// Maps a sorted port position to the numeric index reported on Node. AssignPortMapping
            /// fills it once with Dictionary.Add.
            /// </summary>
            private readonly Dictionary<int, int> m_PortMapping;
            /// <summary>
            /// Port names in drawing order, filled once by CreateOrdering. Positions in this list
            /// are the keys of m_PortMapping and the indices of m_PortLinkFlags.
            /// </summary>
            private readonly List<EcSlave.SlavePort.PortName> m_SortedPorts;
            /// <summary>
            /// One flag per sorted position. Five slots exist, but CreateOrdering only ever sets
            /// positions 1 to 3. A set flag makes CreateReferences detach the child on that port
            /// into a reference/link pair.
            /// </summary>
            private readonly bool[] m_PortLinkFlags;
            private Point m_Position;
            private Size m_Size;

            internal object GetDevice()
            {
                return m_Device;
            }

            private void SetDevice( object device )
            {
                m_Device = device;
            }

            public TopologyItem GetParent()
            {
                return m_Parent;
            }

            public void SetParent( TopologyItem parent )
            {
                m_Parent = parent;
            }

            public List<TopologyItem> GetChildren()
            {
                return m_Children;
            }

            public Dictionary<EcSlave.SlavePort.PortName, EcSlave.SlavePort.PortType> GetPorts()
            {
                return m_Ports;
            }

            public EcSlave.SlavePort.PortName GetParentPortName()
            {
                return m_ParentPortName;
            }

            public void SetParentPortName( EcSlave.SlavePort.PortName name )
            {
                m_ParentPortName = name;
            }

            public RedundantLink GetRedConnection()
            {
                return m_RedConnection;
            }

            private void SetRedConnection( RedundantLink redConnection )
            {
                m_RedConnection = redConnection;
            }

            public string GetUniqueAddress()
            {
                return m_UniqueAddress;
            }

            public string GetName()
            {
                return m_Name;
            }

            public void SetName( string name )
            {
                m_Name = name;
            }

            public string GetAddress()
            {
                return m_Address;
            }

            public void SetAddress( string address )
            {
                m_Address = address;
            }

            /// <summary>
            /// Hides object.GetType: the stored type text is returned only when the call is made
            /// through a TopologyItem reference. Through an object reference the runtime type is
            /// returned instead.
            /// </summary>
            public new string GetType()
            {
                return m_Type;
            }

            public void SetType( string type )
            {
                m_Type = type;
            }

            public string GetPhysics()
            {
                return m_Physics;
            }

            private void SetPhysics( string physics )
            {
                m_Physics = physics;
            }

            private bool IsRoot()
            {
                return m_IsRoot;
            }

            private void SetRoot( bool value )
            {
                m_IsRoot = value;
            }

            public bool IsMaster()
            {
                return m_IsMaster;
            }

            private void SetMaster( bool value )
            {
                m_IsMaster = value;
            }

            public bool IsHotConnect()
            {
                return m_IsHotConnect;
            }

            private void SetHotConnect( bool value )
            {
                m_IsHotConnect = value;
            }

            public bool IsDisabled()
            {
                return m_IsDisabled;
            }

            private void SetDisabled( bool value )
            {
                m_IsDisabled = value;
            }

            public bool IsDisconnected()
            {
                return m_IsDisconnected;
            }

            private void SetDisconnected( bool value )
            {
                m_IsDisconnected = value;
            }

            public bool IsLineCrossed()
            {
                return m_IsLineCrossed;
            }

            private void SetLineCrossed( bool value )
            {
                m_IsLineCrossed = value;
            }

            public bool IsReference()
            {
                return GetRedundantParent() != null;
            }

            public TopologyItem GetRedundantParent()
            {
                return m_RedundantParent;
            }

            public void SetRedundantParent( TopologyItem redundantParent )
            {
                m_RedundantParent = redundantParent;
            }

            public Dictionary<int, int> GetPortMapping()
            {
                return m_PortMapping;
            }

            public List<EcSlave.SlavePort.PortName> GetSortedPorts()
            {
                return m_SortedPorts;
            }

            public bool[] GetPortLinkFlags()
            {
                return m_PortLinkFlags;
            }

            public Point GetPosition()
            {
                return m_Position;
            }

            public void SetPosition( Point position )
            {
                m_Position = position;
            }

            public Size GetSize()
            {
                return m_Size;
            }

            public void SetSize( Size size )
            {
                m_Size = size;
            }

            /// <summary>
            /// Each group item created for a segment head has exactly one of these four flags, and
            /// slave items have none. Almost every predicate below rules these items out first.
            /// </summary>
            public bool HasSpecialState()
            {
                return IsHotConnect() || IsDisabled() || IsDisconnected() || IsLineCrossed();
            }

            /// <summary>
            /// Three ports, two of them Ethernet, plus exactly one EBus or exactly one backplane
            /// port. Example: A=ETHERNET,B=ETHERNET,C=Backplane matches and becomes EMdpCoupler.
            /// With C as EBus it still matches, but GetNodeType reports ECoupler because there is
            /// no backplane port.
            /// </summary>
            public bool IsMdpCoupler()
            {
                if ( IsMaster() || HasSpecialState() || IsReference() || IsSubdevice() ) return false;
                return CountPorts() == 3 && CountEthernetPorts() == 2 && (CountEbusPorts() == 1 || CountBackplanePorts() == 1);
            }

            /// <summary>
            /// The four-port counterpart of IsMdpCoupler: two Ethernet ports and exactly one EBus
            /// or one backplane port among four.
            /// </summary>
            public bool IsMdpJunction()
            {
                if ( IsMaster() || HasSpecialState() || IsReference() || IsSubdevice() ) return false;
                return CountPorts() == 4 && CountEthernetPorts() == 2 && (CountEbusPorts() == 1 || CountBackplanePorts() == 1);
            }

            /// <summary>
            /// At most two ports, at least one of them EBus and at most one Ethernet. Unlike most
            /// predicates it also rules out the root. A=EBUS,B=EBUS matches.
            /// </summary>
            public bool IsEbusSlave()
            {
                if ( IsRoot() || IsMaster() || HasSpecialState() || IsReference() ) return false;
                if ( CountPorts() <= 2 && CountEbusPorts() > 0 && CountEthernetPorts() <= 1 ) return true;
                return false;
            }

            /// <summary>
            /// Backplane counterpart of IsEbusSlave, used only by the layout rules. GetNodeType
            /// classes such items through IsMdpSlave instead.
            /// </summary>
            public bool IsBackplaneSlave()
            {
                if ( IsRoot() || IsMaster() || HasSpecialState() || IsReference() ) return false;
                if ( CountPorts() <= 2 && CountBackplanePorts() > 0 && CountEthernetPorts() <= 1 ) return true;
                return false;
            }

            /// <summary>
            /// Any four-port item with at most two Ethernet ports, so MDP junctions match too.
            /// GetNodeType tests IsMdpJunction before this.
            /// </summary>
            public bool IsJunction()
            {
                if ( IsMaster() || HasSpecialState() || IsReference() ) return false;
                if ( CountPorts() == 4 && CountEthernetPorts() <= 2 ) return true;
                return false;
            }

            public bool IsEthernetJunction()
            {
                if ( IsMaster() || HasSpecialState() || IsReference() ) return false;
                if ( CountPorts() == 4 && CountEthernetPorts() == 3 ) return true;
                return false;
            }

            /// <summary>
            /// Two EBus ports plus at least one more, leaving out the EBus MDP shape.
            /// </summary>
            public bool IsEbusSpecial()
            {
                if ( IsMaster() || HasSpecialState() || IsReference() || IsEbusMdp() ) return false;
                if ( CountEbusPorts() == 2 && CountPorts() > 2 ) return true;
                return false;
            }

            /// <summary>
            /// Needs an EBus port A, exactly one EBus port and at least two Ethernet ports. This
            /// and the EBus MDP, MII and port-D tests index port A directly, so they expect the
            /// item to have a port A; the dictionary indexer throws KeyNotFoundException otherwise.
            /// </summary>
            public bool IsSubdevice()
            {
                if ( IsMaster() || HasSpecialState() || IsReference() ) return false;
                if ( GetPorts()[EcSlave.SlavePort.PortName.EPortA] == EcSlave.SlavePort.PortType.EEbus && CountEbusPorts() == 1 && CountPorts() >= 2 && CountEthernetPorts() >= 2 ) return true;
                return false;
            }

            /// <summary>
            /// EBus port A, two EBus ports and one backplane port, three ports in total.
            /// </summary>
            public bool IsEbusMdp()
            {
                if ( IsMaster() || HasSpecialState() || IsReference() ) return false;
                if ( GetPorts()[EcSlave.SlavePort.PortName.EPortA] == EcSlave.SlavePort.PortType.EEbus && CountEbusPorts() == 2 && CountPorts() == 3 && CountBackplanePorts() == 1 ) return true;
                return false;
            }

            /// <summary>
            /// Any ordinary item with a backplane port. This includes MDP slot items, whose only
            /// port is A=Backplane; the more specific MDP shapes are tested earlier in GetNodeType.
            /// </summary>
            public bool IsMdpSlave()
            {
                if ( IsMaster() || HasSpecialState() || IsReference() ) return false;
                return CountBackplanePorts() > 0;
            }

            /// <summary>
            /// Three Ethernet ports with port A among them. IsThreePortWithPortD below is the same
            /// test except that one of the three ports is D.
            /// </summary>
            public bool IsMiiSpecial()
            {
                if ( IsMaster() || HasSpecialState() || IsReference() ) return false;
                if ( GetPorts()[EcSlave.SlavePort.PortName.EPortA] == EcSlave.SlavePort.PortType.EEthernet && CountEthernetPorts() == 3 && CountPorts() == 3 && !GetPorts().ContainsKey( EcSlave.SlavePort.PortName.EPortD ) ) return true;
                return false;
            }

            public bool IsThreePortWithPortD()
            {
                if ( IsMaster() || HasSpecialState() || IsReference() ) return false;
                if ( GetPorts()[EcSlave.SlavePort.PortName.EPortA] == EcSlave.SlavePort.PortType.EEthernet && CountEthernetPorts() == 3 && CountPorts() == 3 && GetPorts().ContainsKey( EcSlave.SlavePort.PortName.EPortD ) ) return true;
                return false;
            }

            private int CountEthernetPorts()
            {
                return CountPortsOfType( EcSlave.SlavePort.PortType.EEthernet );
            }

            private int CountEbusPorts()
            {
                return CountPortsOfType( EcSlave.SlavePort.PortType.EEbus );
            }

            public int CountBackplanePorts()
            {
                return CountPortsOfType( EcSlave.SlavePort.PortType.EBackplane );
            }

            public int CountPorts()
            {
                return GetPorts().Count;
            }

            /// <summary>
            /// Only the unique address is fixed at construction. The collections start empty and
            /// all five link flags are false.
            /// </summary>
            public TopologyItem( string uniqueAddress )
            {
                m_UniqueAddress = uniqueAddress;
                m_Children = new List<TopologyItem>();
                m_Ports = new Dictionary<EcSlave.SlavePort.PortName, EcSlave.SlavePort.PortType>();
                m_PortMapping = new Dictionary<int, int>();
                m_SortedPorts = new List<EcSlave.SlavePort.PortName>();
                m_PortLinkFlags = new bool[5];
            }

            public override string ToString()
            {
                return string.Format( "UniqueAddress: {1}, Label: {0}", GetName(), GetUniqueAddress() );
            }

            #region Private Methods

            private int CountPortsOfType( EcSlave.SlavePort.PortType portType )
            {
                return GetPorts().Count( value => value.Value == portType );
            }

            /// <summary>
            /// Inverse of PortNameToString for A to D and Backplane. Any other text, including the
            /// dash written for unknown names, becomes EPortUndef.
            /// </summary>
            private static EcSlave.SlavePort.PortName GetSlavePortNameFromString( string name )
            {
                if ( name == "A" )
                {
                    return EcSlave.SlavePort.PortName.EPortA;
                }

                if ( name == "B" )
                {
                    return EcSlave.SlavePort.PortName.EPortB;
                }

                if ( name == "C" )
                {
                    return EcSlave.SlavePort.PortName.EPortC;
                }

                if ( name == "D" )
                {
                    return EcSlave.SlavePort.PortName.EPortD;
                }

                if ( name == "Backplane" )
                {
                    return EcSlave.SlavePort.PortName.EPortBackplane;
                }

                return EcSlave.SlavePort.PortName.EPortUndef;
            }

            public static string PortNameToString( EcSlave.SlavePort.PortName name )
            {
                if ( name == EcSlave.SlavePort.PortName.EPortA )
                {
                    return "A";
                }

                if ( name == EcSlave.SlavePort.PortName.EPortB )
                {
                    return "B";
                }

                if ( name == EcSlave.SlavePort.PortName.EPortC )
                {
                    return "C";
                }

                if ( name == EcSlave.SlavePort.PortName.EPortD )
                {
                    return "D";
                }

                if ( name == EcSlave.SlavePort.PortName.EPortBackplane )
                {
                    return "Backplane";
                }

                return "-";
            }

            /// <summary>
            /// Inverse of GetSlavePortTypeShortName. Unknown text and the dash give EUnused.
            /// Hot-connect ports were written as ETHERNET, so they come back as Ethernet.
            /// </summary>
            private static EcSlave.SlavePort.PortType GetSlavePortTypeFromString( string name )
            {
                if ( name == "EBUS" )
                {
                    return EcSlave.SlavePort.PortType.EEbus;
                }

                if ( name == "ETHERNET" )
                {
                    return EcSlave.SlavePort.PortType.EEthernet;
                }

                if ( name == "Backplane" )
                {
                    return EcSlave.SlavePort.PortType.EBackplane;
                }

                return EcSlave.SlavePort.PortType.EUnused;
            }

            /// <summary>
            /// Parses text such as A=ETHERNET,B=EBUS, into the dictionary. The trailing comma is
            /// trimmed before splitting, so no empty entry appears. Each entry needs an equals
            /// sign, and Dictionary.Add rejects a name that is already present, such as a second
            /// EPortUndef. Null or empty text leaves the dictionary unchanged.
            /// </summary>
            private static void ParsePortMapping( string mapping, Dictionary<EcSlave.SlavePort.PortName, EcSlave.SlavePort.PortType> output )
            {
                if ( !string.IsNullOrEmpty( mapping ) )
                {
                    foreach ( var data in mapping.TrimEnd( ',' ).Split( ',' ) )
                    {
                        var dataSplit = data.Split( '=' );
                        output.Add( GetSlavePortNameFromString( dataSplit[0] ), GetSlavePortTypeFromString( dataSplit[1] ) );
                    }
                }
            }

            /// <summary>
            /// Builds the item tree in two passes. The first pass creates every item and sets only
            /// parent links, appending to listOfTrees in order: root, then each master followed by
            /// its slaves, group items and slot items. The second pass walks that list and adds
            /// each item to its parent's children, so children follow creation order, not wiring.
            /// CreateOrdering runs last, once per item, after all ports are known.
            /// </summary>
            public static TopologyItem Create( List<EcDevice> devices )
            {
                var listOfTrees = new List<TopologyItem>();

                var root = new TopologyItem( "ROOT" );
                root.SetName( "ROOT" );
                root.SetAddress( "ROOT" );
                root.SetRoot( true );
                listOfTrees.Add( root );

                foreach ( var it in devices )
                {
                    var device = it;
                    if ( device != null )
                    {
                        // Masters are numbered by their 1-based position in the input list.
                        // IndexOf returns the first equal entry, so a device listed twice gets the
                        // same number both times.
                        var tree = new TopologyItem( string.Format( "{0}", devices.IndexOf( it ) + 1 ) );
                        tree.SetDevice( it );
                        tree.SetName( device.Name );
                        tree.SetAddress( string.Format( "{0}", devices.IndexOf( it ) + 1 ) );
                        tree.SetType( device.Emi.Description );
                        tree.SetMaster( true );
                        tree.SetParent( root );
                        listOfTrees.Add( tree );

                        CreateSlaves( tree, listOfTrees, device );
                    }
                }

                // rootChild becomes the root, because the root is the first entry of listOfTrees.
                // Masters are then linked under it, keeping the parent they already had.
                TopologyItem rootChild = null;

                foreach ( var it in listOfTrees )
                {
                    if ( it.IsRoot() )
                    {
                        rootChild = it;
                    }
                    else if ( rootChild != null && it.IsMaster() )
                    {
                        it.SetParent( rootChild );
                        rootChild.GetChildren().Add( it );
                    }
                    else
                    {
                        // Items whose parent was never set, such as slaves without a port A or
                        // whose upstream port could not be found, join no children list and drop
                        // out of the layout.
                        var parent = it.GetParent();
                        if ( parent != null )
                        {
                            it.SetParent( parent );
                            parent.GetChildren().Add( it );
                        }
                    }
                }

                // Runs for every item, the root included. Sorted ports and link flags must exist
                // before LayoutBuilder.CreateReferences reads them.
                foreach ( var it in listOfTrees )
                {
                    it.CreateOrdering();
                }

                return rootChild;
            }

            /// <summary>
            /// Adds one item per slave of the device, then picks each slave's parent from its port
            /// A wiring. Group items are inserted where a segment starts without an upstream slave.
            /// Redundant links are then attached, and MDP slot items are chained below gateway
            /// slaves. Only parent links are set here; Create fills the children lists afterwards.
            /// </summary>
            private static void CreateSlaves( TopologyItem root, List<TopologyItem> listOfTrees, EcDevice device )
            {
                var mapping = new Dictionary<EcSlave, TopologyItem>();
                // The number comes from the device's own configuration list, not from the list
                // given to Create. It is the part before the slash in every unique address made
                // here.
                var deviceIndex = device.Configuration.Devices.IndexOf(device) + 1;

                foreach ( var it in device.Slaves )
                {
                    var tree = new TopologyItem( string.Format( "{0}/{1}", deviceIndex, it.Address ) );
                    tree.SetDevice( it );
                    tree.SetName( it.Name );
                    tree.SetAddress( string.Format( "0x{0}", it.Address ) );
                    tree.SetType( it.Type );
                    var slvBackplanes = 0;
                    var ports = new Dictionary<EcSlave.SlavePort.PortName, EcSlave.SlavePort.PortType>();

                    foreach ( var itPort in it.Ports )
                    {
                        // A port is left out only when it is a backplane port, the slave supports
                        // the MDP feature and the slave is an imported safety slave; every other
                        // port is kept. Kept backplane ports are counted for the check below.
                        if ( itPort.Type != EcSlave.SlavePort.PortType.EBackplane || !it.IsSupportedByEniSlave( EcEniSlave.EFeature.EMdp ) || !it.IsImportedSafetySlave )
                        {
                            ports.Add( itPort.Name, itPort.Type );

                            if ( itPort.Type == EcSlave.SlavePort.PortType.EBackplane )
                            {
                                slvBackplanes++;
                            }
                        }
                    }

                    // Add the backplane port manually
                    if (it.IsSupportedByEniSlave(EcEniSlave.EFeature.EMdp) && !it.IsImportedSafetySlave && slvBackplanes == 0)
                    {
                        // An MDP-capable slave that is not an imported safety slave ends up with a
                        // backplane port, so IsMdpSlave and the MDP shapes can match it.
                        ports.Add(EcSlave.SlavePort.PortName.EPortBackplane, EcSlave.SlavePort.PortType.EBackplane);
                    }

                    // Writes the ports as text such as A=ETHERNET,C=Backplane, and parses that
                    // text back into the item's dictionary. The round trip turns hot-connect ports
                    // into Ethernet and unknown types into EUnused, so the item's port types can
                    // differ from the slave's.
                    tree.SetPhysics( ports.Aggregate( string.Empty, (current, data) => current + string.Format( "{0}={1},", PortNameToString( data.Key ), GetSlavePortTypeShortName( data.Value ) ) ) );

                    ParsePortMapping( tree.GetPhysics(), tree.GetPorts() );

                    mapping.Add( it, tree );
                    listOfTrees.Add( tree );
                }

                // When the device reports crossed lines, the analyzer's first result decides
                // whether the first slave in the device's list is flagged. A flagged slave is
                // treated as a segment head in the loop below.
                if ( device.IsLineCrossed )
                {
                    var analyzer = EcLineCrossedAnalyzer.Create( device );
                    if ( analyzer[0].LineCrossed )
                    {
                        device.Slaves[0].IsLineCrossed = true;
                    }
                }

                // SortSlaves receives a ToList copy of the device's slaves. The loops below follow
                // this order, which sets the numbering of the group items and the order in which
                // slot chains are built.
                var sortedSlaveList = device.Slaves.ToList();
                device.Tree.SortSlaves(sortedSlaveList);

                var hotConnectCounter = 0;
                var disabledCounter = 0;
                var disconnectedCounter = 0;
                foreach ( var slave in sortedSlaveList )
                {
                    if ( mapping.ContainsKey( slave ) )
                    {
                        // Only slaves with a port A are placed, since port A is the upstream side.
                        // A slave without one keeps a null parent and is left out of the tree.
                        var port = slave.Ports.FirstOrDefault(p => p.Name == EcSlave.SlavePort.PortName.EPortA);
                        if ( port != null )
                        {
                            var connectedSlave = device.Tree.GetConnectedSlave( slave, port.Name ) as EcSlave;
                            // A slave heads a segment when nothing is connected on its port A,
                            // when it is flagged line-crossed, or when the upstream device is not
                            // one of this device's slaves. The first matching case picks its
                            // parent: a hot-connect, disabled, disconnected or line-crossed group
                            // item, or else the master directly. Each group item hangs on the
                            // master, and the head hangs on the group's port B.
                            if ( connectedSlave == null || slave.IsLineCrossed || !mapping.ContainsKey( connectedSlave ) )
                            {
                                if ( device.GroupsData.IsHeadOfDetachedHcGroup( slave ) )
                                {
                                    // The counters are per device and per kind. The first detached
                                    // hot-connect head gets the name HotConnectGroup1 and the
                                    // address HcGroup_1, while its unique address is built from
                                    // the slave's own address, after the device number.
                                    ++hotConnectCounter;

                                    var tree = new TopologyItem( string.Format( "{0}/HcGroup_{1}", deviceIndex, string.Format( "{0}", slave.Address ) ) );
                                    tree.SetName( string.Format( "HotConnectGroup{0}", hotConnectCounter ) );
                                    tree.SetAddress( string.Format( "HcGroup_{0}", hotConnectCounter ) );
                                    tree.SetType( string.Format( "HcGroup_{0}", hotConnectCounter ) );
                                    tree.SetHotConnect( true );
                                    tree.SetParentPortName( EcSlave.SlavePort.PortName.EPortB );
                                    tree.SetParent( root );

                                    listOfTrees.Add( tree );
                                    mapping[slave].SetParent( tree );
                                    mapping[slave].SetParentPortName( EcSlave.SlavePort.PortName.EPortB );
                                }
                                else if ( slave.IsDisabled )
                                {
                                    ++disabledCounter;

                                    var tree = new TopologyItem( string.Format( "{0}/Disabled_{1}", deviceIndex, string.Format( "{0}", slave.Address ) ) );
                                    tree.SetName( string.Format( "DisabledSlave{0}", disabledCounter ) );
                                    tree.SetAddress( string.Format( "Disabled_{0}", disabledCounter ) );
                                    tree.SetType( string.Format( "Disabled_{0}", disabledCounter ) );
                                    tree.SetDisabled( true );
                                    tree.SetParentPortName( EcSlave.SlavePort.PortName.EPortB );
                                    tree.SetParent( root );
                                    listOfTrees.Add( tree );

                                    mapping[slave].SetParent( tree );
                                    mapping[slave].SetParentPortName( EcSlave.SlavePort.PortName.EPortB );
                                }
                                else if ( slave.IsDisconnected )
                                {
                                    ++disconnectedCounter;

                                    var tree = new TopologyItem( string.Format( "{0}/Disconnected_{1}", deviceIndex, string.Format( "{0}", slave.Address ) ) );
                                    tree.SetName( string.Format( "DisconnectedSlave{0}", disconnectedCounter ) );
                                    tree.SetAddress( string.Format( "Disconnected_{0}", disconnectedCounter ) );
                                    tree.SetType( string.Format( "Disconnected_{0}", disconnectedCounter ) );
                                    tree.SetDisconnected( true );
                                    tree.SetParentPortName( EcSlave.SlavePort.PortName.EPortB );
                                    tree.SetParent( root );
                                    listOfTrees.Add( tree );

                                    mapping[slave].SetParent( tree );
                                    mapping[slave].SetParentPortName( EcSlave.SlavePort.PortName.EPortB );
                                }
                                else if ( slave.IsLineCrossed )
                                {
                                    // No counter or slave address goes into this unique address,
                                    // so every line-crossed head of one device gets the same one.
                                    var tree = new TopologyItem( string.Format( "{0}/LineCrossed_UnknownAddress", deviceIndex ) );
                                    tree.SetName( "LineCrossed" );
                                    tree.SetAddress( "LineCrossed_UnknownAddress" );
                                    tree.SetType( "LineCrossed" );
                                    tree.SetLineCrossed( true );
                                    tree.SetParentPortName( EcSlave.SlavePort.PortName.EPortB );
                                    tree.SetParent( root );
                                    listOfTrees.Add( tree );

                                    mapping[slave].SetParent( tree );
                                    mapping[slave].SetParentPortName( EcSlave.SlavePort.PortName.EPortB );
                                }
                                else
                                {
                                    // A head with no special state hangs straight on the master,
                                    // on port B like the group items.
                                    mapping[slave].SetParent( root );
                                    mapping[slave].SetParentPortName( EcSlave.SlavePort.PortName.EPortB );
                                }
                            }
                            else
                            {
                                // Asks which port of the upstream slave leads to this slave. That
                                // port becomes the parent port name, used later for port ordering
                                // and port indices. If no port is returned, the slave keeps no
                                // parent and drops out of the tree.
                                var connectedToSlaveInRoot = device.Tree.GetConnectedSlavePort( connectedSlave, slave );
                                if ( connectedToSlaveInRoot != null )
                                {
                                    mapping[slave].SetParentPortName( connectedToSlaveInRoot.Name );
                                    mapping[slave].SetParent( mapping[connectedSlave] );
                                }
                            }
                        }
                    }
                }

                // Each slave with a redundant connection gets a RedundantLink. Its target is the
                // master item when ParentAddress is 0 or less, otherwise the item of the slave
                // with that address. When no slave has that address, FirstOrDefault yields a
                // default pair and the target is null.
                foreach ( var it in mapping )
                {
                    if ( it.Key.RedConnection != null )
                    {
                        var parent = root;
                        if ( it.Key.RedConnection.ParentAddress > 0 )
                        {
                            parent = mapping.FirstOrDefault( value => value.Key.Address == it.Key.RedConnection.ParentAddress ).Value;
                        }

                        // Port names go through their short text so the link uses the same
                        // PortName values as the parsed ports; text that is not recognised becomes
                        // EPortUndef.
                        var portShortName = EcEniSlave.SlavePort.GetPortShortName( it.Key.RedConnection.Port );
                        var parentPortShortName = EcEniSlave.SlavePort.GetPortShortName( it.Key.RedConnection.ParentPort );

                        var redundantLink = new RedundantLink();
                        redundantLink.SetPort( GetSlavePortNameFromString( portShortName ) );
                        redundantLink.SetTarget( parent );
                        redundantLink.SetParentPort( GetSlavePortNameFromString( parentPortShortName ) );
                        it.Value.SetRedConnection( redundantLink );
                    }
                }

                // Slot items form a chain. The first occupied slot hangs under the gateway slave,
                // and each further occupied slot under the previous slot item, all on the
                // backplane port. Slots without a module entry are skipped without breaking the
                // chain.
                foreach ( var it in sortedSlaveList )
                {
                    if ( it.IsSupportedByEniSlave( EcEniSlave.EFeature.EMdp ) )
                    {
                        var slaveData = it;

                        var gateway = slaveData.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcGatewayMdp;
                        if ( gateway != null )
                        {
                            var tmpGateway = mapping[slaveData];
                            foreach ( var slot in gateway.Slots )
                            {
                                if ( slot.ModuleEntry != null )
                                {
                                    // For slot 3 of a slave in device 1, the unique address is 1/,
                                    // then the slave address, then [3].
                                    var tree = new TopologyItem( string.Format( "{0}/{1}[{2}]", deviceIndex, slaveData.Address, slot.Nr ) );
                                    tree.SetDevice( slot );
                                    tree.SetName( slot.ModuleEntry != null ? slot.ModuleEntry.Description : string.Empty );
                                    tree.SetAddress( string.Format( "[{0}]", slot.Nr ) );
                                    tree.SetType( AppStrings.ResourceStrings.Is() + slot.Name );
                                    tree.SetParentPortName( EcSlave.SlavePort.PortName.EPortBackplane );
                                    // Each slot item has exactly one port, A of type backplane, so
                                    // GetNodeType classes it as an MDP slave.
                                    tree.SetPhysics( "A=Backplane," );

                                    ParsePortMapping( tree.GetPhysics(), tree.GetPorts() );

                                    tree.SetParent( tmpGateway );
                                    listOfTrees.Add( tree );
                                    tmpGateway = tree;
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Gives the type text used in the physics string. EHotConnect is written as ETHERNET
            /// and any type not listed as a dash.
            /// </summary>
            private static string GetSlavePortTypeShortName( EcSlave.SlavePort.PortType name )
            {
                if ( name == EcSlave.SlavePort.PortType.EEbus )
                {
                    return "EBUS";
                }

                if ( name == EcSlave.SlavePort.PortType.EEthernet || name == EcSlave.SlavePort.PortType.EHotConnect )
                {
                    return "ETHERNET";
                }

                if ( name == EcSlave.SlavePort.PortType.EBackplane )
                {
                    return "Backplane";
                }

                return "-";
            }

            /// <summary>
            /// Fixes the drawing order of the ports and which sorted positions are detached into
            /// references. The root, masters, groups, references and items with up to two ports
            /// keep the dictionary's enumeration order. Three- and four-port items start with port
            /// A and then add ports by type, and each add-by-type appends every not-yet-sorted port
            /// of that type. Items with five or more ports get no sorted ports, so none of their
            /// children are walked.
            /// </summary>
            private void CreateOrdering()
            {
                if ( IsRoot() || IsMaster() || HasSpecialState() || IsReference() || CountPorts() <= 2 )
                {
                    foreach ( var it in GetPorts() )
                    {
                        GetSortedPorts().Add( it.Key );
                    }
                }
                else if ( CountPorts() == 3 )
                {
                    AddSortedPort( EcSlave.SlavePort.PortName.EPortA );

                    // EthernetCouppler - Normal
                    if ( CountEthernetPorts() == 2 && CountEbusPorts() == 1 && GetPorts()[EcSlave.SlavePort.PortName.EPortA] == EcSlave.SlavePort.PortType.EEthernet )
                    {
                        // Example: A=ETHERNET,B=EBUS,C=ETHERNET sorts as A, B, C. No flag is set,
                        // so all three children stay where they are.
                        AddSortedPort( EcSlave.SlavePort.PortType.EEbus );
                        AddSortedPort( EcSlave.SlavePort.PortType.EEthernet );
                    }
                    // EbusCouppler - Normal
                    else if ( CountEthernetPorts() == 2 && CountEbusPorts() == 1 && GetPorts()[EcSlave.SlavePort.PortName.EPortA] == EcSlave.SlavePort.PortType.EEbus )
                    {
                        // With the single EBus port as A, the two Ethernet ports follow and all
                        // three ports are sorted.
                        AddSortedPort( EcSlave.SlavePort.PortType.EEthernet );
                    }
                    // MdpSpecial
                    else if ( CountEthernetPorts() == 2 && CountBackplanePorts() == 1 )
                    {
                        // Two Ethernet ports plus a backplane port: after A, the remaining
                        // backplane port comes first, then the Ethernet ports.
                        AddSortedPort( EcSlave.SlavePort.PortType.EBackplane );
                        AddSortedPort( EcSlave.SlavePort.PortType.EEthernet );
                    }
                    // EBusMdp
                    else if ( CountEbusPorts() == 2 && CountBackplanePorts() == 0 )
                    {
                        // Two EBus ports and a third port that is not backplane. The flagged
                        // position 1 is whichever port comes right after A.
                        AddSortedPort( EcSlave.SlavePort.PortType.EEthernet );
                        AddSortedPort( EcSlave.SlavePort.PortType.EEbus );
                        GetPortLinkFlags()[1] = true;
                    }
                    // ThreeEthernetPorts
                    else if ( CountEthernetPorts() == 3 )
                    {
                        // Three Ethernet ports: the first call already adds both remaining ports,
                        // so the second adds nothing. Positions 1 and 2 are flagged, so both
                        // downstream branches move into references.
                        AddSortedPort( EcSlave.SlavePort.PortType.EEthernet );
                        AddSortedPort( EcSlave.SlavePort.PortType.EEthernet );
                        GetPortLinkFlags()[1] = true;
                        GetPortLinkFlags()[2] = true;
                    }
                        // Default
                    else
                    {
                        // Reached by other three-port mixes, such as one Ethernet, one EBus and
                        // one backplane port. Position 1 is flagged.
                        AddSortedPort( EcSlave.SlavePort.PortType.EBackplane );
                        AddSortedPort( EcSlave.SlavePort.PortType.EEthernet );
                        AddSortedPort( EcSlave.SlavePort.PortType.EEbus );
                        GetPortLinkFlags()[1] = true;
                    }
                }
                else if ( CountPorts() == 4 )
                {
                    // Example: A=ETHERNET,B=ETHERNET,C=EBUS,D=Backplane sorts as A, B, C, D, and
                    // the children on C and D are detached.
                    if ( IsMdpJunction() )
                    {
                        AddSortedPort( EcSlave.SlavePort.PortName.EPortA );
                        AddSortedPort( EcSlave.SlavePort.PortName.EPortB );
                        AddSortedPort( EcSlave.SlavePort.PortType.EEthernet );
                        AddSortedPort( EcSlave.SlavePort.PortType.EEbus );
                        AddSortedPort( EcSlave.SlavePort.PortType.EBackplane );
                        GetPortLinkFlags()[2] = true;
                        GetPortLinkFlags()[3] = true;
                    }
                    else
                    {
                        // Example: A=ETHERNET,B=EBUS,C=ETHERNET,D=EBUS sorts as A, C, B, D, and
                        // the children on C and B are detached.
                        AddSortedPort( EcSlave.SlavePort.PortName.EPortA );
                        AddSortedPort( EcSlave.SlavePort.PortType.EEthernet );
                        AddSortedPort( EcSlave.SlavePort.PortType.EEbus );
                        AddSortedPort( EcSlave.SlavePort.PortType.EBackplane );
                        GetPortLinkFlags()[1] = true;
                        GetPortLinkFlags()[2] = true;
                    }
                }
            }

            /// <summary>
            /// Fills the table from sorted position to port index according to the item's shape.
            /// Masters, groups and references get 0:0 and 1:1. Other items get one entry per port
            /// when they have one to four ports, and none with zero or more than four. Keys are
            /// added with Dictionary.Add, so this must run only once per item.
            /// </summary>
            public static void AssignPortMapping( TopologyItem tree )
            {
                if ( !tree.IsMaster() && !tree.HasSpecialState() && !tree.IsReference() )
                {
                    if ( tree.CountPorts() == 4 )
                    {
                        if ( tree.IsMdpJunction() )
                        {
                            tree.GetPortMapping().Add( 0, 1 );
                            tree.GetPortMapping().Add( 1, 4 );
                            tree.GetPortMapping().Add( 2, 6 );
                            tree.GetPortMapping().Add( 3, 8 );
                        }
                        else
                        {
                            tree.GetPortMapping().Add( 0, 1 );
                            tree.GetPortMapping().Add( 1, 8 );
                            tree.GetPortMapping().Add( 2, 6 );
                            tree.GetPortMapping().Add( 3, 4 );
                        }
                    }
                    else if ( tree.CountPorts() == 3 )
                    {
                        // An EBus-A coupler with two Ethernet ports also satisfies IsSubdevice.
                        // Testing the coupler first keeps this table in line with GetNodeType,
                        // which reports ECoupler for it.
                        if ( tree.IsMdpCoupler() )
                        {
                            tree.GetPortMapping().Add( 0, 2 );
                            tree.GetPortMapping().Add( 1, 4 );
                            tree.GetPortMapping().Add( 2, 0 );
                        }
                        else if ( tree.IsSubdevice() )
                        {
                            tree.GetPortMapping().Add( 0, 1 );
                            tree.GetPortMapping().Add( 1, 8 );
                            tree.GetPortMapping().Add( 2, 6 );
                        }
                        else if ( tree.IsEbusSpecial() )
                        {
                            tree.GetPortMapping().Add( 0, 1 );
                            tree.GetPortMapping().Add( 1, 7 );
                            tree.GetPortMapping().Add( 2, 4 );
                        }
                        else if ( tree.IsEbusMdp() )
                        {
                            tree.GetPortMapping().Add( 0, 1 );
                            tree.GetPortMapping().Add( 1, 7 );
                            tree.GetPortMapping().Add( 2, 4 );
                        }
                        else if ( tree.IsMiiSpecial() || tree.IsThreePortWithPortD() )
                        {
                            tree.GetPortMapping().Add( 0, 1 );
                            tree.GetPortMapping().Add( 1, 8 );
                            tree.GetPortMapping().Add( 2, 6 );
                        }
                        else
                        {
                            tree.GetPortMapping().Add( 0, 1 );
                            tree.GetPortMapping().Add( 1, 4 );
                            tree.GetPortMapping().Add( 2, 7 );
                        }
                    }

                    else if ( tree.CountPorts() == 2 )
                    {
                        tree.GetPortMapping().Add( 0, 1 );
                        tree.GetPortMapping().Add( 1, 4 );
                    }

                    else if ( tree.CountPorts() == 1 )
                    {
                        tree.GetPortMapping().Add( 0, 1 );
                    }
                }
                else
                {
                    // GetPortIndex answers most questions about these items with fixed values and
                    // does not read this table for them.
                    tree.GetPortMapping().Add( 0, 0 );
                    tree.GetPortMapping().Add( 1, 1 );
                }
            }

            /// <summary>
            /// Linear search that returns -1 when the port is not sorted. Callers that index the
            /// port table with the result rely on the port being sorted.
            /// </summary>
            public int IndexOfSortedPort( EcSlave.SlavePort.PortName name )
            {
                for ( var i = 0; i < GetSortedPorts().Count; ++i )
                {
                    if ( GetSortedPorts()[i] == name )
                    {
                        return i;
                    }
                }

                return -1;
            }

            /// <summary>
            /// Appends every not-yet-sorted port of the given type, in dictionary enumeration
            /// order, so one call can add several ports.
            /// </summary>
            private void AddSortedPort( EcSlave.SlavePort.PortType name )
            {
                foreach ( var it in GetPorts() )
                {
                    if ( IndexOfSortedPort( it.Key ) == -1 && it.Value == name )
                    {
                        GetSortedPorts().Add( it.Key );
                    }
                }
            }

            /// <summary>
            /// Appends the named port if the item has it and it is not yet sorted; a missing port
            /// adds nothing.
            /// </summary>
            private void AddSortedPort( EcSlave.SlavePort.PortName name )
            {
                foreach ( var it in GetPorts() )
                {
                    if ( IndexOfSortedPort( it.Key ) == -1 && it.Key == name )
                    {
                        GetSortedPorts().Add( it.Key );
                    }
                }
            }

            /// <summary>
            /// Returns the position in the children list of the first child attached on the given
            /// port, or -1. A second child on the same port is never found.
            /// </summary>
            public int IndexOfPort( EcSlave.SlavePort.PortName name )
            {
                for ( var i = 0; i < GetChildren().Count; ++i )
                {
                    if ( GetChildren()[i] != null && GetChildren()[i].GetParentPortName() == name )
                    {
                        return i;
                    }
                }

                return -1;
            }

            /// <summary>
            /// Masters, groups and references return their children list as is: creation order,
            /// with references appended by CreateReferences. Other items list their children by
            /// sorted port. Children on unsorted ports, and any second child on the same port, are
            /// left out and are never placed.
            /// </summary>
            public List<TopologyItem> GetChildrenInPortOrder()
            {
                if ( IsMaster() || HasSpecialState() || IsReference() )
                {
                    return GetChildren();
                }

                var children = new List<TopologyItem>();
                foreach ( var it in GetSortedPorts() )
                {
                    var index = IndexOfPort( it );
                    if ( index != -1 )
                    {
                        children.Add( GetChildren()[index] );
                    }
                }

                return children;
            }

            #endregion

            #region Helper Class

            /// <summary>
            /// Second, redundant connection of an item. It holds the item's own port, the item at
            /// the other end (the master or another slave's item, or null when no slave had the
            /// parent address) and the port on that item.
            /// </summary>
            public class RedundantLink
            {
                private EcSlave.SlavePort.PortName m_Port;
                private TopologyItem m_Target;
                private EcSlave.SlavePort.PortName m_ParentPort;

                public EcSlave.SlavePort.PortName GetPort()
                {
                    return m_Port;
                }

                public void SetPort( EcSlave.SlavePort.PortName port )
                {
                    m_Port = port;
                }

                public TopologyItem GetTarget()
                {
                    return m_Target;
                }

                public void SetTarget( TopologyItem target )
                {
                    m_Target = target;
                }

                public EcSlave.SlavePort.PortName GetParentPort()
                {
                    return m_ParentPort;
                }

                public void SetParentPort( EcSlave.SlavePort.PortName parentPort )
                {
                    m_ParentPort = parentPort;
                }
            }

            #endregion
        }

        #endregion

        #region PrintData

        /// <summary>
        /// Places nodes with one moving cursor while walking the tree depth first.
        /// m_PrintCursorDesired is where the next node goes. Each node starts from the previous
        /// node's position and either steps right by the parent's shape width plus a gap, or breaks
        /// to a new row near the left margin. The visited list collects the nodes in drawing order
        /// for CreateNodes.
        /// </summary>
        private class LayoutBuilder
        {
            /// <summary>
            /// Holds the cursor while a childless link is drawn beside its parent. m_IsChanged
            /// tells the next CalculateNode to restore it, so the link does not move the row it
            /// interrupts.
            /// </summary>
            private Point m_PrintCursorCurrent;
            private Point m_PrintCursorDesired;
            /// <summary>
            /// Every assigned position in visiting order. Only its count is read, to tell the first
            /// master (count 0) from later ones.
            /// </summary>
            private List<Point> m_PrintCursorLevel;
            private readonly Settings m_Settings;
            /// <summary>
            /// Chains of EBus or backplane items, rebuilt by ConstructSegments at the end of each
            /// Layout.
            /// </summary>
            private readonly List<TopologyItem[]> m_Seqments;
            private readonly bool m_IsPrintMode;
            private bool m_IsChanged;
            /// <summary>
            /// Number of MDP couplers with two children seen since the current master started. Each
            /// one adds 30 to the X of later row breaks.
            /// </summary>
            private int m_ModuleCounter;
            private readonly List<TopologyItem> m_SortedList;

            public List<TopologyItem> GetVisited()
            {
                return m_SortedList;
            }

            /// <summary>
            /// PrintMode is read once here. Changing it on the Settings object later does not
            /// change which page width and top distance are used.
            /// </summary>
            public LayoutBuilder( Settings settings )
            {
                m_Settings = settings;
                m_IsPrintMode = m_Settings.PrintMode;
                m_Seqments = new List<TopologyItem[]>();
                m_SortedList = new List<TopologyItem>();
            }

            #region Private Methods

            /// <summary>
            /// Moves the desired cursor to this node's position in three steps. It decides whether
            /// the node starts a new row, then applies the row break or the step to the right, then
            /// applies corrections for masters, groups, references and MDP couplers. The break
            /// rules run in sequence and later ones override earlier ones.
            /// </summary>
            private void CalculateNode( TopologyItem tree, TopologyItem parent )
            {
                var isBreak = false;
                var addedSpace = 0;

                // Restores the row position saved before a childless link was drawn beside its
                // parent, so this node continues the interrupted row.
                if ( m_IsChanged )
                {
                    m_PrintCursorDesired.Y = m_PrintCursorCurrent.Y;
                    m_PrintCursorDesired.X = m_PrintCursorCurrent.X;
                    m_IsChanged = false;
                }

                // Shape changes that start a new row: a two-port device, or a four-port device
                // that is not a junction, under a three-port parent; an MDP coupler or junction
                // not under a reference; a three-port device with port D under an MDP coupler; and
                // any reference.
                if ( parent != null )
                {
                    if ( !tree.IsEbusSlave() && !tree.IsBackplaneSlave() && tree.CountPorts() == 2 && parent.CountPorts() == 3 )
                    {
                        isBreak = true;
                    }

                    if ( !tree.IsEbusSlave() && tree.CountPorts() == 4 && parent.CountPorts() == 3 && !tree.IsJunction() )
                    {
                        isBreak = true;
                    }

                    if ( tree.IsMdpCoupler() && !parent.IsReference() )
                    {
                        isBreak = true;
                    }

                    if ( tree.IsMdpJunction() && !parent.IsReference() )
                    {
                        isBreak = true;
                    }

                    if ( tree.IsThreePortWithPortD() && parent.IsMdpCoupler() && !parent.IsReference() )
                    {
                        isBreak = true;
                    }

                    if ( tree.IsReference() )
                    {
                        isBreak = true;
                    }
                }

                // Direct children of a master stay on the master's row unless they are group items
                // or references, whatever the rules above decided.
                if ( parent != null && parent.IsMaster() )
                {
                    if ( tree.HasSpecialState() )
                    {
                        isBreak = true;
                    }
                    else if ( tree.IsReference() )
                    {
                        isBreak = true;
                    }
                    else
                    {
                        isBreak = false;
                    }
                }

                // Children of groups stay on the group's row. Children of references do too,
                // except MDP couplers, which keep the decision made above.
                if ( parent != null && parent.HasSpecialState() )
                {
                    isBreak = false;
                }

                if ( parent != null && parent.IsReference() && !tree.IsMdpCoupler() )
                {
                    isBreak = false;
                }

                // Going past the page width forces a break whatever the rules above say. The check
                // uses the cursor before this node moves, which is the previous node's X. The
                // limit is MaxPageWidthPrint in print mode and MaxPageWidth otherwise.
                if ( m_PrintCursorDesired.X > (m_IsPrintMode ? m_Settings.MaxPageWidthPrint : m_Settings.MaxPageWidth) )
                {
                    isBreak = true;
                }

                // A breaking node that is not a reference goes one row lower, to the left margin
                // 50 + DeviceDistanceX plus 30 per counted MDP coupler. Example: DeviceDistanceX
                // 40, DeviceDistanceY 120 and a count of 2 give X = 60 + 90 = 150 and Y + 120.
                // Under an MDP coupler with two children the count first drops to 1, giving X =
                // 120, and it stays lowered.
                if ( isBreak && !tree.IsReference() )
                {
                    if ( parent != null && parent.IsMdpCoupler() && parent.GetChildren().Count == 2 && m_ModuleCounter > 0 )
                    {
                        --m_ModuleCounter;
                    }

                    for ( var index = 0; index < m_ModuleCounter; ++index )
                    {
                        addedSpace += 30;
                    }

                    if ( m_ModuleCounter > 0 )
                    {
                        m_PrintCursorDesired.X = addedSpace + (50 + m_Settings.DeviceDistanceX);
                    }
                    else
                    {
                        m_PrintCursorDesired.X = (50 + m_Settings.DeviceDistanceX);
                    }

                    m_PrintCursorDesired.Y += m_Settings.DeviceDistanceY;
                }

                // A childless reference, the link left at the original port, is drawn next to its
                // parent. The cursor is saved for restoring, Y is set to the parent's Y, and small
                // X offsets and half-row Y offsets that depend on the parent's shape and the port
                // place it. Example: under a plain three-port parent with DeviceDistanceY 120, the
                // link sits at X + 10 and at the parent's Y + 60.
                if ( isBreak && tree.IsReference() && tree.GetChildren().Count == 0 && parent != null )
                {
                    m_IsChanged = true;
                    m_PrintCursorCurrent.X = m_PrintCursorDesired.X;
                    m_PrintCursorCurrent.Y = m_PrintCursorDesired.Y;
                    m_PrintCursorDesired.Y = parent.GetPosition().Y;

                    if ( parent.CountPorts() == 3 && !parent.IsMiiSpecial() && !parent.IsThreePortWithPortD() )
                    {
                        m_PrintCursorDesired.X += 10;
                        m_PrintCursorDesired.Y += m_Settings.DeviceDistanceY/2;
                    }
                    else if ( parent.IsMiiSpecial() )
                    {
                        if ( tree.GetParentPortName() == EcSlave.SlavePort.PortName.EPortB )
                        {
                            m_PrintCursorDesired.Y += m_Settings.DeviceDistanceY/2;
                        }

                        if ( tree.GetParentPortName() == EcSlave.SlavePort.PortName.EPortC )
                        {
                            m_PrintCursorDesired.X += 20;
                            m_PrintCursorDesired.Y += m_Settings.DeviceDistanceY/2;
                        }
                    }
                    else if ( parent.IsThreePortWithPortD() )
                    {
                        if ( tree.GetParentPortName() == EcSlave.SlavePort.PortName.EPortD )
                        {
                            m_PrintCursorDesired.Y += m_Settings.DeviceDistanceY/2;
                        }

                        if ( tree.GetParentPortName() == EcSlave.SlavePort.PortName.EPortC || tree.GetParentPortName() == EcSlave.SlavePort.PortName.EPortB )
                        {
                            m_PrintCursorDesired.X += 20;
                            m_PrintCursorDesired.Y += m_Settings.DeviceDistanceY/2;
                        }
                    }
                    else if ( parent.IsMdpJunction() )
                    {
                        // For an MDP junction parent, X is set to an absolute value, the left
                        // margin, or the left margin plus 20 for port C, rather than offset.
                        if ( tree.GetParentPortName() == EcSlave.SlavePort.PortName.EPortBackplane )
                        {
                            m_PrintCursorDesired.X = 50 + m_Settings.DeviceDistanceX;
                            m_PrintCursorDesired.Y += m_Settings.DeviceDistanceY/2;
                        }

                        if ( tree.GetParentPortName() == EcSlave.SlavePort.PortName.EPortC )
                        {
                            m_PrintCursorDesired.X = 50 + m_Settings.DeviceDistanceX + 20;
                            m_PrintCursorDesired.Y += m_Settings.DeviceDistanceY/2;
                        }
                    }
                    else if ( parent.CountPorts() > 3 )
                    {
                        if ( tree.GetParentPortName() == EcSlave.SlavePort.PortName.EPortD )
                        {
                            m_PrintCursorDesired.Y += m_Settings.DeviceDistanceY/2;
                        }

                        if ( tree.GetParentPortName() == EcSlave.SlavePort.PortName.EPortB )
                        {
                            m_PrintCursorDesired.X += 20;
                            m_PrintCursorDesired.Y += m_Settings.DeviceDistanceY/2;
                        }
                    }
                }

                // A reference that carries a detached branch starts a new row at the left margin,
                // without the MDP coupler indent.
                if ( isBreak && tree.IsReference() && tree.GetChildren().Count != 0 )
                {
                    m_PrintCursorDesired.X = 50 + m_Settings.DeviceDistanceX;
                    m_PrintCursorDesired.Y += m_Settings.DeviceDistanceY;
                }

                // Without a break, the node moves right by its parent's shape width and a gap.
                // Example: parent width 80 and DeviceDistanceX 40 give X + 120.
                // EbusDeviceDistanceX replaces the gap for EBus, backplane, junction, subdevice
                // and EBus-special shapes, unless the parent is a master, a reference, a
                // hot-connect group or a disabled group. A master's parent is null, so the
                // EDefault width is used.
                if ( !isBreak )
                {
                    m_PrintCursorDesired.X += GetShapeWidth( parent );

                    var hasEbusPortOnBack = tree.IsEbusSlave() || tree.IsBackplaneSlave() || tree.IsJunction() || tree.IsSubdevice() || tree.IsEbusSpecial() || tree.IsEbusMdp();
                    if ( parent != null && hasEbusPortOnBack )
                    {
                        if ( parent.IsMaster() )
                        {
                            hasEbusPortOnBack = false;
                        }

                        if ( parent.IsReference() )
                        {
                            hasEbusPortOnBack = false;
                        }

                        if ( parent.IsHotConnect() )
                        {
                            hasEbusPortOnBack = false;
                        }

                        if ( parent.HasSpecialState() && parent.IsDisabled() )
                        {
                            hasEbusPortOnBack = false;
                        }
                    }

                    if ( hasEbusPortOnBack )
                    {
                        m_PrintCursorDesired.X += m_Settings.EbusDeviceDistanceX;
                    }
                    else
                    {
                        m_PrintCursorDesired.X += m_Settings.DeviceDistanceX;
                    }
                }

                // PreDFS has already set X to 0 and added 100 to Y for a master. Here DistanceLeft
                // is taken off X, and for the first master only, the top distance is taken off Y.
                // Example: EDefault width 100, DeviceDistanceX 40, DistanceLeft 20 and DistanceTop
                // 30 place the first master at X = 120, Y = 70.
                if ( tree.IsMaster() )
                {
                    m_PrintCursorDesired.X -= m_Settings.DistanceLeft;
                    if ( m_PrintCursorLevel.Count == 0 )
                    {
                        m_PrintCursorDesired.Y -= m_IsPrintMode ? m_Settings.DistanceTopPrint : m_Settings.DistanceTop;
                    }
                }

                // Groups and references placed directly under a master are pulled left by
                // DistanceLeftLink.
                if ( parent != null && parent.IsMaster() )
                {
                    if ( tree.HasSpecialState() || tree.IsReference() )
                    {
                        m_PrintCursorDesired.X -= m_Settings.DistanceLeftLink;
                    }
                }

                // Children of groups and references are pulled 35 to the left, or 50 under a
                // line-crossed group.
                if ( parent != null )
                {
                    if ( parent.HasSpecialState() || parent.IsReference() )
                    {
                        m_PrintCursorDesired.X -= 35;

                        if ( parent.IsLineCrossed() )
                        {
                            m_PrintCursorDesired.X -= 15;
                        }
                    }
                }

                // The coupler is counted after it has been placed, so its own position is
                // unchanged and only later breaks within this master are indented.
                if ( tree.IsMdpCoupler() && tree.GetChildren().Count == 2 )
                {
                    m_ModuleCounter++;
                }
            }

            /// <summary>
            /// Looks up the width by node type, falling back to the EDefault entry and then to 0.
            /// Example: with only EDefault 100 every node is 100 wide; adding EMaster 60 changes
            /// masters only.
            /// </summary>
            private int GetShapeWidth( TopologyItem tree )
            {
                var shape = GetNodeType( tree );
                if ( m_Settings.ShapeWidth.ContainsKey( shape ) )
                {
                    return m_Settings.ShapeWidth[shape];
                }

                if ( m_Settings.ShapeWidth.ContainsKey( ENodeType.EDefault ) )
                {
                    return m_Settings.ShapeWidth[ENodeType.EDefault];
                }

                return 0;
            }

            /// <summary>
            /// Same lookup for heights. It only sets the node's Size and never moves the cursor.
            /// </summary>
            private int GetShapeHeight( TopologyItem tree )
            {
                var shape = GetNodeType( tree );
                if ( m_Settings.ShapeHeight.ContainsKey( shape ) )
                {
                    return m_Settings.ShapeHeight[shape];
                }

                if ( m_Settings.ShapeHeight.ContainsKey( ENodeType.EDefault ) )
                {
                    return m_Settings.ShapeHeight[ENodeType.EDefault];
                }

                return 0;
            }

            /// <summary>
            /// Returns the port index for one end of a connection by reading, from the item on that
            /// end, the table value at the sorted position of the port involved. from is the item
            /// above and to the item below. For normal links, fromUp false picks from's end and
            /// true picks to's own upstream end; for redundant links, true picks the target's end.
            /// Masters, references and groups give fixed 0 or 1 values.
            /// </summary>
            public int GetPortIndex( TopologyItem from, TopologyItem to, bool fromUp = false, bool isRed = false )
            {
                if ( isRed )
                {
                    if ( fromUp )
                    {
                        if ( from.IsMaster() || from.IsReference() )
                        {
                            return 1;
                        }

                        // Finds the port on the target that the redundant link uses; a target
                        // without that port sorted gives 1.
                        var index = from.IndexOfSortedPort( to.GetRedConnection().GetParentPort() );
                        if ( index == -1 )
                        {
                            return 1;
                        }
                        return from.GetPortMapping()[index];
                    }
                    // The item's own end of a redundant link: its table value for the redundant
                    // port, which is expected to be among its sorted ports.
                    return to.GetPortMapping()[to.IndexOfSortedPort( to.GetRedConnection().GetPort() )];
                }
                else
                {
                    // A master's own end is 0 when its upstream side is asked for and 1 when its
                    // parent's side is asked for.
                    if ( to.IsMaster() )
                    {
                        if ( fromUp )
                        {
                            return 0;
                        }
                        return 1;
                    }
                    if ( fromUp && to.IsReference() )
                    {
                        return 0;
                    }
                    if ( from != null )
                    {
                        // Items below a master, a reference or a group get 0 under a master or a
                        // line-crossed group and 1 under the other groups and references.
                        if ( from.IsMaster() || from.IsReference() || from.HasSpecialState() )
                        {
                            if ( from.IsMaster() || from.IsLineCrossed() )
                            {
                                return 0;
                            }
                            return 1;
                        }
                        if ( !fromUp)
                        {
                            // Parent's end of a normal link: the parent's table value at the
                            // sorted position of the port the child hangs on.
                            return from.GetPortMapping()[from.IndexOfSortedPort( to.GetParentPortName() )];
                        }
                    }

                    // Item's own upstream end: its table value for port A, or 0 when A is not
                    // sorted, which is the case for items with no ports.
                    var fromUpIndex = to.IndexOfSortedPort( EcSlave.SlavePort.PortName.EPortA );
                    if ( fromUpIndex == -1)
                    {
                        return 0;
                    }

                    return to.GetPortMapping()[fromUpIndex];
                }
            }

            /// <summary>
            /// Fills the port table of the given item and of every descendant, parents before
            /// children. It must run after CreateReferences so the new reference and link items are
            /// covered, and only once per tree.
            /// </summary>
            private void CreateSortedList( TopologyItem tree )
            {
                TopologyItem.AssignPortMapping( tree );

                foreach ( var it in tree.GetChildren() )
                {
                    if ( it != null )
                    {
                        CreateSortedList( it );
                    }
                }
            }

            /// <summary>
            /// For one master, detaches each child that sits on a flagged sorted port. A reference
            /// item holding the child is appended under the master, and a link item takes the
            /// child's place in its original parent's children with the same parent port. Both
            /// point to the child as their redundant parent. Descendants are collected first, so
            /// the new items are not scanned themselves. References are numbered from 1 per master.
            /// </summary>
            private void CreateReferences( TopologyItem device )
            {
                var items = new List<TopologyItem>();
                CatSortedList( device, items );

                var counter = 0;
                foreach ( var item in items )
                {
                    // Flags are indexed by sorted position, so every set flag needs a sorted port
                    // at that position.
                    for ( var i = 0; i < item.GetPortLinkFlags().Length; ++i )
                    {
                        if ( item.GetPortLinkFlags()[i] )
                        {
                            var address = string.Format( AppStrings.ResourceStrings.yJ(), counter + 1 );
                            var name = string.Format( AppStrings.ResourceStrings.yj(), counter + 1 );
                            var childIndex = item.IndexOfPort( item.GetSortedPorts()[i] );
                            // A flagged port with no child creates nothing and does not use up a
                            // reference number.
                            if ( childIndex != -1 )
                            {
                                var reference = new TopologyItem( string.Format( AppStrings.ResourceStrings.yK(), device.GetAddress(), address ) );
                                reference.SetParent( device );
                                reference.SetName( name );
                                reference.SetAddress( address );
                                reference.SetType( address );
                                reference.SetRedundantParent( item.GetChildren()[childIndex] );
                                reference.GetChildren().Add( item.GetChildren()[childIndex] );
                                item.GetChildren()[childIndex].SetParent( reference );
                                device.GetChildren().Add( reference );

                                var link = new TopologyItem( string.Format( AppStrings.ResourceStrings.yK(), device.GetAddress(), address + AppStrings.ResourceStrings.yk() ) );
                                link.SetParent( item );
                                link.SetName( name );
                                link.SetAddress( address );
                                link.SetType( address );
                                link.SetParentPortName( item.GetChildren()[childIndex].GetParentPortName() );
                                link.SetRedundantParent( item.GetChildren()[childIndex] );
                                // Replacing the entry in place keeps the link at the child's old
                                // position, so IndexOfPort and the port-order walk still find
                                // something on this port.
                                item.GetChildren()[childIndex] = link;

                                counter++;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Collects all descendants of the item, without the item itself, parents before
            /// children, skipping null entries.
            /// </summary>
            private void CatSortedList( TopologyItem tree, List<TopologyItem> output )
            {
                foreach ( var it in tree.GetChildren() )
                {
                    if ( it != null )
                    {
                        output.Add(it);
                        CatSortedList( it, output );
                    }
                }
            }

            /// <summary>
            /// Runs the whole layout. With fromRoot, references are created for each master and
            /// port tables are filled for the whole tree before anything is placed. Each master is
            /// then walked with a null parent, and the segments are rebuilt. Only the desired
            /// cursor and the level list are reset here, so the first master's Y starts from 0; the
            /// visited list keeps whatever it already holds.
            /// </summary>
            public void Layout( TopologyItem tree, bool fromRoot )
            {
                m_PrintCursorDesired = new Point();
                m_PrintCursorLevel = new List<Point>();
                if ( tree != null )
                {
                    if(fromRoot)
                    {
                        foreach( var it in tree.GetChildren())
                        {
                            CreateReferences( it );
                        }
                    }
                    if (fromRoot)
                    {
                        CreateSortedList( tree );
                    }
                    foreach ( var it in tree.GetChildren() )
                    {
                        DFS( it, null );
                    }

                    m_Seqments.Clear();
                    ConstructSegments( tree, m_Seqments );
                }
            }

            /// <summary>
            /// A master resets X to 0, adds 100 to Y from where the previous master's nodes ended
            /// and clears the MDP coupler count before CalculateNode adjusts the position. The
            /// final cursor is copied into the item with its shape size, and the next node starts
            /// from it.
            /// </summary>
            private void PreDFS( TopologyItem tree, TopologyItem parent )
            {
                if ( tree.IsMaster() )
                {
                    m_PrintCursorDesired.X = 0;
                    m_PrintCursorDesired.Y += 100;
                    m_ModuleCounter = 0;
                }

                CalculateNode( tree, parent );

                var point = new Point( m_PrintCursorDesired.X, m_PrintCursorDesired.Y );
                m_PrintCursorLevel.Add( point );

                tree.SetPosition( point );
                tree.SetSize( new Size( GetShapeWidth( tree ), GetShapeHeight( tree ) ) );
            }

            /// <summary>
            /// Collects chains ending at two kinds of end items: a childless item with two
            /// backplane ports, and an EBus slave with no EBus-slave children. From the end it
            /// walks up through parents, putting each at the front. It stops after the first item
            /// that has no ports or whose port A is not of the chain's type, and keeps that item as
            /// the chain head. The recursion visits every child, so each matching end records a
            /// chain.
            /// </summary>
            private void ConstructSegments( TopologyItem tree, List<TopologyItem[]> segments )
            {
                if ( tree.CountBackplanePorts() == 2 && tree.GetChildren().Count == 0 )
                {
                    var items = new List<TopologyItem>();
                    for ( var node = tree; node != null; node = node.GetParent() )
                    {
                        items.Insert( 0, node );

                        // Example: for a path X, P, Q ending at Q, where the port A of Q and P is
                        // backplane and the port A of X is Ethernet, the chain is X, P, Q.
                        if ( node.GetPorts().Count == 0 || node.GetPorts()[EcSlave.SlavePort.PortName.EPortA] != EcSlave.SlavePort.PortType.EBackplane )
                        {
                            break;
                        }
                    }

                    segments.Add( items.ToArray() );
                }
                else if ( tree.IsEbusSlave() )
                {
                    // An EBus slave with EBus-slave children is skipped here, because the chain is
                    // recorded from the deeper EBus slave instead.
                    if ( tree.GetChildren().All(it => !it.IsEbusSlave()))
                    {
                        var items = new List<TopologyItem>();
                        for ( var node = tree; node != null; node = node.GetParent() )
                        {
                            items.Insert( 0, node );

                            if ( node.GetPorts().Count == 0 || node.GetPorts()[EcSlave.SlavePort.PortName.EPortA] != EcSlave.SlavePort.PortType.EEbus )
                            {
                                break;
                            }

                            // Reference children of each item that continues the chain are
                            // inserted just before it, after its own parent.
                            foreach ( var it in node.GetChildren().Where( it => it.IsReference() ) )
                            {
                                items.Insert( 0, it );
                            }
                        }

                        segments.Add( items.ToArray() );
                    }
                }

                foreach ( var it in tree.GetChildren() )
                {
                    ConstructSegments( it, segments );
                }
            }

            /// <summary>
            /// Walks the tree parent first. The node is placed, added to the visited list, and then
            /// its children follow in port order; null children are skipped. Because the cursor is
            /// shared, a child's position depends on the last node placed before it, which may be
            /// the end of a previous sibling's whole subtree.
            /// </summary>
            private void DFS( TopologyItem tree, TopologyItem parent )
            {
                PreDFS( tree, parent );
                GetVisited().Add(tree);
                foreach ( var it in tree.GetChildrenInPortOrder() )
                {
                    if(it != null)
                    {
                        DFS( it, tree );
                    }
                }
            }

            #endregion
        }

        #endregion
    }
}
