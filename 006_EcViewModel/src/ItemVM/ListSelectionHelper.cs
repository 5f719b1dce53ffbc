/*
 * Chooses which item to select after a list is rebuilt, by comparing the old list with the new
 * one. The caller records the last edit in LastAction before calling Update, which picks the
 * matching strategy. Items are matched by the string from ToListSelectionItem. When no strategy
 * finds an item, selection falls back to the same index, adjusted for deletions, and then to the
 * first item. CopyItemProperties copies matching public properties between two items by
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EcViewModel.ItemVM
{
    public class ListSelectionHelper
    {
        public enum ELastAction
        {
            EUnknown,
            EAddedItem,
            EMovedItem,
            EDeletedItem,
            EUpdatedItem,
            EUpdatedValue
        }

        public interface IItem
        {
            string ToListSelectionItem();

            void UpdateListSelectionItem(ListSelectionHelper.IItem item);
        }

        /// <summary>
        /// Set by the caller before Update; every path except a null src resets it to EUnknown.
        /// </summary>
        public ELastAction LastAction { get; set; }
        public object SelectedItem { get; set; }
        /// <summary>
        /// Enables the in-place update path for EUpdatedItem.
        /// </summary>
        public bool SupportUpdateListSelection { get; set; }

        /// <summary>
        /// Compare the lists and find first added item which check's it equals as SelectedItem.
        /// If not found first item is selected.
        /// </summary>
        /// <param name="src">Source list</param>
        /// <param name="dst">Destination list</param>
        /// <param name="selectedItem">Currently selected item</param>
        /// <returns>Returns false if the items were updated in place, otherwise true</returns>
        public bool Update(IEnumerable<IItem> src, IEnumerable<IItem> dst, IItem selectedItem)
        {
            // Cleared first so that a path finding nothing leaves no stale selection. A null src
            // returns at once without touching LastAction.
            SelectedItem = null;
            if (src == null)
                return true;
            List<IItem> csrc = src.ToList<IItem>();
            // dst must not be null, as ToList throws on null.
            List<IItem> cDst = dst.ToList<IItem>();


            // After an add, the first new item whose string matches nothing in src is selected. If
            // there is none, the code falls through to the index fallback.
            if (LastAction == ELastAction.EAddedItem)
            {
                LastAction = ELastAction.EUnknown;
                foreach (IItem item in cDst)
                {
                    if (FindItem(csrc, item) == null)
                    {
                        SelectedItem = item;
                        return true;
                    }
                }
            }

            // After a move, the new item with the same string as the old selection is selected;
            // with no old selection nothing is selected.
            if (LastAction == ELastAction.EMovedItem)
            {
                LastAction = ELastAction.EUnknown;
                if (selectedItem == null)
                    return true;
                IItem found = FindItem(cDst, selectedItem);
                if (found != null)
                {
                    SelectedItem = found;
                    return true;
                }
            }

            // Needs equal counts: each source item is updated from the new item at the same index,
            // and SelectedItem stays null.
            if (SupportUpdateListSelection && LastAction == ELastAction.EUpdatedItem && csrc.Count == cDst.Count)
            {
                LastAction = ELastAction.EUnknown;
                for (int i = 0; i < csrc.Count; ++i)
                {
                    csrc[i].UpdateListSelectionItem(cDst[i]);
                }

                return false;
            }

            // Same matching as after a move, but only when the counts match; otherwise the index
            // fallback runs.
            if (LastAction == ELastAction.EUpdatedValue && csrc.Count == cDst.Count)
            {
                LastAction = ELastAction.EUnknown;
                if (selectedItem == null)
                    return true;
                IItem found = FindItem(cDst, selectedItem);
                if (found != null)
                {
                    SelectedItem = found;
                    return true;
                }
            }

            UpdateByIndex(csrc, cDst, selectedItem);
            return true;
        }

        private void UpdateByIndex(List<IItem> src, List<IItem> dst, IItem selectedItem)
        {
            int idx;
            SelectedItem = null;
            if (src == null)
            {
                LastAction = ELastAction.EUnknown;
                return;
            }

            // IndexOf uses the item's equality rather than its string, so unless selectedItem is
            // itself in src the result is -1 and the first item is chosen.
            idx = selectedItem == null ? -1 : src.IndexOf(selectedItem);
            if (idx != -1 && LastAction == ELastAction.EDeletedItem)
            {
                // After a delete the selection steps back one. Deleting the item at index 3
                // selects dst[2]; deleting index 0 gives -1, which falls back to the first item.
                --idx;
            }

            if (idx != -1 && idx < dst.Count)
            {
                IItem selectedDstItem = dst[idx];
                SelectedItem = selectedDstItem;
                LastAction = ELastAction.EUnknown;
            }

            // When no index matched or it lies past the end, the first item is chosen; an empty
            // dst leaves nothing selected.
            if (SelectedItem == null && dst.Count > 0) SelectedItem = dst[0];
            LastAction = ELastAction.EUnknown;
        }

        private IItem FindItem(IEnumerable<IItem> src, IItem item)
        {
            // Returns the first item whose string equals the given item's string by ordinal
            // comparison, or null when none does.
            string csrcItem = item.ToListSelectionItem();
            foreach (IItem listItem in src)
            {
                if (csrcItem.Equals(listItem.ToListSelectionItem()))
                {
                    return listItem;
                }
            }

            return null;
        }

        /// <summary>
        /// Copies each readable public property of source to a same-named property of destination
        /// whose setter is not private and whose type accepts the value. Names in ignored are
        /// skipped by exact, case-sensitive match.
        /// </summary>
        public static void CopyItemProperties(IItem source, IItem destination, string[] ignored = null)
        {
            var properties = source.GetType().GetProperties()
                .Select(srcProp => new
                                    {
                                        sourceProperty = srcProp,
                                        targetProperty = destination.GetType().GetProperty(srcProp.Name)
                                    })
                .Where(a => a.sourceProperty.CanRead
                    && a.targetProperty != null
                    && (a.targetProperty.GetSetMethod(true) != null && !a.targetProperty.GetSetMethod(true).IsPrivate)
                    && (a.targetProperty.PropertyType.IsAssignableFrom(a.sourceProperty.PropertyType)))
                .Select(a => new { sourceProperty = a.sourceProperty, targetProperty = a.targetProperty });

            foreach (var props in properties)
            {
                if (ignored == null || !ignored.Any(p => p.Equals(props.sourceProperty.Name)))
                {
                    props.targetProperty.SetValue(destination, props.sourceProperty.GetValue(source, null), null);
                }
            }
        }
    }
}
