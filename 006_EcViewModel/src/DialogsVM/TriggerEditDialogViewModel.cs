using System.Collections.Generic;
using System.Linq;
using SeldaLor;
using EcViewModel.TreeVM;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Edits a variable trigger: a process variable compared by an operator with either another
    /// variable or a value, whether it is enabled and whether it stops the recording.
    /// </summary>
    public class TriggerEditDialogViewModel : DialogViewModelBase
    {
        private bool _isRightVariableEnabled;
        private bool _isRightValueEnabled = true;

        /// <summary>
        /// An operator with its symbol.
        /// </summary>
        public class TriggerOperatorVm
        {
            public EcDeviceCfgTrigger.ETriggerOperator Operator { get; set; }
            public string Name { get; set; }
        }

        public TriggerEditDialogViewModel(DeviceViewModel deviceVm)
        {
            Variables = deviceVm.Device.VariablesData.Variables.Where(v => !v.IsAlignmentEntry).Select(v => v.FullName).ToList();
            Operators = new List<TriggerOperatorVm>();
            foreach (EcDeviceCfgTrigger.ETriggerOperator op in new[]
                     {
                         EcDeviceCfgTrigger.ETriggerOperator.EEqual, EcDeviceCfgTrigger.ETriggerOperator.EGreater,
                         EcDeviceCfgTrigger.ETriggerOperator.EGreaterOrEqual, EcDeviceCfgTrigger.ETriggerOperator.ESmaller,
                         EcDeviceCfgTrigger.ETriggerOperator.ESmallerOrEqual, EcDeviceCfgTrigger.ETriggerOperator.ENotEqual,
                         EcDeviceCfgTrigger.ETriggerOperator.EBinaryAnd
                     })
            {
                Operators.Add(new TriggerOperatorVm { Operator = op, Name = EcDeviceCfgTrigger.OperatorToString(op, true) });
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

        public bool DoNotStop { get; set; }

        /// <summary>
        /// While online only Enable and DoNotStop may change.
        /// </summary>
        public bool Online { get; set; }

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
