using System.Collections.Generic;
using SeldaLor;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Edits a newly created group of slaves: name, pinned process data offsets and whether it is
    /// a hot connect group with its identification value.
    /// </summary>
    public class GroupDialogViewModel : DialogViewModelBase
    {
        public GroupDialogViewModel(EcDeviceCfgGroups.Group group, List<EcSlave> slaves)
        {
            Slaves = slaves;
            GroupName = group.Name;
            PinnedGroup = group.PinGroup;
            PinnedInputOffset = group.PdiInOffset;
            PinnedOutputOffset = group.PdiOutOffset;
            HotConnectGroup = group.HcIdentificationValue.HasValue;
            IdentificationValue = group.HcIdentificationValue.GetValueOrDefault();
        }

        /// <summary>
        /// The members of the group.
        /// </summary>
        public List<EcSlave> Slaves { get; private set; }

        public string GroupName { get; set; }

        public bool PinnedGroup { get; set; }

        public uint PinnedInputOffset { get; set; }

        public uint PinnedOutputOffset { get; set; }

        public bool HotConnectGroup { get; set; }

        public ushort IdentificationValue { get; set; }

        public override bool CanOk
        {
            get { return !string.IsNullOrEmpty(GroupName); }
        }
    }
}
