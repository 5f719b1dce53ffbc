/*
 * Bindable row for one object dictionary entry. Its name and index are read straight from the
 * public FilterSetting field, and it has a replaceable collection of sub-settings that starts
 * empty.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using EcViewModel.DialogService;
using EcEniEngine;

namespace EcViewModel.ItemVM
{
    public class Setting : ViewModelBase
    {
        #region field Objects
        private ObservableCollection<SubSetting> _subSettings ;
        /// <summary>
        /// Must be assigned before Name, IndexAsString or Index are read, because they dereference
        /// it.
        /// </summary>
        public EcEniGatewayDevice.OdEntry FilterSetting;
        #endregion field Objects

        #region Properties
        public string Name { get { return FilterSetting.Name; } }
        /// <summary>
        /// Decimal text, for example 4096 gives "4096", unlike the hex form of
        /// CfgXmlSlaveViewModelItem.
        /// </summary>
        public string IndexAsString { get { return FilterSetting.Index.ToString(); } }
        public uint Index { get { return FilterSetting.Index; } }
        public ObservableCollection<SubSetting> SubSettings
        {
            get { return _subSettings; }
            set
            {
                // Only a different collection object raises the notification.
                if (_subSettings != value)
                {
                    _subSettings = value;
                    OnPropertyChanged("SubSettings");
                }
            }
        }

        #endregion Properties

        #region Constructor

        //---------------------------------------------------------------------
        public Setting()
        {
            _subSettings = new ObservableCollection<SubSetting>();
        }
        #endregion Constructor
    }
}
