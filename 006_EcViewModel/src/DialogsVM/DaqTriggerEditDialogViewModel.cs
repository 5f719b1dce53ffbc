using System.Collections.Generic;
using System.Linq;
using SeldaLor;
using EcViewModel.TreeVM;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Edits a DAQ recorder trigger: a process variable compared by an operator with either another
    /// variable or a value, whether it starts or stops the recording, and its duration and count.
    /// </summary>
    public class DaqTriggerEditDialogViewModel : DialogViewModelBase
    {
        private bool _isRightVariableEnabled;
        private bool _isRightValueEnabled = true;

        /// <summary>
        /// An operator with its symbol.
        /// </summary>
        public class TriggerOperatorVm
        {
            public EcDeviceCfgDaq.EOperator Operator { get; set; }
            public string Name { get; set; }
        }

        public DaqTriggerEditDialogViewModel(DeviceViewModel deviceVm)
        {
            Variables = deviceVm.Device.VariablesData.Variables.Where(v => !v.IsAlignmentEntry).Select(v => v.FullName).ToList();
            Operators = new List<TriggerOperatorVm>();
            foreach (EcDeviceCfgDaq.EOperator op in new[]
                     {
                         EcDeviceCfgDaq.EOperator.EEqual, EcDeviceCfgDaq.EOperator.EGreater,
                         EcDeviceCfgDaq.EOperator.EGreaterOrEqual, EcDeviceCfgDaq.EOperator.ESmaller,
                         EcDeviceCfgDaq.EOperator.ESmallerOrEqual, EcDeviceCfgDaq.EOperator.ENotEqual
                     })
            {
                Operators.Add(new TriggerOperatorVm { Operator = op, Name = EcDeviceCfgDaq.OperatorToString(op, true) });
            }
            SelectedOperator = Operators[0];
        }

        /// <summary>
        /// Full names of the process variables of the device.
        /// </summary>
        public List<string> Variables { get; private set; }

        public List<TriggerOperatorVm> Operators { get; private set; }

        public TriggerOperatorVm SelectedOperator { get; set; }

        public string LeftVariable { get; set; }

        public string RightVariable { get; set; }

        public string RightValue { get; set; }

        /// <summary>
        /// The right side is either a variable or a value; enabling one disables the other.
        /// </summary>
        public bool IsRightVariableEnabled
        {
            get { return _isRightVariableEnabled; }
            set { SetRightSide(value); }
        }

        public bool IsRightValueEnabled
        {
            get { return _isRightValueEnabled; }
            set { SetRightSide(!value); }
        }

        public bool Enable { get; set; }

        /// <summary>
        /// True: the trigger starts the recording; false: it stops it.
        /// </summary>
        public bool Start { get; set; }

        public uint Duration { get; set; }

        public uint Count { get; set; }

        public bool EditMode { get; set; }

        public override bool CanOk
        {
            get
            {
                return !string.IsNullOrEmpty(LeftVariable) && SelectedOperator != null &&
                       (IsRightVariableEnabled ? !string.IsNullOrEmpty(RightVariable) : !string.IsNullOrEmpty(RightValue));
            }
        }

        private void SetRightSide(bool variable)
        {
            _isRightVariableEnabled = variable;
            _isRightValueEnabled = !variable;
            OnPropertyChanged("IsRightVariableEnabled");
            OnPropertyChanged("IsRightValueEnabled");
        }
    }
}
