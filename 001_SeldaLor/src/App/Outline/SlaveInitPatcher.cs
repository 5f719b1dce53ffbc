/*
 * Applies a slave module's list of add and remove patches to the init-command lists held by a
 * SlaveEniBuilder, editing those lists in place. ApplyPatches always runs the pass over Entries
 * first, then runs one pass for each CoeDictionary list that exists and has non-null Commands.
 * Each pass walks every entry in m_Data.Slave.Module.Patches and acts only on the two patch types
 * that belong to its list. To find a position, a pass turns the current list into IPatch views
 * through PatchFactory, hands them to a finder delegate, and maps the view it gets back to an
 * index. An add goes just after that view or at the front, and a remove deletes it or does
 * nothing.
 */
using System.Collections.Generic;
using System.Linq;
using App.Engine.Codec;
using App.Engine.Models;
using EcEniEngine;
using Localization;
using Slaves.Core;
using Topology;
namespace App.Outline
{
    class SlaveInitPatcher
    {
        /// <summary>
        /// Builder that holds the slave (its module's patches and opcode), the Entries list and the
        /// CoeDictionary lists; every pass changes these lists directly and keeps no copy.
        /// </summary>
        private readonly SlaveEniBuilder m_Data;
        public SlaveInitPatcher(SlaveEniBuilder data)
        {
            m_Data = data;
        }
        /// <summary>
        /// View of one list item as the finder sees it: transition text, comment, optional custom
        /// key text, and the list item itself in ObjectData. Equals is not overridden, so IndexOf
        /// in the passes matches these views by reference only.
        /// </summary>
        public class SlaveInitPatch : EcEniSlavePatch.IPatch
        {
            public string Transition { get; set; }
            public string Comment { get; set; }
            public string CustomData { get; set; }
            public object ObjectData { get; set; }
            public string GetTransition() { return Transition; }
            public string GetComment() { return Comment; }
            public string GetCustomData() { return CustomData; }
            public object GetObjectData() { return ObjectData; }
        }
        /// <summary>
        /// Each factory method builds one view from one list item, so calling Select with it gives
        /// a list whose index i matches index i of the source list.
        /// </summary>
        public class PatchFactory
        {
            /// <summary>
            /// Starts with Messages.TransitionPrefix and appends each kind's label in order, with
            /// no separator. For kinds [A, B] the result is prefix + label(A) + label(B). A null or
            /// empty list gives only the prefix.
            /// </summary>
            private static string TransitionToString(List<BlockKind> trans)
            {
                string sTransitions = Messages.TransitionPrefix;
                if (trans != null)
                {
                    foreach (var transition in trans)
                    {
                        sTransitions += KindExtensions.ToLabel(transition);
                    }
                }
                return sTransitions;
            }
            /// <summary>
            /// Takes the comment from Name and the transitions from Categories, with no custom key.
            /// </summary>
            public static EcEniSlavePatch.IPatch CreateFromSlaveCommand(SyncMgrConfig data)
            {
                var retval = new SlaveInitPatch();
                retval.Transition = TransitionToString(data.Categories);
                retval.Comment = data.Name;
                retval.CustomData = null;
                retval.ObjectData = data;
                return retval;
            }
            public static EcEniSlavePatch.IPatch CreateFromAoeWrapper(AoeCommandWrapper data)
            {
                var retval = new SlaveInitPatch();
                retval.Transition = TransitionToString(data.Command.Transition);
                retval.Comment = data.Command.Comment;
                retval.CustomData = null;
                retval.ObjectData = data;
                return retval;
            }
            /// <summary>
            /// CustomData is built from Index and Subindex with Messages.CoeIndexFormat, so a
            /// finder can tell apart commands whose comment and transitions are the same.
            /// </summary>
            public static EcEniSlavePatch.IPatch CreateFromCoeWrapper(CoeCommandWrapper data)
            {
                var retval = new SlaveInitPatch();
                retval.Transition = TransitionToString(data.Command.Transition);
                retval.Comment = data.Command.Comment;
                retval.CustomData = string.Format(Messages.CoeIndexFormat, data.Command.Index, data.Command.Subindex);
                retval.ObjectData = data;
                return retval;
            }
            public static EcEniSlavePatch.IPatch CreateFromEoeWrapper(EoeCommandWrapper data)
            {
                var retval = new SlaveInitPatch();
                retval.Transition = TransitionToString(data.Data.Transition);
                retval.Comment = data.Data.Comment;
                retval.CustomData = null;
                retval.ObjectData = data;
                return retval;
            }
            /// <summary>
            /// CustomData is built from DriveNo and Idn with Messages.SoeIdnFormat, and ObjectData
            /// holds the whole Record.
            /// </summary>
            public static EcEniSlavePatch.IPatch CreateFromSoeWrapper(Record data)
            {
                var retval = new SlaveInitPatch();
                retval.Transition = TransitionToString(data.Data.Transition);
                retval.Comment = data.Data.Comment;
                retval.CustomData = string.Format(Messages.SoeIdnFormat, data.Data.DriveNo, data.Data.Idn);
                retval.ObjectData = data;
                return retval;
            }
        }
        /// <summary>
        /// The passes run one after another, and each one scans the full patch list. Within a pass,
        /// patches take effect in list order, so a later patch's finder sees items added or removed
        /// by earlier ones. If CoeDictionary is null, only Entries is patched. Calling this again
        /// applies every add a second time.
        /// </summary>
        public void ApplyPatches()
        {
            AddSlaveInitCmd();
            if (m_Data.CoeDictionary != null)
            {
                if (m_Data.CoeDictionary.Process != null && m_Data.CoeDictionary.Process.Commands != null) AddAoeSlaveInitCmd();
                if (m_Data.CoeDictionary.Mailbox != null && m_Data.CoeDictionary.Mailbox.Commands != null) AddCoeSlaveInitCmd();
                if (m_Data.CoeDictionary.Status != null && m_Data.CoeDictionary.Status.Commands != null) AddEoeSlaveInitCmd();
                if (m_Data.CoeDictionary.MailboxOut != null && m_Data.CoeDictionary.MailboxOut.Commands != null) AddSoeSlaveInitCmd();
            }
        }
        /// <summary>
        /// Casts each ETransition to BlockKind by its numeric value, so both enums must use the
        /// same numbers for the same transition. A null input gives an empty list, not null.
        /// </summary>
        private List<BlockKind> ConvertTransitions(List<EcEniSlaveInitCmd.ETransition> trans)
        {
            var result = new List<BlockKind>();
            if (trans != null)
            {
                foreach (var transition in trans)
                {
                    result.Add((BlockKind)transition);
                }
            }
            return result;
        }
        /// <summary>
        /// Handles both add and remove patches for m_Data.Entries and ignores every other patch
        /// type.
        /// </summary>
        private void AddSlaveInitCmd()
        {
            foreach (var entry in m_Data.Slave.Module.Patches)
            {
                var patch = entry.Patch;
                // A patch without its own finder uses EcEniSlavePatch.DefaultFinder.
                var finder = entry.Finder != null ? entry.Finder : new EcEniSlavePatch.Finder(EcEniSlavePatch.DefaultFinder);

                switch (patch)
                {
                    case EcEniSlavePatch.AddSlaveInitCmd data:
                        {
                            // Copies the patch fields into a new SyncMgrConfig. RequiresType and
                            // Cmd are cast by their numeric value to LoadMode and SlaveCommand.
                            var add = new SyncMgrConfig();
                            add.Name = data.Comment;
                            add.Categories = ConvertTransitions(data.Transition);
                            add.Mode = (LoadMode)data.RequiresType;
                            add.Command = (SyncMgrConfig.SlaveCommand)data.Cmd;
                            add.Adp = data.Adp;
                            add.Ado = data.Ado;
                            add.Data = data.Data;
                            add.Retries = data.Retries;
                            add.Count = data.Cnt;
                            add.BeforeSlave = data.BeforeSlave;
                            add.Address = data.Addr;
                            add.DataLength = data.DataLength;
                            add.Timeout = data.Timeout;
                            // Validation stays unset when the patch has no Validate block.
                            if (data.Validate != null)
                            {
                                var validation = new ValidationRecord();
                                validation.Data = data.Validate.Data;
                                validation.Signature = data.Validate.DataMask;
                                validation.IsEnabled = data.Validate.Timeout;
                                add.Validation = validation;
                            }

                            // The views are rebuilt for each patch so that they reflect earlier
                            // changes to Entries.
                            var patchList = m_Data.Entries.Select(PatchFactory.CreateFromSlaveCommand).ToList();
                            // The finder gets the current views and the patch and returns the
                            // anchor view or null. It must return an instance from the list it was
                            // given, because IndexOf matches by reference.
                            var idx = finder(patchList, data);
                            if (idx != null)
                            {
                                // Inserting at pos + 1 puts the new command right after the
                                // anchor. For example, an anchor at index 2 puts the new command
                                // at index 3 and moves the old index 3 to 4.
                                var pos = patchList.IndexOf(idx);
                                m_Data.Entries.Insert(pos + 1, add);
                            }
                            else
                            {
                                // When no anchor is found, the command goes at the front of
                                // Entries.
                                m_Data.Entries.Insert(0, add);
                            }
                        }
                        break;
                    case EcEniSlavePatch.RemoveSlaveInitCmd data:
                        {
                            // Uses the same view building and finder call as the add case. The
                            // view's index is the index of the item to delete.
                            var patchList = m_Data.Entries.Select(PatchFactory.CreateFromSlaveCommand).ToList();
                            var idx = finder(patchList, data);
                            // A null result means no matching command, so Entries stays unchanged.
                            if (idx != null)
                            {
                                var pos = patchList.IndexOf(idx);
                                m_Data.Entries.RemoveAt(pos);
                            }
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Same add/remove pattern as AddSlaveInitCmd, but for CoeDictionary.Process.Commands.
        /// ApplyPatches calls this only when that list is non-null.
        /// </summary>
        private void AddAoeSlaveInitCmd()
        {
            foreach (var entry in m_Data.Slave.Module.Patches)
            {
                var patch = entry.Patch;
                var finder = entry.Finder != null ? entry.Finder : new EcEniSlavePatch.Finder(EcEniSlavePatch.DefaultFinder);

                switch (patch)
                {
                    case EcEniSlavePatch.AddAoeSlaveInitCmd data:
                        {
                            var cmd = new AoeCommand();
                            cmd.Fixed = data.Fixed;
                            cmd.Transition = ConvertTransitions(data.Transition);
                            cmd.Data = data.Data;
                            cmd.Comment = data.Comment;

                            // Each new wrapper takes the module's Opcode, so every command added
                            // by one pass shares that value.
                            var add = new AoeCommandWrapper(cmd);
                            add.Opcode = m_Data.Slave.Module.Opcode;

                            // The list is projected with CreateFromAoeWrapper, so the finder sees
                            // the command's transition and comment, and CustomData is null.
                            var patchList = m_Data.CoeDictionary.Process.Commands.Select(PatchFactory.CreateFromAoeWrapper).ToList();
                            var idx = finder(patchList, data);
                            if (idx != null)
                            {
                                var pos = patchList.IndexOf(idx);
                                m_Data.CoeDictionary.Process.Commands.Insert(pos + 1, add);
                            }
                            else
                            {
                                m_Data.CoeDictionary.Process.Commands.Insert(0, add);
                            }
                        }
                        break;
                    // Deletes the command whose view the finder returns and does nothing on null.
                    case EcEniSlavePatch.RemoveAoeInitCmd data:
                        {
                            var patchList = m_Data.CoeDictionary.Process.Commands.Select(PatchFactory.CreateFromAoeWrapper).ToList();
                            var idx = finder(patchList, data);
                            if (idx != null)
                            {
                                var pos = patchList.IndexOf(idx);
                                m_Data.CoeDictionary.Process.Commands.RemoveAt(pos);
                            }
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Same add/remove pattern for CoeDictionary.Mailbox.Commands. ApplyPatches calls this only
        /// when that list is non-null.
        /// </summary>
        private void AddCoeSlaveInitCmd()
        {
            foreach (var entry in m_Data.Slave.Module.Patches)
            {
                var patch = entry.Patch;
                var finder = entry.Finder != null ? entry.Finder : new EcEniSlavePatch.Finder(EcEniSlavePatch.DefaultFinder);

                switch (patch)
                {
                    case EcEniSlavePatch.AddCoeSlaveInitCmd data:
                        {
                            var cmd = new CoeCommand();
                            cmd.Fixed = data.Fixed;
                            cmd.CompleteAccess = data.CompleteAccess;
                            cmd.Ccs = data.Ccs;
                            cmd.Transition = ConvertTransitions(data.Transition);
                            cmd.Index = data.Index;
                            cmd.Subindex = data.SubIndex;
                            cmd.Data = data.Data;
                            cmd.Comment = data.Comment;

                            var add = new CoeCommandWrapper(cmd);
                            add.Opcode = m_Data.Slave.Module.Opcode;

                            // CreateFromCoeWrapper fills CustomData from Index and Subindex, so
                            // the finder can match on them as well as on transition and comment.
                            var patchList = m_Data.CoeDictionary.Mailbox.Commands.Select(PatchFactory.CreateFromCoeWrapper).ToList();
                            var idx = finder(patchList, data);
                            if (idx != null)
                            {
                                var pos = patchList.IndexOf(idx);
                                m_Data.CoeDictionary.Mailbox.Commands.Insert(pos + 1, add);
                            }
                            else
                            {
                                m_Data.CoeDictionary.Mailbox.Commands.Insert(0, add);
                            }
                        }
                        break;
                    // Deletes the command whose view the finder returns and does nothing on null.
                    case EcEniSlavePatch.RemoveCoeInitCmd data:
                        {
                            var patchList = m_Data.CoeDictionary.Mailbox.Commands.Select(PatchFactory.CreateFromCoeWrapper).ToList();
                            var idx = finder(patchList, data);
                            if (idx != null)
                            {
                                var pos = patchList.IndexOf(idx);
                                m_Data.CoeDictionary.Mailbox.Commands.RemoveAt(pos);
                            }
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Same add/remove pattern for CoeDictionary.Status.Commands. ApplyPatches calls this only
        /// when that list is non-null.
        /// </summary>
        private void AddEoeSlaveInitCmd()
        {
            foreach (var entry in m_Data.Slave.Module.Patches)
            {
                var patch = entry.Patch;
                var finder = entry.Finder != null ? entry.Finder : new EcEniSlavePatch.Finder(EcEniSlavePatch.DefaultFinder);

                switch (patch)
                {
                    case EcEniSlavePatch.AddEoeSlaveInitCmd data:
                        {
                            var cmd = new EoeCommand();
                            cmd.Fixed = data.Fixed;
                            cmd.Transition = ConvertTransitions(data.Transition);
                            // EoeFrameType is cast to PageFlags by its numeric value.
                            cmd.FrameType = (PageFlags)data.EoeFrameType;
                            cmd.Data = data.Data;
                            cmd.Comment = data.Comment;

                            var add = new EoeCommandWrapper(cmd);
                            add.Opcode = m_Data.Slave.Module.Opcode;

                            var patchList = m_Data.CoeDictionary.Status.Commands.Select(PatchFactory.CreateFromEoeWrapper).ToList();
                            var idx = finder(patchList, data);
                            if (idx != null)
                            {
                                var pos = patchList.IndexOf(idx);
                                m_Data.CoeDictionary.Status.Commands.Insert(pos + 1, add);
                            }
                            else
                            {
                                m_Data.CoeDictionary.Status.Commands.Insert(0, add);
                            }
                        }
                        break;
                    // Deletes the command whose view the finder returns and does nothing on null.
                    case EcEniSlavePatch.RemoveEoeInitCmd data:
                        {
                            var patchList = m_Data.CoeDictionary.Status.Commands.Select(PatchFactory.CreateFromEoeWrapper).ToList();
                            var idx = finder(patchList, data);
                            if (idx != null)
                            {
                                var pos = patchList.IndexOf(idx);
                                m_Data.CoeDictionary.Status.Commands.RemoveAt(pos);
                            }
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Same add/remove pattern for CoeDictionary.MailboxOut.Commands, whose items are Record
        /// objects. ApplyPatches calls this only when that list is non-null.
        /// </summary>
        private void AddSoeSlaveInitCmd()
        {
            foreach (var entry in m_Data.Slave.Module.Patches)
            {
                var patch = entry.Patch;
                var finder = entry.Finder != null ? entry.Finder : new EcEniSlavePatch.Finder(EcEniSlavePatch.DefaultFinder);

                switch (patch)
                {
                    case EcEniSlavePatch.AddSoeSlaveInitCmd data:
                        {
                            var cmd = new InitCmdRecord();
                            // DriveNo is taken from the patch's Chn, and the finder view later
                            // shows it together with Idn in CustomData.
                            cmd.DriveNo = data.Chn;
                            cmd.Disabled = data.Disabled;
                            cmd.Transition = ConvertTransitions(data.Transition);
                            cmd.Idn = data.Idn;
                            cmd.Data = data.Data;
                            cmd.Comment = data.Comment;

                            var add = new Record(cmd);
                            add.Opcode = m_Data.Slave.Module.Opcode;
                            // The Record keeps its own Enabled, Kind, Category and Level, taken
                            // from the patch's Fixed, OpCode, Elements and Attribute. Kind and
                            // Category are cast by their numeric value.
                            add.Enabled = data.Fixed;
                            add.Kind = (SoeOpCode)data.OpCode;
                            add.Category = (SoeElements)data.Elements;
                            add.Level = data.Attribute;

                            // The views are built with CreateFromSoeWrapper, so ObjectData is the
                            // Record and CustomData shows DriveNo and Idn.
                            var patchList = m_Data.CoeDictionary.MailboxOut.Commands.Select(PatchFactory.CreateFromSoeWrapper).ToList();
                            var idx = finder(patchList, data);
                            if (idx != null)
                            {
                                var pos = patchList.IndexOf(idx);
                                m_Data.CoeDictionary.MailboxOut.Commands.Insert(pos + 1, add);
                            }
                            else
                            {
                                m_Data.CoeDictionary.MailboxOut.Commands.Insert(0, add);
                            }
                        }
                        break;
                    // Deletes the Record whose view the finder returns and does nothing on null.
                    case EcEniSlavePatch.RemoveSoeInitCmd data:
                        {
                            var patchList = m_Data.CoeDictionary.MailboxOut.Commands.Select(PatchFactory.CreateFromSoeWrapper).ToList();
                            var idx = finder(patchList, data);
                            if (idx != null)
                            {
                                var pos = patchList.IndexOf(idx);
                                m_Data.CoeDictionary.MailboxOut.Commands.RemoveAt(pos);
                            }
                        }
                        break;
                }
            }
        }
    }
}
