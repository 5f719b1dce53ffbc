using System.Windows.Input;
using EcViewModel.DialogService;
using EcViewModel.TreeVM;
using SeldaLor;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Shows the diagnosis statistic report of a connected device, one table per statistic, and
    /// prints it with the topology or exports it as HTML, after asking for the report info.
    /// </summary>
    public class DiagStatisticDialogViewModel : DialogViewModelBase
    {
        private readonly DeviceViewModel _deviceVm;
        private EcDeviceDiagStatistic.Statistic _selectedStatistic;
        private RelayCommand _printCommand;
        private RelayCommand _exportCommand;

        public DiagStatisticDialogViewModel(DeviceViewModel deviceVm, EcDeviceDiagStatistic.Report report)
        {
            _deviceVm = deviceVm;
            Report = report;
            SelectedStatistic = report.Statistics.Length > 0 ? report.Statistics[0] : null;
        }

        public EcDeviceDiagStatistic.Report Report { get; private set; }

        public EcDeviceDiagStatistic.Statistic[] Statistics
        {
            get { return Report.Statistics; }
        }

        public EcDeviceDiagStatistic.Statistic SelectedStatistic
        {
            get { return _selectedStatistic; }
            set
            {
                if (_selectedStatistic == value)
                    return;
                _selectedStatistic = value;
                OnPropertyChanged("SelectedStatistic");
                OnPropertyChanged("SelectedTable");
            }
        }

        /// <summary>
        /// The table of the selected statistic (header and rows), or null.
        /// </summary>
        public EcDeviceDiagStatistic.CsvTable SelectedTable
        {
            get { return _selectedStatistic != null ? _selectedStatistic.Data as EcDeviceDiagStatistic.CsvTable : null; }
        }

        public ICommand PrintCommand
        {
            get { return _printCommand ?? (_printCommand = new RelayCommand(param => Print())); }
        }

        public ICommand ExportCommand
        {
            get { return _exportCommand ?? (_exportCommand = new RelayCommand(param => Export())); }
        }

        /// <summary>
        /// Generates the report of the device and shows it; nothing is shown when the device is not
        /// connected or the generation was cancelled.
        /// </summary>
        public static void Show(DeviceViewModel deviceVm)
        {
            EcDeviceDiagStatistic.Report report = deviceVm.Device.DiagStatistic.Generate();
            if (report == null)
                return;
            ServiceLocator.Resolve<IDialogService>().ShowDialog(deviceVm.MainDialogVm, new DiagStatisticDialogViewModel(deviceVm, report));
        }

        private EcDeviceDiagStatistic.Report GetReportWithInfo()
        {
            var infoVm = new ReportInfoDialogViewModel();
            ServiceLocator.Resolve<IDialogService>().ShowDialog(this, infoVm);
            if (infoVm.DialogResult != DialogResultType.OK)
                return null;
            return EcDeviceDiagStatistic.AddInfoToReport(Report, infoVm.Info);
        }

        private void Print()
        {
            EcDeviceDiagStatistic.Report report = GetReportWithInfo();
            if (report != null)
                _deviceVm.MainDialogVm.PrintTopology(_deviceVm, report);
        }

        private void Export()
        {
            EcDeviceDiagStatistic.Report report = GetReportWithInfo();
            if (report == null)
                return;
            var dialog = new SaveFileDialogViewModel { DefaultExt = "html", Filter = "*.html|*.html" };
            if (!ServiceLocator.Resolve<IDialogService>().ShowSaveFileDialog(this, dialog))
                return;
            var export = new EcExportHtml { CurrentFilename = _deviceVm.MainDialogVm.CurrentFilename };
            export.ExportDiagStatistic(_deviceVm.Device, report, dialog.FileName);
        }
    }
}
