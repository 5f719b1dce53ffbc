using SeldaLor;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Edits a PDO entry: name, object index and subindex, bit length, data type and comment. The
    /// given entry is changed only by Apply.
    /// </summary>
    public class PdoEntryEditDialogViewModel : DialogViewModelBase
    {
        public PdoEntryEditDialogViewModel(EcSlaveCfgPdo.PdoEntry pdoEntry)
        {
            PdoEntry = pdoEntry;
            Name = pdoEntry.Name;
            Index = pdoEntry.Index;
            Subindex = pdoEntry.Subindex.GetValueOrDefault();
            BitLen = pdoEntry.BitLen;
            Datatype = pdoEntry.Datatype;
            Comment = pdoEntry.Comment;
        }

        public EcSlaveCfgPdo.PdoEntry PdoEntry { get; private set; }

        public string Name { get; set; }

        public uint Index { get; set; }

        public uint Subindex { get; set; }

        public uint BitLen { get; set; }

        public string Datatype { get; set; }

        public string Comment { get; set; }

        public override bool CanOk
        {
            get { return BitLen > 0; }
        }

        /// <summary>
        /// Writes the entered values into the entry.
        /// </summary>
        public void Apply()
        {
            PdoEntry.Name = Name;
            PdoEntry.Index = Index;
            PdoEntry.Subindex = Subindex;
            PdoEntry.BitLen = BitLen;
            PdoEntry.Datatype = Datatype;
            PdoEntry.Comment = Comment;
        }
    }
}
