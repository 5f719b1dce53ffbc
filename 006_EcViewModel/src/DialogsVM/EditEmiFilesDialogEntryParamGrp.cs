using SeldaLor;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// A parameter of the parameters group of an EMI file: besides its value it carries its data
    /// type, description and visibility.
    /// </summary>
    public class EditEmiFilesDialogEntryParamGrp : EditEmiFilesDialogEntry
    {
        private EcEmiProperty.EDataType _dataType;

        public EditEmiFilesDialogEntryParamGrp(EditEmiFilesDialogEntry parent)
            : base(parent)
        {
        }

        public EcEmiProperty.EDataType DataType
        {
            get { return _dataType; }
            set
            {
                _dataType = value;
                IsBoolean = value == EcEmiProperty.EDataType.EBoolean;
            }
        }

        public string Description { get; set; }

        public bool Visible { get; set; }

        protected override EditEmiFilesDialogEntry CreateCopy(EditEmiFilesDialogFile file, EditEmiFilesDialogEntry parent)
        {
            return new EditEmiFilesDialogEntryParamGrp(parent) { DataType = DataType, Description = Description, Visible = Visible };
        }
    }
}
