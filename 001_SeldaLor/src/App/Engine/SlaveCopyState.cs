/*
 * Groups slot definitions into one BindingList per distinct group key and numbers the lists in the
 * order they are created. A null key is tracked under the ungrouped key, so null keys give at most
 * one list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EcResources.Logger;

using App.Engine.Codec;

namespace App.Engine
{
    class SlaveCopyState : List<BindingList>
    {
        // constructor
        public SlaveCopyState(SlotDefinitionList slots, Section sections)
        {
            initialize(slots, sections);
        }

        // do initialization
        void initialize(SlotDefinitionList slots, Section sections)
        {
            // one list per group key
            Dictionary<String, BindingList> dict = new Dictionary<String, BindingList>();

            // initial check
            if (InternalError.AssertArgument(slots != null && sections != null, (string)null))
            {
                return;
            }

            int index = 0;
            foreach (SlotDefinition item in slots)
            {
                String key = item.GetGroupKey();
                if (key == null || !dict.ContainsKey(key))
                {
                    if (key != null || !dict.ContainsKey(Localization.Messages.UngroupedKey()))
                    {
                        // A null or empty key always gets a list. A non-empty key gets one only if
                        // some grid has no cells or has a cell with that key. A rejected key is
                        // not recorded, so it is checked again for each later slot carrying it.
                        if (String.IsNullOrEmpty(key)
                            || !sections.All(grid => grid.GetCells().Count > 0
                                                     && grid.GetCells().FirstOrDefault(cell => cell.GetKey() == item.GetGroupKey()) == null))
                        {
                            // index grows only when a list is made, so the captions stay
                            // consecutive.
                            BindingList list = new BindingList(key, slots, sections, index++);
                            dict[key ?? Localization.Messages.UngroupedKey()] = list;
                            Add(list);
                        }
                    }
                }
            }
        }
    }
}
