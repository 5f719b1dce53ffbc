/*
 * Builds the entries offered for slot definitions. Each Binding pairs one SlotDefinition with the
 * GridCell of its group, and each BindingList gathers the bindings of one group key and takes its
 * caption from the matching cell. The cell a list finds in its constructor becomes the fallback
 * data source for every binding in that list, which is why Fill runs only after the key and
 * section are set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EcResources.Logger;

using App.Engine.Codec;

namespace App.Engine
{
    // flat list item
    class Binding
    {
        // General
        GridCell section_ = null;
        String label_;
        String comment_;
        SlotDefinition item_ = null;

        GridCell GetSection() { return section_; }
        void SetSection(GridCell value) { section_ = value; }
        public String GetLabel() { return label_; }
        void SetLabel(String value) { label_ = value; }
        public String GetComment() { return comment_; }
        void SetComment(String value) { comment_ = value; }
        public SlotDefinition GetItem() { return item_; }
        void SetItem(SlotDefinition value) { item_ = value; }

        /// <summary>
        /// Returns the item's default data when it has any and otherwise the section cell's data.
        /// The result is null when there is no item, or when there is neither default data nor a
        /// section.
        /// </summary>
        public byte[] ResolveData()
        {
            if (GetItem() == null) return null;
            byte[] def = GetItem().GetDefaultData();
            if (def == null)
            {
                if (GetSection() == null) return null;
                def = GetSection().GetData();
            }
            return def;
        }

        public byte[] GetSectionData()
        {
            if (GetSection() == null) return null;
            return GetSection().GetData();
        }

        // constructor for initialization
        public Binding(SlotDefinition item, GridCell section)
        {
            // Label and comment are copied from the item once, here. With a null item both stay
            // null.
            SetItem(item);
            SetSection(section);

            // initialization values
            if (item != null)
            {
                SetLabel(item.GetName());
                SetComment(item.GetDescription());
            }
        }
    }

    class BindingList : List<Binding>
    {
        // General
        String key_;
        GridCell section_ = null;
        String caption_;

        String GetKey() { return key_; }
        void SetKey(String value) { key_ = value; }
        GridCell GetSection() { return section_; }
        void SetSection(GridCell value) { section_ = value; }
        public String GetCaption() { return caption_; }
        void SetCaption(String value) { caption_ = value; }

        public byte[] GetAnchorData()
        {
            if (GetSection() == null) return null;
            return GetSection().GetData();
        }

        // constructor for initialization
        public BindingList(String key, SlotDefinitionList slots, Section sections, int index)
        {
            SetKey(key);
            bool found = false;
            // The caption is set in three steps, and each one overrides the one before it. First
            // comes a numbered caption built from index, then the default caption if the key is
            // null, and finally the label of the first cell whose key equals this key.
            SetCaption(String.Format(Localization.Messages.GroupCaptionFormat(), index));
            if (key == null)
            {
                SetCaption(Localization.Messages.DefaultGroupCaption());
            }

            if (sections != null)
            {
                foreach (Grid grid in sections)
                {
                    foreach (GridCell cell in grid.GetCells())
                    {
                        // String == compares values, so a null key matches only cells whose key is
                        // null. The found flag breaks both loops, so the first matching cell in
                        // grid order wins.
                        if (cell.GetKey() == GetKey())
                        {
                            SetCaption(cell.GetLabel());
                            SetSection(cell);
                            found = true;
                            break;
                        }
                    }
                    if (found)
                    {
                        break;
                    }
                }
            }

            Fill(slots);
        }

        void Fill(SlotDefinitionList slots)
        {
            // check param
            if (InternalError.AssertArgument(slots != null, (string)null))
            {
                return;
            }

            // Keeps only the slots whose group key equals this list's key, in slot order. Every
            // binding shares the section found above, which is null if no cell matched.
            IEnumerable<Binding> bindings = from SlotDefinition item in slots
                                            where item.GetGroupKey() == GetKey()
                                            select new Binding(item, GetSection());
            AddRange(bindings.ToList());
        }
    }
}
