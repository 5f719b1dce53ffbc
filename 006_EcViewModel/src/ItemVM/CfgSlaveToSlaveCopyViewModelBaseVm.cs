/*
 * Base tree-node view model for slave-to-slave copy configuration. It holds a display name, an
 * image, a parent reference and a list of copy links, and derives its link state from that list.
 * Subclasses override BitLen and GetSlaveIdx, for which the base returns 0 and -1. IsExpanded and
 * TextColor raise change notifications only when the value actually changes; the other properties
 * are plain auto-properties with no notification.
 */
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EcViewModel.ItemVM
{
   public class CfgSlaveToSlaveCopyViewModelBaseVm: ViewModelBase
    {
       #region Variable
       private bool _isExpanded;
       private Brush _textColor=new SolidColorBrush(Colors.Black);
       #endregion
      public CfgSlaveToSlaveCopyViewModelBaseVm()
       {
           // Links starts as an empty list so FirstLink and LinkImage can read Count without a
           // null check; assigning null to Links later would make both throw.
           Links = new List<SeldaLor.EcDeviceCfgSlaveToSlave.CopyLink>();
       }
      public object Parent { get; set; }
      /// <summary>
       /// 判断是不是循环Sdo的内容
       /// </summary>
      public bool InCycle { get; set; }
      public BitmapImage Image { get; set; }
      public string Name { get; set; }
      public List<SeldaLor.EcDeviceCfgSlaveToSlave.CopyLink> Links { get; set; }
      public SeldaLor.EcDeviceCfgSlaveToSlave.CopyLink FirstLink
      {
          get
          {
              // Gives null when there is no link, else the first entry of Links.
              return Links.Count <= 0 ? null : Links[0];
          }
      }

      public bool IsExpanded
      {
          get
          {
              return _isExpanded;
          }
          set
          {
              if (_isExpanded == value)
                  return;
              _isExpanded = value;
              OnPropertyChanged("IsExpanded");
          }
      }
      public Brush TextColor
      {
          get
          {
              return _textColor;
          }
          set
          {
              if (Equals(_textColor, value))
                  return;
              _textColor = value;
              OnPropertyChanged("TextColor");
          }
      }
      public BitmapImage LinkImage
      {
          get
          {
              // This class raises no change notification for LinkImage, so a view bound to it is
              // not refreshed by adding or removing links alone.
              return Links.Count > 0 ? CfgSlaveToSlaveCopyViewModel.ConnectedImg : CfgSlaveToSlaveCopyViewModel.DisconnectedImg;
          }
          
      }
      public virtual uint BitLen()
      {
          return 0;
      }
      /// <summary>
      /// The PDO node overrides this to report its SlaveIdx; -1 here means no slave index.
      /// </summary>
      public virtual int GetSlaveIdx()
      {
          return -1;
      }
    }
}
