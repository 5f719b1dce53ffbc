/*
 * Base class for rows in the gateway dictionary tree. It holds a lazily created update command
 * whose action and availability come from the overridable Update and CanUpdate, which do nothing
 * and return false here.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;


using SeldaLor;
using EcEniEngine;

namespace EcViewModel.ItemVM
{
    public class CfgXmlSlaveViewModelBaseItem : ViewModelBase
    {
      private RelayCommand _updateCommand;

      public ICommand UpdateCommand
      {
        get
        {
          return _updateCommand ??
                 (_updateCommand = new RelayCommand(param => Update(), param => CanUpdate));
        }
      }

      public IEnumerable EnumValues { get; set; }

        public virtual object ValueToWrite
        {
            get
            {
                return null;
            }
            set
            {
                // Here the setter discards the value and only raises the notification, and the
                // getter always returns null.
                OnPropertyChanged("ValueToWrite");
            }
        }

        public virtual bool CanUpdate { get { return false; } }

        virtual protected void Update() { }
    }
}
