using System.Collections.Generic;
using System.Linq;
using SeldaLor;
using EcEniEngine;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// The sync managers and FMMUs the configuration gives a slave.
    /// </summary>
    public class CfgSlaveFmmuSm : ViewModelBase
    {
        private readonly SlaveViewModel _slaveVm;

        public CfgSlaveFmmuSm(SlaveViewModel slaveVm)
        {
            _slaveVm = slaveVm;
        }

        private EcEniSlavePdo PdosData
        {
            // Null when the slave or its ENI data is missing; both lists are then empty.
            get { return _slaveVm.Slave != null && _slaveVm.Slave.EniSlave != null ? _slaveVm.Slave.EniSlave.PdosData : null; }
        }

        public List<EcEniSlavePdo.SyncManager> SyncManagers
        {
            // ToList hands the view a new list on each read.
            get { return PdosData != null ? PdosData.SyncManagers.ToList() : new List<EcEniSlavePdo.SyncManager>(); }
        }

        public List<EcEniSlavePdo.Fmmu> Fmmus
        {
            get { return PdosData != null ? PdosData.Fmmus.ToList() : new List<EcEniSlavePdo.Fmmu>(); }
        }

        public override void OnActivation()
        {
            base.OnActivation();
            OnPropertyChanged(string.Empty);
        }

        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            // Refreshes only while this page is the active view; OnActivation refreshes it
            // otherwise.
            if ((code == NotificationCode.EOnPdoTabChanged || code == NotificationCode.EOnEditPdo) &&
                _slaveVm.MainDialogVm != null && _slaveVm.MainDialogVm.IsActiveView(this))
                OnPropertyChanged(string.Empty);
        }
    }
}
