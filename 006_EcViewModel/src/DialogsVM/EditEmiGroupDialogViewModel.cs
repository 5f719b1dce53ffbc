using System;
using System.Collections.Generic;
using System.Linq;
using SeldaLor;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Asks for a new parameter of an EMI parameters group: name (not one of ExistingNames), value,
    /// data type, description and visibility.
    /// </summary>
    public class EditEmiGroupDialogViewModel : DialogViewModelBase
    {
        public EditEmiGroupDialogViewModel(IEnumerable<string> existingNames)
        {
            ExistingNames = existingNames.ToList();
            DataTypes = Enum.GetValues(typeof(EcEmiProperty.EDataType)).Cast<EcEmiProperty.EDataType>().ToList();
            Value = string.Empty;
            Description = string.Empty;
            Visible = true;
        }

        public List<string> ExistingNames { get; private set; }

        public List<EcEmiProperty.EDataType> DataTypes { get; private set; }

        public string Name { get; set; }

        public string Value { get; set; }

        public EcEmiProperty.EDataType DataType { get; set; }

        public string Description { get; set; }

        public bool Visible { get; set; }

        public override bool CanOk
        {
            get { return !string.IsNullOrEmpty(Name) && !ExistingNames.Contains(Name); }
        }
    }
}
