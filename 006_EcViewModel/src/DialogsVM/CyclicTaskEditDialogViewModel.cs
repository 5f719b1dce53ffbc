namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Edits a cyclic task: its comment and either its cycle time or its cycle frequency, picked
    /// from the lists of the master unit ("0": the task has no value of its own).
    /// </summary>
    public class CyclicTaskEditDialogViewModel : DialogViewModelBase
    {
        public string Comment { get; set; }

        public string CycleTime { get; set; }

        public string[] CycleTimeList { get; set; }

        public string CycleFrequency { get; set; }

        public string[] CycleFrequencyList { get; set; }

        public bool IsCycleTimeVisible { get; set; }

        public bool IsCycleFrequencyVisible { get; set; }

        public override bool CanOk
        {
            get
            {
                string value = IsCycleFrequencyVisible ? CycleFrequency : CycleTime;
                uint number;
                return value != null && (value.Equals("0") || uint.TryParse(value, out number));
            }
        }
    }
}
