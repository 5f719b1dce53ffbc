using System.Collections.Generic;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// ListSelectionHelper for lists whose items have sub items: the items and their sub items are
    /// taken in tree order, so a selected sub item is found again after the list is rebuilt.
    /// </summary>
    public class TreeSelectionHelper : ListSelectionHelper
    {
        public new interface IItem : ListSelectionHelper.IItem
        {
            IEnumerable<IItem> GetTreeSelectionSubItems();
        }

        public bool Update(IEnumerable<IItem> src, IEnumerable<IItem> dst, IItem selectedItem)
        {
            return base.Update(Flatten(src), Flatten(dst), selectedItem);
        }

        private static List<ListSelectionHelper.IItem> Flatten(IEnumerable<IItem> items)
        {
            if (items == null)
                return null;
            var list = new List<ListSelectionHelper.IItem>();
            AddItems(list, items);
            return list;
        }

        private static void AddItems(List<ListSelectionHelper.IItem> list, IEnumerable<IItem> items)
        {
            foreach (IItem item in items)
            {
                list.Add(item);
                IEnumerable<IItem> subItems = item.GetTreeSelectionSubItems();
                if (subItems != null)
                    AddItems(list, subItems);
            }
        }
    }
}
