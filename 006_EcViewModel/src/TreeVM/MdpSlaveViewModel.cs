/*
 * Tree node for a slave with an MDP gateway whose children are the default child nodes plus one
 * slot view model for each slot from index 0 to the last used slot. Slot view models are kept
 * keyed by slot number, so a rebuild reuses existing ones, and those absent afterwards are
 * disposed. Gateway is null for slaves without an MDP gateway, and UpdateChildren dereferences it.
 */
using System.Collections.Generic;
using System.Linq;
using SeldaLor;

namespace EcViewModel.TreeVM
{
    public class MdpSlaveViewModel : SlaveViewModel
    {
        public EcGatewayMdp Gateway
        {
            get { return Slave.Gateways.GetByType(EcEniEngine.EcEniGateway.EGatewayType.MDP) as EcGatewayMdp; }
        }

        public static MdpSlaveViewModel Create(EcSlaveTreeNode node, TreeViewItemViewModel parent)
        {
            var vm = new MdpSlaveViewModel(node, parent);
            vm.Init();
            return vm;
        }

        protected MdpSlaveViewModel(EcSlaveTreeNode node, TreeViewItemViewModel parent)
            : base(node, parent)
        {
        }

        /// <summary>
        /// Disposes only children that are slot or slave view models, then empties the list before
        /// the base cleanup.
        /// </summary>
        protected override void OnDispose()
        {
            foreach (var child in Children)
            {
                var mdpVm = child as MdpSlotViewModel;
                if (mdpVm != null)
                    mdpVm.Dispose();
                else
                {
                    var vm = child as SlaveViewModel;
                    if (vm != null)
                        vm.Dispose();
                }
            }
            Children.Clear();
            base.OnDispose();
        }

        public override void UpdateChildren(Dictionary<EcSlave, SlaveViewModel> mapping)
        {
            var list = CreateChildren(mapping); // this uses the default mappings
            var oldVmMapping = GetViewModelMapping(); // these are user controlled
            // A value of -1 means no slot is used, so only the default children remain. Example:
            // with a last used index of 2, slots 0, 1 and 2 each get a view model.
            var lastUsedSlotIdx = Gateway.GetLastUsedSlotIdx();
            // only slots from 0 to the last slot are valid
            if (lastUsedSlotIdx != -1)
            {
                for (var i = 0; i <= lastUsedSlotIdx; i++)
                {
                    var slot = Gateway.Slots[i];
                    // An existing view model for the same slot number is reused and refreshed with
                    // Update.
                    var vm = !oldVmMapping.ContainsKey(slot.Nr) ? MdpSlotViewModel.Create(this, slot) : oldVmMapping[slot.Nr];
                    if (vm != null)
                    {
                        vm.Update(slot);
                        list.Add(vm);
                    }
                }
            }

            base.UpdateChildren(list);

            // free old unused view models
            var newVmMapping = GetViewModelMapping();
            // check all old view model mapping entries
            if (oldVmMapping != null && newVmMapping != null)
                foreach (var entry in oldVmMapping)
                {
                    // look whether its still used by the new mapping
                    if (!newVmMapping.ContainsKey(entry.Key))
                        // its not used anymore, therefore free it
                        entry.Value.Dispose();
                }
        }

        /// <summary>
        /// Keys on slot number; if two children share a number, the first one is kept.
        /// </summary>
        public Dictionary<uint, MdpSlotViewModel> GetViewModelMapping()
        {
            var mapping = new Dictionary<uint, MdpSlotViewModel>();
            foreach (var child in Children)
            {
                var vm = child as MdpSlotViewModel;
                if (vm != null && !mapping.ContainsKey(vm.SlotVm.Nr))
                    mapping.Add(vm.SlotVm.Nr, vm);
            }
            return mapping;
        }

        public MdpSlotViewModel FindViewModel(EcGatewayMdp.Slot slot)
        {
            var mapping = GetViewModelMapping();
            return mapping.ContainsKey(slot.Nr) ? mapping[slot.Nr] : null;
        }
    }
}
