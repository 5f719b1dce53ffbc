using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using App.Engine.Models;
using App.Outline;
using Slaves.Core;
using Topology;

namespace EcEniEngine
{
    /// <summary>
    /// Represents the EtherCAT AoE Protocol of a slave.
    /// </summary>
    public class EcEniSlaveAoe
    {
        #region Iternal & External classes

        /// <summary>
        /// Item list of init commands of a slave.
        /// </summary>
        public class ItemListInitCmd : EcListHelper.IItemList
        {
            #region Private fields

            private readonly ReadOnlyCollection<EcEniSlaveAoe.InitCmd> myList;

            #endregion Private fields

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="list">
            /// The init command list that this item list should manage.
            /// </param>
            public ItemListInitCmd(ReadOnlyCollection<EcEniSlaveAoe.InitCmd> list)
            {
                // A failed list assertion throws, so myList is never null after construction.
                if (EcResources.Logger.InternalError.AssertListArgument(list, "list")) {
                    throw (new ArgumentNullException("list"));
                }
                //
                // Store the list.
                myList = list;
            }

            #region IItemList

            /// \copydoc SeldaLor.EcListHelper.IItemList::Get(Int32)
            public EcListHelper.IItem Get(int idx)
            {
                // The index is passed straight through, so an index outside 0 to Size() - 1
                // throws.
                return (myList[idx]);
            }

            /// \copydoc SeldaLor.EcListHelper.IItemList::Size()
            public int Size()
            {
                return (myList.Count);
            }

            #endregion IItemList
        }

        //
        /// <summary>
        /// Represents the AoE Protocol settings of a slave.
        /// </summary>
        public class AoeSettings
        {
            /// <summary>
            /// Gets or sets the AoE Net-Id.
            /// </summary>
            public byte[] NetId { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether the
            /// AoE Net-Id is user defined.
            /// </summary>
            public bool UserdefinedNetId { get; set; }
        }

        //
        /// <summary>
        /// Represents a AoE init command.
        /// </summary>
        public class InitCmd : EcEniSlaveInitCmd
        {
            #region Public properties

            /// <summary>
            /// Gets or sets a value indicating if this init command is fixed,
            /// which means that user cannot delete or move it.
            /// </summary>
            public bool Fixed { get; set; }

            /// <summary>
            /// Gets or sets the info command data.
            /// </summary>
            public object InfoCommand { get; set; }

            #endregion Public properties

            #region EcListHelper.IItem overrides

            /// \copydoc SeldaLor.EcListHelper.IItem::ToListItem()
            public override string ToListItem()
            {
                // A comment, when present, names the command in the list; otherwise the base text
                // is shown.
                if (!string.IsNullOrEmpty(Comment)) {
                    return (Comment);
                } else {
                    return (base.ToListItem());
                }
            }

            /// \copydoc SeldaLor.EcListHelper.IItem::ToHashItem()
            public override int ToHashItem()
            {
                // The type, the base hash and the fixed flag are joined as text and then hashed,
                // so two commands that differ only in Fixed get different hash items.
                return ((this.GetType().GetHashCode().ToString() + base.ToHashItem() + this.Fixed.ToString()).GetHashCode());
            }

            #endregion EcListHelper.IItem overrides
        }

        #endregion Iternal & External classes

        #region Private fields

        private readonly EcEniSlave mySlave;

        #endregion Private fields

        #region Public properties

        /// <summary>
        /// Gets or sets the AoE settings of this AoE object.
        /// </summary>
        public AoeSettings Settings { get; private set; }

        /// <summary>
        /// Gets or sets the init commands of this AoE object.
        /// </summary>
        public ReadOnlyCollection<InitCmd> InitCmds { get; set; }

        #endregion Public properties

        #region Constructors and factory

        /// <summary>
        /// Constructor
        /// </summary>
        private EcEniSlaveAoe(EcEniSlave slave)
        {
            //
            // Store the slave.
            mySlave = slave;
            //
            // Create a default component.
            // These lists can / will persist also if the component is invalid in the backend.
            List<InitCmd> initCmds = new List<InitCmd>();
            // InitCmds is never null; it starts as an empty read-only list until Read replaces it.
            InitCmds = initCmds.AsReadOnly();
            Settings = new AoeSettings();
        }

        /// <summary>
        /// Creates a <see cref="EcEniSlaveAoe"/> object for the specified
        /// slave. If the slave supports AoE, the AoE feature is added
        /// to the slave. If no slave is given, <c>null</c> will be
        /// returned.
        /// </summary>
        /// <param name="slave">
        /// The slave for which a AoE object should be created.
        /// </param>
        /// <returns>
        /// A newly created <see cref="EcEniSlaveAoe"/> object.
        /// </returns>
        public static EcEniSlaveAoe Create(EcEniSlave slave)
        {
            // A null slave gives null instead of an object, so callers must check the result.
            if (EcResources.Logger.InternalError.AssertArgument(null != slave, "slave")) {
                return (null);
            }
            //
            // Test if the component can be created.
            EcEniSlaveAoe aoe = new EcEniSlaveAoe(slave);
            // When the description has no mailbox or no AoE entry, the object is still returned
            // but the slave does not get the AoE feature.
            if (null == slave.GetSlaveContext().EsiInfo.Header) {
                //
                // Interface not possible
                return (aoe);
            }
            if (null == slave.GetSlaveContext().EsiInfo.Header.GetAoe()) {
                //
                // Not supported
                return (aoe);
            }
            //
            // Add the feature to the slave.
            slave.Features.Add(EcEniSlave.EFeature.EAoe);
            //
            // Done
            return (aoe);
        }

        #endregion Constructors and factory

        #region Read and write functions

        /// <summary>
        /// Reads the component from the backend.
        /// </summary>
        public void Read()
        {
            // When the configuration has no init command list, InitCmds keeps its previous
            // contents instead of being emptied.
            if (null != mySlave.GetSlaveContext().Configuration.GetMailbox().GetAoe().GetInitCmds()) {
                List<InitCmd> initCmds = new List<InitCmd>();
                foreach (AoeCommandWrapper co in mySlave.GetSlaveContext().Configuration.GetMailbox().GetAoe().GetInitCmds()) {
                    // Wrappers without a command are skipped, so InitCmds can hold fewer entries
                    // than the backend list.
                    if (null != co.GetCommand()) {
                        AoeCommand initCmd = co.GetCommand();
                        // InfoCommand keeps the backend command so that edit, move and remove can
                        // find the same object again by reference.
                        InitCmd init = new InitCmd() {
                            Data = initCmd.GetData(),
                            Comment = initCmd.GetComment(),
                            Fixed = initCmd.IsFixed(),
                            InfoCommand = initCmd,
                        };
                        // Transitions are cast between BlockKind and ETransition, which relies on
                        // both enumerations using the same values.
                        foreach (BlockKind transition in initCmd.GetTransitions()) {
                            init.Transition.Add((EcEniSlaveInitCmd.ETransition)transition);
                        }
                        initCmds.Add(init);
                    }
                }
                InitCmds = initCmds.AsReadOnly();
            }
            Settings.NetId = mySlave.GetSlaveContext().Configuration.GetMailbox().GetAoe().GetNetId();
            Settings.UserdefinedNetId = mySlave.GetSlaveContext().Configuration.GetMailbox().GetAoe().IsUserDefinedNetId();
            if (!Settings.UserdefinedNetId) {
                // When the net ID is not user defined, the stored value from the configuration is
                // replaced by the device ID of the description, parsed from its hex string form.
                Settings.NetId = EcXmlUtility.ParseHexBinary(mySlave.GetSlaveContext().EsiInfo.SlaveDeviceId);
            }
        }

        /// <summary>
        /// Writes the AoE component back to the backend.
        /// </summary>
        public bool Write(AoeSettings aoe)
        {
            // A net ID is stored only when it is user defined; otherwise null is written so that
            // Read falls back to the device ID.
            mySlave.GetSlaveContext().Configuration.GetMailbox().GetAoe().SetNetId(aoe.UserdefinedNetId ? aoe.NetId : null);
            mySlave.GetSlaveContext().Configuration.GetMailbox().GetAoe().SetUserDefinedNetId(aoe.UserdefinedNetId);
            // Every change to the backend reports an identification change on the document so that
            // dependants can update.
            mySlave.GetEniDocument().IdentificationChanged();
            return true;
        }

        #endregion Read and write functions

        #region Init Commands

        /// <summary>
        /// Adds an init command at the end of the init command list.
        /// </summary>
        /// <param name="initCmd">
        /// The init command, which should be added.
        /// </param>
        /// <returns>
        /// <c>true</c>, if initCmd was added successfully, otherwise <c>false</c>.
        /// </returns>
        public bool AddInitCmd(InitCmd initCmd)
        {
            // Commands are added to the description's AoE list, while Read fills InitCmds from the
            // configuration's AoE list; InitCmds is not refreshed here, so the caller has to read
            // again to see the new command.
            List<AoeCommand> initCmds = mySlave.GetSlaveContext().EsiInfo.Header.GetAoe().GetInitCmds();
            if (null == initCmds) {
                return (false);
            }
            AoeCommand newInitCmd = new AoeCommand();
            newInitCmd.SetFixed(initCmd.Fixed);
            newInitCmd.SetData(initCmd.Data);
            newInitCmd.SetComment(initCmd.Comment);
            foreach (InitCmd.ETransition transition in initCmd.Transition) {
                newInitCmd.GetTransitions().Add((BlockKind)transition);
            }
            initCmds.Add(newInitCmd);
            mySlave.GetEniDocument().IdentificationChanged();
            return (true);
        }

        /// <summary>
        /// Edits an init command.
        /// </summary>
        /// <param name="initCmd">
        /// The new init command.
        /// </param>
        /// <returns>
        /// <c>true</c>, if initCmd was edited successfully, otherwise <c>false</c>.
        /// </returns>
        public bool EditInitCmd(InitCmd initCmd)
        {
            // Only commands that came from Read carry an AoeCommand in InfoCommand; a command
            // built by the caller without one is rejected.
            AoeCommand editInitCmd = initCmd.InfoCommand as AoeCommand;
            if (null == editInitCmd) {
                return (false);
            }
            editInitCmd.SetFixed(initCmd.Fixed);
            editInitCmd.SetComment(initCmd.Comment);
            editInitCmd.SetData(initCmd.Data);
            // The transitions are cleared before the new ones are added, so the edited command
            // ends up with exactly the transitions of initCmd and no leftovers.
            editInitCmd.GetTransitions().Clear();
            foreach (InitCmd.ETransition transition in initCmd.Transition) {
                editInitCmd.GetTransitions().Add((BlockKind)transition);
            }
            mySlave.GetEniDocument().IdentificationChanged();
            return (true);
        }

        /// <summary>
        /// Tests if an init command can be moved.
        /// </summary>
        /// <param name="initCmd">
        /// The init command that should be moved.
        /// </param>
        /// <param name="step">
        /// Move command one step up (step == -1) or one step
        /// down (step == 1).
        /// </param>
        /// <returns>
        /// <c>true</c>, if the init command can be moved
        /// step units, otherwise <c>false</c>.
        /// </returns>
        public bool CanMoveInitCmd(InitCmd initCmd, int step)
        {
            List<AoeCommand> initCmds = mySlave.GetSlaveContext().EsiInfo.Header.GetAoe().GetInitCmds();
            if (null == initCmds) {
                return (false);
            }
            if (null == initCmd.InfoCommand) {
                return (false);
            }
            AoeCommand moveInitCmd = initCmd.InfoCommand as AoeCommand;
            if (null == moveInitCmd) {
                return (false);
            }
            // IndexOf finds the command by reference unless AoeCommand overrides equality; -1
            // means it is no longer in the list.
            int idx = initCmds.IndexOf(moveInitCmd);
            if (-1 == idx) {
                return (false);
            }
            // A move is refused when the neighbour it would swap with is fixed, so a fixed command
            // never changes position through a swap; the moved command itself may be fixed.
            // Example: commands [A, B(fixed), C] with C at index 2 and step -1 give false, while
            // step 1 for A at index 0 also gives false.
            if (((idx + step) >= 0) && ((idx + step) < initCmds.Count) && !initCmds[idx + step].IsFixed()) {
                return (true);
            } else {
                return (false);
            }
        }

        /// <summary>
        /// Moves an init command step units up in the list.
        /// </summary>
        /// <param name="initCmd">
        /// The init command that should be moved.
        /// </param>
        /// <param name="step">
        /// Moves one step up if step == -1 otherwise one step down.
        /// </param>
        /// <returns>
        /// <c>true</c>, if the init command could be moved successfully.
        /// Otherwise <c>false</c>.
        /// </returns>
        public bool MoveInitCmd(InitCmd initCmd, int step)
        {
            List<AoeCommand> initCmds = mySlave.GetSlaveContext().EsiInfo.Header.GetAoe().GetInitCmds();
            if (null == initCmds) {
                return (false);
            }
            if (null == initCmd.InfoCommand) {
                return (false);
            }
            AoeCommand moveInitCmd = initCmd.InfoCommand as AoeCommand;
            if (null == moveInitCmd) {
                return (false);
            }
            int idx = initCmds.IndexOf(moveInitCmd);
            if (-1 == idx) {
                return (false);
            }
            // Unlike CanMoveInitCmd, this only checks the bounds and not the fixed flag of the
            // neighbour, so callers must ask CanMoveInitCmd first to keep fixed commands in place.
            if (((idx + step) < 0) || ((idx + step) >= initCmds.Count)) {
                return (false);
            }
            // Swapping the two entries keeps every other command at its index, so a step of -1 or
            // 1 moves the command by exactly one place.
            AoeCommand tmpInitCmd = initCmds[idx];
            initCmds[idx] = initCmds[idx + step];
            initCmds[idx + step] = tmpInitCmd;
            mySlave.GetEniDocument().IdentificationChanged();
            return (true);
        }

        /// <summary>
        /// Removes an init command.
        /// </summary>
        /// <param name="initCmd">
        /// The init command that should be removed.
        /// </param>
        /// <returns>
        /// <c>true</c>, if the init command could be removed successfully.
        /// Otherwise <c>false</c>.
        /// </returns>
        public bool RemoveInitCmd(InitCmd initCmd)
        {
            AoeCommand remInitCmd = initCmd.InfoCommand as AoeCommand;
            if (null == remInitCmd) {
                return (false);
            }
            // Removal is by reference, so it only succeeds for the very AoeCommand object that is
            // still in the description's list.
            if (mySlave.GetSlaveContext().EsiInfo.Header.GetAoe().GetInitCmds().Remove(remInitCmd)) {
                mySlave.GetEniDocument().IdentificationChanged();
                return (true);
            }
            return (false);
        }

        /// <summary>
        /// Checks that no init command with the same comment and
        /// the same fixed flag exists in the init command list.
        /// </summary>
        /// <param name="initCmd">
        /// The init command that should be tested.
        /// </param>
        /// <returns>
        /// <c>true</c>, if no matching init command exists,
        /// otherwise <c>false</c>.
        /// </returns>
        public bool IsGeneratedOnlyInitCmd(InitCmd initCmd)
        {
            List<AoeCommand> initCmds = mySlave.GetSlaveContext().EsiInfo.Header.GetAoe().GetInitCmds();
            if (null == initCmds) {
                return (false);
            }
            // Any match on both comment and fixed flag counts as a duplicate; comments are
            // compared with string equality, so two null comments also match.
            return (!initCmds.Any(
                il => ((il.GetComment() == (initCmd).Comment) &&
                    (il.IsFixed() == (initCmd).Fixed))));
        }

        #endregion Init Commands
    }
}
