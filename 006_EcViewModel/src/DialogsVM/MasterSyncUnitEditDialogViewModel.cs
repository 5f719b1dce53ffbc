using System.Linq;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Edits a master sync unit: name, id (not one of IdList), task, and fixed input/output
    /// offsets.
    /// </summary>
    public class MasterSyncUnitEditDialogViewModel : DialogViewModelBase
    {
        public string Name { get; set; }

        public ushort Id { get; set; }

        /// <summary>
        /// The ids of the other sync units, which this one may not take.
        /// </summary>
        public ushort[] IdList { get; set; }

        public string TaskId { get; set; }

        public string[] TaskList { get; set; }

        public bool TaskIdEnabled { get; set; }

        public bool UseFixedOffsets { get; set; }

        public bool IsFixedOffsetsAvailable { get; set; }

        public bool IsNameEditable { get; set; }

        public bool IsIdEditable { get; set; }

        public uint InputOffset { get; set; }

        public uint OutputOffset { get; set; }

        public override bool CanOk
        {
            get { return (IdList == null || !IdList.Contains(Id)) && !string.IsNullOrEmpty(TaskId); }
        }
    }
}
