/*
 * Node of a filter tree: a named, optionally read-only group with child filters and the settings
 * it holds. The constructor creates both collections empty, so callers can add to them without
 * null checks.
 */
using System.Collections.ObjectModel;
using System.Windows;
using EcViewModel.DialogService;
using EcEniEngine;

namespace EcViewModel.ItemVM
{
    public class Filter
    {
        #region Properties
        public string Name { get; set; }

        public bool ReadOnly { get; set; }

        public ObservableCollection<Filter> FilterChildrenCollection { get; set; }

        public ObservableCollection<Setting> FilterSettings { get; set; }

        #endregion Properties

        #region Constructor

        //---------------------------------------------------------------------
        public Filter()
        {
            FilterChildrenCollection = new ObservableCollection<Filter>();
            FilterSettings = new ObservableCollection<Setting>();
        }
        #endregion Constructor


    }
}
