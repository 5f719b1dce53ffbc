using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using SeldaLor;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// A group or a setting of an EMI file in the EMI editor. A setting holds a text value
    /// (Value, ValueAsUInt32), a flag stored as text (ValueAsBool) or a show/lock flag
    /// (ValueForFixedOrVisible); IsChecked edits the flags, Value the rest.
    /// </summary>
    public class EditEmiFilesDialogEntry : ViewModelBase
    {
        private enum EKind
        {
            EText,
            EBool,
            EFixedOrVisible
        }

        private EKind _kind;
        private string _value;
        private bool _valueForFixedOrVisible;

        public EditEmiFilesDialogEntry(EditEmiFilesDialogFile file)
        {
            File = file;
            Children = new ObservableCollection<EditEmiFilesDialogEntry>();
        }

        public EditEmiFilesDialogEntry(EditEmiFilesDialogEntry parent)
            : this(parent.File)
        {
            Parent = parent;
        }

        /// <summary>
        /// The file the entry belongs to.
        /// </summary>
        public EditEmiFilesDialogFile File { get; private set; }

        /// <summary>
        /// The group of a setting; null for a group.
        /// </summary>
        public EditEmiFilesDialogEntry Parent { get; private set; }

        public string Name { get; set; }

        public int LangId { get; set; }

        /// <summary>
        /// The language text of LangId, or the name when there is none.
        /// </summary>
        public string Text
        {
            get { return LangId != 0 ? LangMan[LangId].Text : Name; }
        }

        public ObservableCollection<EditEmiFilesDialogEntry> Children { get; set; }

        /// <summary>
        /// Entries may be added to or removed from this group.
        /// </summary>
        public bool GroupIsChangeable { get; set; }

        public bool IsReadOnly
        {
            get { return File != null && File.ReadOnly; }
        }

        /// <summary>
        /// True shows the check box editor, false the text editor.
        /// </summary>
        public bool IsBoolean { get; set; }

        public string Value
        {
            get { return _value; }
            set
            {
                if (_value == value)
                    return;
                _value = value;
                OnPropertyChanged("Value");
                OnPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// Sets a numeric setting, kept as its text.
        /// </summary>
        public string ValueAsUInt32
        {
            get { return Value; }
            set
            {
                _kind = EKind.EText;
                Value = value;
            }
        }

        /// <summary>
        /// Sets a flag that is stored as text.
        /// </summary>
        public string ValueAsBool
        {
            get { return Value; }
            set
            {
                _kind = EKind.EBool;
                IsBoolean = true;
                Value = value;
            }
        }

        /// <summary>
        /// A show or lock flag of a group or setting.
        /// </summary>
        public bool ValueForFixedOrVisible
        {
            get { return _valueForFixedOrVisible; }
            set
            {
                _kind = EKind.EFixedOrVisible;
                IsBoolean = true;
                if (_valueForFixedOrVisible == value)
                    return;
                _valueForFixedOrVisible = value;
                OnPropertyChanged("ValueForFixedOrVisible");
                OnPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// The check box value of a flag entry.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                if (_kind == EKind.EFixedOrVisible)
                    return _valueForFixedOrVisible;
                bool value;
                return bool.TryParse(_value, out value) ? value : (_value == EcStringUtility.GetBoolStringTrue() || _value == EcStringUtility.GetBoolStringYes());
            }
            set
            {
                if (_kind == EKind.EFixedOrVisible)
                    ValueForFixedOrVisible = value;
                else
                    Value = XmlConvert.ToString(value);
            }
        }

        /// <summary>
        /// The child with the name (exact, case-sensitive match), or null.
        /// </summary>
        public EditEmiFilesDialogEntry this[string name]
        {
            get { return Children.FirstOrDefault(child => child.Name.Equals(name)); }
        }

        /// <summary>
        /// A copy of this entry and its children as a group of the file.
        /// </summary>
        public EditEmiFilesDialogEntry Copy(EditEmiFilesDialogFile file)
        {
            return CopyTo(CreateCopy(file, null));
        }

        /// <summary>
        /// A copy of this entry and its children as a child of the parent.
        /// </summary>
        public EditEmiFilesDialogEntry Copy(EditEmiFilesDialogEntry parent)
        {
            return CopyTo(CreateCopy(parent.File, parent));
        }

        protected virtual EditEmiFilesDialogEntry CreateCopy(EditEmiFilesDialogFile file, EditEmiFilesDialogEntry parent)
        {
            return parent != null ? new EditEmiFilesDialogEntry(parent) : new EditEmiFilesDialogEntry(file);
        }

        private EditEmiFilesDialogEntry CopyTo(EditEmiFilesDialogEntry copy)
        {
            copy.Name = Name;
            copy.LangId = LangId;
            copy.GroupIsChangeable = GroupIsChangeable;
            copy.IsBoolean = IsBoolean;
            copy._kind = _kind;
            copy._value = _value;
            copy._valueForFixedOrVisible = _valueForFixedOrVisible;
            foreach (var child in Children)
            {
                copy.Children.Add(child.Copy(copy));
            }
            return copy;
        }
    }
}
