/*
 * Keeps the main dialog's tree selection and the view-bound state that depends on it, and exposes
 * both to data binding. A multi-selection array is stored without duplicates and cut to one node
 * in topology mode. A single-node selection is routed through type tests into one shared node
 * field and several combined fields, each holding the node only when it is one of the listed
 * kinds. Getters hide nodes that are being disposed. SelectedDeviceTreeNodeRecursive finds the
 * owning device from whatever is selected, and the diagnose-mode flags and snapshot properties
 * read through it. The other properties are change-guarded settings, visibility switches, status
 * texts and pass-throughs to the sub view models.
 */
namespace EcViewModel
{
    using System;
    using System.CodeDom;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using SeldaLor;
    using static SeldaLor.EcDeviceCfgSettings;
    using EcResources;
    using EcResources.Logger;
    using static EcViewModel.EcUtility;
    using EcViewModel.ItemVM;
    using EcViewModel.TreeVM;
    using EcViewResources;
    using Microsoft.Win32;

    public partial class MainDialogViewModel : ViewModelBase, EcAppInstance.IErrorHandler, EcErrorStates.INotifier
    {
        /// <summary>
        /// If we select more than one node at the same time we need the array
        /// </summary>
        public bool IsMultiSelection
        {
            // Diagnose mode reports a single selection whatever the array holds. In other modes
            // only a deduplicated array of two or more nodes counts. Topology mode also yields
            // false, because SelectedTreeNodes returns null there.
            get
            {
                if (CurrOpMode == OperationMode.EDiagnose)
                {
                    return false;
                }

                return (SelectedTreeNodes != null && SelectedTreeNodes.Length > 1);
            }
        }

        public object[] SelectedTreeNodes
        {
            get
            {
                // In topology mode the stored array is hidden and null is returned, even though
                // the setter keeps one node in the field.
                if (CurrentTreeStyle == TreeStyleViewModel.ETreeStyle.ETopoMode)
                {
                    // no item can be selected in topology mode
                    return null;
                }

                return _selectedTreeNodes;
            }

            set
            {
                // Compares array references, so the same instance is a no-op, while a new array
                // with the same contents still runs the full setter.
                if (_selectedTreeNodes == value)
                {
                    return;
                }

                // topology mode can't handle zero selection
                if (_selectedTreeNodes != null 
                    && _selectedTreeNodes.Length == 0 
                    && value != null 
                    && value.Length == 0)
                {
                    // An empty array replacing an empty array ends here, with no notification and
                    // no context menu refresh.
                    return;
                }

                // only unique nodes!
                if (value != null)
                {
                    // Keeps the first occurrence of each node in input order, comparing by
                    // reference; for example [A, B, A] becomes [A, B]. The cost is quadratic in
                    // the selection size.
                    var newList = new List<object>();
                    foreach (object node in value)
                    {
                        if (!newList.Any(n => n == node))
                        {
                            newList.Add(node);
                        }
                    }

                    // An empty result is stored as null, so after this point value is either null
                    // or holds at least one node.
                    value = newList.Count > 0 ? newList.ToArray() : null;
                }

                // topology mode can't handle more than 1 selection
                if (value != null && CurrentTreeStyle == TreeStyleViewModel.ETreeStyle.ETopoMode)
                {
                    // Only the last node is kept; for example [A, B, C] is stored as [C].
                    _selectedTreeNodes = new[] { value[value.Length - 1] };
                }
                else
                {
                    _selectedTreeNodes = value;
                }

                OnPropertyChanged("SelectedTreeNodes");
                // Runs after the notification and refreshes the context menu of every node now
                // stored, not of the nodes that were deselected.
                UpdateAllContextMenuItems(_selectedTreeNodes);
            }
        }

        /// <summary>
        /// The foreach casts every element to TreeViewItemViewModel, so each entry must be that
        /// type or null; null entries are skipped and a null array does nothing.
        /// </summary>
        private void UpdateAllContextMenuItems(object[] nodes)
        {
            if (nodes == null)
            {
                return;
            }

            foreach (TreeViewItemViewModel treeItem in nodes)
            {
                if (treeItem != null)
                {
                    // Each menu is refreshed with an empty string as its argument.
                    treeItem.ContextMenu.Update("");
                }
            }
        }

        public TreeViewItemViewModel SelectedTreeNode
        {
            get
            {
                // A node that is being disposed reads as null, so bindings stop seeing it before
                // the field itself is cleared.
                if (_selectedTreeNode == null || _selectedTreeNode.IsDisposing)
                {
                    return null;
                }
                return _selectedTreeNode;
            }

            set
            {
                // Only null is written straight into the shared field. A node of none of the four
                // tested types leaves _selectedTreeNode unchanged, although the combined setters
                // below still clear their fields for it.
                if (value == null)
                {
                    _selectedTreeNode = null;
                }

                // Each type test is a separate if, and each typed setter writes the shared field
                // and some combined fields itself.
                if (value is SlaveViewModel)
                {
                    SelectedSlaveTreeNode = value as SlaveViewModel;
                }

                if (value is DeviceViewModel)
                {
                    SelectedDeviceTreeNode = value as DeviceViewModel;
                }

                if (value is MdpSlotViewModel)
                {
                    SelectedMdpSlotTreeNode = value as MdpSlotViewModel;
                }

                if (value is GatewaySlaveViewModel)
                {
                    SelectedGatewaySlaveTreeNode = value as GatewaySlaveViewModel;
                }

                // These run after the typed setters, and each first clears its own field and then
                // re-filters by type. For a DeviceViewModel, SelectedDeviceTreeNode is reached
                // three times in all, so UpdateConnectionMenu runs three times.
                // SelectedSlaveAndGatewaySlaveTreeNode ends up null, and the last combined field
                // ends up holding the device.
                SelectedDeviceAndSlaveTreeNode = value;
                SelectedDeviceAndSlaveAndMdpTreeNode = value;
                SelectedSlaveAndGatewaySlaveTreeNode = value;
                SelectedDeviceAndSlaveAndMdpAndGatewayTreeNode = value;
                OnPropertyChanged("SelectedTreeNode");
            }
        }

        /// <summary>
        /// Like the other combined getters, this one hides disposing nodes by returning null.
        /// </summary>
        public TreeViewItemViewModel SelectedDeviceAndSlaveTreeNode
        {
            get
            {
                if (_selectedTreeDeviceAndSlaveNode == null || _selectedTreeDeviceAndSlaveNode.IsDisposing)
                {
                    return null;
                }
                return _selectedTreeDeviceAndSlaveNode;
            }

            set
            {
                // Clears first, so a value of any other type leaves this field null. A device or
                // slave is routed through its typed setter, which also overwrites
                // _selectedTreeNode, so setting this property directly changes SelectedTreeNode as
                // well.
                _selectedTreeDeviceAndSlaveNode = null;

                if (value is SlaveViewModel)
                {
                    SelectedSlaveTreeNode = value as SlaveViewModel;
                }

                if (value is DeviceViewModel)
                {
                    SelectedDeviceTreeNode = value as DeviceViewModel;
                }

                OnPropertyChanged("SelectedDeviceAndSlaveTreeNode");
            }
        }

        public TreeViewItemViewModel SelectedDeviceAndSlaveAndMdpTreeNode
        {
            get
            {
                if (_selectedTreeDeviceAndSlaveAndMdpNode == null || _selectedTreeDeviceAndSlaveAndMdpNode.IsDisposing)
                {
                    return null;
                }
                return _selectedTreeDeviceAndSlaveAndMdpNode;
            }

            set
            {
                // Same pattern as SelectedDeviceAndSlaveTreeNode with MDP slots added. Each match
                // goes through a typed setter, which rewrites the shared node and the other
                // combined fields.
                _selectedTreeDeviceAndSlaveAndMdpNode = null;

                if (value is MdpSlotViewModel)
                {
                    SelectedMdpSlotTreeNode = value as MdpSlotViewModel;
                }

                if (value is SlaveViewModel)
                {
                    SelectedSlaveTreeNode = value as SlaveViewModel;
                }

                if (value is DeviceViewModel)
                {
                    SelectedDeviceTreeNode = value as DeviceViewModel;
                }

                OnPropertyChanged("SelectedDeviceAndSlaveAndMdpTreeNode");
            }
        }

        public TreeViewItemViewModel SelectedSlaveAndGatewaySlaveTreeNode
        {
            get
            {
                if (_selectedSlaveAndGatewaySlaveTreeNode == null || _selectedSlaveAndGatewaySlaveTreeNode.IsDisposing)
                {
                    return null;
                }
                return _selectedSlaveAndGatewaySlaveTreeNode;
            }

            set
            {
                // Unlike the two combined setters above, this one writes only its own field and
                // never touches _selectedTreeNode or raises typed-node notifications.
                _selectedSlaveAndGatewaySlaveTreeNode = null;

                if (value is GatewaySlaveViewModel)
                {
                    _selectedSlaveAndGatewaySlaveTreeNode = value as GatewaySlaveViewModel;
                }

                if (value is SlaveViewModel)
                {
                    _selectedSlaveAndGatewaySlaveTreeNode = value as SlaveViewModel;
                }

                OnPropertyChanged("SelectedSlaveAndGatewaySlaveTreeNode");
            }
        }

        public TreeViewItemViewModel SelectedDeviceAndSlaveAndMdpAndGatewayTreeNode
        {
            get
            {
                if (_selectedDeviceAndSlaveAndMdpAndGatewayTreeNode == null
                    || _selectedDeviceAndSlaveAndMdpAndGatewayTreeNode.IsDisposing)
                {
                    return null;
                }
                return _selectedDeviceAndSlaveAndMdpAndGatewayTreeNode;
            }

            set
            {
                // Writes only its own field, keeping a gateway slave, MDP slot, slave or device
                // and clearing it for any other type, including null.
                _selectedDeviceAndSlaveAndMdpAndGatewayTreeNode = null;

                if (value is GatewaySlaveViewModel)
                {
                    _selectedDeviceAndSlaveAndMdpAndGatewayTreeNode = value as GatewaySlaveViewModel;
                }

                if (value is MdpSlotViewModel)
                {
                    _selectedDeviceAndSlaveAndMdpAndGatewayTreeNode = value as MdpSlotViewModel;
                }

                if (value is SlaveViewModel)
                {
                    _selectedDeviceAndSlaveAndMdpAndGatewayTreeNode = value as SlaveViewModel;
                }

                if (value is DeviceViewModel)
                {
                    _selectedDeviceAndSlaveAndMdpAndGatewayTreeNode = value as DeviceViewModel;
                }

                OnPropertyChanged("SelectedDeviceAndSlaveAndMdpAndGatewayTreeNode");
            }
        }

        public SlaveViewModel SelectedSlaveTreeNode
        {
            get
            {
                // The getter casts the shared _selectedTreeNode, so it returns null whenever the
                // current node is of another kind or is being disposed.
                if (_selectedTreeNode == null || _selectedTreeNode == null || _selectedTreeNode.IsDisposing)
                {
                    return null;
                }
                return _selectedTreeNode as SlaveViewModel;
            }

            set
            {
                // A slave is stored in the shared field and in all four combined fields.
                _selectedTreeNode = value;
                _selectedTreeDeviceAndSlaveNode = value;
                _selectedTreeDeviceAndSlaveAndMdpNode = value;
                _selectedSlaveAndGatewaySlaveTreeNode = value;
                _selectedDeviceAndSlaveAndMdpAndGatewayTreeNode = value;
                OnPropertyChanged("SelectedSlaveTreeNode");
            }
        }

        public DeviceViewModel SelectedDeviceTreeNode
        {
            get
            {
                if (_selectedTreeNode == null || _selectedTreeNode.IsDisposing)
                {
                    return null;
                }
                // Reads the same shared field as the other typed getters, so at most one of them
                // is non-null for a given node unless its type matches more than one cast.
                return _selectedTreeNode as DeviceViewModel;
            }

            set
            {
                // Writes only the shared field and the two device-including combined fields. The
                // two combined fields that include gateway slaves keep their previous value here.
                _selectedTreeNode = value;
                _selectedTreeDeviceAndSlaveNode = value;
                _selectedTreeDeviceAndSlaveAndMdpNode = value;

                // Called on every assignment, after the fields are written and before the
                // notification.
                UpdateConnectionMenu();

                OnPropertyChanged("SelectedDeviceTreeNode");
            }
        }

        public MdpSlotViewModel SelectedMdpSlotTreeNode
        {
            get
            {
                if (_selectedTreeNode == null || _selectedTreeNode.IsDisposing)
                {
                    return null;
                }
                return _selectedTreeNode as MdpSlotViewModel;
            }

            set
            {
                // Like SelectedDeviceTreeNode, this writes three fields and leaves the two
                // gateway-including fields as they were.
                _selectedTreeNode = value;
                _selectedTreeDeviceAndSlaveNode = value;
                _selectedTreeDeviceAndSlaveAndMdpNode = value;
                OnPropertyChanged("SelectedMdpSlotTreeNode");
            }
        }

        public GatewaySlaveViewModel SelectedGatewaySlaveTreeNode
        {
            get
            {
                if (_selectedTreeNode == null || _selectedTreeNode.IsDisposing)
                {
                    return null;
                }
                return _selectedTreeNode as GatewaySlaveViewModel;
            }

            set
            {
                // A gateway slave is written to the shared field and to all four combined fields,
                // including the two whose names mention only devices, slaves and MDP slots.
                _selectedTreeNode = value;
                _selectedTreeDeviceAndSlaveNode = value;
                _selectedTreeDeviceAndSlaveAndMdpNode = value;
                _selectedSlaveAndGatewaySlaveTreeNode = value;
                _selectedDeviceAndSlaveAndMdpAndGatewayTreeNode = value;
                OnPropertyChanged("SelectedGatewaySlaveTreeNode");
            }
        }

        /// <summary>
        /// Looks for a device in 
        /// * the currently selected device; or
        /// * the currently selected slave; or
        /// * the currently selected mdp slot; or
        /// * the currently selected gateway slave
        /// </summary>
        public DeviceViewModel SelectedDeviceTreeNodeRecursive
        {
            get
            {
                // All four typed getters cast the same _selectedTreeNode, so the type of the
                // selected node picks the branch. For example, a selected MDP slot resolves to
                // ParentVm.DeviceVm. The result is null when nothing is selected, when the node is
                // being disposed, or when it is none of these kinds.
                if (SelectedDeviceTreeNode != null)
                {
                    return SelectedDeviceTreeNode;
                }

                if (SelectedSlaveTreeNode != null)
                {
                    return SelectedSlaveTreeNode.DeviceVm;
                }

                if (SelectedMdpSlotTreeNode != null)
                {
                    return SelectedMdpSlotTreeNode.ParentVm.DeviceVm;
                }

                if (SelectedGatewaySlaveTreeNode != null)
                {
                    return SelectedGatewaySlaveTreeNode.GatewayVm.DeviceVm;
                }

                return null;
            }
        }

        /// <summary>
        /// Tests one bit of the OEM value; for example a WelcomePageMode of 48 gives 48 &amp; 16 =
        /// 16, so this returns true, while 32 gives 0 and returns false.
        /// </summary>
        public bool IsCaptureFileVisible
        {
            // (2^4 = 16)
            get { return ((EcOemDataManager.Instance.GetAsInt("WelcomePageMode") & 16) != 0); }
        }

        public bool IsSimulatorActivated
        {
            // (2^5 = 32)
            get { return ((EcOemDataManager.Instance.GetAsInt("WelcomePageMode") & 32) != 0); }
        }

        public bool IsCaptureFilePlayMode
        {
            get
            {
                if (CurrOpMode != OperationMode.EDiagnose)
                {
                    return false;
                }

                // False outside diagnose mode and when no device can be resolved from the
                // selection. The device lookup is evaluated twice per read.
                return (SelectedDeviceTreeNodeRecursive != null && SelectedDeviceTreeNodeRecursive.IsCaptureFileMode);
            }
        }

        public bool IsPcapFilePlayMode
        {
            get
            {
                if (CurrOpMode != OperationMode.EDiagnose)
                {
                    return false;
                }

                return (SelectedDeviceTreeNodeRecursive != null && SelectedDeviceTreeNodeRecursive.IsPcapFileMode);
            }
        }

        public bool IsJobTaskStopped
        {
            get
            {
                if (CurrOpMode != OperationMode.EDiagnose)
                {
                    return false;
                }

                return (SelectedDeviceTreeNodeRecursive != null && SelectedDeviceTreeNodeRecursive.IsJobTaskStopped);
            }
        }

        public bool IsCaptureFileRecMode
        {
            get
            {
                // Three conditions must all hold: the capture-file bit is set in WelcomePageMode,
                // the dialog is in diagnose mode, and the resolved device is not in capture-file
                // mode.
                if (!IsCaptureFileVisible)
                {
                    return false;
                }

                if (CurrOpMode != OperationMode.EDiagnose)
                {
                    return false;
                }

                return (SelectedDeviceTreeNodeRecursive != null
                    && SelectedDeviceTreeNodeRecursive.IsNotCaptureFileMode);
            }
        }

        public bool IsPcapFileRecMode
        {
            get
            {
                // Inspector mode must be on, since IsNotInspector is its negation. A running pcap
                // playback also suppresses recording.
                if (IsNotInspector)
                {
                    return false;
                }

                if (IsPcapFilePlayMode)
                {
                    return false;
                }

                if (CurrOpMode != OperationMode.EDiagnose)
                {
                    return false;
                }

                return (SelectedDeviceTreeNodeRecursive != null
                    && SelectedDeviceTreeNodeRecursive.IsNotCaptureFileMode);
            }
        }

        public bool IsBacktraceVisible
        {
            get
            {
                // Uses the same four conditions as IsPcapFileRecMode, so the two properties always
                // return the same value.
                if (IsNotInspector)
                {
                    return false;
                }

                if (IsPcapFilePlayMode)
                {
                    return false;
                }

                if (CurrOpMode != OperationMode.EDiagnose)
                {
                    return false;
                }

                return (SelectedDeviceTreeNodeRecursive != null
                    && SelectedDeviceTreeNodeRecursive.IsNotCaptureFileMode);
            }
        }

        public bool IsAutoCaptureFileRecMode
        {
            get
            {
                if (CurrOpMode != OperationMode.EDiagnose)
                {
                    return false;
                }

                return (SelectedDeviceTreeNodeRecursive != null
                    && SelectedDeviceTreeNodeRecursive.IsAutoCaptureFileRecMode);
            }
        }

        public bool IsNotInspector
        {
            get { return !ViewModelSettings.UseEcInspectorMode; }
        }

        public bool ShowToolbarButtons
        {
            get
            {
                // True only in diagnose mode when the device resolved from the selection is in
                // simulator master mode.
                if (CurrOpMode != OperationMode.EDiagnose)
                {
                    return false;
                }

                return SelectedDeviceTreeNodeRecursive != null
                    && SelectedDeviceTreeNodeRecursive.CurrentMode == MasterMode.ESimulator;
            }
        }

        public string NextAutoSaveSnapshot
        {
            get
            {
                return _nextAutoSaveSnapshot;
            }

            set
            {
                // Change guard: assigning the same text raises no notification.
                if (_nextAutoSaveSnapshot == value)
                {
                    return;
                }

                _nextAutoSaveSnapshot = value;
                OnPropertyChanged("NextAutoSaveSnapshot");
            }
        }

        /// <summary>
        /// List with all available snapshots of the current device
        /// </summary>
        public string[] Snapshots
        {
            get
            {
                // Null when no device can be resolved. Otherwise the device's own array is
                // returned.
                if (SelectedDeviceTreeNodeRecursive == null)
                {
                    return null;
                }

                return SelectedDeviceTreeNodeRecursive.Snapshots;
            }
        }

        public string Snapshot
        {
            get
            {
                if (SelectedDeviceTreeNodeRecursive == null)
                {
                    return null;
                }

                return SelectedDeviceTreeNodeRecursive.Snapshot;
            }

            set
            {
                // With no resolvable device the assignment is dropped silently and no notification
                // is raised.
                if (SelectedDeviceTreeNodeRecursive == null)
                {
                    return;
                }

                SelectedDeviceTreeNodeRecursive.Snapshot = value;
                // Reads the value back through the getter after it was written to the device.
                // Snapshots must be non-null here for ToList. A value missing from the list gives
                // an IndexOf result of -1, which is passed on to SelectSnapshot. For example, with
                // ["a", "b", "c"], setting "b" selects index 1.
                int index = Snapshots.ToList().IndexOf(Snapshot);
                SelectedDeviceTreeNodeRecursive.SelectSnapshot(index);
                OnPropertyChanged("Snapshot");
            }
        }

        public uint PcapCounter
        {
            get
            {
                return _pcapCounter;
            }

            set
            {
                if (value != _pcapCounter)
                {
                    _pcapCounter = value;
                    OnPropertyChanged("PcapCounter");
                }
            }
        }

        public double[] SpeedFactorList
        {
            get
            {
                // Returns the field's array itself, so a caller that changes its elements changes
                // the list seen by every binding.
                return _speedFactorList;
            }
        }

        public double SpeedFactor
        {
            get
            {
                return _speedFactor;
            }

            set
            {
                // Compares doubles exactly. ChangeSpeedFactor runs only on a real change and
                // before the notification.
                if (value != _speedFactor)
                {
                    _speedFactor = value;
                    ChangeSpeedFactor(_speedFactor);
                    OnPropertyChanged("SpeedFactor");
                }
            }
        }

        public bool ActivateTrigger
        {
            get
            {
                return _activateTrigger;
            }

            set
            {
                // ToggleActivateTrigger receives the new value only when it differs from the
                // stored one, and it runs before bindings are told.
                if (value != _activateTrigger)
                {
                    _activateTrigger = value;
                    ToggleActivateTrigger(_activateTrigger);
                    OnPropertyChanged("ActivateTrigger");
                }
            }
        }

        /// <summary>
        /// Delivers the basis for all Tree Views
        /// </summary>
        public ObservableCollection<TreeViewSubItemViewModel> TreeViewModelCollection
        {
            get
            {
                // Returns the live Children collection of IoDevicesVm, so changes to that
                // collection reach the bound tree views directly.
                return IoDevicesVm.Children;
            }
        }

        public IEnumerable<string> TopologyStringTable
        {
            get
            {
                return _topologyStringTable;
            }

            set
            {
                // Compares sequence references, not contents; a new sequence with equal items
                // still notifies.
                if (value == _topologyStringTable)
                {
                    return;
                }

                _topologyStringTable = value;
                OnPropertyChanged("TopologyStringTable");
            }
        }

        public IEnumerable<TopologyViewModel> TopologyItems
        {
            get
            {
                return _topologyItems;
            }

            set
            {
                if (value == _topologyItems)
                {
                    return;
                }

                _topologyItems = value;
                OnPropertyChanged("TopologyItems");
            }
        }

        public TopologyViewModel TopologySelectedItem
        {
            get
            {
                return _topologySelectedItem;
            }

            set
            {
                if (value == _topologySelectedItem)
                {
                    return;
                }

                // The field is always updated. The selection is passed on and the notification
                // raised only when the item and its Param are both non-null, so clearing this
                // property does not clear SelectedTreeNode.
                _topologySelectedItem = value;

                if (_topologySelectedItem != null && _topologySelectedItem.Param != null)
                {
                    // topology mode only allows single selection of a TreeVM
                    SelectedTreeNode = _topologySelectedItem.Param;
                    OnPropertyChanged("TopologySelectedItem");
                }
            }
        }

        public object TopologyNodeChanged
        {
            get
            {
                return _topologyNodeChanged;
            }

            set
            {
                if (value == _topologyNodeChanged)
                {
                    return;
                }

                // Change guard by reference for an arbitrary object; the stored value is passed on
                // only through the notification.
                _topologyNodeChanged = value;
                OnPropertyChanged("TopologyNodeChanged");
            }
        }

        public string TopologyLayout
        {
            get
            {
                return _topologyLayout;
            }

            set
            {
                if (value == _topologyLayout)
                {
                    return;
                }

                _topologyLayout = value;
                OnPropertyChanged("TopologyLayout");
            }
        }

        public bool TopologyIsEditable
        {
            get
            {
                return _topologyIsEditable;
            }

            set
            {
                // Change guard so that bindings are notified only when editability actually
                // changes.
                if (value == _topologyIsEditable)
                {
                    return;
                }

                _topologyIsEditable = value;
                OnPropertyChanged("TopologyIsEditable");
            }
        }

        //// SETTINGS
        public bool IsExpertModeOn
        {
            get
            {
                return _expertModeOn;
            }

            set
            {
                if (_expertModeOn == value)
                {
                    return;
                }

                // The available workspaces are rebuilt before notifying. ExpertMode is raised too,
                // because its text is derived from this flag.
                _expertModeOn = value;
                UpdateAvailWorkspaces();
                OnPropertyChanged("IsExpertModeOn");
                OnPropertyChanged("ExpertMode");
            }
        }

        public bool IsUpdateCheckOn
        {
            get
            {
                return _updateCheckOn;
            }

            set
            {
                if (_updateCheckOn == value)
                {
                    return;
                }

                // Checks only on an off-to-on change. The call happens before the field is
                // written, so IsUpdateCheckOn still reads false while CheckForUpdate(true) runs.
                if (!_updateCheckOn && value)
                {
                    CheckForUpdate(true);
                }

                _updateCheckOn = value;
                OnPropertyChanged("IsUpdateCheckOn");
            }
        }

        public bool IsMotionModeOn
        {
            get
            {
                return _motionModeOn;
            }

            set
            {
                if (_motionModeOn == value)
                {
                    return;
                }

                // Like expert mode, this rebuilds the workspace list before the notification.
                _motionModeOn = value;
                UpdateAvailWorkspaces();
                OnPropertyChanged("IsMotionModeOn");
            }
        }
        //// SETTINGS

        public List<string> RecentFiles { get; set; }
        public bool EnableEniBuilderSupport { get; set; }
        public bool EnableEsi2CSupport { get; set; }
        public string GenerateSlaveInfoHeader { get; set; }
        public bool EnableAdminMode { get; set; }
        public bool EnableLocalEniFile { get; set; }
        public bool ForceRepaint { get; set; }
        public int ApplicationExitCode { get; set; }
        private string ExportEniOnExit { get; set; }
        public bool DiscardAndExit { get; set; }
        private bool SaveAndExit { get; set; }
        /// <summary>
        /// The export paths below have private setters, so only this class assigns them.
        /// </summary>
        public string ExportCommsOnExit { get; private set; }
        public string ExportB0C3HOnExit { get; private set; }
        public string ExportB0C4HOnExit { get; private set; }
        public string ExportB0C5HOnExit { get; private set; }
        public string ExportB0C6HOnExit { get; private set; }
        public string ExportVersionOnExit { get; private set; }
        public string FileUpdateFlagFile { get; private set; }

        public EcErrorStates ErrorStates { get; private set; }

        public string CurrentFilename
        {
            get
            {
                return IoDevicesVm.CurrentFilename;
            }
        }

        public string CurrentOpenFile
        {
            get
            {
                // The OEM WindowTitle text is used as a format string with the file name as
                // argument {0}. A null file name is shown as "--".
                return string.Format(EcOemDataManager.Instance.Get("WindowTitle"), IoDevicesVm.CurrentFilename ?? "--");
            }
        }

        public string CurrentOperationMode
        {
            get
            {
                // Any mode other than EConfig uses text 302. In EConfig the choice between 5625
                // and 301 depends on whether the project template is activated.
                if (_currOpMode != OperationMode.EConfig)
                {
                    return LangMan[300].Text + " " + LangMan[302].Text;
                }
                else
                {
                    return LangMan[300].Text + " " + (ViewModelSettings.ProjectTemplate.Activate
                        ? LangMan[5625].Text
                        : LangMan[301].Text);
                }
            }
        }

        public BitmapImage CurrentStatusIconLeft
        {
            get
            {
                return _currentStatusIconLeft;
            }

            set
            {
                if (_currentStatusIconLeft != value)
                {
                    _currentStatusIconLeft = value;
                    OnPropertyChanged("CurrentStatusIconLeft");
                }
            }
        }

        public BitmapImage CurrentStatusIconRight
        {
            get
            {
                return _currentStatusIconRight;
            }

            set
            {
                if (_currentStatusIconRight != value)
                {
                    _currentStatusIconRight = value;
                    OnPropertyChanged("CurrentStatusIconRight");
                }
            }
        }

        public OperationMode CurrOpMode
        {
            get
            {
                return _currOpMode;
            }

            set
            {
                // Only CurrOpMode itself is notified. Properties that read it, such as
                // IsMultiSelection or the diagnose flags, raise nothing here.
                if (_currOpMode != value)
                {
                    _currOpMode = value;
                    OnPropertyChanged("CurrOpMode");
                }
            }
        }

        public string PcapButtonText
        {
            get
            {
                // Text 69 is shown while not recording and text 70 while recording.
                return !IsRecording ? LangMan[69].Text : LangMan[70].Text;
            }
        }

        public WelcomePageViewModel WelcomePage
        {
            get
            {
                // Created on first access with this dialog as its owner and then reused.
                return _welcomePageViewModel ?? (_welcomePageViewModel = new WelcomePageViewModel(this));
            }
        }

        public string ExpertMode
        {
            get
            {
                return _expertModeOn ? LangMan[303].Text : LangMan[326].Text;
            }
        }

        public string NumberOfMasters
        {
            get
            {
                // The label text, a space, and the current count held in the field.
                return LangMan[304].Text + " " + _numberOfMasters;
            }
        }

        public string NumberOfSlaves
        {
            get
            {
                return LangMan[305].Text + " " + _numberOfSlaves;
            }
        }

        public object ExpandNode
        {
            get { return _expandNode; }
            // There is no equality guard, so assigning the same node again still raises the
            // notification; CollapseNode below behaves the same way.
            set
            {
                _expandNode = value;
                OnPropertyChanged("ExpandNode");
            }
        }

        public object CollapseNode
        {
            get { return _collapseNode; }
            set
            {
                _collapseNode = value;
                OnPropertyChanged("CollapseNode");
            }
        }

        public bool IsDialogMode
        {
            get
            {
                return _dialogMode;
            }

            set
            {
                // Turning dialog mode on hides the menu, status bar, log window and short-info
                // window, and turning it off shows all four, whatever they were before. The SDO
                // log window is not touched. The empty name passed to OnPropertyChanged tells
                // bindings, by the INotifyPropertyChanged convention, that every property changed.
                if (value == _dialogMode)
                {
                    return;
                }

                _dialogMode = value;
                IsMenuVisible = !value;
                IsStatusBarVisible = !value;
                IsLogWinVisible = !value;
                IsShortInfoWinVisible = !value;
                OnPropertyChanged(string.Empty);
            }
        }

        public bool IsStatusBarVisible
        {
            get
            {
                return _statusBarVisible;
            }

            set
            {
                // No guard. The notification names StatusBarVisibility, the property bound to the
                // view, rather than this one.
                _statusBarVisible = value;
                OnPropertyChanged("StatusBarVisibility");
            }
        }

        public Visibility StatusBarVisibility
        {
            get
            {
                return _statusBarVisible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool IsMenuVisible
        {
            // The state lives in the menu view model's Visibility, so Hidden as well as Collapsed
            // reads as false. The setter raises no notification here.
            get { return _menu.Visibility == Visibility.Visible; }
            set { _menu.Visibility = (value ? Visibility.Visible : Visibility.Collapsed); }
        }

        public bool IsLogWinVisible
        {
            // The same pattern as IsMenuVisible applies to the three window properties below, each
            // stored in its window view model's Visibility.
            get { return _msgWindowViewModel.Visibility == Visibility.Visible; }
            set { _msgWindowViewModel.Visibility = (value ? Visibility.Visible : Visibility.Collapsed); }
        }

        public bool IsSdoLogWinVisible
        {
            get { return _coeMsgWindowsViewModel.Visibility == Visibility.Visible; }
            set { _coeMsgWindowsViewModel.Visibility = (value ? Visibility.Visible : Visibility.Collapsed); }
        }

        public bool IsShortInfoWinVisible
        {
            get { return _shortInfoWindowViewModel.Visibility == Visibility.Visible; }
            set { _shortInfoWindowViewModel.Visibility = (value ? Visibility.Visible : Visibility.Collapsed); }
        }

        public LogLevel CurrentLogLevel
        {
            get
            {
                return _currentLogLevel;
            }

            set
            {
                if (_currentLogLevel != value)
                {
                    _currentLogLevel = value;
                }
            }
        }

        public ObservableCollection<WorkspaceViewModel> Workspaces
        {
            get
            {
                return _workspaces;
            }
        }

        public bool WorkspacesEnabled
        {
            get
            {
                return _workspacesEnabled;
            }

            set
            {
                // Change guard so that bindings are notified only on a real change.
                if (_workspacesEnabled == value)
                {
                    return;
                }

                _workspacesEnabled = value;
                OnPropertyChanged("WorkspacesEnabled");
            }
        }

        public MessageWindowViewModel MessageWindowViewModel
        {
            get
            {
                return _msgWindowViewModel;
            }
        }

        public CoeMessageWindowViewModel CoeMessageWindowViewModel
        {
            get
            {
                return _coeMsgWindowsViewModel;
            }
        }

        public ShortInfoWindowViewModel ShortInfoWindowViewModel
        {
            get
            {
                return _shortInfoWindowViewModel;
            }
        }

        public ToolBarViewModel ToolBar
        {
            get
            {
                return _toolBarViewModel;
            }
        }

        public Theme CurrentTheme
        {
            get
            {
                return _currentTheme;
            }
        }

        public MenuItemViewModel Menu
        {
            get
            {
                return _menu;
            }
        }

        public ObservableCollection<TreeStyleViewModel> TreeStyles
        {
            get
            {
                return _treeStyles;
            }
        }

        public TreeStyleViewModel SelectedTreeStyle
        {
            get
            {
                return _selectedTreeStyle;
            }

            set
            {
                if (_selectedTreeStyle == value)
                {
                    return;
                }

                // The tab-change handler runs before the notification, while SelectedTreeStyle
                // already returns the new style.
                _selectedTreeStyle = value;
                OnCurrentTreeStyleTabChanged();
                OnPropertyChanged("SelectedTreeStyle");
            }
        }

        public TreeStyleViewModel.ETreeStyle CurrentTreeStyle
        {
            get
            {
                // With no style chosen yet, classic mode is assumed. That keeps the tree view
                // visible and lets SelectedTreeNodes return its stored array.
                if (_selectedTreeStyle == null)
                {
                    return TreeStyleViewModel.ETreeStyle.EClassicMode;
                }
                return _selectedTreeStyle.TreeStyle;
            }
        }

        public Visibility IsTreeViewVisible
        {
            get
            {
                // This and IsTopologyViewVisible test the same condition in opposite ways, so
                // exactly one of the two views is visible.
                if (CurrentTreeStyle == TreeStyleViewModel.ETreeStyle.ETopoMode)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public Visibility IsTopologyViewVisible
        {
            get
            {
                if (CurrentTreeStyle != TreeStyleViewModel.ETreeStyle.ETopoMode)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public EcAppInstance AppInstance
        {
            get
            {
                return _appInstance;
            }
        }

        public MemoryLogger MemoryLogger { get; private set; }
        public MemoryLogger MemoryLoggerSdo { get; private set; }

        public LogManager Logger
        {
            get
            {
                return _logger;
            }
        }

        public LogManager LoggerSdo
        {
            get
            {
                return _loggerSdo;
            }
        }

        public int LastSelectedNetworkAdapter { get; set; }

        public IoDevicesViewModel IoDevicesVm
        {
            get
            {
                return _ioDevicesViewModel;
            }
        }

        public PluginManager PluginManager
        {
            get
            {
                return _pluginManager;
            }
        }

        public string WindowTitle
        {
            get
            {
                // With ECOS boot mode, an MXFECInfo main device gets fixed text 100308. Any other
                // device gets text 100302 formatted with TopIO as four upper-case hex digits; for
                // example 26 becomes "001A", and the ushort maximum 65535 becomes "FFFF".
                if (ViewModelSettings.BootMode == BootMode.ECOS)
                {
                    if (ViewModelSettings.MainDeviceInfo is MXFECInfo)
                    {
                        return LangMan[100308].Text;
                    }
                    else
                    {
                        return string.Format(LangMan[100302].Text, TopIO.ToString("X4"));
                    }
                }
                else
                {
                    return LangMan[100307].Text;
                }
            }
        }

        public ushort TopIO { get; set; }
    }
}
