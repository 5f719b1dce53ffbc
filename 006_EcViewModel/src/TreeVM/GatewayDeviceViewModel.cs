using System.Collections.Generic;
using SeldaLor;
using EcEniEngine;
using EcViewModel.ItemVM;

namespace EcViewModel.TreeVM
{
    /// <summary>
    /// View model for the EtherCAT gateway device node
    /// </summary>
    public class GatewayDeviceViewModel : SlaveViewModel
    {
        #region Construction

        /// <summary>
        /// Creates a view model instance
        /// </summary>
        public static GatewayDeviceViewModel Create(EcSlaveTreeNode node, TreeViewItemViewModel parent)
        {
            // Init runs only after the constructor has finished, so overrides of Init see a fully
            // constructed instance.
            GatewayDeviceViewModel vm = new GatewayDeviceViewModel(node, parent);
            vm.Init();

            return vm;
        }

        /// <summary>
        /// Use static Create function instead to create an instance.
        /// Called by static Create function only.
        /// </summary>
        protected GatewayDeviceViewModel(EcSlaveTreeNode node, TreeViewItemViewModel parent)
            : base(node, parent)
        {
        }

        #endregion

        #region Public methods

        ///<summary>Cleanup up before deletion</summary>
        protected override void OnDispose()
        {
            // Children are disposed through their concrete type, so a child that is neither a
            // GatewaySlaveViewModel nor a SlaveViewModel is cleared without being disposed.
            foreach (TreeViewSubItemViewModel vm in Children)
            {
                GatewaySlaveViewModel gwsVm = vm as GatewaySlaveViewModel;
                if (gwsVm != null)
                    gwsVm.Dispose();
                else
                {
                    SlaveViewModel svm = vm as SlaveViewModel;
                    if (svm != null)
                        svm.Dispose();
                }
            }
            // Cleared before base cleanup so the base never sees children that are already
            // disposed.
            Children.Clear();

            base.OnDispose();
        }

        ///<summary>Update all children children</summary>
        ///<param name="mapping">Slave mapping table</param>
        public override void UpdateChildren(Dictionary<EcSlave, SlaveViewModel> mapping)
        {
            // Starts from the ordinary slave children; gateway slave nodes are appended after
            // them, so they always follow the regular children in the tree.
            List<TreeViewSubItemViewModel> lst = CreateChildren(mapping);

            //  get existing gateway slave viewmodel
            Dictionary<uint, GatewaySlaveViewModel> beforeVMs = GetViewModelMapping();

            //  create gateway slaves viewmodel (if gateway feature "Multiple gateway slaves" is not supported!!)
            if (!Slave.Gateway.GatewayIsSupported(EcEniGatewayDevice.EGatewayFeature.MultipleGatewaySlave))
            {
                // Only entries whose destination is the gateway itself become direct children;
                // deeper entries are built by each GatewaySlaveViewModel from its own subtree.
                foreach (EcTree.IEntry entry in Slave.Gateway.Tree.SortedEntries)
                {
                    EcGatewaySlave gatewaySlave = entry.Src as EcGatewaySlave;
                    if (gatewaySlave == null)
                        continue;
                    if (entry.Dst != Slave.Gateway)
                        continue;

                    uint newId = entry.Src.UniqueId;
                    // Existing view models are reused by UniqueId so that tree state survives a
                    // refresh; only ids not seen before get a new instance.
                    GatewaySlaveViewModel gatewaySlaveVm = beforeVMs.ContainsKey(newId) ? beforeVMs[newId] : GatewaySlaveViewModel.Create(this, gatewaySlave);
                    if (gatewaySlaveVm != null)
                    {
                        gatewaySlaveVm.Update(gatewaySlave);
                        lst.Add(gatewaySlaveVm);
                    }
                }
            }

            //  update children
            UpdateChildren(lst);

            //  dispose unused view model
            Dictionary<uint, GatewaySlaveViewModel> afterVMs = GetViewModelMapping();
            // Any gateway slave view model present before the refresh but gone afterwards is
            // disposed here; reused ones keep living because their id is still in the mapping.
            if (beforeVMs != null && afterVMs != null)
            {
                foreach (uint id in beforeVMs.Keys)
                {
                    if (!afterVMs.ContainsKey(id))
                        beforeVMs[id].Dispose();
                }
            }
        }
        
        ///<summary>Get current mapping of gateway slave ids to view models</summary>
        public Dictionary<uint, GatewaySlaveViewModel> GetViewModelMapping()
        {
            Dictionary<uint, GatewaySlaveViewModel> lst = new Dictionary<uint, GatewaySlaveViewModel>();

            foreach (TreeViewSubItemViewModel vm in Children)
            {
                GatewaySlaveViewModel gatewaySlaveVm = vm as GatewaySlaveViewModel;
                // When two children share a UniqueId, only the first one is kept in the mapping,
                // so a duplicate is neither reused nor disposed later.
                if (gatewaySlaveVm != null && !lst.ContainsKey(gatewaySlaveVm.GatewaySlave.UniqueId))
                    lst.Add(gatewaySlaveVm.GatewaySlave.UniqueId, gatewaySlaveVm);
            }

            return lst;
        }

        ///<summary>Find the view model of the given gateway slave</summary>
        public GatewaySlaveViewModel FindViewModel(EcGatewaySlave gatewaySlave)
        {
            Dictionary<uint, GatewaySlaveViewModel> lst = GetViewModelMapping();
            // Returns null when the gateway slave has no node under this device.
            if (lst.ContainsKey(gatewaySlave.UniqueId))
                return lst[gatewaySlave.UniqueId];
            return null;
        }

        #endregion
    }
}
