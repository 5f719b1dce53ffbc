/*
 * Keeps an editable destination list in line with a source list. Items are matched by the string
 * key from ToListItem, and every change goes through the caller's IItemListModifier callbacks.
 * Update removes unmatched destination items, adds missing source items, edits matched items that
 * differ, and reorders the destination only when nothing else changed. SelectIndex and SelectKeys
 * build the key maps, and SelectKeys renames duplicate keys in place so that both maps agree. The
 * rest are stand-alone helpers: key lookup, swapping neighbours in an IList, and change checks for
 * string dictionaries and for objects compared property by property through reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EcResources;
using Logger = EcResources.Logger;

namespace EcEniEngine
{
    public class EcListHelper
    {
        /// <summary>
        /// ToListItem gives the key that Update and FindItem use to match items across lists.
        /// ToHashItem is read only by Update's fast path, which compares it position by position.
        /// </summary>
        public interface IItem
        {
            string ToListItem();
            int ToHashItem();
        }

        /// <summary>
        /// An item with a number of its own, unique in its list.
        /// </summary>
        public interface IItemId
        {
            uint Id { get; }
        }

        /// <summary>
        /// Joins the values of one item in its list key.
        /// </summary>
        public const string ValueSeparator = ";";

        /// <summary>
        /// Names of the data types the lists write.
        /// </summary>
        public static class Config
        {
            /// <summary>
            /// These are the IEC 61131-3 elementary integer type names: unsigned and signed 8-, 16-
            /// and 32-bit.
            /// </summary>
            public static class DataTypeName
            {
                public const string DtUsInt8 = "USINT";
                public const string DtSInt8 = "SINT";
                public const string DtUsInt16 = "UINT";
                public const string DtSInt16 = "INT";
                public const string DtUsInt32 = "UDINT";
                public const string DtSInt32 = "DINT";
            }
        }

        /// <summary>
        /// The highest number the items carry; 0 when none carries one.
        /// </summary>
        public static uint GetMaxItemId(IEnumerable items)
        {
            if (items == null)
                return 0;
            // OfType drops items that do not implement IItemId. DefaultIfEmpty keeps Max from
            // throwing when no item is left.
            return items.OfType<IItemId>().Select(item => item.Id).DefaultIfEmpty(0u).Max();
        }

        /// <summary>
        /// Read-only indexed view; valid indexes run from 0 to Size() - 1.
        /// </summary>
        public interface IItemList
        {
            IItem Get(int idx);
            int Size();
        }

        /// <summary>
        /// Callbacks that Update uses to change the destination list; any false return stops Update
        /// with false.
        /// </summary>
        public interface IItemListModifier
        {
            bool AddListItem(IItemList items, IItem item);
            bool EditListItem(IItem items, IItem item);
            bool RemoveListItem(IItemList items, IItem item);
            bool EqualsListItem(IItem src, IItem dst);
            bool UpdateListItems(IItem[] src, IItemList dst);
        }

        /// <summary>
        /// Overload for callers that do not need to know whether dst changed.
        /// </summary>
        public static bool Update(IItemListModifier mod, IItemList src, IItemList dst)
        {
            bool modified;
            return Update(mod, src, dst, out modified);
        }

        /// <summary>
        /// Returns false when a guard trips or a callback fails; changes from earlier passes then
        /// stay applied. modified turns true on the first callback that changed dst.
        /// </summary>
        public static bool Update(IItemListModifier mod, IItemList src, IItemList dst, out bool modified)
        {
            modified = false;
            // Each guard returns false when the assert call returns true.
            if (Logger.InternalError.AssertArgument(mod != null, Localization.Messages.tR())) return false;
            if (Logger.InternalError.AssertArgument(src != null, Localization.Messages.tr())) return false;
            if (Logger.InternalError.AssertArgument(dst != null, Localization.Messages.tS())) return false;

            var srcList = ItemListToArray(src);
            var dstList = ItemListToArray(dst);
            if (srcList.Length == 0 && dstList.Length == 0)
                return true;

            // Fast path: with equal lengths and equal ToHashItem at every index, the lists count
            // as in sync and no callback runs, even if other data differs.
            if (srcList.Length == dstList.Length)
            {
                if (srcList.Where((t, i) => t.ToHashItem() == dstList[i].ToHashItem()).Count() == srcList.Length)
                {
                    return true;
                }
            }

            // SelectKeys rewrites duplicate keys inside these item-to-key maps, so every later
            // lookup by item sees the renamed key.
            var srcListItems = SelectIndex(srcList);

            Dictionary<string, IItem> srcSelectListItems = SelectKeys(srcListItems);

            Dictionary<IItem, string> dstListItems = SelectIndex(dstList);

            Dictionary<string, IItem> dstSelectListItems = SelectKeys(dstListItems);

            // Removal pass: each dst item whose key has no source counterpart is handed to
            // RemoveListItem.
            foreach (var item in dstList)
            {
                var ii = dstListItems[item];

                if (!srcSelectListItems.ContainsKey(ii))
                {
                    if (!mod.RemoveListItem(dst, item))
                        return false;
                    modified = true;
                }
            }

            // Add pass: uses the key map taken before removal, which is sound because removed keys
            // were absent from the source anyway.
            foreach (var item in srcList)
            {
                var ii = srcListItems[item];

                if (!dstSelectListItems.ContainsKey(ii))
                {
                    if (!mod.AddListItem(dst, item))
                        return false;
                    modified = true;
                }
            }

            // Items matched by key but unequal per EqualsListItem are edited, with the source item
            // first and the destination item second.
            foreach (var item in srcList)
            {
                var ii = srcListItems[item];

                if (dstSelectListItems.ContainsKey(ii))
                {
                    if (!mod.EqualsListItem(item, dstSelectListItems[ii]))
                    {
                        if (!mod.EditListItem(item, dstSelectListItems[ii]))
                            return false;
                        modified = true;
                    }
                }
            }


            // Re-reads dst so that the order check below sees its current contents.
            dstList = ItemListToArray(dst);

            // Reordering runs only when no remove, add or edit happened and the counts match.
            if (!modified && srcList.Length == dstList.Length)
            {
                Dictionary<string, int> srcOrder = new Dictionary<string, int>();
                {
                    for (var i = 0; i < srcList.Length; i++)
                    {
                        srcOrder.Add(srcListItems[srcList[i]], i);
                    }
                }
                // Puts each dst item at its source item's index. Example: source keys A,B,C and
                // dst holding C,A,B give dstOrdered A,B,C.
                var dstOrdered = new IItem[srcList.Length];
                foreach (var item in dstList)
                {
                    var key = dstListItems[item];
                    if (srcOrder.ContainsKey(key))
                    {
                        var idx = srcOrder[key];
                        dstOrdered[idx] = item;
                    }
                }


                // Both key sequences are joined with the same prefix and separator, so the order
                // check becomes a string comparison. In the example the two strings differ, so
                // UpdateListItems receives dst in source order.
                var dstOrder = dstOrdered.Aggregate(Localization.Messages.N(), (current, t) => current + dstListItems[t] + Localization.Messages.Fe());
                var srcOrder1 = dstList.Aggregate(Localization.Messages.N(), (current, t) => current + dstListItems[t] + Localization.Messages.Fe());

                if (!dstOrder.Equals(srcOrder1))
                {
                    if (!mod.UpdateListItems(dstOrdered, dst))
                        return false;
                    modified = true;
                }

            }
            return true;
        }

        private static Dictionary<IItem, string> SelectIndex(IItem[] h)
        {
            // Maps each item to its key; keys may repeat here.
            return h.ToDictionary(x => x, x => x.ToListItem());
        }

        /// <summary>
        /// The first item with a key keeps it. Each later item with that key gets key + separator
        /// message + its position among the duplicates, written back into h as well. Example: three
        /// items keyed X become X, X+sep+0 and X+sep+1. Duplicates in src and dst therefore pair up
        /// by their order of enumeration.
        /// </summary>
        private static Dictionary<string, IItem> SelectKeys(Dictionary<IItem, string> h)
        {
            var duplicates = new List<IItem>();
            var tmpListItems = h;
            var selectListItems = new Dictionary<string, IItem>();
            foreach (var p in tmpListItems)
            {
                if (selectListItems.ContainsKey(p.Value))
                {
                    duplicates.Add(p.Key);
                }
                else
                {
                    selectListItems.Add(p.Value, p.Key);
                }
            }
            foreach (var p in duplicates)
            {
                var v = p.ToListItem() + Localization.Messages.ts() + duplicates.IndexOf(p);
                selectListItems.Add(v, p);
                tmpListItems[p] = v;
            }
            return selectListItems;
        }

        public static IItem[] ItemListToArray(IItemList src)
        {
            if (Logger.InternalError.AssertArgument(src != null, Localization.Messages.tT())) return null;

            // The array is sized from the first Size() call, and the loop reads Size() again on
            // each pass.
            var ret = new IItem[src.Size()];

            for (var i = 0; i < src.Size(); i++)
            {
                ret[i] = src.Get(i);
            }

            return ret;
        }

        /// <summary>
        /// Searches by the item's key, so it may return a different object that has the same key.
        /// </summary>
        public static IItem FindItem(IItemList src, IItem item)
        {
            if (Logger.InternalError.AssertArgument(src != null, Localization.Messages.tt())) return null;
            if (Logger.InternalError.AssertArgument(item != null, Localization.Messages.tU())) return null;

            return FindItem(src, item.ToListItem());
        }

        /// <summary>
        /// Linear scan with string Equals (ordinal, case-sensitive). Returns the first item whose
        /// key matches, or null.
        /// </summary>
        public static IItem FindItem(IItemList src, string itemStr)
        {
            if (Logger.InternalError.AssertArgument(src != null, Localization.Messages.tt())) return null;
            if (Logger.InternalError.AssertArgument(itemStr != null, Localization.Messages.tu())) return null;

            for (var i = 0; i < src.Size(); i++)
            {
                var it = src.Get(i);
                if (itemStr.Equals(it.ToListItem()))
                {
                    return it;
                }
            }

            return null;
        }

        /// <summary>
        /// Checks, without changing items, whether item can swap with its neighbour at step. When
        /// movedItems is given it must be growable, and it receives the item, then the neighbour.
        /// Example: items a,b,c with item c and step 1 give idx 2, and 3 &gt;= Count returns false.
        /// </summary>
        public static bool CanMoveItem(IList items, object item, int step, IList movedItems = null)
        {
            if (Logger.InternalError.AssertListArgument(items, Localization.Messages.tV())) return false;
            if (Logger.InternalError.AssertArgument(item != null, Localization.Messages.tv())) return false;
            if (Logger.InternalError.AssertArgument(step == -1 || step == 1, Localization.Messages.tW())) return false;
            if (Logger.InternalError.AssertArgument(movedItems == null || !movedItems.IsFixedSize && !movedItems.IsReadOnly, Localization.Messages.tw())) return false;

            var idx = items.IndexOf(item); // Find the index

            if (idx == -1 || idx + step < 0 || items.Count <= idx + step)
                return false;

            if (idx + step >= 0 && idx + step < items.Count)
            {
                if (movedItems != null)
                {
                    movedItems.Add(items[idx]);
                    movedItems.Add(items[idx + step]);
                }

                return true;
            }

            return false;
        }
        /// <summary>
        /// Swaps the first occurrence of item with its neighbour. Example: a,b,c with item b and
        /// step 1 become a,c,b.
        /// </summary>
        public static bool MoveItem(IList items, object item, int step)
        {
            if (Logger.InternalError.AssertListArgument(items, Localization.Messages.tX())) return false;
            if (Logger.InternalError.AssertArgument(item != null, Localization.Messages.tx())) return false;
            if (Logger.InternalError.AssertArgument(step == -1 || step == 1, Localization.Messages.tY())) return false;

            var idx = items.IndexOf(item); // Find the index

            if (idx == -1 || idx + step < 0 || items.Count <= idx + step)
                return false;

            items[idx] = items[idx + step]; // The index contains the new item
            items[idx + step] = item; // the step now contains the selected item

            return true;
        }

        /// <summary>
        /// With equal counts, finding every inMap key in outMap also proves the key sets are equal,
        /// so one direction is enough.
        /// </summary>
        public static bool StringDictionaryChanged(Dictionary<string, string> inMap, Dictionary<string, string> outMap)
        {
            if (Logger.InternalError.AssertListArgument(inMap, Localization.Messages.ty())) return false;
            if (Logger.InternalError.AssertListArgument(outMap, Localization.Messages.tZ())) return false;

            if (inMap.Count != outMap.Count)
                return true;

            foreach (var p in inMap.Keys)
            {
                if (!outMap.ContainsKey(p))
                {
                    return true;
                }

                if (!outMap[p].Equals(inMap[p]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Counts are not compared here, so both directions are scanned. outMap is cleared and
        /// refilled in place only when the maps differ, and true means it was rewritten.
        /// </summary>
        public static bool CopyStringDictionary(Dictionary<string, string> inMap, Dictionary<string, string> outMap)
        {
            if (Logger.InternalError.AssertListArgument(inMap, Localization.Messages.tz())) return false;
            if (Logger.InternalError.AssertListArgument(outMap, Localization.Messages.UA())) return false;

            var modifed = false;

            foreach (var p in inMap.Keys)
            {
                if (!outMap.ContainsKey(p))
                {
                    modifed = true;
                    break;
                }

                if (!outMap[p].Equals(inMap[p]))
                {
                    modifed = true;
                    break;
                }
            }

            if (!modifed)
            {
                foreach (var p in outMap.Keys)
                {
                    if (!inMap.ContainsKey(p))
                    {
                        modifed = true;
                        break;
                    }

                    if (!inMap[p].Equals(outMap[p]))
                    {
                        modifed = true;
                        break;
                    }
                }
            }

            if (modifed)
            {
                outMap.Clear();

                foreach (var p in inMap.Keys)
                {
                    outMap.Add(p, inMap[p]);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Empty lists count as null, so an empty list and null are unchanged. Elements are
        /// compared by index; ignored arrives as one entry that may hold a comma-separated list.
        /// </summary>
        public static bool PropertiesListChanged(IList entry1, IList entry2, string ignored = null)
        {
            if (entry1 != null && entry1.Count == 0)
                entry1 = null;

            if (entry2 != null && entry2.Count == 0)
                entry2 = null;

            if (entry1 == null && entry2 == null)
                return false;

            if (entry1 == null || entry2 == null)
                return true;

            if (entry1.Count != entry2.Count)
                return true;

            for (var i = 0; i < entry1.Count; i++)
            {
                if (!PropertiesEquals(entry1[i], entry2[i], ignored))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Compares public properties read from obj1's type; properties absent on obj2's type are
        /// skipped. ignored names the properties to skip, each entry alone or as a comma-separated
        /// list, matched exactly with no trimming of spaces.
        /// </summary>
        public static bool PropertiesEquals(Object obj1, Object obj2, params string[] ignored)
        {
            if (Logger.InternalError.AssertArgument(obj1 != null, Localization.Messages.Ua())) return false;
            if (Logger.InternalError.AssertArgument(obj2 != null, Localization.Messages.UB())) return false;

            var type1 = obj1.GetType();

            var properties = type1.GetProperties();

            // A type with no public properties falls back to comparing hash codes.
            if (properties.Length == 0)
                return obj1.GetHashCode() == obj2.GetHashCode();

            // Example: entries "A,B" and "C" give the ignore names A, B and C.
            var ign = ignored != null ? ignored.Where(i => !String.IsNullOrEmpty(i)).SelectMany(i => i.Split(new[] { ',' })).ToArray() : null;
            
            foreach (var property in properties)
            {
                if (ign != null && ign.Any(i => i.Equals(property.Name)))
                    continue;

                // Indexers need arguments to read, so they are skipped.
                if (property.GetIndexParameters().Length > 0)
                    continue;

                var source = type1.GetProperty(property.Name);
                // The property is looked up on obj2's own type, so objects of different types that
                // share property names can be compared.
                var dest = obj2.GetType().GetProperty(property.Name);

                if (source == null || dest == null || dest.GetIndexParameters().Length > 0)
                    continue;

                var value1 = source.GetValue(obj1, null);
                var value2 = dest.GetValue(obj2, null);

                if (value1 == null && value2 == null)
                    continue;

                if (value1 == null || value2 == null)
                    return false;

                
                var list1 = value1 as IList;
                var list2 = value2 as IList;

                // Nested lists recurse without the ignore list, so ignored names apply only at the
                // top level.
                if (list1 != null && list2 != null)
                {
                    if (PropertiesListChanged(list1, list2))
                        return false;

                    continue;
                }

                // Other values count as equal when their hash codes match; Equals is not called.
                if (value1.GetHashCode() != value2.GetHashCode())
                    return false;
            }

            return true;
        }
    }
}
