/*
 * Item view models for init command list entries. The CoE and SoE classes each wrap one command
 * and work the same way: New builds a command (optionally copying another), the private EditItem
 * fills an edit dialog view model from it, shows the dialog through the resolved IDialogService
 * and copies the confirmed fields back, and the slave's CoeData or SoeData then adds, edits,
 * removes or moves the command. Write takes the other route: it pushes ValueToWrite through the
 * InitCmdToWrite view model, converts that view model's string form to bytes and commits it with
 * EditInitCmd. The EoE and AoE items only turn moving off.
 */
using System.Windows;
using SeldaLor;
using EcViewModel.DialogsVM;
using EcViewModel.DialogService;
using EcEniEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections;

namespace EcViewModel.ItemVM
{
    public class InitCmdsViewModelCoeItem : InitCmdsViewModelItem
    {
        /// <summary>
        /// Backing field for ValueToWrite. The setter compares with object ==, which is reference
        /// equality, so an equal boxed value is still assigned.
        /// </summary>
        private object _valueToWrite;

        public ReadOnlyCollection<EcSlaveCfgCoe.InitCmd> InfoCommands { get; set; }
        /// <summary>
        /// Dialog view model used as a value converter by Write and as the source for DataAsString
        /// and EnumValues. When it is null, Write does nothing, EnumValues is null and DataAsString
        /// falls back to Data.
        /// </summary>
        public InitCmdEditDialogViewModel InitCmdToWrite { get; set; }

        /// <summary>
        /// The dialog view model's text wins whenever it is non-null, even if it is empty. The SoE
        /// item also skips an empty string.
        /// </summary>
        public override string DataAsString
        {
            get
            {
                if (InitCmdToWrite != null && InitCmdToWrite.DataAsString != null)
                {
                    return InitCmdToWrite.DataAsString;
                }
                else
                {
                    return Data;
                }
            }
        }
        public override IEnumerable EnumValues 
        {
            get 
            {
                if (InitCmdToWrite == null)
                {
                    return null;
                }
                return InitCmdToWrite.InitCmdEnumValues;
            }
        }
        /// <summary>
        /// Needs CanEdit, a dialog view model and a CoE command. A command without write access is
        /// still editable if it already carries data. For example, IsWriteAccess false with Data
        /// null gives false, and with Data set gives true.
        /// </summary>
        public override bool CanChangeValueToWrite
        {
            get
            {
                if (this.CanEdit && InitCmdToWrite != null)
                {
                    EcSlaveCfgCoe.InitCmd initCmd = this.InitCmdObject as EcSlaveCfgCoe.InitCmd;
                    if (initCmd != null)
                    {
                        if (!InitCmdToWrite.IsWriteAccess && initCmd.Data == null)
                        {
                            return false;
                        }
                        return true;
                    }
                }
                return false;
            }
        }
        public override object ValueToWrite
        {
            get { return _valueToWrite; }
            set
            {
                if (_valueToWrite == value)
                {
                    return;
                }
                _valueToWrite = value;
            }
        }

        /// <summary>
        /// With no CoE source, a blank command is edited in new mode. With a source, the Transition
        /// list is rebuilt element by element, so later edits to the new command's list do not
        /// change the source's list.
        /// </summary>
        public void New(object itemToCopy)
        {
            EcSlaveCfgCoe.InitCmd coeInitCmd = new EcSlaveCfgCoe.InitCmd();

            EcSlaveCfgCoe.InitCmd coeItemToCopy = itemToCopy as EcSlaveCfgCoe.InitCmd;
            if (coeItemToCopy != null)
            {
                coeInitCmd.Index = coeItemToCopy.Index;
                coeInitCmd.SubIndex = coeItemToCopy.SubIndex;
                coeInitCmd.Data = coeItemToCopy.Data;
                coeInitCmd.Comment = coeItemToCopy.Comment;
                coeInitCmd.CompleteAccess = coeItemToCopy.CompleteAccess;
                coeInitCmd.Transition = new List<EcSlaveCfgInitCmd.ETransition>();
                foreach (EcSlaveCfgInitCmd.ETransition transitionType in coeItemToCopy.Transition)
                {
                    coeInitCmd.Transition.Add(transitionType);
                }
            }

            // The && short-circuits. AddInitCmd runs only after the dialog is confirmed, and
            // Parent.Update runs only when the add reports success.
            if (EditItem(coeInitCmd, (itemToCopy != null)) &&
                Parent.Slave.CoeData.AddInitCmd(coeInitCmd))
            {
                Parent.Update();
            }
        }
        /// <summary>
        /// Edits the command in place. LastAction is set to EUpdatedItem before EditInitCmd
        /// commits. The result is EditInitCmd's return, or false for a non-CoE object or a
        /// cancelled dialog.
        /// </summary>
        protected override bool EditItem(object initCmdObject)
        {
            EcSlaveCfgCoe.InitCmd coeObject = initCmdObject as EcSlaveCfgCoe.InitCmd;
            if (coeObject != null && EditItem(coeObject, true))
            {
                Parent.ListSelectionHelper.LastAction = ListSelectionHelper.ELastAction.EUpdatedItem;
                return Parent.Slave.CoeData.EditInitCmd(coeObject);
            }
            return false;
        }
        /// <summary>
        /// Every write to coeObject comes after the DialogResult check, so a cancelled dialog
        /// leaves the command unchanged. A Ccs of 2 also turns on Validate when the command already
        /// has data.
        /// </summary>
        private bool EditItem(EcSlaveCfgCoe.InitCmd coeObject, bool editMode)
        {
            InitCmdEditDialogViewModel vm = new InitCmdEditDialogViewModel(Parent, coeObject.Ccs == 2, Parent.OdCache)
            {
                Index = coeObject.Index,
                SubIndex = coeObject.SubIndex,
                Comment = coeObject.Comment,
                CompleteAccess = coeObject.CompleteAccess,
                InitCmdValueAsString = EcTypeConverter.ConvertByteArrayToString(coeObject.Data),
                TransitionItoP = coeObject.Transition.Any(transitionType => transitionType == EcSlaveCfgInitCmd.ETransition.InitToPreOp),
                TransitionPtoS = coeObject.Transition.Any(transitionType => transitionType == EcSlaveCfgInitCmd.ETransition.PreOpToSafeOp),
                TransitionStoO = coeObject.Transition.Any(transitionType => transitionType == EcSlaveCfgInitCmd.ETransition.SafeOpToOp),
                TransitionStoP = coeObject.Transition.Any(transitionType => transitionType == EcSlaveCfgInitCmd.ETransition.SafeOpToPreOp),
                TransitionOtoS = coeObject.Transition.Any(transitionType => transitionType == EcSlaveCfgInitCmd.ETransition.OpToSafeOp),
                Validate = (coeObject.Ccs == 2 && coeObject.Data != null),
                EditMode = editMode
            };

            // Ccs 2 selects AccessMode[0] and any other Ccs selects AccessMode[1]. The mapping
            // back at the end sets AccessMode[0] to 2 and anything else to 1. So 2 round-trips to
            // 2, 1 stays 1, and any other value becomes 1 after OK.
            vm.SelectedAccessMode = (coeObject.Ccs == 2) ? vm.AccessMode[0] : vm.AccessMode[1];

            if (!editMode) //If new item, transiton P->S is pre-selected
            {
                vm.TransitionPtoS = true;
            }
            // Index 0 counts as unset, so only existing commands with a real Index get an entry
            // pre-selected in the dialog.
            if (editMode && coeObject.Index > 0)
            {
                vm.PreSelectItem(coeObject.Index, coeObject.SubIndex);
            }

            // DialogResult is read as soon as ShowDialog returns, so the dialog's result must be
            // set by then.
            ServiceLocator.Resolve<IDialogService>().ShowDialog(Parent.MainVm, vm);
            if (vm.DialogResult != DialogResultType.OK)
            {
                return false;
            }

            // With the value field disabled, Data becomes null. CanChangeValueToWrite later tests
            // that null together with write access.
            coeObject.Data = (vm.IsValueEnabled) ? EcTypeConverter.ConvertStringToByteArray(vm.InitCmdValueAsString) : null; 
            coeObject.Index = vm.Index;
            coeObject.SubIndex = vm.SubIndex;
            coeObject.Comment = vm.Comment;
            coeObject.CompleteAccess = vm.CompleteAccess;
            // Transitions are rebuilt from the five flags in a fixed order (I->P, P->S, S->O,
            // S->P, O->S), not in the stored order, and a transition listed twice collapses to one
            // entry.
            coeObject.Transition.Clear();
            if (vm.TransitionItoP)
            {
                coeObject.Transition.Add(EcSlaveCfgInitCmd.ETransition.InitToPreOp);
            }
            if (vm.TransitionPtoS)
            {
                coeObject.Transition.Add(EcSlaveCfgInitCmd.ETransition.PreOpToSafeOp);
            }
            if (vm.TransitionStoO)
            {
                coeObject.Transition.Add(EcSlaveCfgInitCmd.ETransition.SafeOpToOp);
            }
            if (vm.TransitionStoP)
            {
                coeObject.Transition.Add(EcSlaveCfgInitCmd.ETransition.SafeOpToPreOp);
            }
            if (vm.TransitionOtoS)
            {
                coeObject.Transition.Add(EcSlaveCfgInitCmd.ETransition.OpToSafeOp);
            }
            coeObject.Ccs = (uint)((vm.SelectedAccessMode == vm.AccessMode[0]) ? 2 : 1);


            // Only a new command (Id 0) that shares Index and SubIndex with another command in the
            // list gets a fresh Id (one above the highest Id in the list), so duplicate addresses stay
            // distinguishable. A lone address keeps Id 0.
            if (coeObject.Id == 0 && 
                Parent.Slave.CoeData.InitCmds.Any(c => c != coeObject && c.Index == coeObject.Index && c.SubIndex == coeObject.SubIndex))
            {
                coeObject.Id = EcListHelper.GetMaxItemId(Parent.Slave.CoeData.InitCmds) + 1;
            }
            return true;
        }
        /// <summary>
        /// Returns RemoveInitCmd's result, or false for a non-CoE object.
        /// </summary>
        protected override bool DeleteItem(object initCmdObject)
        {
            EcSlaveCfgCoe.InitCmd coeObject = initCmdObject as EcSlaveCfgCoe.InitCmd;
            if (coeObject != null)
            {
                return Parent.Slave.CoeData.RemoveInitCmd(coeObject);
            }
            return false;
        }
        /// <summary>
        /// Returns true whenever the cast succeeds, whatever MoveInitCmd did. CanMoveItem is where
        /// the move is actually checked.
        /// </summary>
        protected override bool MoveItem(object initCmdObject, int step)
        {
            EcSlaveCfgCoe.InitCmd coeObject = initCmdObject as EcSlaveCfgCoe.InitCmd;
            if (coeObject == null)
            {
                return false;
            }
            Parent.Slave.CoeData.MoveInitCmd(coeObject, step);
            return true;
        }
        /// <summary>
        /// This is the only CoE method here that checks Parent.Slave for null before using CoeData.
        /// </summary>
        protected override bool CanMoveItem(object initCmdObject, int step)
        {
            EcSlaveCfgCoe.InitCmd coeObject = initCmdObject as EcSlaveCfgCoe.InitCmd;
            return (coeObject != null && 
                    Parent.Slave != null && 
                    Parent.Slave.CoeData.CanMoveInitCmd(coeObject, step));
        }
        protected override void UpdateItem()
        {
            Parent.Slave.CoeData.UpdateInitCmds();
        }

        /// <summary>
        /// The typed ValueToWrite goes into InitCmdValue, and the dialog view model's string form
        /// is what gets converted to bytes. ValueToWrite is then reread from InitCmdValue, so it
        /// holds the view model's value. Unlike the SoE Write, no property change is raised.
        /// </summary>
        protected override void Write()
        {
            if (InitCmdToWrite == null)
            {
                return;
            }

            InitCmdToWrite.InitCmdValue = ValueToWrite;
            EcSlaveCfgCoe.InitCmd coeObject = InitCmdObject as EcSlaveCfgCoe.InitCmd;
            if (coeObject != null)
            {
                coeObject.Data = EcTypeConverter.ConvertStringToByteArray(InitCmdToWrite.InitCmdValueAsString);
                Parent.ListSelectionHelper.LastAction = ListSelectionHelper.ELastAction.EUpdatedItem;
                Parent.Slave.CoeData.EditInitCmd(coeObject);

                ValueToWrite = InitCmdToWrite.InitCmdValue;               
            }
        }
        
    }

    /// <summary>
    /// Works like the CoE item but addresses commands by Idn and Chn instead of Index and SubIndex.
    /// It has no access mode or Id handling and edits only three transitions.
    /// </summary>
    public class InitCmdsViewModelSoeItem : InitCmdsViewModelItem
    {
        private object _valueToWrite;

        public SoEInitCmdEditDialogViewModel InitCmdToWrite { get; set; }
        public ReadOnlyCollection<EcSlaveCfgSoe.InitCmd> InfoCommands { get; set; }

        public override string DataAsString
        {
            get
            {
                // Treats both null and empty dialog text as absent and falls back to Data.
                if (InitCmdToWrite != null && InitCmdToWrite.DataAsString != null && InitCmdToWrite.DataAsString != "")
                {
                    return InitCmdToWrite.DataAsString;
                }
                else
                {
                    return Data;
                }
            }
        }
        public override IEnumerable EnumValues
        {
            get
            {
                if (InitCmdToWrite == null)
                {
                    return null;
                }
                return InitCmdToWrite.InitCmdEnumValues;
            }
        }
        /// <summary>
        /// Unlike the CoE item, there is no write-access or existing-data check.
        /// </summary>
        public override bool CanChangeValueToWrite
        {
            get
            {
                if (this.CanEdit && InitCmdToWrite != null && InitCmdObject as EcSlaveCfgSoe.InitCmd != null)
                {
                    return true;
                }
                return false;
            }
        }
        public override object ValueToWrite
        {
            get { return _valueToWrite; }
            set
            {
                if (_valueToWrite == value)
                {
                    return;
                }
                _valueToWrite = value;
            }
        }
        /// <summary>
        /// True only when the dialog's OD value has more than one sub entry. For example, 1 sub
        /// entry gives false and 2 give true.
        /// </summary>
        public bool IsSoeList()
        {
            if (InitCmdToWrite.InitCmdSoeOdValue != null &&
                InitCmdToWrite.InitCmdSoeOdValue.SubEntries != null &&
                InitCmdToWrite.InitCmdSoeOdValue.SubEntries.Count > 1)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// The source's Transition list is copied through the List constructor, and a null list
        /// stays null.
        /// </summary>
        public void New(object itemToCopy)
        {
            EcSlaveCfgSoe.InitCmd soeInitCmd = new EcSlaveCfgSoe.InitCmd();
            EcSlaveCfgSoe.InitCmd soeItemToCopy = itemToCopy as EcSlaveCfgSoe.InitCmd;
            if (soeItemToCopy != null)
            {
                soeInitCmd.Idn = soeItemToCopy.Idn;
                soeInitCmd.Chn = soeItemToCopy.Chn;
                soeInitCmd.Data = soeItemToCopy.Data;
                soeInitCmd.Comment = soeItemToCopy.Comment;
                soeInitCmd.Transition = (soeItemToCopy.Transition != null) ? new List<EcSlaveCfgInitCmd.ETransition>(soeItemToCopy.Transition) : null;
            }

            // editMode follows whether a source object was given, and the command is added only
            // after a confirmed dialog.
            if (EditItem(soeInitCmd, (itemToCopy != null)) &&
                Parent.Slave.SoeData.AddInitCmd(soeInitCmd))
            {
                Parent.Update();
            }
        }
        protected override bool EditItem(object initCmdObject)
        {
            EcSlaveCfgSoe.InitCmd soeObject = initCmdObject as EcSlaveCfgSoe.InitCmd;
            if (soeObject != null && EditItem(soeObject, true))
            {
                Parent.ListSelectionHelper.LastAction = ListSelectionHelper.ELastAction.EUpdatedItem;

                return Parent.Slave.SoeData.EditInitCmd(soeObject);
            }
            return false;
        }
        /// <summary>
        /// The dialog only offers I-&gt;P, P-&gt;S and S-&gt;O. On OK, the Clear below removes any
        /// other transition the command held, such as S-&gt;P or O-&gt;S.
        /// </summary>
        private bool EditItem(EcSlaveCfgSoe.InitCmd soeObject, bool editMode)
        {
            SoEInitCmdEditDialogViewModel vm = new SoEInitCmdEditDialogViewModel(this.Parent, soeObject)
            {
                Idn = soeObject.Idn,
                Chn = soeObject.Chn,
                Comment = soeObject.Comment,
                InitCmdValueAsString = EcTypeConverter.ConvertByteArrayToString(soeObject.Data),
                TransitionItoP = soeObject.Transition.Any(transitionType => transitionType == EcSlaveCfgInitCmd.ETransition.InitToPreOp),
                TransitionPtoS = soeObject.Transition.Any(transitionType => transitionType == EcSlaveCfgInitCmd.ETransition.PreOpToSafeOp),
                TransitionStoO = soeObject.Transition.Any(transitionType => transitionType == EcSlaveCfgInitCmd.ETransition.SafeOpToOp),
                EditMode = editMode
            };

            if (!editMode) //If new item, transiton P->S is pre-selected
            {
                vm.TransitionPtoS = true;
            }
            // Idn 0 counts as unset, so only existing commands with a nonzero Idn get
            // pre-selected.
            if (editMode && soeObject.Idn > 0)
            {
                vm.PreSelectItem(soeObject.Idn);
            }
            ServiceLocator.Resolve<IDialogService>().ShowDialog(Parent.MainVm, vm);
            if (vm.DialogResult != DialogResultType.OK)
            {
                return false;
            }

            // Data is always converted from the dialog text, with no value-enabled check as in the
            // CoE item.
            soeObject.Data = EcTypeConverter.ConvertStringToByteArray(vm.InitCmdValueAsString); ;
            soeObject.Idn = vm.Idn;
            soeObject.Chn = vm.Chn;
            soeObject.Comment = vm.Comment;
            soeObject.Transition.Clear();
            if (vm.TransitionItoP)
            {
                soeObject.Transition.Add(EcSlaveCfgInitCmd.ETransition.InitToPreOp);
            }
            if (vm.TransitionPtoS)
            {
                soeObject.Transition.Add(EcSlaveCfgInitCmd.ETransition.PreOpToSafeOp);
            }
            if (vm.TransitionStoO)
            {
                soeObject.Transition.Add(EcSlaveCfgInitCmd.ETransition.SafeOpToOp);
            }
            return true;
        }
        protected override bool DeleteItem(object initCmdObject)
        {
            EcSlaveCfgSoe.InitCmd soeObject = initCmdObject as EcSlaveCfgSoe.InitCmd;
            if (soeObject != null)
            {
                return Parent.Slave.SoeData.RemoveInitCmd(soeObject);
            }
            return false;
        }
        protected override bool MoveItem(object initCmdObject, int step)
        {
            EcSlaveCfgSoe.InitCmd soeObject = initCmdObject as EcSlaveCfgSoe.InitCmd;
            if (soeObject == null)
            {
                return false;
            }
            Parent.Slave.SoeData.MoveInitCmd(soeObject, step);
            return true;
        }
        /// <summary>
        /// Like the CoE version, this guards Parent.Slave before asking SoeData whether the step is
        /// allowed.
        /// </summary>
        protected override bool CanMoveItem(object initCmdObject, int step)
        {
            EcSlaveCfgSoe.InitCmd soeObject = initCmdObject as EcSlaveCfgSoe.InitCmd;
            return (soeObject != null && 
                    Parent.Slave != null && 
                    Parent.Slave.SoeData.CanMoveInitCmd(soeObject, step));
        }
        protected override void UpdateItem()
        {
            Parent.Slave.SoeData.UpdateInitCmds();
        }
        /// <summary>
        /// Same flow as the CoE Write. It also raises ValueToWrite's change notification itself,
        /// because the setter raises none.
        /// </summary>
        protected override void Write()
        {
            if (InitCmdToWrite == null)
            {
                return;
            }
            InitCmdToWrite.InitCmdValue = ValueToWrite;
            EcSlaveCfgSoe.InitCmd soeObject = InitCmdObject as EcSlaveCfgSoe.InitCmd;
            if (soeObject != null)
            {
                soeObject.Data = EcTypeConverter.ConvertStringToByteArray(InitCmdToWrite.InitCmdValueAsString);
                Parent.ListSelectionHelper.LastAction = ListSelectionHelper.ELastAction.EUpdatedItem;
                Parent.Slave.SoeData.EditInitCmd(soeObject);

                ValueToWrite = InitCmdToWrite.InitCmdValue;
                OnPropertyChanged("ValueToWrite");
            }
        }

    }

    /// <summary>
    /// Only turns off moving. Editing, deleting and writing come from the base class.
    /// </summary>
    public class InitCmdsViewModelEoeItem : InitCmdsViewModelItem
    {
       public ReadOnlyCollection<EcSlaveCfgEoe.InitCmd> InfoCommands { get; set; }

        protected override bool CanMoveItem(object initCmdObject, int step)
        {
            return false;
        }
    }

    /// <summary>
    /// Only turns off moving, the same as the EoE item.
    /// </summary>
    public class InitCmdsViewModelAoeItem : InitCmdsViewModelItem
    {
        public ReadOnlyCollection<EcSlaveCfgAoe.InitCmd> InfoCommands { get; set; }

        protected override bool CanMoveItem(object initCmdObject, int step)
        {
            return false;
        }
    }
}
