/*
 * Row view model for one copy link between an input and an output item. It holds preformatted name
 * and offset strings, a bit size and the two selected tree nodes, and none of its properties raise
 * change notifications.
 */
namespace EcViewModel.ItemVM
{
   public class CfgSlaveToSlaveViewModelLink:ViewModelBase,ListSelectionHelper.IItem
    {
       public SeldaLor.EcDeviceCfgSlaveToSlave.CopyLink Link { get; set; }
       public string InputName { get; set; }
       public string InputOffset { get; set; }
       public string OutputName { get; set; }
       public string OutputOffset { get; set; }
       public string InOutConnect { get; set; }
       public uint BitSize { get; set; }
       public CfgSlaveToSlaveCopyViewModelBaseVm SelectedItemIn { get; set; }
       public CfgSlaveToSlaveCopyViewModelBaseVm SelectedItemOut { get; set; }

       public string ToListSelectionItem()
       {
           // Empty string when no link is assigned, else the link's own ToString text.
           return Link == null ? "" : Link.ToString();
       }
       public void UpdateListSelectionItem(ListSelectionHelper.IItem item)
       {
       }
       
   }
}
