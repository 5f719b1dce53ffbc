/*
 * Models one tab of the main window. A tab shows either a plugin user control, or a group of two
 * to four sub-workspaces chosen with four toggle commands. The constructor reverses the
 * sub-workspace list after making its first entry active, so the First…Fourth properties and
 * commands index the reversed order. Changing the active sub-workspace raises notifications for
 * all Is*Enabled properties, and the toggle commands also force a main-view refresh. Activation
 * goes to the active child only, while refresh and disposal go to every child.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModelBaseClass = EcViewModel.ViewModelBase;

namespace EcViewModel
{
    public class WorkspaceViewModel : ViewModelBaseClass
    {
        public MainDialogViewModel MainViewModel { get; private set; }

        /// <summary>
        /// Text forms of the WPF Visibility member names.
        /// </summary>
        public static readonly string VisHidden = "Hidden";
        public static readonly string VisCollapsed = "Collapsed";
        public static readonly string VisVisible = "Visible";



        #region Subworkspace: Commands

        /// <summary>
        /// Each command is created on first read and cached. Its can-execute is always true, and
        /// the Nth command selects index N-1 of SubWorkspaces.
        /// </summary>
        private RelayCommand _toggleFourthSubWorkspaceCommand;
        private RelayCommand _toggleThirdSubWorkspaceCommand;
        private RelayCommand _toggleSecondSubWorkspaceCommand;
        private RelayCommand _toggleFirstSubWorkspaceCommand;

        public ICommand ToggleFourthSubWorkspaceCommand
        {
            get
            {
                return _toggleFourthSubWorkspaceCommand ??
                       (_toggleFourthSubWorkspaceCommand = new RelayCommand(
                        param => this.ToggleSubWorkspace(3),
                        param => true));
            }
        }

        public ICommand ToggleThirdSubWorkspaceCommand
        {
            get
            {
                return _toggleThirdSubWorkspaceCommand ??
                       (_toggleThirdSubWorkspaceCommand = new RelayCommand(
                        param => this.ToggleSubWorkspace(2),
                        param => true));
            }
        }

        public ICommand ToggleSecondSubWorkspaceCommand
        {
            get
            {
                return _toggleSecondSubWorkspaceCommand ??
                       (_toggleSecondSubWorkspaceCommand = new RelayCommand(
                        param => this.ToggleSubWorkspace(1),
                        param => true));
            }
        }

        public ICommand ToggleFirstSubWorkspaceCommand
        {
            get
            {
                return _toggleFirstSubWorkspaceCommand ??
                       (_toggleFirstSubWorkspaceCommand = new RelayCommand(
                        param => this.ToggleSubWorkspace(0),
                        param => true));
            }
        }

        #endregion


        #region Subworkspace: Parameters

        /// <summary>
        /// Non-zero only for grouped workspaces. It selects the LangMan text used as DisplayName.
        /// </summary>
        private readonly int _subWorkspaceLangId;

        private WorkspaceViewModel _activeSubWorkspace;

        #endregion


        #region State fields

        /// <summary>
        /// New workspaces start enabled, visible and not closed.
        /// </summary>
        private bool _isEnabled = true;
        private bool _isVisible = true;
        private bool _isClosed;

        #endregion


        #region Properties

        #region DisplayName

        /// <summary>
        /// Precedence: language id text, then the plugin tab name, then "&lt;Untitled&gt;". The
        /// cast throws InvalidCastException if the stored control is not an
        /// EcViewPluginUserControl.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                if (_subWorkspaceLangId != 0)
                {
                    return LangMan[_subWorkspaceLangId].Text;
                }
                if (_pluginUserControl != null)
                {
                    return ((EcViewPlugin.EcViewPluginUserControl)_pluginUserControl).GetTabPageName();
                }
                return "<Untitled>";
            }
        }

        #endregion

        #region SubWorkspaces

        /// <summary>
        /// Set only by the grouped constructor and null otherwise. It is the caller's own list
        /// object, reversed in place.
        /// </summary>
        public List<WorkspaceViewModel> SubWorkspaces { get; private set; }

        #endregion

        #region PluginUserControl

        private UserControl _pluginUserControl;

        /// <summary>
        /// Every read passes the stored control to PluginManager.RecreateUserControl and keeps what
        /// it returns. Without a MainViewModel the stored control is cleared to null.
        /// </summary>
        public UserControl PluginUserControl
        {
            get
            {
                _pluginUserControl = MainViewModel != null 
                    ? MainViewModel.PluginManager.RecreateUserControl(this, _pluginUserControl) 
                    : null;
                return _pluginUserControl;
            }
            set
            {
                _pluginUserControl = value;
                this.OnPropertyChanged("PluginUserControl");
            }
        }

        /// <summary>
        /// Returns the stored control as-is, without the recreation done by PluginUserControl.
        /// </summary>
        public UserControl GetPluginUserControl
        {
            get { return _pluginUserControl; }
        }

        #endregion

        #region SubWorkspace 1 .. 4

        #region IsVisible, IsEnabled, DisplayName

        /// <summary>
        /// Visible only with exactly four entries, while the third slot needs three or more.
        /// </summary>
        public bool IsFourthSubWorkspaceVisible
        {
            get
            {
                return this.SubWorkspaces != null && SubWorkspaces.Count == 4;
            }
        }

        /// <summary>
        /// A slot is enabled only while it is not the active one, so the current selection's button
        /// is greyed out.
        /// </summary>
        public bool IsFourthSubWorkspaceEnabled
        {
            get
            {
                return this.SubWorkspaces != null && this.SubWorkspaces.Count == 4 &&
                       this.ActiveSubWorkspace != this.SubWorkspaces[3];
            }
        }

        public string FourthSubWorkspace
        {
            get
            {
                return this.SubWorkspaces != null && SubWorkspaces.Count == 4
                           ? this.SubWorkspaces[3].DisplayName
                           : "";
            }
        }

        public bool IsThirdSubWorkspaceVisible
        {
            get
            {
                return this.SubWorkspaces != null && SubWorkspaces.Count >= 3;
            }
        }

        public bool IsThirdSubWorkspaceEnabled
        {
            get
            {
                return this.SubWorkspaces != null && this.SubWorkspaces.Count >= 3 &&
                       this.ActiveSubWorkspace != this.SubWorkspaces[2];
            }
        }

        public string ThirdSubWorkspace
        {
            get
            {
                return this.SubWorkspaces != null && SubWorkspaces.Count >= 3
                               ? this.SubWorkspaces[2].DisplayName
                               : "";
            }
        }

        /// <summary>
        /// No count check here, because the constructor admits only lists of 2 to 4 entries.
        /// </summary>
        public string SecondSubWorkspace
        {
            get
            {
                return this.SubWorkspaces != null ? this.SubWorkspaces[1].DisplayName : "";
            }
        }

        public string FirstSubWorkspace
        {
            get
            {
                return this.SubWorkspaces != null ? this.SubWorkspaces[0].DisplayName : "";
            }
        }

        public bool IsSecondSubWorkspaceEnabled
        {
            get
            {
                return this.SubWorkspaces != null && this.ActiveSubWorkspace != this.SubWorkspaces[1];
            }
        }

        public bool IsFirstSubWorkspaceEnabled
        {
            get
            {
                return this.SubWorkspaces != null && this.ActiveSubWorkspace != this.SubWorkspaces[0];
            }
        }

        #endregion

        #region ActiveSubWorkspace

        /// <summary>
        /// Notifies only on a real change. The four enabled flags depend on this value, so each one
        /// is re-raised.
        /// </summary>
        public WorkspaceViewModel ActiveSubWorkspace
        {
            get
            {
                return this._activeSubWorkspace;
            }

            set
            {
                if (this._activeSubWorkspace != value)
                {
                    this._activeSubWorkspace = value;
                    this.OnPropertyChanged("ActiveSubWorkspace");
                    this.OnPropertyChanged("IsSecondSubWorkspaceEnabled");
                    this.OnPropertyChanged("IsFirstSubWorkspaceEnabled");
                    this.OnPropertyChanged("IsThirdSubWorkspaceEnabled");
                    this.OnPropertyChanged("IsFourthSubWorkspaceEnabled");
                }
            }
        }

        #endregion

        #endregion

        #region State fields

        /// <summary>
        /// These setters raise PropertyChanged even when the value is unchanged.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                _isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        public bool IsClosed
        {
            get
            {
                return _isClosed;
            }
            set
            {
                _isClosed = value;
                OnPropertyChanged("IsClosed");
            }
        }

        #endregion

        #endregion


        #region Constructor
        
        public WorkspaceViewModel(MainDialogViewModel mvm)
        {
            MainViewModel = mvm;
        }

        /// <summary>
        /// Example: given [A, B, C], A becomes active and the list becomes [C, B, A].
        /// FirstSubWorkspace shows C, ThirdSubWorkspace shows A, and only the third button starts
        /// disabled. When an assertion call returns true, construction stops with SubWorkspaces
        /// left null.
        /// </summary>
        public WorkspaceViewModel(MainDialogViewModel mvm, int langId, List<WorkspaceViewModel> subWorkspaces)
            : this(mvm)
        {
            if (EcResources.Logger.InternalError.AssertArgument(subWorkspaces != null,
                                                                "WorkspaceViewModel: subWorkspaces is null!")) { return; }
            if (EcResources.Logger.InternalError.AssertArgument(subWorkspaces.Count == 2 ||
                                                                subWorkspaces.Count == 3 ||
                                                                subWorkspaces.Count == 4,
                                                                "WorkspaceViewModel: subWorkspaces.Count is invalid!")) 
            { return; }

            _subWorkspaceLangId = langId;
            SubWorkspaces = subWorkspaces;

            // The active entry is chosen before the reversal, so the caller's first entry ends up
            // in the last slot.
            ActiveSubWorkspace = SubWorkspaces[0];
            SubWorkspaces.Reverse();
        }

        public WorkspaceViewModel(MainDialogViewModel mvm, UserControl userControl) : this(mvm)
        {
            if (EcResources.Logger.InternalError.AssertArgument(userControl != null,
                                                                "WorkspaceViewModel: userControl is null!")) { return; }

            // Goes through the setter so PropertyChanged fires for the new control.
            this.PluginUserControl = userControl;
        }

        #endregion


        #region Methods
       
        /// <summary>
        /// Only the active sub-workspace is told about activation; the others are not.
        /// </summary>
        public override void OnActivation()
        {
            if (ActiveSubWorkspace != null)
            {
                ActiveSubWorkspace.OnActivation();
            }
        }

        /// <summary>
        /// Base cleanup runs first. Each child is then disposed and the list is emptied but kept.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            if (SubWorkspaces != null)
            {
                foreach (var ws in SubWorkspaces)
                {
                    ws.Dispose();
                }
                SubWorkspaces.Clear();
            }
        }

        /// <summary>
        /// Refreshes every child, not only the active one.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            if (SubWorkspaces != null)
            {
                foreach (var ws in SubWorkspaces)
                {
                    ws.Refresh();
                }
            }
        }

        /// <summary>
        /// The commands pass 0 to 3, and the index must exist in SubWorkspaces. The refresh runs
        /// after the switch so the main view reflects the new selection.
        /// </summary>
        private void ToggleSubWorkspace(int idx)
        {
            ActiveSubWorkspace = SubWorkspaces[idx];
            MainViewModel.ForceRefresh(false);
        }

        #endregion
    }
}
