using SeldaLor;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Asks for the user, company, location and comments added to a diagnosis statistic report.
    /// </summary>
    public class ReportInfoDialogViewModel : DialogViewModelBase
    {
        public ReportInfoDialogViewModel()
        {
            // The properties write straight into Info, so Info holds the entered text even after
            // Cancel. The caller decides whether to use it.
            Info = new EcDeviceDiagStatistic.ReportInfo();
        }

        public EcDeviceDiagStatistic.ReportInfo Info { get; private set; }

        public string UserName
        {
            get { return Info.UserName; }
            set { Info.UserName = value; }
        }

        public string CompanyName
        {
            get { return Info.CompanyName; }
            set { Info.CompanyName = value; }
        }

        public string Location
        {
            get { return Info.Location; }
            set { Info.Location = value; }
        }

        public string Comments
        {
            get { return Info.Comments; }
            set { Info.Comments = value; }
        }
    }
}
