/*
 * Turns the device items of the configuration tree into a flat list of drawable topology nodes,
 * with a synthetic ROOT entry always first. Create maps each device, its sub-objects and its MDP
 * slot objects to their tree view models, lets EcTopology.Create lay the devices out with fixed
 * shape sizes and spacings, and copies each resulting node's geometry, port and naming data into a
 * view model. Each node keeps the tree item it came from in Param. Update later uses that item's
 * "GeneralDiag" view model to refresh the state and cable-quality strings, and OnContextMenuClick
 * selects the item and appends or removes through it.
 */
using System.Collections.Generic;
using System.Linq;
using SeldaLor;
using EcViewModel.ItemVM;

namespace EcViewModel.TreeVM
{
    public class TopologyViewModel
    {
        /// <summary>
        /// Tree item this node stands for, set only by Create. It is null for ROOT and for nodes
        /// whose device is not in the mapping; in that case Update returns false and
        /// OnContextMenuClick does nothing.
        /// </summary>
        internal TreeViewSubItemViewModel Param { get; set; }
        internal EcSlave Slave { get; set; }
        /// <summary>
        /// Create points every node at the ROOT entry and never at another device node, so the real
        /// wiring is carried by ParentUniqueAddress and the port fields instead.
        /// </summary>
        internal TopologyViewModel Parent { get; set; }
        /// <summary>
        /// EcTopology node the values were copied from; Create leaves it null on ROOT.
        /// </summary>
        internal EcTopology.Node Node { get; set; }

        /// <summary>
        /// For the root node, this property returns 'ROOT'.
        /// </summary>
        public string UniqueAddress { get; private set; }

        public string Name { get; set; }
        public string Address { get; set; }
        public string Type { get; set; }
        public string Physics { get; set; }
        /// <summary>
        /// Copied from the node in Create; null on ROOT.
        /// </summary>
        public string ParentUniqueAddress { get; set; }
        /// <summary>
        /// Holds a single letter A to D, "Backplane" or "Unknown", as produced by ConvertNodePort.
        /// </summary>
        public string ParentPortName { get; set; }

        /// <summary>
        /// Holds the upstream port index. This is the port this bus slave is connected to in the direction of the master.
        /// </summary>
        public int PortIndexFromParent { get; set; }
        /// <summary>
        /// Holds the downstream port index this bus slave is connected TO.
        /// </summary>
        public int PortIndexToParent { get; set; }

        /// <summary>
        /// True only on the entry Create adds first.
        /// </summary>
        public bool IsRoot { get; set; }

        /// <summary>
        /// Written by Update as Init, Bootstrap, Preop, Safeop or Op; a reported unknown state or a
        /// bus mismatch is stored as Init. It stays null until Update finds a diagnosis view model.
        /// </summary>
        public string DiagDeviceState { get; set; }
        /// <summary>
        /// Comma-joined cable qualities written by Update, one per reported entry, for example
        /// "Good,Bad", or four Unknown values when none are reported.
        /// </summary>
        public string DiagCableQuality { get; set; }

        /// <summary>
        /// Taken from the EcSlave in Create; stays false for other device kinds.
        /// </summary>
        public bool PortAIsNotConnected { get; set; }

        public string RedConnection { get; set; }
        public string PortMapping { get; set; }
        public string SortedPorts { get; set; }


        /// <summary>
        /// Holds the SeldaLor.EcTopology.ENodeType value.
        /// </summary>
        public int NodeType { get; set; }

        /// <summary>
        /// The left property of the shape in the Cand control.
        /// </summary>
        public int Left { get; set; }
        /// <summary>
        /// The top property of the shape in the Cand control.
        /// </summary>
        public int Top { get; set; }
        /// <summary>
        /// The width property of the shape in the Cand control.
        /// </summary>
        public int Width { get; set; }
        /// <summary>
        /// The height property of the shape in the Cand control.
        /// </summary>
        public int Hight { get; set; }

        /// <summary>
        /// Creates an instance.
        /// </summary>
        /// <param name="uniqueAddress">Must be the address of the first bus slave of the device, except for the root node, o wich case the uniqueAddress must be <c>ROOT</c>.</param>
        public TopologyViewModel(string uniqueAddress)
        {
            // Fixed for the lifetime of the instance, since the setter is private.
            UniqueAddress = uniqueAddress;
        }

        /// <summary>
        /// Set by Create only for EcSlave devices whose EniSlave carries icon bytes; null
        /// otherwise.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage Icon { get; set; }

        /// <summary>
        /// Only DeviceViewModel entries of tvmItems contribute, and other entries are skipped. The
        /// returned list holds ROOT followed by one entry per node that EcTopology.Create returns,
        /// so three nodes give four items.
        /// </summary>
        public static IEnumerable<TopologyViewModel> Create(System.Collections.ObjectModel.ObservableCollection<TreeViewSubItemViewModel> tvmItems, bool online, bool printMode = false)
        {
            // ROOT is added before anything else, so callers can rely on it being the first item.
            var vmItems = new List<TopologyViewModel>();
            var root = new TopologyViewModel("ROOT") { Name = "ROOT", Address = "ROOT", IsRoot = true };
            vmItems.Add(root);

            var devices = new List<EcDevice>();
            // Keys are devices, the objects from each device's GetViewModelMapping, and MDP slot
            // objects; Dictionary.Add throws ArgumentException if any key occurs twice, for
            // instance when a device is listed twice in tvmItems.
            var devicesViewModelMapping = new Dictionary<object, object>();

            foreach (var item in tvmItems)
            {
                var deviceViewModel = item as DeviceViewModel;
                if (deviceViewModel != null)
                {
                    devices.Add(deviceViewModel.Device);
                    devicesViewModelMapping.Add(deviceViewModel.Device, deviceViewModel);

                    foreach (var x in deviceViewModel.GetViewModelMapping())
                    {
                        var key = x.Key;
                        var value = x.Value;

                        devicesViewModelMapping.Add(key, value);
                        // For MDP slaves, each MdpSlotViewModel child is also registered under its
                        // SlotVm, so a topology node whose Device is that slot object resolves to
                        // the slot's tree item.
                        var vm = value as MdpSlaveViewModel;
                        if (vm != null)
                        {
                            foreach (var child in vm.Children)
                            {
                                var childAsMdpSlot = child as MdpSlotViewModel;
                                if (childAsMdpSlot != null)
                                {
                                    devicesViewModelMapping.Add(childAsMdpSlot.SlotVm, child);
                                }
                            }
                        }
                    }
                }
            }
            
            // Fixed spacing, page and margin values passed to the layout; printMode is forwarded
            // unchanged, and MaxPageWidthPrint and DistanceTopPrint sit beside their screen
            // counterparts.
            var settings = new EcTopology.Settings()
            {
                DeviceDistanceX = 75,
                DeviceDistanceY = 100,
                EbusDeviceDistanceX = 0,
                MaxPageWidth = 600,
                MaxPageWidthPrint = 400,
                DistanceTop = 30,
                DistanceTopPrint = 100,
                DistanceLeft = 125,
                DistanceLeftLink = 75,
                PageHeight = 800,
                PrintMode = printMode
            };

            // These five node types share a 35 by 35 shape; each type is added to ShapeWidth and
            // ShapeHeight exactly once below.
            var defaultShapeType = new[] { EcTopology.ENodeType.EDefault, EcTopology.ENodeType.ECoupler, EcTopology.ENodeType.EMdpCoupler
                , EcTopology.ENodeType.EJunction, EcTopology.ENodeType.EMdpJunction };

            //
            //Default size for the cand shape control
            //
            settings.ShapeWidth.Add(EcTopology.ENodeType.EMaster, 50);
            // Per-type shape sizes: EMaster is 50 by 50, EEbusSlave, EEBusMdp and EEBusSpecial are
            // 25 wide and 50 high, and EReferenceSmall is 24 by 24.
            settings.ShapeWidth.Add(EcTopology.ENodeType.EEbusSlave, 25);
            settings.ShapeWidth.Add(EcTopology.ENodeType.EEBusMdp, 25);

            settings.ShapeWidth.Add(EcTopology.ENodeType.EEBusSpecial, 25);
            settings.ShapeWidth.Add(EcTopology.ENodeType.EReferenceSmall, 24);
            foreach (var item in defaultShapeType)
            {
                settings.ShapeWidth.Add(item, 35);
            }
            settings.ShapeHeight.Add(EcTopology.ENodeType.EMaster, 50);
            settings.ShapeHeight.Add(EcTopology.ENodeType.EEbusSlave, 50);
            settings.ShapeHeight.Add(EcTopology.ENodeType.EEBusMdp, 50);

            settings.ShapeHeight.Add(EcTopology.ENodeType.EEBusSpecial, 50);
            settings.ShapeHeight.Add(EcTopology.ENodeType.EReferenceSmall, 24);
            foreach (var item in defaultShapeType)
            {
                settings.ShapeHeight.Add(item, 35);
            }

            // EcTopology.Create computes each node's position and size from these settings; the
            // loop below only copies the results and decides Param.
            var topologyNodes = EcTopology.Create(devices, settings);
            foreach (var node in topologyNodes)
            {
                // Left and Top come from node.Position, and Width and Hight come from node.Size;
                // NodeType stores the enum as its int value.
                var vm = new TopologyViewModel(node.UniqueAddress)
                {
                    Node = node,
                    Name = node.Name,
                    Type = node.Type,
                    Address = node.Address,
                    ParentUniqueAddress = node.ParentUniqueAddress,
                    ParentPortName = ConvertNodePort(node.PortNameToParent),
                    PortIndexFromParent = node.PortIndexFromParent,
                    PortIndexToParent = node.PortIndexToParent,
                    Physics = node.Physics,
                    RedConnection = node.RedConnection,
                    PortMapping = node.PortMapping,
                    SortedPorts = node.SortedPorts,
                    NodeType = (int)node.NodeType,
                    Left = node.Position.X,
                    Top = node.Position.Y,
                    Width = node.Size.Width,
                    Hight = node.Size.Height,
                };
                // Reference nodes use the indexer without a ContainsKey check, so their Device
                // must be a key of the mapping, otherwise a KeyNotFoundException ends Create.
                if (node.NodeType == EcTopology.ENodeType.EReference)
                {
                    //Mis-Match node is no actual device
                    vm.Parent = root;
                    vm.Param = devicesViewModelMapping[node.Device] as TreeViewSubItemViewModel;
                }
                else
                {
                    

                    vm.Parent = root;
                    // A null Device, or one missing from the mapping, leaves Param null rather
                    // than throwing.
                    vm.Param = ((node.Device != null) && devicesViewModelMapping.ContainsKey(node.Device))

                                    ? devicesViewModelMapping[node.Device] as TreeViewSubItemViewModel
                                    : null;

                    // Only EcSlave devices supply PortAIsNotConnected and an icon; the icon bytes
                    // are converted through EcUtility.ArrayToImage only when EniSlave and
                    // IconAsBytes are both non-null.
                    var slave = node.Device as EcSlave;
                    if (slave != null)
                    {
                        vm.PortAIsNotConnected = slave.PortAIsNotConnected;
                        if( slave.EniSlave != null )
                            if (slave.EniSlave.IconAsBytes != null)
                                vm.Icon = EcUtility.ArrayToImage(slave.EniSlave.IconAsBytes);
                    }
                }

                vmItems.Add(vm);

            }

            return vmItems;
        }

        /// <summary>
        /// Updates the view model state.
        /// </summary>
        /// <returns>Returns <c>true</c> if the topology needs to be re-calculated, <c>false</c> otherwise.</returns>
        public bool Update()
        {
		    // Set only for a DeviceViewModel whose Device reports IsBusMisMatch; it forces the
		    // stored state to Init below.
		    bool busMisMatch = false;


            ItemVM.DiagGeneralViewModel diagVm = null;
            // Slaves and devices read their own "GeneralDiag" entry, while an MDP slot reads its
            // parent's through ParentVm; the direct cast throws InvalidCastException if that entry
            // is another type.
            if(Param is SlaveViewModel )
                diagVm = (ItemVM.DiagGeneralViewModel) (((SlaveViewModel)Param).ViewModels["GeneralDiag"]);
            else if(Param is MdpSlotViewModel)
                diagVm = (ItemVM.DiagGeneralViewModel)(((MdpSlotViewModel)Param).ParentVm.ViewModels["GeneralDiag"]);
            else if (Param is DeviceViewModel)
            {
                diagVm = (ItemVM.DiagGeneralViewModel)(((DeviceViewModel)Param).ViewModels["GeneralDiag"]);
                if (((DeviceViewModel)Param).Device.IsBusMisMatch)
                {
                    busMisMatch = true;
                }
            }

            if (diagVm != null)
            {
                // Missing previous values compare as "Unknown" and as four Unknown cable entries.
                // Because a stored state is never "Unknown", the first call that finds a diagnosis
                // view model always returns true.
                string oldDiagDeviceState = DiagDeviceState ?? "Unknown";
                string oldDiagCableQuality = DiagCableQuality ?? "Unknown,Unknown,Unknown,Unknown";

                DiagDeviceState = ConvertEtherCatState(diagVm.CurrentStateAsEnum);
                // Example: state EOp with busMisMatch false stores "Op"; any state with
                // busMisMatch true, or an unrecognized state, stores "Init".
                if (busMisMatch || DiagDeviceState.Equals("Unknown"))
                    DiagDeviceState = "Init";

                // Convert the cable quality       
                var cableQuality = diagVm.CableQuality;
                if (cableQuality != null)
                {
                    // Reset before joining. For qualities [EGood, EBad, EUnknown] the loop builds
                    // "Good,Bad,Unknown", and an empty collection leaves an empty string.
                    DiagCableQuality = "";
                    foreach (var quality in cableQuality)
                    {
                        if (DiagCableQuality.Length > 0)
                        {
                            DiagCableQuality += ",";
                        }
                        DiagCableQuality += ConvertCableQuality(quality);
                    }
                }
                else
                {
                    // Four Unknown entries, the same string used as the default previous value, so
                    // a null CableQuality on its own never reports a change.
                    DiagCableQuality = ConvertCableQuality(EcSlave.ECableQuality.EUnknown)
                        + "," + ConvertCableQuality(EcSlave.ECableQuality.EUnknown)
                        + "," + ConvertCableQuality(EcSlave.ECableQuality.EUnknown)
                        + "," + ConvertCableQuality(EcSlave.ECableQuality.EUnknown);
                }
                // Uses ordinal string comparison; a change in either the state or any single cable
                // entry yields true.
                return !oldDiagDeviceState.Equals(DiagDeviceState)
                    || !oldDiagCableQuality.Equals(DiagCableQuality);
            }
            // Without a diagnosis view model, the stored strings are left as they were.
            return false;
        }

        /// <summary>
        /// EUnknown matches neither block and does nothing. For append and delete, the tree item is
        /// made the selected node first, even when CanAppend or CanRemove then turns out to be
        /// false.
        /// </summary>
        public void OnContextMenuClick(ContextMenuType type)
        {
            if (type == ContextMenuType.EAppendSlave)
            {
                // Any Param that is neither a SlaveViewModel nor a DeviceViewModel, including null
                // or a slot, returns without selecting anything.
                if (Param is SlaveViewModel)
                {
                    var slave = Param as SlaveViewModel;

                    Param.MainDialogVm.SelectedTreeNode = slave;
                    if (slave.CanAppend)
                        slave.Append();
                }
                else
                {
                    var device = Param as DeviceViewModel;

                    if (device == null)
                        return;

                    Param.MainDialogVm.SelectedTreeNode = device;
                    if (device.CanAppend)
                        device.Append();
                }
            }

            if (type == ContextMenuType.EDeleteSlave)
            {
                if (Param is SlaveViewModel)
                {
                    var slave = Param as SlaveViewModel;

                    Param.MainDialogVm.SelectedTreeNode = slave;
                    if (slave.CanRemove)
                        slave.Remove(false);
                }
                else
                {
                    var device = Param as DeviceViewModel;

                    if (device == null)
                        return;

                    Param.MainDialogVm.SelectedTreeNode = device;
                    if (device.CanRemove)
                        device.Remove(false, true);
                }
            }
        }

        /// <summary>
        /// Any port name other than A to D and the backplane maps to "Unknown".
        /// </summary>
        private static string ConvertNodePort(EcSlave.SlavePort.PortName name)
        {

            if (name == EcSlave.SlavePort.PortName.EPortA) return "A";
            if (name == EcSlave.SlavePort.PortName.EPortB) return "B";
            if (name == EcSlave.SlavePort.PortName.EPortC) return "C";
            if (name == EcSlave.SlavePort.PortName.EPortD) return "D";
            if (name == EcSlave.SlavePort.PortName.EPortBackplane) return "Backplane";
            return "Unknown";
        }

        /// <summary>
        /// States other than the five listed map to "Unknown", which Update replaces with "Init".
        /// </summary>
        private static string ConvertEtherCatState(EcEtherCatState state)
        {
            if (state == EcEtherCatState.EInit) return "Init";
            if (state == EcEtherCatState.EBootstrap) return "Bootstrap";
            if (state == EcEtherCatState.EPreop) return "Preop";
            if (state == EcEtherCatState.ESafeop) return "Safeop";
            if (state == EcEtherCatState.EOp) return "Op";
            return "Unknown";
        }

        /// <summary>
        /// EUnknown and any value not listed map to "Unknown".
        /// </summary>
        private static string ConvertCableQuality(EcSlave.ECableQuality cableQuality)
        {
            if (cableQuality == EcSlave.ECableQuality.EGood) return "Good";
            if (cableQuality == EcSlave.ECableQuality.EDisturbed) return "Disturbed";
            if (cableQuality == EcSlave.ECableQuality.EBad) return "Bad";
            return "Unknown";
        }

        /// <summary>
        /// EUnknown is the enum's zero value, so a default-initialized ContextMenuType triggers
        /// nothing in OnContextMenuClick.
        /// </summary>
        public enum ContextMenuType
        {
            EUnknown,
            EAppendSlave,
            EDeleteSlave
        };
    }
}
