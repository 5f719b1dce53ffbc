using System.Collections.Generic;
using System.Linq;
using SeldaLor;
using EcViewModel.DialogService;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Lets the user pick a master unit from the loaded EMI files.
    /// </summary>
    public class SelectMasterUnitDialogViewModel : DialogViewModelBase
    {
        public SelectMasterUnitDialogViewModel(MainDialogViewModel mainDialogVm)
        {
            // This is a copy of the EMI list taken when the dialog opens. With no EMIs,
            // SelectedEmi stays null and OK is blocked.
            Emis = mainDialogVm.AppInstance.EmiManager.Emis.ToList();
            SelectedEmi = Emis.FirstOrDefault();
        }

        public List<EcEmi> Emis { get; private set; }

        public EcEmi SelectedEmi { get; set; }

        public bool OkPressed
        {
            get { return DialogResult == DialogResultType.OK; }
        }

        public override bool CanOk
        {
            get { return SelectedEmi != null; }
        }

        public EcEmi GetSelectedEmi()
        {
            return SelectedEmi;
        }
    }
}
