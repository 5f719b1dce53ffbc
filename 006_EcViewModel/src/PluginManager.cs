/*
 * Connects the main view model to external plugins and gives them a narrow view of the loaded
 * configuration. CreatePlugins and LoadPlugins find plugin classes in assemblies of the Plugins
 * folder, create each tab page the plugin names and keep them as Plugin records. Later lifecycle,
 * menu, tab and dependency hooks go through those records to every plugin in load order. Plugins
 * call back through ExecuteCmd, which dispatches on an EcCmd value and an untyped data array. The
 * nested Ec* wrapper classes expose devices, slaves, MDP slots, gateway slaves, PDOs, CoE entries,
 * copy links and custom properties through the plugin interfaces. Those wrappers are built lazily
 * and cached until the configuration changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using SeldaLor;
using EcEniEngine;
using EcEniEngine.Xml.Ebi;
using EcEniEngine.Xml;
using EcResources.Language;
using EcResources;
using EcViewModel.DialogsVM;
using EcViewModel.ItemVM;
using EcViewModel.TreeVM;
using EcViewPlugin;
using Microsoft.Win32;
using Logger = EcResources.Logger;
using static SeldaLor.EcErrorStates;

namespace EcViewModel
{
    public class PluginManager : IEcViewPluginChanged
    {
        /// <summary>
        /// Set by LoadPlugins and read by almost every hook and command, so LoadPlugins must run
        /// before any of them; SendPluginNotification and some ExecuteCmd branches check it for
        /// null.
        /// </summary>
        private MainDialogViewModel _mainDialogVm;
        /// <summary>
        /// Loaded plugins in load order; every broadcast hook below walks this list in that order.
        /// </summary>
        private readonly List<Plugin> _plugins = new List<Plugin>();
        /// <summary>
        /// One entry per device seen by OnUpdateDependencies, holding the flag that stops the
        /// dependency update from starting another plugin round; OnRemoveFromDevice drops the
        /// entry.
        /// </summary>
        private readonly List<UpdateDependencyCacheElem> _updateDependenciesCache = new List<UpdateDependencyCacheElem>();
        /// <summary>
        /// Single tree of wrapper nodes handed to plugins by EGetSelectedTreeNode; it is rebuilt
        /// lazily after MarkAsModified.
        /// </summary>
        private readonly EcViewTreeRoot _root = new EcViewTreeRoot();

        #region Private Types

        /// <summary>
        /// Ties one plugin tab page to the workspace view model shown in the main dialog, together
        /// with a copy of the page's visibility flags taken when the page was created.
        /// UpdateWorkspaces reads these copies, so later changes to the page's own flags have no
        /// effect.
        /// </summary>
        private class PluginWorkspace
        {
            public WorkspaceViewModel WorkspaceVm { get; set; }
            public EcViewPluginUserControl TabPage { get; set; }
            public string TabPageName { get; set; }
            public bool ShowInMasterMode { get; set; }
            public bool ShowInSlaveMode { get; set; }
            public bool ShowInMdpMode { get; set; }
            public bool ShowInGatewayMode { get; set; }
            public bool ShowInConfigMode { get; set; }
            public bool ShowInDiagMode { get; set; }
            public bool ShowInUserMode { get; set; }
            public bool ShowInExpertMode { get; set; }
        }

        /// <summary>
        /// Runtime record of one loaded plugin: its entry object, the assembly used to create tab
        /// pages by type name, and the workspaces built from those pages.
        /// </summary>
        private class Plugin
        {
            public Plugin()
            {
                Workspaces = new List<PluginWorkspace>();
            }

            public EcViewPluginBase Main { get; set; }
            public Assembly PluginAssembly { get; set; }
            public List<PluginWorkspace> Workspaces { get; private set; }
        }

        /// <summary>
        /// Passed to plugins in UpdateMenu so they can ask for menu items to be removed; it only
        /// records slash-separated paths in Deleted, and UpdateMenu does the real removal
        /// afterwards with RemoveFromMenu.
        /// </summary>
        public class EcViewMenuModifier : IEcViewMenuModifier
        {
            /// <summary>
            /// Menu type name ("Main", "ConfigSlave", ...) set by UpdateMenu; it becomes the first
            /// segment of each recorded path.
            /// </summary>
            private readonly string _type;

            public List<string> Deleted { get; private set; }

            public EcViewMenuModifier(string type)
            {
                _type = type;
                Deleted = new List<string>();
            }

            /// <summary>
            /// Returns null for anything that is not a MenuItemViewModel, so plugins can walk
            /// unknown objects without a cast error.
            /// </summary>
            public object[] GetItems(object menu)
            {
                MenuItemViewModel item = menu as MenuItemViewModel;
                if (item == null) return null;
                return item.MenuItems.Cast<object>().ToArray();
            }

            public string GetName(object menu)
            {
                MenuItemViewModel item = menu as MenuItemViewModel;
                if (item == null) return null;
                return item.Text;
            }

            /// <summary>
            /// Records the path of menuToRemove instead of removing it. Separators and items
            /// without text are accepted (true) but not recorded, since they have no name to match
            /// on. Underscores are stripped, so for type "Main", parent "_File" and item "E_xit"
            /// the recorded path is "Main/File/Exit". Only the direct parent's text is included; a
            /// parent without text gives "Main/Exit".
            /// </summary>
            public bool Remove(object menu, object menuToRemove)
            {
                var menuItem = menu as MenuItemViewModel;
                var menuItemToRemove = menuToRemove as MenuItemViewModel;
                if (menuItem == null || menuItemToRemove == null) return false;
                if (menuItem.IsSeparator) return true;
                if (menuItemToRemove.IsSeparator) return true;
                if (menuItemToRemove.Text == null) return true;
                string name = _type + "/";
                if (menuItem.Text != null) name += menuItem.Text.Replace("_", "") + "/";
                name += menuItemToRemove.Text.Replace("_", "");
                Deleted.Add(name);
                return true;
            }

            /// <summary>
            /// Like Remove, but picks the first direct child whose LanguageId matches; returns
            /// false when menu is not a menu item or no child has that id.
            /// </summary>
            public bool RemoveByLangId(object menu, int langId)
            {
                MenuItemViewModel menuItem = menu as MenuItemViewModel;
                if (menuItem == null) return false;
                MenuItemViewModel menuItemToRemove = menuItem.MenuItems.FirstOrDefault(m => m.LanguageId == langId);
                if (menuItemToRemove == null) return false;
                string name = _type + "/";
                if (menuItem.Text != null) name += menuItem.Text.Replace("_", "") + "/";
                name += menuItemToRemove.Text.Replace("_", "");
                Deleted.Add(name);
                return true;
            }
        }

        /// <summary>
        /// Custom-property view handed to plugins; each constructor sets the list for exactly one
        /// level (device, slave, MDP slot or process variable), and the Is… methods report which
        /// one by checking which field is non-null.
        /// </summary>
        public class EcViewEditCustomProperties : IEcViewEditCustomProperties
        {
            private readonly EcCustomPropertyList _deviceCpl;

            private readonly EcSlave _slave;
            private readonly EcCustomPropertyList _slaveCpl;

            private readonly IEcCustomPropertyList _slotCpl;
            private readonly EcGatewayMdp.Slot _slot;

            private readonly IEcCustomPropertyList _pvCpl;
            private readonly EcSlaveCfgVariables.Variable _pv;
            private readonly VariableViewModel _vvm;

            /// <summary>
            /// Device level: only _deviceCpl is set, so slave, slot and variable getters return
            /// null.
            /// </summary>
            public EcViewEditCustomProperties(EcCustomPropertyList cp)
            {
                _deviceCpl = cp;
            }

            public EcViewEditCustomProperties(EcCustomPropertyList cp, EcSlave slave)
            {
                _slave = slave;
                _slaveCpl = cp;
            }

            /// <summary>
            /// MDP slot level: cp is the slot-specific list, usually built by CreateMdpSlavesHelper
            /// over the slave's properties.
            /// </summary>
            public EcViewEditCustomProperties(IEcCustomPropertyList cp, EcSlave slave, EcGatewayMdp.Slot slot)
            {
                _slave = slave;
                _slotCpl = cp;
                _slot = slot;
            }

            /// <summary>
            /// Variable level: the slave is taken from the variable itself. vvm is optional and is
            /// refreshed after property writes so an open variable view shows the change.
            /// </summary>
            public EcViewEditCustomProperties(IEcCustomPropertyList cp, EcSlaveCfgVariables.Variable processVariable, VariableViewModel vvm = null)
            {
                _slave = processVariable.Slave;
                _pvCpl = cp;
                _pv = processVariable;
                _vvm = vvm;
            }

            public bool IsCustomPropertyOfDevice()
            {
                return _deviceCpl != null;
            }

            public bool IsCustomPropertyOfSlave()
            {
                return _slaveCpl != null;
            }

            public bool IsCustomPropertyOfMdpSlot()
            {
                return _slotCpl != null;
            }

            public bool IsCustomPropertyOfVariable()
            {
                return _pvCpl != null;
            }

            public bool IsAlignmentEntry()
            {
                return _pv != null && _pv.IsAlignmentEntry;
            }

            public string GetSlaveName()
            {
                return _slave != null ? _slave.Description : null;
            }

            public string GetSlotName()
            {
                return _slot != null ? _slot.Name : null;
            }

            public string GetVariablePath()
            {
                return _pv != null ? _pv.Path : null;
            }

            public string GetVariableName()
            {
                return _pv != null ? _pv.Name : null;
            }

            /// <summary>
            /// When the device's EditCompleteVariableName setting is false, returns Path + Name
            /// (for example "Inputs." + "Status" gives "Inputs.Status"); when it is true, returns
            /// the stored CustomName, or "" if there is none. Returns null if this is not a
            /// variable-level object.
            /// </summary>
            public string GetVariableCustomName()
            {
                return _pv != null ? (!_pv.Slave.Device.Emi.MasterGrp["EditCompleteVariableName"].GetAsBoolean(EcEmiProperty.EObject.EValue) ? _pv.Path + _pv.Name : _pv.CustomName ?? "") : null;
            }

            public string GetVariableDefaultName()
            {
                // Builds "SlaveName.PdoName.EntryName" and uses "[-]" for an unnamed entry;
                // returns null unless the variable has both a PDO and a PDO entry.
                if (_pv != null && _pv.Pdo != null && _pv.PdoEntry != null)
                {
                    string pdoEntryName = _pv.PdoEntry.Name ?? "[-]";
                    return string.Format("{0}.{1}.{2}", _pv.Slave.Name, _pv.Pdo.Name, pdoEntryName);
                }
                return null;
            }

            /// <summary>
            /// Reads the same EditCompleteVariableName setting as the getter and passes it to
            /// WriteName, so the name is written in the same form it is read back.
            /// skipUpdateDependencies is passed through unchanged.
            /// </summary>
            public void SetVariableCustomName(string variableName, bool skipUpdateDependencies = false)
            {
                if (_pv != null)
                {
                    bool complete = _pv.Slave.Device.Emi.MasterGrp["EditCompleteVariableName"].GetAsBoolean(EcEmiProperty.EObject.EValue);
                    _pv.Slave.VariablesData.WriteName(_pv, variableName, complete, skipUpdateDependencies);
                }
            }

            public string GetVariableComment()
            {
                return _pv != null ? _pv.Comment : null;
            }

            public void SetVariableComment(string variableComment)
            {
                if (_pv != null)
                {
                    _pv.Slave.VariablesData.WriteComment(_pv, variableComment);
                }
            }

            /// <summary>
            /// The four list-based accessors check variable, slot, slave, then device; since a
            /// constructor sets only one list, this order just selects the one that exists. With no
            /// list set they return false or null.
            /// </summary>
            public bool ContainsCustomPropertyKey(string id)
            {
                if (_pvCpl != null) return _pvCpl.ContainsKey(id);
                if (_slotCpl != null) return _slotCpl.ContainsKey(id);
                if (_slaveCpl != null) return _slaveCpl.ContainsKey(id);
                if (_deviceCpl != null) return _deviceCpl.ContainsKey(id);
                return false;
            }

            public string[] GetCustomPropertiesKeys()
            {
                if (_pvCpl != null) return _pvCpl.Keys;
                if (_slotCpl != null) return _slotCpl.Keys;
                if (_slaveCpl != null) return _slaveCpl.Keys;
                if (_deviceCpl != null) return _deviceCpl.Keys;
                return null;
            }

            public string GetCustomProperty(string key)
            {
                if (_pvCpl != null) return _pvCpl[key];
                if (_slotCpl != null) return _slotCpl[key];
                if (_slaveCpl != null) return _slaveCpl[key];
                if (_deviceCpl != null) return _deviceCpl[key];
                return null;
            }

            /// <summary>
            /// Writes to every non-null list; only one is set, so only one list changes.
            /// </summary>
            public void SetCustomProperty(string key, string val)
            {
                if (_pvCpl != null) _pvCpl[key] = val;
                if (_slotCpl != null) _slotCpl[key] = val;
                if (_slaveCpl != null) _slaveCpl[key] = val;
                if (_deviceCpl != null) _deviceCpl[key] = val;
                // This is needed to react on changes of CustomProperties of variables
                if (_vvm != null) _vvm.Refresh();
            }

            /// <summary>
            /// Only forwards to the variable view model; with no view model it does nothing.
            /// </summary>
            public void OnPropertyChanged(string propertyName)
            {
                // This is needed to react on changes of CustomProperties of variables
                if (_vvm != null) _vvm.Refresh();
            }
        }

        /// <summary>
        /// Base of all tree wrappers given to plugins. Subclasses set Name and CustomProperties in
        /// their constructors; with no property list, reads return "" and writes are ignored.
        /// </summary>
        internal class EcViewTreeNode : IEcViewTreeNode
        {
            protected string Name = "Node";
            protected IEcCustomPropertyList CustomProperties;

            public string GetName()
            {
                return Name;
            }

            public string GetCustomProperty(string name)
            {
                return CustomProperties == null ? "" : CustomProperties[name];
            }

            public void SetCustomProperty(string name, string value)
            {
                if (CustomProperties == null) return;
                CustomProperties[name] = value;
            }

            public override string ToString()
            {
                return GetName();
            }
        }

        /// <summary>
        /// Maps engine objects (device, slave, MDP slot, gateway slave) to their wrapper nodes. The
        /// map is rebuilt lazily: _modified starts true, so the first query builds it, and
        /// MarkAsModified forces a rebuild on the next query.
        /// </summary>
        internal class EcViewTreeRoot : EcViewTreeNode
        {
            private readonly Dictionary<object, EcViewTreeNode> _nodes;
            private bool _modified;

            public EcViewTreeRoot()
            {
                Name = "Root";
                _nodes = new Dictionary<object, EcViewTreeNode>();
                _modified = true;
            }

            public void MarkAsModified()
            {
                _modified = true;
            }

            /// <summary>
            /// The last non-null selection wins, so the priority is gateway slave, then MDP slot,
            /// then slave, then device. Returns null before any rebuild when nothing is selected;
            /// otherwise returns the node for that object, or null if the object is not in the map.
            /// </summary>
            public EcViewTreeNode GetSelectedNode(MainDialogViewModel mainDialogVm)
            {
                object curNode = null;

                DeviceViewModel deviceVm = mainDialogVm.SelectedDeviceTreeNode;
                if (deviceVm != null) curNode = deviceVm.Device;

                SlaveViewModel slaveVm = mainDialogVm.SelectedSlaveTreeNode;
                if (slaveVm != null) curNode = slaveVm.Slave;

                MdpSlotViewModel mdpVm = mainDialogVm.SelectedMdpSlotTreeNode;
                if (mdpVm != null) curNode = mdpVm.SlotVm;

                GatewaySlaveViewModel gatewaySlaveVm = mainDialogVm.SelectedGatewaySlaveTreeNode;
                if (gatewaySlaveVm != null) curNode = gatewaySlaveVm.GatewaySlave;

                if (curNode == null) return null;

                // The flag is cleared before UpdateTree runs, so the map is rebuilt at most once
                // per MarkAsModified.
                if (_modified)
                {
                    _modified = false;
                    UpdateTree(mainDialogVm);
                }
                return GetNode(curNode);
            }

            /// <summary>
            /// Same lazy rebuild as GetSelectedNode, but it looks only at the device found by
            /// SelectedDeviceTreeNodeRecursive and ignores the slave, slot and gateway selections.
            /// </summary>
            public EcViewTreeNode GetSelectedDevice(MainDialogViewModel mainDialogVm)
            {
                object curNode = null;

                DeviceViewModel deviceVm = mainDialogVm.SelectedDeviceTreeNodeRecursive;
                if (deviceVm != null) curNode = deviceVm.Device;

                if (curNode == null) return null;

                if (_modified)
                {
                    _modified = false;
                    UpdateTree(mainDialogVm);
                }
                return GetNode(curNode);
            }

            public EcViewTreeNode GetNode(object node)
            {
                // Returns null for unknown objects instead of throwing as the dictionary indexer
                // would.
                return !_nodes.ContainsKey(node) ? null : _nodes[node];
            }

            /// <summary>
            /// Uses the indexer, so adding the same object again replaces its node instead of
            /// throwing.
            /// </summary>
            private void AddNode(object node, EcViewTreeNode treeNode)
            {
                _nodes[node] = treeNode;
            }

            /// <summary>
            /// Walks every device, its slaves in bus order, and for each slave its MDP slot/module
            /// pairs and gateway slaves. It links child wrappers to their parents and registers
            /// each one in the map under its engine object. The map is not cleared first: entries
            /// for objects that are still present are overwritten with fresh wrappers.
            /// </summary>
            private void UpdateTree(MainDialogViewModel mainDialogVm)
            {
                foreach (EcDevice device in mainDialogVm.IoDevicesVm.Configuration.Devices)
                {
                    EcViewTreeDevice ecViewTreeDevice = new EcViewTreeDevice(device);
                    foreach (EcSlave slave in device.ProcessImage.GetSlavesInBusOrder())
                    {
                        EcViewTreeSlave ecViewTreeSlave = new EcViewTreeSlave(ecViewTreeDevice, slave);
                        // MDP children are added only when the slave supports MDP and actually has
                        // an MDP gateway; otherwise the slave gets no slot nodes.
                        if (slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EMdp))
                        {
                            EcGatewayMdp ecGatewayMdp = slave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcGatewayMdp;
                            if (ecGatewayMdp != null)
                            {
                                foreach (EcGatewayMdp.SlotModule slotModule in ecGatewayMdp.SlotModulePairs)
                                {
                                    EcViewTreeMdp ecViewTreeMdp = new EcViewTreeMdp(ecViewTreeSlave, slotModule);
                                    ecViewTreeSlave.AddMdp(ecViewTreeMdp);
                                    AddNode(slotModule.Slot, ecViewTreeMdp);
                                }
                            }
                        }
                        if (slave.Gateway != null)
                        {
                            foreach (EcGatewaySlave gatewaySlave in slave.Gateway.Slaves)
                            {
                                EcViewTreeGateway ecViewTreeGateway = new EcViewTreeGateway(ecViewTreeSlave, gatewaySlave);
                                ecViewTreeSlave.AddGateway(ecViewTreeGateway);
                                AddNode(gatewaySlave, ecViewTreeGateway);
                            }
                        }
                        ecViewTreeDevice.AddSlave(ecViewTreeSlave);
                        AddNode(slave, ecViewTreeSlave);
                    }
                    AddNode(device, ecViewTreeDevice);
                }
            }
        }

        /// <summary>
        /// Device wrapper; its name and custom properties come from the engine device, and its
        /// slave list is filled by UpdateTree in bus order.
        /// </summary>
        internal class EcViewTreeDevice : EcViewTreeNode, IEcViewTreeDevice
        {
            private readonly EcDevice _device;
            private readonly List<IEcViewTreeSlave> _slaves;

            public EcViewTreeDevice(EcDevice device)
            {
                _device = device;
                _slaves = new List<IEcViewTreeSlave>();
                Name = _device.Name;
                CustomProperties = _device.CustomProperties;
            }

            public IEcViewTreeSlave[] GetSlaves()
            {
                return _slaves.ToArray();
            }

            /// <summary>
            /// Builds new wrappers on each call, one for each slave-to-slave copy link of the
            /// device.
            /// </summary>
            public IEcViewCopyLink[] GetCopyLinks()
            {
                List<IEcViewCopyLink> result = new List<IEcViewCopyLink>();
                foreach (EcDeviceCfgSlaveToSlave.CopyLink copyLink in _device.SlaveToSlaveData.CopyLinks)
                {
                    result.Add(new EcViewCopyLink(_device, copyLink));
                }
                return result.ToArray();
            }

            /// <summary>
            /// Replaces all copy links. Existing links are cleared first, then each given link is
            /// applied. Wrappers created here reuse the engine link; other implementations are
            /// converted by slave address. If a link cannot be converted, the method returns false:
            /// links applied before it stay in place and UpdateDependencies is not called. On
            /// success dependencies are updated once at the end.
            /// </summary>
            public bool SetCopyLinks(IEcViewCopyLink[] copyLinks)
            {
                _device.SlaveToSlaveData.ClearLinks();
                foreach (IEcViewCopyLink ecViewCopyLink in copyLinks)
                {
                    EcDeviceCfgSlaveToSlave.CopyLink link;
                    if (ecViewCopyLink is EcViewCopyLink)
                    {
                        link = ((EcViewCopyLink)ecViewCopyLink).GetCopyLink();
                    } else
                    {
                        link = EcViewCopyLink.Convert(_device, ecViewCopyLink);
                    }
                    if (link == null) return false;
                    _device.SlaveToSlaveData.ApplyLink(link, true);
                }
                _device.UpdateDependencies(false);
                return true;
            }

            public void AddSlave(EcViewTreeSlave slave)
            {
                _slaves.Add(slave);
            }
        }

        /// <summary>
        /// One end of a copy link. The engine stores the slave's UniqueId, and this wrapper turns
        /// it into the station address that plugins work with.
        /// </summary>
        internal class EcViewCopyLinkEntry : IEcViewCopyLinkEntry
        {
            private readonly EcDevice _device;
            private readonly EcDeviceCfgSlaveToSlave.CopyLinkEntry _copyLinkEntry;

            public EcViewCopyLinkEntry(EcDevice device, EcDeviceCfgSlaveToSlave.CopyLinkEntry copyLinkEntry)
            {
                _device = device;
                _copyLinkEntry = copyLinkEntry;
            }

            /// <summary>
            /// Returns 0 when no slave of the device has the stored UniqueId.
            /// </summary>
            public uint GetAddress()
            {
                EcSlave slave = _device.Slaves.FirstOrDefault(s => s.UniqueId == _copyLinkEntry.UniqueId);
                return slave != null ? slave.Address : 0;
            }

            public uint GetBitOffset()
            {
                return _copyLinkEntry.BitOffset;
            }

            public uint? GetPdoIndex()
            {
                return _copyLinkEntry.PdoIndex;
            }

            public uint? GetPdoEntryIndex()
            {
                return _copyLinkEntry.PdoEntryIndex;
            }

            public uint? GetPdoEntrySubIndex()
            {
                return _copyLinkEntry.PdoEntrySubIndex;
            }
        }

        /// <summary>
        /// Plugin view of one engine copy link; its source and destination wrappers are created on
        /// first request and then reused.
        /// </summary>
        internal class EcViewCopyLink : IEcViewCopyLink
        {
            private readonly EcDevice _device;
            private readonly EcDeviceCfgSlaveToSlave.CopyLink _copyLink;

            private EcViewCopyLinkEntry _src;
            private EcViewCopyLinkEntry _dst;

            public EcViewCopyLink(EcDevice device, EcDeviceCfgSlaveToSlave.CopyLink copyLink)
            {
                _device = device;
                _copyLink = copyLink;
            }

            public IEcViewCopyLinkEntry GetSrc()
            {
                return _src ?? (_src = new EcViewCopyLinkEntry(_device, _copyLink.Src));
            }

            public IEcViewCopyLinkEntry GetDst()
            {
                return _dst ?? (_dst = new EcViewCopyLinkEntry(_device, _copyLink.Dst));
            }

            public uint GetBitSize()
            {
                return _copyLink.BitSize;
            }

            public bool GetIsReadOnly()
            {
                return _copyLink.IsReadOnly;
            }

            public EcDeviceCfgSlaveToSlave.CopyLink GetCopyLink()
            {
                return _copyLink;
            }

            /// <summary>
            /// Turns a link from any implementation into an engine link. Station addresses are
            /// mapped back to UniqueIds, and the result is null if either address matches no slave
            /// of the device. PDO index, entry index and subindex are copied per side only when
            /// that side's PdoIndex has a value. InCycle is always set to false.
            /// </summary>
            public static EcDeviceCfgSlaveToSlave.CopyLink Convert(EcDevice device, IEcViewCopyLink copyLink)
            {
                EcSlave srcSlave = device.Slaves.FirstOrDefault(s => s.Address == copyLink.GetSrc().GetAddress());
                EcSlave dstSlave = device.Slaves.FirstOrDefault(s => s.Address == copyLink.GetDst().GetAddress());
                if (srcSlave == null || dstSlave == null) return null;

                EcDeviceCfgSlaveToSlave.CopyLink result = new EcDeviceCfgSlaveToSlave.CopyLink
                {
                    Src = new EcDeviceCfgSlaveToSlave.CopyLinkEntry
                    {
                        UniqueId = srcSlave.UniqueId,
                        BitOffset = copyLink.GetSrc().GetBitOffset()
                    },
                    Dst = new EcDeviceCfgSlaveToSlave.CopyLinkEntry
                    {
                        UniqueId = dstSlave.UniqueId,
                        BitOffset = copyLink.GetDst().GetBitOffset()
                    },
                    BitSize = copyLink.GetBitSize(),
                    IsReadOnly = copyLink.GetIsReadOnly(),
                    InCycle = false
                };
                if (copyLink.GetSrc().GetPdoIndex().HasValue)
                {
                    result.Src.PdoIndex = copyLink.GetSrc().GetPdoIndex();
                    result.Src.PdoEntryIndex = copyLink.GetSrc().GetPdoEntryIndex();
                    result.Src.PdoEntrySubIndex = copyLink.GetSrc().GetPdoEntrySubIndex();
                }
                if (copyLink.GetDst().GetPdoIndex().HasValue)
                {
                    result.Dst.PdoIndex = copyLink.GetDst().GetPdoIndex();
                    result.Dst.PdoEntryIndex = copyLink.GetDst().GetPdoEntryIndex();
                    result.Dst.PdoEntrySubIndex = copyLink.GetDst().GetPdoEntrySubIndex();
                }
                return result;
            }
        }

        /// <summary>
        /// Read-only plugin view of one PDO entry; Convert rebuilds an engine entry from any
        /// implementation of the interface.
        /// </summary>
        internal class EcViewPdoEntry : IEcViewPdoEntry
        {
            private readonly EcSlaveCfgPdo.PdoEntry _pdoEntry;

            public EcViewPdoEntry(EcSlaveCfgPdo.PdoEntry pdoEntry)
            {
                _pdoEntry = pdoEntry;
            }

            /// <summary>
            /// Uses "-" for an unnamed entry so lists shown to the user never have blank items;
            /// GetName still returns the raw null.
            /// </summary>
            public override string ToString()
            {
                return _pdoEntry.Name ?? "-";
            }

            public string GetName()
            {
                return _pdoEntry.Name;
            }

            public string GetComment()
            {
                return _pdoEntry.Comment;
            }

            public string GetDataType()
            {
                return _pdoEntry.Datatype;
            }

            public uint GetIndex()
            {
                return _pdoEntry.Index;
            }

            /// <summary>
            /// A missing subindex is reported as 0.
            /// </summary>
            public uint GetSubIndex()
            {
                return _pdoEntry.Subindex ?? 0;
            }

            public uint GetBitSize()
            {
                return _pdoEntry.BitLen;
            }

            public static EcSlaveCfgPdo.PdoEntry Convert(IEcViewPdoEntry pdoEntry)
            {
                EcSlaveCfgPdo.PdoEntry result = new EcSlaveCfgPdo.PdoEntry
                {
                    Name = pdoEntry.GetName(),
                    Comment = pdoEntry.GetComment(),
                    Datatype = pdoEntry.GetDataType(),
                    Index = pdoEntry.GetIndex(),
                    Subindex = pdoEntry.GetSubIndex(),
                    BitLen = pdoEntry.GetBitSize()
                };
                return result;
            }
        }

        /// <summary>
        /// Plugin view of one PDO. The entry wrappers are created on the first GetEntries call and
        /// the same array is returned after that.
        /// </summary>
        internal class EcViewPdo : IEcViewPdo
        {
            private readonly EcSlaveCfgPdo.Pdo _pdo;
            private IEcViewPdoEntry[] _pdoEntries;

            public EcViewPdo(EcSlaveCfgPdo.Pdo pdo)
            {
                _pdo = pdo;
            }

            public override string ToString()
            {
                return _pdo.Name ?? "-";
            }

            public string GetName()
            {
                return _pdo.Name;
            }

            public uint GetIndex()
            {
                return _pdo.Index;
            }

            public bool GetIsOutput()
            {
                return _pdo.IsOutput;
            }

            public IEcViewPdoEntry[] GetEntries()
            {
                if (_pdoEntries == null) _pdoEntries = _pdo.PdoEntries.Select(pdoEntry => new EcViewPdoEntry(pdoEntry)).Cast<IEcViewPdoEntry>().ToArray();
                return _pdoEntries;
            }

            /// <summary>
            /// Rebuilds an engine PDO including its entries. Mandatory, Fixed and Sm are not part
            /// of the plugin interface, so they are left at their defaults here;
            /// EcViewTreeSlave.SetPdos restores them from the slave.
            /// </summary>
            public static EcSlaveCfgPdo.Pdo Convert(IEcViewPdo pdo)
            {
                EcSlaveCfgPdo.Pdo result = new EcSlaveCfgPdo.Pdo
                {
                    Name = pdo.GetName(),
                    Index = pdo.GetIndex(),
                    IsOutput = pdo.GetIsOutput(),
                    PdoEntries = pdo.GetEntries().Select(EcViewPdoEntry.Convert).ToList()
                };
                return result;
            }
        }

        /// <summary>
        /// Read-only plugin view of one CoE object dictionary subentry of the slave's ENI data.
        /// </summary>
        internal class EcViewCoeOdSubEntry : IEcViewCoeOdSubEntry
        {
            private readonly EcEniSlaveCoe.CoeOdSubEntry _subEntry;

            public EcViewCoeOdSubEntry(EcEniSlaveCoe.CoeOdSubEntry subEntry)
            {
                _subEntry = subEntry;
            }

            public override string ToString()
            {
                return _subEntry.Name ?? "-";
            }

            public string GetName()
            {
                return _subEntry.Name;
            }

            public uint GetSubIndex()
            {
                return _subEntry.SubIndex;
            }

            public string GetDataType()
            {
                return _subEntry.TypeAsString;
            }

            public object GetValue()
            {
                return _subEntry.Value;
            }

            public object GetMinValue()
            {
                return _subEntry.MinValue;
            }

            public object GetMaxValue()
            {
                return _subEntry.MaxValue;
            }

            public uint GetBitSize()
            {
                return _subEntry.BitSize;
            }

            /// <summary>
            /// Formats each enum constant as "value = name", for example a constant 2 named "Run"
            /// gives "2 = Run"; returns null, not an empty array, when the subentry has no enum
            /// list.
            /// </summary>
            public string[] GetEnumValues()
            {
                if (_subEntry.EnumValues == null) return null;
                List<string> result = new List<string>();
                foreach (EcEniCoeOdEnumConstant item in _subEntry.EnumValues)
                {
                    result.Add(string.Format("{0} = {1}", item.Value, item.Name));
                }
                return result.ToArray();
            }
        }

        /// <summary>
        /// Plugin view of one CoE object dictionary entry; the subentry wrappers are created on
        /// first request and cached.
        /// </summary>
        internal class EcViewCoeOdEntry : IEcViewCoeOdEntry
        {
            private readonly EcEniSlaveCoe.CoeOdEntry _entry;
            private IEcViewCoeOdSubEntry[] _subEntries;

            public EcViewCoeOdEntry(EcEniSlaveCoe.CoeOdEntry entry)
            {
                _entry = entry;
            }

            public override string ToString()
            {
                return _entry.Name ?? "-";
            }

            public string GetName()
            {
                return _entry.Name;
            }

            public uint GetIndex()
            {
                return _entry.Index;
            }

            public IEcViewCoeOdSubEntry[] GetSubEntries()
            {
                if (_subEntries == null) _subEntries = _entry.SubEntries.Select(e => new EcViewCoeOdSubEntry(e)).Cast<IEcViewCoeOdSubEntry>().ToArray();
                return _subEntries;
            }
        }

        /// <summary>
        /// Slave wrapper. Its name and custom properties come from the engine slave. UpdateTree
        /// fills the MDP and gateway child lists, and the PDO and CoE wrappers are created on first
        /// request.
        /// </summary>
        internal class EcViewTreeSlave : EcViewTreeNode, IEcViewTreeSlave
        {
            private readonly EcViewTreeDevice _device;
            private readonly EcSlave _slave;
            private readonly List<IEcViewTreeMdp> _mdps;
            private readonly List<IEcViewTreeGateway> _gateways;
            private IEcViewPdo[] _pdos;
            private IEcViewCoeOdEntry[] _coeOdEntries;

            public EcViewTreeSlave(EcViewTreeDevice device, EcSlave slave)
            {
                _device = device;
                _slave = slave;
                _mdps = new List<IEcViewTreeMdp>();
                _gateways = new List<IEcViewTreeGateway>();
                Name = _slave.Name;
                CustomProperties = _slave.CustomProperties;
            }

            public IEcViewTreeDevice GetDevice()
            {
                return _device;
            }

            public EcSlave GetSlave()
            {
                return _slave;
            }

            public uint GetAddress()
            {
                return _slave.Address;
            }

            public uint GetVendorId()
            {
                return _slave.VendorId;
            }

            public string GetVendorName()
            {
                return _slave.VendorName;
            }

            public uint GetProductCode()
            {
                return _slave.ProductCode;
            }

            public uint GetRevisionNo()
            {
                return _slave.RevisionNo;
            }

            /// <summary>
            /// Maps the plugin feature enum to the engine feature enum for MDP, CoE, DC and FoE;
            /// any other value is reported as unsupported.
            /// </summary>
            public bool IsSupported(EEcViewTreeSlaveFeature feature)
            {
                if (feature == EEcViewTreeSlaveFeature.EMdp)
                {
                    return _slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EMdp);
                }
                if (feature == EEcViewTreeSlaveFeature.ECoe)
                {
                    return _slave.IsSupportedByEniSlave(EcEniSlave.EFeature.ECoe);
                }
                if (feature == EEcViewTreeSlaveFeature.EDc)
                {
                    return _slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EDc);
                }
                if (feature == EEcViewTreeSlaveFeature.EFoe)
                {
                    return _slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EFoe);
                }
                return false;
            }

            public IEcViewTreeMdp[] GetMdps()
            {
                return _mdps.ToArray();
            }

            public IEcViewTreeGateway[] GetGateways()
            {
                return _gateways.ToArray();
            }

            /// <summary>
            /// Returns null for a null or empty type name without asking the CoE data.
            /// </summary>
            public string[] GetEnumConstantsOfDatatype(string datatype)
            {
                if (string.IsNullOrEmpty(datatype)) return null;
                return EcEniSlaveCoe.CoeGetEnumConstants(_slave.EniSlave, datatype);
            }

            /// <summary>
            /// Filters the slave's ENI variables by direction (output when IsInput is false) and
            /// PDO index, and narrows further by entry index and subindex when they are given.
            /// Returns the smallest Offset of the matches, or null when none match. Example: a PDO
            /// whose variables have offsets 48, 16 and 32 gives 16 when only pdoIndex is passed.
            /// </summary>
            public uint? GetPdoOffset(bool isOutput, uint pdoIndex, uint? pdoEntryIndex, uint? pdoEntrySubIndex)
            {
                List<EcEniSlaveVariables.Variable> variables;
                if (pdoEntryIndex.HasValue && pdoEntrySubIndex.HasValue)
                {
                    variables = _slave.EniSlave.VariablesData.Variables.Where(p => !p.IsInput == isOutput && (p.PdoIndex == pdoIndex && p.PdoEntryIndex == pdoEntryIndex && p.PdoEntrySubIndex == pdoEntrySubIndex)).ToList();
                } else if (pdoEntryIndex.HasValue)
                {
                    variables = _slave.EniSlave.VariablesData.Variables.Where(p => !p.IsInput == isOutput && (p.PdoIndex == pdoIndex && p.PdoEntryIndex == pdoEntryIndex)).ToList();
                } else
                {
                    variables = _slave.EniSlave.VariablesData.Variables.Where(p => !p.IsInput == isOutput && p.PdoIndex == pdoIndex).ToList();
                }
                if (variables.Count == 0) return null;
                return variables.OrderBy(v => v.Offset).ToList()[0].Offset;
            }

            public IEcViewPdo[] GetPdos()
            {
                if (_pdos == null) _pdos = _slave.PdosData.Pdos.Select(pdo => new EcViewPdo(pdo)).Cast<IEcViewPdo>().ToArray();
                return _pdos;
            }

            /// <summary>
            /// Converts the plugin PDOs back to engine PDOs and writes them to the slave. The write
            /// result is returned.
            /// </summary>
            public bool SetPdos(IEcViewPdo[] pdos)
            {
                List<EcSlaveCfgPdo.Pdo> pdoList = pdos.Select(EcViewPdo.Convert).ToList();
                foreach (EcSlaveCfgPdo.Pdo pdo in pdoList)
                {
                    // Copies Mandatory, Fixed and Sm from the slave's existing PDO with the same
                    // index, since the plugin interface does not carry them. PDOs with a new index
                    // keep the defaults set by Convert.
                    EcSlaveCfgPdo.Pdo pdoInEni = _slave.PdosData.Pdos.FirstOrDefault(p => p.Index == pdo.Index);
                    if (pdoInEni != null)
                    {
                        pdo.Mandatory = pdoInEni.Mandatory;
                        pdo.Fixed = pdoInEni.Fixed;
                        pdo.Sm = pdoInEni.Sm;
                    }
                }
                return _slave.PdosData.WritePdos(pdoList, false);
            }

            public IEcViewCoeOdEntry[] GetCoeOdEntries()
            {
                if (_coeOdEntries == null) _coeOdEntries = _slave.EniSlave.CoeData.OdEntries.Select(e => new EcViewCoeOdEntry(e)).Cast<IEcViewCoeOdEntry>().ToArray();
                return _coeOdEntries;
            }

            public void AddMdp(IEcViewTreeMdp mdp)
            {
                _mdps.Add(mdp);
            }

            public void AddGateway(IEcViewTreeGateway gateway)
            {
                _gateways.Add(gateway);
            }
        }

        /// <summary>
        /// Wrapper for one MDP slot/module pair. Its custom properties are a per-slot view of the
        /// owning slave's list, keyed by slot number, so writes end up in the slave's properties.
        /// </summary>
        internal class EcViewTreeMdp : EcViewTreeNode, IEcViewTreeMdp
        {
            private readonly EcViewTreeSlave _slave;
            private readonly EcGatewayMdp.SlotModule _slotModule;
            private IEcViewPdo[] _pdos;
            private IEcViewPdo[] _safetyParaMapping;

            public EcViewTreeMdp(EcViewTreeSlave slave, EcGatewayMdp.SlotModule slotModule)
            {
                _slave = slave;
                _slotModule = slotModule;
                Name = _slotModule.Name;
                CustomProperties = EcCustomPropertyList.CreateMdpSlavesHelper(_slave.GetSlave().CustomProperties, _slotModule.Slot.Nr);
            }

            public uint GetSlotNr()
            {
                return _slotModule.Slot.Nr;
            }

            public uint GetModuleIdent()
            {
                return _slotModule.ModuleEntry.ModuleIdent;
            }

            public string GetModuleType()
            {
                return _slotModule.ModuleEntry.ModuleType;
            }

            /// <summary>
            /// Keeps only those slave PDOs whose index is in the list that EcGatewayMdp computes
            /// for this slot and module, in the slave's PDO order. The result is cached on the
            /// first call.
            /// </summary>
            public IEcViewPdo[] GetPdos()
            {
                if (_pdos == null)
                {
                    List<IEcViewPdo> pdos = new List<IEcViewPdo>();
                    List<uint> pdoIndices = EcGatewayMdp.CreatePdoIndexList(_slotModule.Slot, _slotModule.ModuleEntry);
                    foreach (EcSlaveCfgPdo.Pdo pdo in _slave.GetSlave().PdosData.Pdos)
                    {
                        if (pdoIndices.All(p => p != pdo.Index)) continue;
                        pdos.Add(new EcViewPdo(pdo));
                    }
                    _pdos = pdos.ToArray();
                }
                return _pdos;
            }

            /// <summary>
            /// Returns an empty array, never null, when the module has no safety parameter mapping;
            /// the result is cached on the first call.
            /// </summary>
            public IEcViewPdo[] GetSafetyParaMapping()
            {
                if (_safetyParaMapping == null)
                {
                    List<IEcViewPdo> safetyParaMapping = new List<IEcViewPdo>();
                    if (_slotModule.ModuleEntry.SafetyParaMapping != null && _slotModule.ModuleEntry.SafetyParaMapping.Count > 0)
                    {
                        safetyParaMapping.AddRange(_slotModule.ModuleEntry.SafetyParaMapping.Select(p => new EcViewPdo(p)));
                    }
                    _safetyParaMapping = safetyParaMapping.ToArray();
                }
                return _safetyParaMapping;
            }

            /// <summary>
            /// These relocation helpers pass the slot (and module) to EcGatewayMdp so plugins can
            /// turn module-relative indices into slot-specific ones.
            /// </summary>
            public uint RelocatePdoIndex(uint pdoIndex)
            {
                return EcGatewayMdp.RelocatePdoIndex(_slotModule.Slot, _slotModule.ModuleEntry, pdoIndex);
            }

            public uint RelocatePdoEntryIndex(uint pdoIndex, uint pdoEntryIndex)
            {
                return EcGatewayMdp.RelocatePdoEntryIndex(_slotModule.Slot, _slotModule.ModuleEntry, pdoIndex, pdoEntryIndex);
            }

            public uint RelocateCoeIndex(uint coeIndex)
            {
                return EcGatewayMdp.RelocateCoeIndex(_slotModule.Slot, coeIndex);
            }

            public IEcViewTreeSlave GetSlave()
            {
                return _slave;
            }
        }

        /// <summary>
        /// Wrapper for one slave behind a gateway. Its custom properties are a view of the owning
        /// slave's list keyed by the gateway slave's UniqueId.
        /// </summary>
        internal class EcViewTreeGateway : EcViewTreeNode, IEcViewTreeGateway
        {
            private readonly EcViewTreeSlave _slave;
            private readonly EcGatewaySlave _gatewaySlave;

            public EcViewTreeGateway(EcViewTreeSlave slave, EcGatewaySlave gatewaySlave)
            {
                _slave = slave;
                _gatewaySlave = gatewaySlave;
                Name = _gatewaySlave.Name;
                CustomProperties = EcCustomPropertyList.CreateGatewaySlavesHelper(_slave.GetSlave().CustomProperties, _gatewaySlave.UniqueId);
            }

            public IEcViewTreeSlave GetSlave()
            {
                return _slave;
            }

            /// <summary>
            /// The three catalog getters return null when the gateway slave has no catalog device.
            /// </summary>
            public string GetCatalogDeviceId()
            {
                return _gatewaySlave.CatalogDevice == null ? null : _gatewaySlave.CatalogDevice.Id;
            }

            public string GetCatalogDeviceName()
            {
                return _gatewaySlave.CatalogDevice == null ? null : _gatewaySlave.CatalogDevice.Name;
            }

            public string GetCatalogDeviceDescription()
            {
                return _gatewaySlave.CatalogDevice == null ? null : _gatewaySlave.CatalogDevice.Description;
            }
        }

        #endregion

        #region Plugin Handling

        /// <summary>
        /// Hands each plugin of the Plugins folder this host and its tab pages, then starts it.
        /// </summary>
        public void LoadPlugins(MainDialogViewModel mainDialogVm)
        {
            // Stored first because AddWorkspaces creates WorkspaceViewModel objects with it.
            _mainDialogVm = mainDialogVm;
            foreach (EcViewPluginBase main in CreatePlugins())
            {
                Plugin plugin = new Plugin { Main = main, PluginAssembly = main.GetType().Assembly };
                // The notify target is set before tab pages are created and OnStartup runs, so the
                // plugin can already call back into ExecuteCmd from either.
                main.SetPluginNotify(this);
                string[] tabPageNames = main.GetTabPlugins();
                if (tabPageNames != null) AddWorkspaces(plugin, tabPageNames);
                _plugins.Add(plugin);
                // OnStartup runs after the plugin is in _plugins, so hooks fired from inside it
                // already reach this plugin.
                main.OnStartup();
            }
        }

        /// <summary>
        /// Creates one object of each public, non-abstract EcViewPluginBase type in the assemblies
        /// of the Plugins folder beside the program. Without the folder or an assembly in it there
        /// is no plugin.
        /// </summary>
        public static List<EcViewPluginBase> CreatePlugins()
        {
            List<EcViewPluginBase> plugins = new List<EcViewPluginBase>();
            string folder = Path.Combine(EcResFileIo.GetInstallDir(), "Plugins");
            if (!Directory.Exists(folder)) return plugins;
            // Every DLL in the folder is loaded, and each exported concrete subclass is created
            // through its public parameterless constructor; one DLL may give several plugins.
            foreach (string file in Directory.GetFiles(folder, "*.dll"))
            {
                plugins.AddRange(Assembly.LoadFrom(file).GetExportedTypes()
                    .Where(t => !t.IsAbstract && typeof(EcViewPluginBase).IsAssignableFrom(t))
                    .Select(t => (EcViewPluginBase)Activator.CreateInstance(t)));
            }
            return plugins;
        }

        /// <summary>
        /// Creates each named tab page of the plugin as RecreateUserControl does and wraps it in a
        /// workspace that takes the page's show flags.
        /// </summary>
        private void AddWorkspaces(Plugin plugin, string[] tabPageNames)
        {
            foreach (string tabPageName in tabPageNames)
            {
                // The name is used as a full type name within the plugin's own assembly.
                EcViewPluginUserControl tabPage = (EcViewPluginUserControl)plugin.PluginAssembly.CreateInstance(tabPageName);
                tabPage.Main = plugin.Main;
                tabPage.OnLoaded();
                plugin.Workspaces.Add(new PluginWorkspace
                {
                    WorkspaceVm = new WorkspaceViewModel(_mainDialogVm, tabPage),
                    TabPage = tabPage,
                    TabPageName = tabPageName,
                    ShowInMasterMode = tabPage.ShowInMasterMode,
                    ShowInSlaveMode = tabPage.ShowInSlaveMode,
                    ShowInMdpMode = tabPage.ShowInMdpMode,
                    ShowInGatewayMode = tabPage.ShowInGatewayMode,
                    ShowInConfigMode = tabPage.ShowInConfigMode,
                    ShowInDiagMode = tabPage.ShowInDiagMode,
                    ShowInUserMode = tabPage.ShowInUserMode,
                    ShowInExpertMode = tabPage.ShowInExpertMode
                });
            }
        }

        /// <summary>
        /// If a workspace belongs to a plugin, that plugin decides which view represents it;
        /// workspaces not owned by any plugin are returned unchanged.
        /// </summary>
        public ViewModelBase FindViewByTabViewModel(ViewModelBase workspace)
        {
            foreach (Plugin plugin in _plugins)
            {
                if (plugin.Workspaces.Any(pluginWs => pluginWs.WorkspaceVm == workspace))
                {
                    return (ViewModelBase)plugin.Main.FindViewByTabViewModel(workspace);
                }
            }
            return workspace;
        }

        /// <summary>
        /// Drops the device's recursion-guard entry and clears its Device reference, so a device
        /// added again starts with a fresh entry and no pending flag.
        /// </summary>
        public void OnRemoveFromDevice(EcDevice device)
        {
            UpdateDependencyCacheElem cacheElem = _updateDependenciesCache.FirstOrDefault(e => e.Device == device);
            if (cacheElem != null)
            {
                _updateDependenciesCache.Remove(cacheElem);
                cacheElem.Device = null;
            }
        }

        /// <summary>
        /// Lets every plugin react to a dependency update of a device, based on custom properties
        /// collected for the whole device. If any plugin reports changes, dependencies are applied
        /// again once. The Trigger flag makes the next call for this device return at once and
        /// clear the flag, so that second round does not ask the plugins again. When caching is
        /// off, no re-run happens here but the flag stays set, and the next call for the device is
        /// skipped once.
        /// </summary>
        public void OnUpdateDependencies(EcDevice device)
        {
            // Prevents unnecessary calls.
            if (!_mainDialogVm.AppInstance.Configuration.Devices.Any(d => d == device)) return;

            // Prevents endless recursions.
            UpdateDependencyCacheElem cacheElem = _updateDependenciesCache.FirstOrDefault(e => e.Device == device);
            if (cacheElem == null)
            {
                cacheElem = new UpdateDependencyCacheElem { Device = device };
                _updateDependenciesCache.Add(cacheElem);
            }
            if (cacheElem.Trigger)
            {
                cacheElem.Trigger = false;
                return;
            }

            bool reApply = false;
            // Online devices report diagnostic variables, offline ones configured variables; see
            // GetCustomProperties.
            List<IEcViewEditCustomProperties> cps = GetCustomProperties(device, device.IsConnected);
            foreach (Plugin plugin in _plugins)
            {
                // Every plugin is asked, even after one has already returned true.
                if (plugin.Main.OnUpdateDependencies(cps, device.IsConnected))
                {
                    reApply = true;
                }
            }
            if (reApply)
            {
                cacheElem.Trigger = true;
                if (device.GetCaching() != EcDevice.ECaching.EOff)
                {
                    device.UpdateDependencies(false);
                }
            }
        }

        /// <summary>
        /// Collects custom-property objects in a fixed order: the device first, then every variable
        /// of every slave, then each slave followed by its MDP slots. Slots are added only for MDP
        /// slaves that are not imported safety slaves and that have an MDP gateway. online selects
        /// diagnostic variables built from the slave instead of the configured variable list.
        /// </summary>
        private static List<IEcViewEditCustomProperties> GetCustomProperties(EcDevice device, bool online)
        {
            List<IEcViewEditCustomProperties> cps = new List<IEcViewEditCustomProperties>();
            cps.Add(new EcViewEditCustomProperties(device.CustomProperties));
            foreach (EcSlave slave in device.Slaves)
            {
                IEnumerable<EcSlaveCfgVariables.Variable> variables = online ? EcSlaveDiagVariables.CreateVariables(slave) : slave.VariablesData.Variables;
                foreach (EcSlaveCfgVariables.Variable variable in variables)
                {
                    IEcCustomPropertyList cplVariable = EcCustomPropertyList.CreateVariablesHelper(slave.CustomProperties, variable);
                    cps.Add(new EcViewEditCustomProperties(cplVariable, variable));
                }
            }
            foreach (EcSlave slave in device.Slaves)
            {
                cps.Add(new EcViewEditCustomProperties(slave.CustomProperties, slave));
                if (slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EMdp) && !slave.IsImportedSafetySlave)
                {
                    EcGatewayMdp mdp = slave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcGatewayMdp;
                    if (mdp == null) continue;
                    foreach (EcGatewayMdp.Slot slot in mdp.Slots)
                    {
                        IEcCustomPropertyList cplSlot = EcCustomPropertyList.CreateMdpSlavesHelper(slave.CustomProperties, slot.Nr);
                        cps.Add(new EcViewEditCustomProperties(cplSlot, slave, slot));
                    }
                }
            }
            return cps;
        }

        /// <summary>
        /// Checks only variable-level custom properties, using configured variables. Plugins are
        /// asked in order until the first one reports an error.
        /// </summary>
        public void OnVerifyDependencies(EcDevice device)
        {
            bool err = false;
            List<IEcViewEditCustomProperties> cps = new List<IEcViewEditCustomProperties>();
            foreach (EcSlave slave in device.Slaves)
            {
                foreach (EcSlaveCfgVariables.Variable variable in slave.VariablesData.Variables)
                {
                    IEcCustomPropertyList cplVariable = EcCustomPropertyList.CreateVariablesHelper(slave.CustomProperties, variable);
                    cps.Add(new EcViewEditCustomProperties(cplVariable, variable));
                }
            }
            foreach (Plugin plugin in _plugins)
            {
                if (plugin.Main.CheckErrorStates(cps))
                {
                    err = true;
                    break;
                }
            }
            // The three calls always run in this order; SetErr comes between them only when a
            // plugin reported an error.
            _mainDialogVm.ErrorStates.Handle(ESrc.PIDX, EErr.SetClearErr);
            if (err) _mainDialogVm.ErrorStates.Handle(ESrc.PIDX, EErr.SetErr);
            _mainDialogVm.ErrorStates.Handle(ESrc.PIDX, EErr.ClrErr);
        }

        /// <summary>
        /// Compares "name/DisplayName" (or just DisplayName when name is empty) with search. It
        /// removes the first match and returns right away, so the collection is not changed while
        /// the foreach continues.
        /// </summary>
        public bool RemoveFromTabs(string name, ObservableCollection<WorkspaceViewModel> workspaces, string search)
        {
            foreach (WorkspaceViewModel workspaceVm in workspaces)
            {
                string curWs = name.Length > 0 ? name + "/" + workspaceVm.DisplayName : workspaceVm.DisplayName;
                if (curWs.Equals(search))
                {
                    workspaces.Remove(workspaceVm);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds each plugin workspace that fits the node type and mode. For each plugin in turn,
        /// the whole list, with host tabs and earlier plugins' tabs, is passed to that plugin's
        /// SortWorkspaces and rebuilt in the returned order. The OEM "HideFromTabs" list is applied
        /// last.
        /// </summary>
        public void UpdateWorkspaces(ObservableCollection<WorkspaceViewModel> workspaces, EcViewPluginBase.ENodeType nodeType, bool configMode, bool expertMode)
        {
            foreach (Plugin plugin in _plugins)
            {
                foreach (PluginWorkspace plugWs in plugin.Workspaces)
                {
                    if ((plugWs.ShowInMasterMode && nodeType == EcViewPluginBase.ENodeType.EMaster) ||
                        (plugWs.ShowInSlaveMode && nodeType == EcViewPluginBase.ENodeType.ESlave) ||
                        (plugWs.ShowInMdpMode && nodeType == EcViewPluginBase.ENodeType.ESlot) ||
                        (plugWs.ShowInGatewayMode && nodeType == EcViewPluginBase.ENodeType.EGateway))
                    {
                        // Config and diag are exclusive through configMode, and expert and user
                        // through expertMode, so at most one of the four Add calls runs for each
                        // workspace.
                        if (plugWs.ShowInConfigMode && configMode)
                        {
                            if (plugWs.ShowInExpertMode && expertMode) workspaces.Add(plugWs.WorkspaceVm);
                            if (plugWs.ShowInUserMode && !expertMode) workspaces.Add(plugWs.WorkspaceVm);
                        }
                        if (plugWs.ShowInDiagMode && !configMode)
                        {
                            if (plugWs.ShowInExpertMode && expertMode) workspaces.Add(plugWs.WorkspaceVm);
                            if (plugWs.ShowInUserMode && !expertMode) workspaces.Add(plugWs.WorkspaceVm);
                        }
                    }
                }
                // The collection is copied into a plain list so the plugin can reorder it; it is
                // then cleared and refilled, so the plugin's order replaces the current one.
                List<object> list = workspaces.Cast<object>().ToList();
                plugin.Main.SortWorkspaces(list, nodeType, configMode, expertMode);
                workspaces.Clear();
                foreach (object item in list)
                {
                    workspaces.Add((WorkspaceViewModel)item);
                }
            }
            
            string loc;
            if (nodeType == EcViewPluginBase.ENodeType.ESlave)
            {
                loc = "Slave";
            } else if (nodeType == EcViewPluginBase.ENodeType.ESlot)
            {
                loc = "Slot";
            } else if (nodeType == EcViewPluginBase.ENodeType.EGateway)
            {
                loc = "Gateway";
            } else
            {
                loc = "Master";
            }
            // Builds a prefix such as "ExpertConfig/" or "UserDiag/"; for a slave node in expert
            // config mode, loc becomes "ExpertConfig/Slave".
            string locModeSpecific = (expertMode ? "Expert" : "User") + (configMode ? "Config" : "Diag") + "/";
            loc = locModeSpecific + loc;
            foreach (string pdno in EcOemDataManager.Instance.Get("HideFromTabs").Split(';'))
            {
                string search = pdno;
                if (search.StartsWith("*/")) search = locModeSpecific + search.Substring(2);
                RemoveFromTabs(loc, workspaces, search);
            }
        }

        public void OnSelectedNodeChanged()
        {
            foreach (Plugin plugin in _plugins)
            {
                plugin.Main.OnSelectedNodeChanged();
            }
        }

        public void UpdateEmiFiles()
        {
            foreach (Plugin plugin in _plugins)
            {
                plugin.Main.UpdateEmiFiles();
            }
        }

        /// <summary>
        /// Searches menu recursively for the item whose slash path, with underscores removed,
        /// equals search. On a match it removes the item from parent and tidies at most one
        /// separator. It returns true as soon as one item is removed, which also ends the caller's
        /// foreach before the changed collection is enumerated further.
        /// </summary>
        public bool RemoveFromMenu(string name, MenuItemViewModel parent, MenuItemViewModel menu, string search)
        {
            if (name.Equals(search))
            {
                parent.MenuItems.Remove(menu);
                // After the removal, the first separator found at the start or end of the menu, or
                // right after another separator, is removed; the break limits this to one
                // separator per call.
                for (int i = 0; i < parent.MenuItems.Count; ++i)
                {
                    if (i == 0 && parent.MenuItems[i].IsSeparator)
                    {
                        MenuItemViewModel mi = parent.MenuItems[i];
                        parent.MenuItems.Remove(mi);
                        break;
                    }
                    if (i == parent.MenuItems.Count - 1 && parent.MenuItems[i].IsSeparator)
                    {
                        MenuItemViewModel mi = parent.MenuItems[i];
                        parent.MenuItems.Remove(mi);
                        break;
                    }
                    if (i > 0 && parent.MenuItems[i - 1].IsSeparator && parent.MenuItems[i].IsSeparator)
                    {
                        MenuItemViewModel mi = parent.MenuItems[i];
                        parent.MenuItems.Remove(mi);
                        break;
                    }
                }
                return true;
            }
            foreach (MenuItemViewModel subMenu in menu.MenuItems)
            {
                // Items without text, such as separators, cannot be named in a path and are
                // skipped.
                if (subMenu.Text == null) continue;
                string cur = name.Length > 0 ? name + "/" + subMenu.Text.Replace("_", "") : subMenu.Text.Replace("_", "");
                if (RemoveFromMenu(cur, menu, subMenu, search)) return true;
            }
            return false;
        }

        /// <summary>
        /// Maps the menu type to the first path segment, lets every plugin record removals through
        /// one shared modifier, and then removes the recorded paths and the OEM "HideFromMenu"
        /// entries. For example, ConfigSlave with an entry "ConfigSlave/Edit/Copy" removes Copy
        /// from the Edit submenu.
        /// </summary>
        public void UpdateMenu(EcViewPluginBase.EMenuType type, MenuItemViewModel menu)
        {
            string typeName;
            if (type == EcViewPluginBase.EMenuType.EConfigDevice)
            {
                typeName = "ConfigDevice";
            } else if (type == EcViewPluginBase.EMenuType.EDiagDevice)
            {
                typeName = "DiagDevice";
            } else if (type == EcViewPluginBase.EMenuType.EConfigSlave)
            {
                typeName = "ConfigSlave";
            } else if (type == EcViewPluginBase.EMenuType.EDiagSlave)
            {
                typeName = "DiagSlave";
            } else if (type == EcViewPluginBase.EMenuType.EXmlFilter)
            {
                typeName = "XmlFilter";
            } else
            {
                typeName = "Main";
            }
            EcViewMenuModifier modifier = new EcViewMenuModifier(typeName);
            foreach (Plugin plugin in _plugins)
            {
                plugin.Main.UpdateMenu(modifier, type, menu);
            }

            List<string> itemsToRemove = new List<string>();
            itemsToRemove.AddRange(modifier.Deleted);
            itemsToRemove.AddRange(EcOemDataManager.Instance.Get("HideFromMenu").Split(';'));
            foreach (string itemToRemove in itemsToRemove)
            {
                // The root is passed with a null parent and its type name as path, so entries are
                // matched from the first level of menu downwards.
                RemoveFromMenu(typeName, null, menu, itemToRemove);
            }
        }

        /// <summary>
        /// Returns the first non-null usage text in load order; later plugins are not asked.
        /// </summary>
        public string GetCmdLineUsageText()
        {
            foreach (Plugin plugin in _plugins)
            {
                string text = plugin.Main.GetCmdLineUsageText();
                if (text != null)
                {
                    return text;
                }
            }
            return null;
        }

        public void CheckCmdLineArgs(string[] args, bool guiIsVisible)
        {
            foreach (Plugin plugin in _plugins)
            {
                plugin.Main.CheckCmdLineArgs(args, guiIsVisible);
            }
        }

        public void OnNewConfiguration()
        {
            foreach (Plugin plugin in _plugins)
            {
                plugin.Main.OnNewConfiguration();
            }
            // The configuration changed, so the plugin tree is rebuilt on the next query. The same
            // happens after OnLoadConfiguration and OnUpdateTree.
            _root.MarkAsModified();
        }

        public void OnLoadingConfiguration()
        {
            foreach (Plugin plugin in _plugins)
            {
                plugin.Main.OnLoadingConfiguration();
            }
        }

        public void OnLoadConfiguration()
        {
            foreach (Plugin plugin in _plugins)
            {
                plugin.Main.OnLoadConfiguration();
            }
            _root.MarkAsModified();
        }

        public void OnSavingConfiguration()
        {
            foreach (Plugin plugin in _plugins)
            {
                plugin.Main.OnSavingConfiguration();
            }
        }

        public void OnSaveConfiguration()
        {
            foreach (Plugin plugin in _plugins)
            {
                plugin.Main.OnSaveConfiguration();
            }
        }

        public void OnGuiLoaded()
        {
            foreach (Plugin plugin in _plugins)
            {
                plugin.Main.OnGuiLoaded();
            }
        }

        public void OnLanguageSwitch()
        {
            foreach (Plugin plugin in _plugins)
            {
                plugin.Main.OnLanguageSwitch();
            }
        }

        public void OnShutdown()
        {
            foreach (Plugin plugin in _plugins)
            {
                plugin.Main.OnShutdown();
            }
        }

        /// <summary>
        /// Sends the notification through the device view model found by
        /// SelectedDeviceTreeNodeRecursive and does nothing if there is no main view model or no
        /// such device. A non-null message is wrapped in a one-element array.
        /// </summary>
        public void SendPluginNotification(object data, string msg)
        {
            if (_mainDialogVm == null) return;
            if (_mainDialogVm.SelectedDeviceTreeNodeRecursive == null) return;
            var notification = new GenericNotificationEventArgs { Code = NotificationCode.EOnPluginNotify, Data = data, Msgs = msg != null ? new[] { msg } : null };
            _mainDialogVm.SelectedDeviceTreeNodeRecursive.SendGenericNotification(this, notification);
        }

        #endregion

        #region Callbacks for the plugin

        public string LoadString(int langId)
        {
            return _mainDialogVm.LangMan[langId].Text;
        }

        /// <summary>
        /// Callback entry for plugins. Commands are checked in sequence; a branch without its own
        /// return falls through to the final null, so callers get null for command kinds that
        /// produce no value. data layouts differ per command and are cast without checks.
        /// </summary>
        public object ExecuteCmd(EcCmd cmd, object[] data)
        {
            // Adds a first master unit with the first available Emi, only when the configuration
            // has no devices yet.
            if (cmd == EcCmd.ENewConfiguration && _mainDialogVm.AppInstance.Configuration.Devices.Count == 0)
            {
                WelcomePageViewModel.AddMasterUnitCommand addMasterUnitCommand = new WelcomePageViewModel.AddMasterUnitCommand(_mainDialogVm, _mainDialogVm.AppInstance.EmiManager.Emis[0]);
                addMasterUnitCommand.Execute(null);
            }

            // data holds the config file name, plus optional ENI file, network string and ENI in
            // that order. Returns a bool, or null when the ENI path cannot be used.
            if (cmd == EcCmd.ELoadConfiguration)
            {
                string fileName = (string)data[0];
                string eniFile = data.Length > 1 ? (string)data[1] : null;
                string networkParam = data.Length > 2 ? (string)data[2] : null;
                string eni = data.Length > 3 ? (string)data[3] : null;

                bool ret;
                bool noEcc = false;

                EcEmi emi = null;
                // When the file does not exist but an ENI file is given, a device is created from
                // that ENI instead of loading the file. noEcc then lets the network parser create
                // extra devices for a multi-device string.
                if (!File.Exists(fileName) && eniFile != null)
                {
                    // In inspector mode an ENI device is only created when the configuration is
                    // still empty.
                    if (ViewModelSettings.UseEcInspectorMode && _mainDialogVm.AppInstance.Configuration.Devices.Count > 0) return null;

                    emi = new EcEmi { FileName = eniFile };
                    if (!emi.Load(eniFile)) return null;
                    EcAppInstance appInstance = _mainDialogVm.AppInstance;
                    EcDevice device = EcDevice.CreateDevice(appInstance.Configuration, emi);
                    appInstance.Configuration.AddDevice(device);
                    _mainDialogVm.UpdateTreeView();
                    _mainDialogVm.SelectFirstDevice();
                    _mainDialogVm.IoDevicesVm.CurrentFilename = fileName;
                    ret = true;
                    noEcc = true;
                }
                else
                {
                    ret = _mainDialogVm.LoadConfiguration(fileName, true);
                }

                // The network string is applied only after a successful load, and its result
                // replaces the load result.
                if (ret && networkParam != null)
                {
                    NetworkStringParser networkStringParser = new NetworkStringParser(_mainDialogVm, _mainDialogVm.AppInstance);
                    ret = networkStringParser.Parse(networkParam, noEcc, emi, eni);
                }
                return ret;
            }

            // data[0] is the target path and data[1] chooses all devices. With all, each tree item
            // gets a numbered file, for example "net.xml" becomes "net_1.xml", "net_2.xml". The
            // counter also advances for tree items that are not devices, so numbers can have gaps.
            // Otherwise only the first device is exported, to the exact path.
            if (cmd == EcCmd.EExportEni)
            {
                bool all = (bool)data[1];
                if (!all)
                {
                    string eni = (string)data[0];
                    _mainDialogVm.GetFirstDevice().GenerateEni(eni);
                }
                else
                {
                    int i = 0;
                    string fileName = Path.GetFileNameWithoutExtension((string)data[0]);
                    string filePath = Path.GetDirectoryName((string)data[0]);
                    string fileExt = Path.GetExtension((string)data[0]);
                    foreach (TreeViewSubItemViewModel item in _mainDialogVm.TreeViewModelCollection)
                    {
                        i++;
                        string eni = Path.Combine(filePath, fileName) + "_" + i + fileExt;
                        DeviceViewModel device = item as DeviceViewModel;
                        if (device != null) device.GenerateEni(eni);
                    }
                }
            }

            // Same numbering scheme as the ENI export, producing one file per device.
            if (cmd == EcCmd.EExportExi)
            {
                bool all = (bool)data[1];
                if (!all)
                {
                    string exi = (string)data[0];
                    EcExiFile.Generate(_mainDialogVm.GetFirstDevice().Device, exi);
                } else
                {
                    int i = 0;
                    string fileName = Path.GetFileNameWithoutExtension((string)data[0]);
                    string filePath = Path.GetDirectoryName((string)data[0]);
                    string fileExt = Path.GetExtension((string)data[0]);
                    foreach (TreeViewSubItemViewModel item in _mainDialogVm.TreeViewModelCollection)
                    {
                        i++;
                        string exi = Path.Combine(filePath, fileName) + "_" + i + fileExt;
                        DeviceViewModel device = item as DeviceViewModel;
                        if (device != null) EcExiFile.Generate(device.Device, exi);
                    }
                }
            }
                
            // Uses the first device only.
            if (cmd == EcCmd.EExportEbi)
            {
                string xeni = (string)data[0];
                EcEniBuilderConfig config = EcEniBuilderConfig.CreateConfiguration(_mainDialogVm.GetFirstDevice().Device.ProcessImage.GetDevice());
                if (config != null) config.SaveConfiguration(xeni);
            }

            // data is [path, export type, all flag]; the all flag uses the same numbered-file
            // scheme as the ENI export.
            if (cmd == EcCmd.EExportProcessVariables)
            {
                string type = (string)data[1];

                if (!(bool)data[2])
                {
                    string file = (string)data[0];
                    _mainDialogVm.ExportProcessVariables(_mainDialogVm.GetFirstDevice(), file, type);
                }
                else
                {
                    int i = 0;
                    string fileName = Path.GetFileNameWithoutExtension((string)data[0]);
                    string filePath = Path.GetDirectoryName((string)data[0]);
                    string fileExt = Path.GetExtension((string)data[0]);
                    foreach (TreeViewSubItemViewModel item in _mainDialogVm.TreeViewModelCollection)
                    {
                        i++;
                        string file = Path.Combine(filePath, fileName) + "_" + i + fileExt;
                        DeviceViewModel device = item as DeviceViewModel;
                        if (device != null) _mainDialogVm.ExportProcessVariables(device, file, type);
                    }
                }
            }

            // Returns whether the first device found slaves after the scan.
            if (cmd == EcCmd.EScanBus)
            {
                _mainDialogVm.ScanBus();
                return _mainDialogVm.GetFirstDevice().Device.Slaves.Count > 0;
            }

            if (cmd == EcCmd.EEnableDiagMode)
            {
                return _mainDialogVm.SetMode(OperationMode.EDiagnose);
            }

            if (cmd == EcCmd.EExit)
            {
                // With no data the exit code is 0.
                int exitCode = data != null ? (int)data[0] : 0;
                _mainDialogVm.ApplicationExitCode = exitCode;
                _mainDialogVm.Exit();
            }

            if (cmd == EcCmd.EHideToolBar)
            {
                _mainDialogVm.ToolBar.Show = false;
            }

            // data[0] is a dotted path "Group.Item.Attribute" and data[1] the value text. The
            // single-device command changes the Emi of every configured device, the global one
            // every Emi held by the EmiManager. "Group" as the middle segment sets the group's own
            // Fixed or Visible flag. Fixed and Visible go through bool.Parse, so they need "True"
            // or "False".
            if (cmd == EcCmd.ESetEmiFeature || cmd == EcCmd.ESetGlobalEmiFeature)
            {
                string[] constantSegments = ((string)data[0]).Split('.');
                string constantValue = (string)data[1];
                uint value;
                // "Master.CycleTime.Value" also writes the cycle time, in microseconds, to the
                // settings of the device found by SelectedDeviceTreeNodeRecursive and clears the
                // cycle frequency. It then still falls through to the generic Emi update below.
                if (cmd == EcCmd.ESetEmiFeature && data[0].Equals("Master.CycleTime.Value") && uint.TryParse(constantValue, out value))
                {
                    EcDevice curDevice = _mainDialogVm.SelectedDeviceTreeNodeRecursive.Device;
                    curDevice.SettingsData.Settings.CycleTimeUs = value;
                    curDevice.SettingsData.Settings.CycleFrequency = null;
                    curDevice.SettingsData.Write(curDevice.SettingsData.Settings, false);
                }

                List<EcEmi> emis = cmd == EcCmd.ESetEmiFeature ? _mainDialogVm.AppInstance.Configuration.Devices.Select(device => device.Emi).ToList() : _mainDialogVm.AppInstance.EmiManager.Emis;
                foreach (EcEmi emi in emis)
                {
                    EcEmiGroup grp = null;
                    if (constantSegments[0].Equals("Master"))
                    {
                        grp = emi.MasterGrp;
                    }
                    else if (constantSegments[0].Equals("LocalSystem"))
                    {
                        grp = emi.LocalSystemGrp;
                    }
                    else if (constantSegments[0].Equals("RemoteSystem"))
                    {
                        grp = emi.RemoteSystemGrp;
                    }
                    else if (constantSegments[0].Equals("OfflineDiagnosis"))
                    {
                        grp = emi.OfflineDiagnosisGrp;
                    }
                    else if (constantSegments[0].Equals("SimulatorFunctions"))
                    {
                        grp = emi.SimulatorFunctionsGrp;
                    }
                    else if (constantSegments[0].Equals("DC"))
                    {
                        grp = emi.DcGrp;
                    }
                    else if (constantSegments[0].Equals("Scripts"))
                    {
                        grp = emi.ScriptsGrp;
                    }
                    else if (constantSegments[0].Equals("Features"))
                    {
                        grp = emi.FeaturesGrp;
                    }
                    else if (constantSegments[0].Equals("Params"))
                    {
                        grp = emi.ParamsGrp;
                    }
                    if (grp != null)
                    {
                        if (constantSegments[1].Equals("Group"))
                        {
                            if (constantSegments[2].Equals("Fixed"))
                            {
                                grp.Fixed = bool.Parse(constantValue);
                            }
                            else if (constantSegments[2].Equals("Visible"))
                            {
                                grp.Visible = bool.Parse(constantValue);
                            }
                        }
                        else
                        {
                            if (constantSegments[2].Equals("Value"))
                            {
                                grp[constantSegments[1]].Value = constantValue;
                            }
                            else if (constantSegments[2].Equals("Fixed"))
                            {
                                grp[constantSegments[1]].Fixed = bool.Parse(constantValue);
                            }
                            else if (constantSegments[2].Equals("Visible"))
                            {
                                grp[constantSegments[1]].Visible = bool.Parse(constantValue);
                            }
                        }
                    }
                }
            }

            // data[0] is the same dotted path as for setting; data[1] is used as a zero-based
            // device index, and an index at or past the device count returns null.
            // "Master.CycleTime.Value" is read from the device settings, not the Emi. This lookup
            // has no "Scripts" group, so such paths return null.
            if (cmd == EcCmd.EGetEmiFeature)
            {
                string[] constantSegments = ((string)data[0]).Split('.');
                int amountDevices = (int)data[1];
                if (amountDevices >= _mainDialogVm.AppInstance.Configuration.Devices.Count) return null;
                EcDevice device = _mainDialogVm.AppInstance.Configuration.Devices[amountDevices];
                if (data[0].Equals("Master.CycleTime.Value"))
                {
                    return device.SettingsData.Settings.CycleTimeUs;
                }
                EcEmi emi = device.Emi;
                EcEmiGroup grp = null;
                if (constantSegments[0].Equals("Master"))
                {
                    grp = emi.MasterGrp;
                } else if (constantSegments[0].Equals("LocalSystem"))
                {
                    grp = emi.LocalSystemGrp;
                } else if (constantSegments[0].Equals("RemoteSystem"))
                {
                    grp = emi.RemoteSystemGrp;
                } else if (constantSegments[0].Equals("OfflineDiagnosis"))
                {
                    grp = emi.OfflineDiagnosisGrp;
                } else if (constantSegments[0].Equals("SimulatorFunctions"))
                {
                    grp = emi.SimulatorFunctionsGrp;
                } else if (constantSegments[0].Equals("DC"))
                {
                    grp = emi.DcGrp;
                } else if (constantSegments[0].Equals("Features"))
                {
                    grp = emi.FeaturesGrp;
                } else if (constantSegments[0].Equals("Params"))
                {
                    grp = emi.ParamsGrp;
                }
                if (grp != null)
                {
                    if (constantSegments[1].Equals("Group"))
                    {
                        if (constantSegments[2].Equals("Fixed"))
                        {
                            return grp.Fixed;
                        }
                        if (constantSegments[2].Equals("Visible"))
                        {
                            return grp.Visible;
                        }
                    }
                    else
                    {
                        if (constantSegments[2].Equals("Value"))
                        {
                            return grp[constantSegments[1]].Value;
                        }
                        if (constantSegments[2].Equals("Fixed"))
                        {
                            return grp[constantSegments[1]].Fixed;
                        }
                        if (constantSegments[2].Equals("Visible"))
                        {
                            return grp[constantSegments[1]].Visible;
                        }
                    }
                }
                return null;
            }

            // Clears every Emi before loading the new one from the stream, so a failed load leaves
            // the list empty and returns null.
            if (cmd == EcCmd.ELoadEmiFromStream)
            {
                string elcfgFilename = data[0] as string;
                Stream eniStream = data[1] as Stream;
                if (elcfgFilename != null && eniStream != null)
                {
                    _mainDialogVm.AppInstance.EmiManager.Emis.Clear();
                    EcEmi emi = new EcEmi { FileName = elcfgFilename };
                    if (!emi.Load(eniStream)) return null;
                    _mainDialogVm.AppInstance.EmiManager.Emis.Add(emi);
                }
            }

            // Gives plugins the variable-level custom-property object for a VariableViewModel,
            // with the view model attached so it refreshes after writes.
            if (cmd == EcCmd.EGetEditCustomProperties)
            {
                VariableViewModel vvm = data[0] as VariableViewModel;
                if (vvm != null)
                {
                    return new EcViewEditCustomProperties(vvm.CustomProperties, vvm.ProcessVariable, vvm);
                }
            }

            // Hides ENI errors only for this one dependency update and restores the flag
            // afterwards. Without a device found by SelectedDeviceTreeNodeRecursive, a forced
            // refresh is run instead.
            if (cmd == EcCmd.EUpdateDependencies)
            {
                if (_mainDialogVm != null)
                {
                    if (_mainDialogVm.SelectedDeviceTreeNodeRecursive != null)
                    {
                        _mainDialogVm.SelectedDeviceTreeNodeRecursive.Device.EniFile.HideErrors = true;
                        _mainDialogVm.SelectedDeviceTreeNodeRecursive.Device.UpdateDependencies(false);
                        _mainDialogVm.SelectedDeviceTreeNodeRecursive.Device.EniFile.HideErrors = false;
                    }
                    else
                    {
                        _mainDialogVm.ForceRefresh(true);
                    }
                }
            }

            if (cmd == EcCmd.ELogMsg)
            {
                string msg = data[0] as string;
                // Log levels above 3 are mapped to 0; the level defaults to 0 when none is given.
                int logLevel = data.Length > 1 ? (int)data[1] : 0;
                if (msg != null)
                {
                    if (logLevel > 3) logLevel = 0;
                    if (_mainDialogVm != null) _mainDialogVm.Logger.LogMsg((Logger.LogLevel)logLevel, msg);
                }
            }

            // ----------------------------------------------------------------------
            // Set global flag
            // ----------------------------------------------------------------------
            if (cmd == EcCmd.ESetViewModelSettings)
            {
                // data[0] names the setting and data[1] usually holds the value. Several type
                // names match no branch and are ignored.
                string type = data[0] as string;
                if (type.Equals("UseTopologyView"))
                {
                    ViewModelSettings.UseTopologyView = (bool)data[1];
                }
                if (type.Equals("AutoSaveConfig"))
                {
                    ViewModelSettings.AutoSaveConfig = (bool)data[1];
                }
                if (type.Equals("UseEcLyserMode"))
                {
                    ViewModelSettings.UseEcLyserMode = (bool)data[1];
                    // The hidden-code lists are replaced only when the mode is switched on. The
                    // toolbar language ids and ProcessSlavesWithValidEsiInfo are set whatever
                    // value is passed.
                    if (ViewModelSettings.UseEcLyserMode)
                    {
                        ViewModelSettings.HiddenEniEngineCodes.Clear();
                        ViewModelSettings.HiddenEniEngineCodes.Add(EcEniEngineCode.SlaveInfoNotAvailable);
                        ViewModelSettings.HiddenEniEngineCodes.Add(EcEniEngineCode.SdoInfoNotFound);
                        ViewModelSettings.HiddenCoreCodes.Clear();
                        ViewModelSettings.HiddenCoreCodes.Add(SeldaLorCode.PositionDoesNotMatchAddress);
                        ViewModelSettings.HiddenCoreCodes.Add(SeldaLorCode.FmmuBitLenNoMatch);
                        ViewModelSettings.HiddenCoreCodes.Add(SeldaLorCode.FmmuBitDoesNotMatch);
                    }
                    _mainDialogVm.ToolBar.CfgBtn.LanguageId = LanguageId.EniSlave;
                    _mainDialogVm.ToolBar.DiagBtn.LanguageId = LanguageId.EniNetwork;
                    EcEniEngineDefaults.ProcessSlavesWithValidEsiInfo = true;
                }
                if (type.Equals("UseEcInspectorMode"))
                {
                    ViewModelSettings.UseEcInspectorMode = (bool)data[1];
                    if (ViewModelSettings.UseEcInspectorMode)
                    {
                        ViewModelSettings.HiddenEniEngineCodes.Clear();
                        ViewModelSettings.HiddenEniEngineCodes.Add(EcEniEngineCode.SlaveInfoNotAvailable);
                        ViewModelSettings.HiddenEniEngineCodes.Add(EcEniEngineCode.SdoInfoNotFound);
                        ViewModelSettings.HiddenCoreCodes.Clear();
                        ViewModelSettings.HiddenCoreCodes.Add(SeldaLorCode.PositionDoesNotMatchAddress);
                        ViewModelSettings.HiddenCoreCodes.Add(SeldaLorCode.FmmuBitLenNoMatch);
                        ViewModelSettings.HiddenCoreCodes.Add(SeldaLorCode.FmmuBitDoesNotMatch);
                        // Inspector mode also uses the FoE folder from the global IO manager and
                        // creates that folder if it is missing.
                        EcEniEngineDefaults.ActivateInspectorHandling = true;
                        EcDefaultSettings.FoeFolderPath = EcAppInstance.GlobalIoManager.GetFoePath();
                        if (!Directory.Exists(EcDefaultSettings.FoeFolderPath))
                        {
                            Directory.CreateDirectory(EcDefaultSettings.FoeFolderPath);
                        }
                    }
                    _mainDialogVm.ToolBar.CfgBtn.LanguageId = LanguageId.InspectorSlave;
                    _mainDialogVm.ToolBar.DiagBtn.LanguageId = LanguageId.InspectorNetwork;
                    EcEniEngineDefaults.ProcessSlavesWithValidEsiInfo = true;
                }
                if (type.Equals("HideExportEniBtn"))
                {
                    _mainDialogVm.ToolBar.ExportEniBtn.Show = false;
                }
                if (type.Equals("HideExportExiBtn"))
                {
                    _mainDialogVm.ToolBar.ExportExiBtn.Show = false;
                }
                if (type.Equals("SetOemData"))
                {
                    EcOemDataManager.Instance.Set(data[1] as string, data[2] as string);
                }
                if (type.Equals("UseSingleInstanceMode"))
                {
                    ViewModelSettings.UseSingleInstanceMode = (bool)data[1];
                }
                if (type.Equals("DisableInvisibleCmdlineSupport"))
                {
                    ViewModelSettings.DisableInvisibleCmdlineSupport = (bool)data[1];
                }
                if (type.Equals("WorkingDirectory"))
                {
                    ViewModelSettings.WorkingDirectory = (string)data[1];
                }
                if (type.Equals("UseDalnolorMode"))
                {
                    // DisablePdoSwap and DisableUpdateCheck are set to true whether the mode is
                    // switched on or off.
                    ViewModelSettings.UseDalnolorMode = (bool)data[1];
                    EcEniEngineDefaults.DisablePdoSwap = true;
                    ViewModelSettings.DisableUpdateCheck = true;
                }
            }
            // ----------------------------------------------------------------------
            // Get global flag
            // ----------------------------------------------------------------------
            if (cmd == EcCmd.EGetViewModelSettings)
            {
                // Unknown names return null; AutoSaveConfig can be set above but is not readable
                // here.
                string type = data[0] as string;
                if (type.Equals("UseTopologyView"))
                {
                    return ViewModelSettings.UseTopologyView;
                }
                if (type.Equals("UseEcLyserMode"))
                {
                    return ViewModelSettings.UseEcLyserMode;
                }
                if (type.Equals("UseEcInspectorMode"))
                {
                    return ViewModelSettings.UseEcInspectorMode;
                }
                if (type.Equals("UseSingleInstanceMode"))
                {
                    return ViewModelSettings.UseSingleInstanceMode;
                }
                if (type.Equals("WorkingDirectory"))
                {
                    return ViewModelSettings.WorkingDirectory;
                }
                if (type.Equals("UseDalnolorMode"))
                {
                    return ViewModelSettings.UseDalnolorMode;
                }
                if (type.Equals("GetOemData"))
                {
                    return EcOemDataManager.Instance.Get(data[1] as string);
                }
                return null;
            }
            // ----------------------------------------------------------------------
            // Gets the result of the last restrictions check.
            // ----------------------------------------------------------------------
            if (cmd == EcCmd.EGetOemLicenseData)
            {
                // CheckRestrictions is called with null and only its out value is returned to the
                // plugin.
                object obj;
                EcEniEngineApp.CheckRestrictions(null, out obj);
                return obj;
            }
            // ----------------------------------------------------------------------
            // Gets global data like current project-file-name, appdata-dir, installation-dir.
            // ----------------------------------------------------------------------
            if (cmd == EcCmd.EGetDirPath)
            {
                string type = data[0] as string;
                if (type.Equals("InstallDir"))
                {
                    return EcResFileIo.GetInstallDir();
                }
                if (type.Equals("AppDataDir"))
                {
                    // Builds "<common app data>/<ProductDirName>/" with forward slashes and a
                    // trailing slash.
                    return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/" + EcOemDataManager.Instance.Get("ProductDirName") + "/";
                }
                if (type.Equals("ProjectFileName"))
                {
                    return (_mainDialogVm.IoDevicesVm.CurrentFilename ?? "");
                }
                if (type.Equals("ProductName"))
                {
                    return EcDefaultSettings.ProductName;
                }
            }
            // ----------------------------------------------------------------------
            // Register slave vendor Id + product code as blocked
            // ----------------------------------------------------------------------
            if (cmd == EcCmd.EAddBlockedSlaveRule)
            {
                // data is [rule type, rule data]; only "VendorIdAndProductCode" is accepted, and
                // anything else returns null without adding a rule.
                string type = data[0] as string;
                object[] ruleData = data[1] as object[];
                if (type == null || ruleData == null) return null;

                EcDefaultSettings.BlockedSlaveRule.EType rule;
                if (type.Equals("VendorIdAndProductCode")) rule = EcDefaultSettings.BlockedSlaveRule.EType.EVendorIdAndProductCode;
                else return null;

                EcDefaultSettings.BlockedSlaveRules.Add(new EcDefaultSettings.BlockedSlaveRule { Type = rule, Data = ruleData });
            }
            // ----------------------------------------------------------------------
            // Enable or disable gateway masters
            // ----------------------------------------------------------------------
            if (cmd == EcCmd.EEnableGatewayMasters)
            {
                EcEniEngineDefaults.EnableGatewayMasters = (bool)data[0];
                return true;
            }

            // Returns null, not an empty list, when the workspace has no sub-workspaces.
            if (cmd == EcCmd.EGetSubWorkspaces)
            {
                WorkspaceViewModel workspaceVm = data[0] as WorkspaceViewModel;
                if (workspaceVm == null) return null;
                if (workspaceVm.SubWorkspaces == null) return null;
                if (workspaceVm.SubWorkspaces.Count == 0) return null;
                return workspaceVm.SubWorkspaces.Cast<object>().ToList();
            }

            if (cmd == EcCmd.EEnableS2SInCycle)
            {
                EcEniEngineDefaults.EnableS2SInCycle = (bool) data[0];
                return true;
            }

            // ----------------------------------------------------------------------
            // Gets the current selected tree node as EcViewTreeNode.
            // ----------------------------------------------------------------------
            if (cmd == EcCmd.EGetSelectedTreeNode)
            {
                return _root.GetSelectedNode(_mainDialogVm);
            }

            // ----------------------------------------------------------------------
            // Gets the current language key.
            // ----------------------------------------------------------------------
            if (cmd == EcCmd.EGetLanguageId)
            {
                return EcLanguageManager.Instance.ActiveLanguageKey.Key;
            }

            // ----------------------------------------------------------------------
            // Try to downloads the given file via FoE to the selected slave.
            // ----------------------------------------------------------------------
            if (cmd == EcCmd.EFoeDownload)
            {
                // FoE transfers require diagnose mode; outside it they return false. With no slave
                // selected the branch returns true without transferring.
                if (_mainDialogVm.CurrOpMode != OperationMode.EDiagnose) return false;
                SlaveViewModel slaveVm = _mainDialogVm.SelectedSlaveTreeNode;
                if (slaveVm != null)
                {
                    string localFileName = (string)data[0];
                    string foeFileName = (string)data[1];
                    int password = (int)data[2];
                    // The timeout is multiplied by 1000 before it is passed on: a value of 5
                    // becomes 5000.
                    int timeout = (int)data[3];

                    bool success = false;
                    // Slaves that support the request-based FoE path use it with a one-element
                    // station address list; others use the direct download. The two paths pass
                    // different flags to the progress dialog.
                    if (slaveVm.Slave.IsFoeReqSupported())
                    {
                        List<uint> stationAddresses = new List<uint> { slaveVm.Slave.Address };
                        ProgressDialogViewModelHelper.Show(_mainDialogVm, _mainDialogVm.LangMan[(int)LanguageId.DiagFoeDownload].Text, () =>
                        {
                            success = slaveVm.Slave.FoeDownloadReq(stationAddresses, localFileName, foeFileName, (uint)password, (uint)timeout * 1000);
                        }, true, false);
                    }
                    else
                    {
                        ProgressDialogViewModelHelper.Show(_mainDialogVm, _mainDialogVm.LangMan[(int)LanguageId.DiagFoeDownload].Text, () =>
                        {
                            success = slaveVm.Slave.FoeDownload(localFileName, foeFileName, (uint)password, (uint)timeout * 1000);
                        }, false, false);
                    }
                    // On failure the device view model shows the FoE error and false is returned.
                    if (!success)
                    {
                        slaveVm.DeviceVm.ShowMasterError(LanguageId.FoeDownloadFailed);
                        return false;
                    }
                }
                return true;
            }

            // ----------------------------------------------------------------------
            // Try to uploads the file via FoE from the selected slave.
            // ----------------------------------------------------------------------
            if (cmd == EcCmd.EFoeUpload)
            {
                if (_mainDialogVm.CurrOpMode != OperationMode.EDiagnose) return false;
                SlaveViewModel slaveVm = _mainDialogVm.SelectedSlaveTreeNode;
                if (slaveVm != null)
                {
                    string localFileName = (string)data[0];
                    string foeFileName = (string)data[1];
                    // maxFileSize is multiplied by 1024 before the transfer: 64 becomes 65536.
                    int maxFileSize = (int)data[2];
                    int password = (int)data[3];
                    int timeout = (int)data[4];

                    bool success = false;
                    if (slaveVm.Slave.IsFoeReqSupported())
                    {
                        ProgressDialogViewModelHelper.Show(_mainDialogVm, _mainDialogVm.LangMan[(int)LanguageId.DiagFoeUpload].Text, () =>
                        {
                            success = slaveVm.Slave.FoeUploadReq(localFileName, foeFileName, (uint)(maxFileSize * 1024), (uint)password, (uint)timeout * 1000);
                        }, true, false);
                    }
                    else
                    {
                        ProgressDialogViewModelHelper.Show(_mainDialogVm, _mainDialogVm.LangMan[(int)LanguageId.DiagFoeUpload].Text, () =>
                        {
                            success = slaveVm.Slave.FoeUpload(localFileName, foeFileName, (uint)(maxFileSize * 1024), (uint)password, (uint)timeout * 1000);
                        }, false, false);
                    }
                    if (!success)
                    {
                        slaveVm.DeviceVm.ShowMasterError(LanguageId.ReadCreateFOeFileFailed);
                        return false;
                    }
                }
                return true;
            }

            // ----------------------------------------------------------------------
            // Gets the slave state of the selected slave by address.
            // ----------------------------------------------------------------------
            if (cmd == EcCmd.EGetSlaveState)
            {
                // Returns 0 outside diagnose mode or when no slave is selected; otherwise the
                // cached state as an int.
                if (_mainDialogVm.CurrOpMode != OperationMode.EDiagnose) return 0;
                SlaveViewModel slaveVm = _mainDialogVm.SelectedSlaveTreeNode;
                if (slaveVm != null)
                {
                    return (int)slaveVm.Slave.GetSlaveStateByAddressFromCache();
                }
                return 0;
            }

            // ----------------------------------------------------------------------
            // Gets a CoE object value from the selected slave.
            // ----------------------------------------------------------------------
            if (cmd == EcCmd.ESdoUpload)
            {
                // data is [index, subindex, bit size, complete-object flag]. Returns the read
                // bytes, or null outside diagnose mode, on a failed read or with no slave; with no
                // slave the branch falls through to the final null.
                if (_mainDialogVm.CurrOpMode != OperationMode.EDiagnose) return null;
                SlaveViewModel slaveVm = _mainDialogVm.SelectedSlaveTreeNode;
                if (slaveVm != null)
                {
                    if (slaveVm.Slave == null) return null;
                    EcSlaveDiagCoe ecSlaveDiagCoe = EcSlaveDiagCoe.Create(slaveVm.Slave);
                    int index = (int)data[0];
                    int subIndex = (int)data[1];
                    int bitSize = (int)data[2];
                    bool completeObject = (bool)data[3];
                    byte[] dataOut;
                    if (ecSlaveDiagCoe.Read((uint)index, (uint)subIndex, (uint)bitSize, completeObject, out dataOut))
                    {
                        return dataOut;
                    }
                    return null;
                }
            }

            // ----------------------------------------------------------------------
            // Gets the SDO info version
            // ----------------------------------------------------------------------
            if (cmd == EcCmd.EPluginApiVersion)
            {
                // Plugin API version as a two-element array.
                return new[] { 1, 1 };
            }

            return null;
        }

        #endregion

        public void OnUpdateTree()
        {
            _root.MarkAsModified();
        }

        /// <summary>
        /// Replaces a plugin tab page with a new instance of the same type from the plugin's
        /// assembly. The plugin data context is carried over and OnLoaded is called again. The
        /// workspace record then points to the new control so later lookups find it. Returns null
        /// if uc is not a known plugin page or cannot be created again.
        /// </summary>
        public UserControl RecreateUserControl(WorkspaceViewModel ws, UserControl uc)
        {
            foreach (Plugin plugin in _plugins)
            {
                foreach (PluginWorkspace plugWs in plugin.Workspaces)
                {
                    if (plugWs.TabPage == uc)
                    {
                        EcViewPluginUserControl ecViewUc = (EcViewPluginUserControl)plugin.PluginAssembly.CreateInstance(plugWs.TabPageName);
                        if (ecViewUc != null)
                        {
                            ecViewUc.Main = plugin.Main;
                            ecViewUc.PluginDataContext = ((EcViewPluginUserControl)uc).PluginDataContext;
                            ecViewUc.OnLoaded();
                            plugWs.TabPage = ecViewUc;
                            return ecViewUc;
                        }
                    }
                }
            }
            return null;
        }

        #region Private Types

        /// <summary>
        /// Recursion guard state for OnUpdateDependencies, one per device; Trigger is set when a
        /// plugin-requested re-run starts.
        /// </summary>
        private class UpdateDependencyCacheElem
        {
            public EcDevice Device { get; set; }
            public bool Trigger { get; set; }
        }

        /// <summary>
        /// Connects the generic network-string parser to the main dialog: tree updates, selection,
        /// logging and connection changes go through the dialog's view models.
        /// </summary>
        private class NetworkStringParser : AbstractNetworkStringParser
        {
            private MainDialogViewModel _mainDialogVm;

            public NetworkStringParser(MainDialogViewModel mainDialogVm, EcAppInstance appInstance) : base(appInstance)
            {
                _mainDialogVm = mainDialogVm;
            }

            protected override void UpdateTreeView()
            {
                _mainDialogVm.UpdateTreeView();
            }

            protected override void SelectFirstDevice()
            {
                _mainDialogVm.SelectFirstDevice();
            }

            protected override void SelectNodeByDevice(EcDevice device)
            {
                _mainDialogVm.SelectNodeByDevice(device);
            }

            protected override EcDevice GetSelectedDeviceTreeNode()
            {
                return _mainDialogVm.SelectedDeviceTreeNode.Device;
            }

            protected override void LogMsg(Logger.LogLevel level, string msg)
            {
                _mainDialogVm.Logger.LogMsg(level, msg);
            }

            /// <summary>
            /// Sets the local ENI file only in lyser or inspector mode, where an empty value makes
            /// the call return false; in every other mode the value is ignored and true is
            /// returned.
            /// </summary>
            protected override bool SetLocalEniFile(string eni)
            {
                if (ViewModelSettings.UseEcLyserMode || ViewModelSettings.UseEcInspectorMode)
                {
                    CfgMasterGeneralViewModel generalPageVm = (CfgMasterGeneralViewModel)_mainDialogVm.SelectedDeviceTreeNode.ViewModels["General"];
                    if (string.IsNullOrEmpty(eni)) return false;
                    generalPageVm.LocalEniFile = eni;
                }
                return true;
            }

            /// <summary>
            /// The general page is switched to offline first, then connected according to the
            /// requested mode. Modes not listed here stay offline.
            /// </summary>
            protected override void SetCurrentMode(EcDeviceCfgSettings.MasterMode masterMode)
            {
                CfgMasterGeneralViewModel generalPageVm = (CfgMasterGeneralViewModel)_mainDialogVm.SelectedDeviceTreeNode.ViewModels["General"];
                generalPageVm.CurrentMode = EcDeviceCfgSettings.MasterMode.EOffline;
                if (masterMode == EcDeviceCfgSettings.MasterMode.ECaptureFile)
                {
                    generalPageVm.CaptureFileConnect();
                }
                if (masterMode == EcDeviceCfgSettings.MasterMode.ERemote)
                {
                    generalPageVm.RemoteConnect();
                }
                if (masterMode == EcDeviceCfgSettings.MasterMode.ELocal)
                {
                    generalPageVm.LocalConnect();
                }
            }
        }

        /// <summary>
        /// Applies a network string of the form "KIND=params" to the configuration. The
        /// dialog-specific steps are left to abstract hooks so parsing is kept apart from the UI.
        /// </summary>
        private abstract class AbstractNetworkStringParser
        {
            private readonly EcAppInstance _appInstance;

            protected abstract void UpdateTreeView();
            protected abstract void SelectFirstDevice();
            protected abstract void SelectNodeByDevice(EcDevice device);
            protected abstract EcDevice GetSelectedDeviceTreeNode();
            protected abstract void LogMsg(Logger.LogLevel level, string msg);
            protected abstract bool SetLocalEniFile(string eni);
            protected abstract void SetCurrentMode(EcDeviceCfgSettings.MasterMode masterMode);

            protected AbstractNetworkStringParser(EcAppInstance appInstance)
            {
                _appInstance = appInstance;
            }

            /// <summary>
            /// The string must contain exactly one '='. The kind is "CAPTURE", "REMOTE", or
            /// anything else for a local adapter or link layer. A ';' in the parameters means one
            /// ':'-separated group per device. Returns true only if a mode was applied.
            /// </summary>
            public bool Parse(string network, bool noEcc, EcEmi emi, string eni)
            {
                bool ret = false;
                string[] namedP = network.Split('=');
                if (namedP.Length == 2)
                {
                    string[] localOrRemoteParam;
                    if (namedP[1].Contains(';'))
                    {
                        string[] networkParams = namedP[1].Split(';');
                        // A group count that differs from the device count is handled in one of
                        // two ways. With noEcc, missing devices are created from emi. Otherwise,
                        // extra groups are dropped, and too few groups are left as they are.
                        if (networkParams.Length != _appInstance.Configuration.Devices.Count)
                        {
                            if (noEcc)
                            {
                                for (int i = 0, missing = networkParams.Length - _appInstance.Configuration.Devices.Count; i < missing; i++)
                                {
                                    EcAppInstance appInstance = _appInstance;
                                    EcDevice device = EcDevice.CreateDevice(appInstance.Configuration, emi);
                                    appInstance.Configuration.AddDevice(device);
                                    UpdateTreeView();
                                    SelectFirstDevice();
                                }
                            }
                            else
                            {
                                List<string> parameters = networkParams.ToList();
                                int deviceCount = _appInstance.Configuration.Devices.Count;
                                if (parameters.Count > deviceCount) parameters.RemoveRange(deviceCount, parameters.Count - deviceCount);
                                networkParams = parameters.ToArray();
                            }
                        }
                        List<string> _localOrRemoteParam = new List<string>();
                        foreach (string param in networkParams)
                        {
                            List<string> internalParams = new List<string>();
                            internalParams.AddRange(param.Split(':'));
                            // Three-part groups get "0" added as a fourth value, so each group
                            // takes exactly four slots. Example: "h1:6000:0;h2:6001:0:1" gives
                            // eight values for two devices.
                            if (internalParams.Count == 3)
                            {
                                internalParams.Add("0");
                            }
                            _localOrRemoteParam.AddRange(internalParams);
                        }
                        localOrRemoteParam = _localOrRemoteParam.ToArray();
                    }
                    else
                    {
                        localOrRemoteParam = namedP[1].Split(':');
                    }

                    // A capture path can contain a drive colon. The length check runs on the first
                    // split: "C:\cap\f.pcap:3" gives three parts. The drive separator is then
                    // masked and the string split again, giving "C:\cap\f.pcap" and "3". A path
                    // without a drive letter, such as "f.pcap:3", gives only two parts and is
                    // ignored.
                    if (namedP[0].Equals("CAPTURE"))
                    {
                        if (localOrRemoteParam.Length >= 3)
                        {
                            localOrRemoteParam = namedP[1].Replace(":\\", "@DRIVESEP").Split(':');
                            localOrRemoteParam[0] = localOrRemoteParam[0].Replace("@DRIVESEP", ":\\");
                            if (File.Exists(localOrRemoteParam[0]))
                            {
                                EcDevice device = GetSelectedDeviceTreeNode();
                                device.SettingsData.Settings.CaptureFile = localOrRemoteParam[0];
                                uint posIndex;
                                // A position index that does not parse leaves the previous index
                                // in the settings.
                                if (uint.TryParse(localOrRemoteParam[1], out posIndex))
                                {
                                    device.SettingsData.Settings.CaptureFileIdx = posIndex;
                                }
                                device.SettingsData.Write(device.SettingsData.Settings, false);
                                SetCurrentMode(EcDeviceCfgSettings.MasterMode.ECaptureFile);
                                ret = true;
                            }
                        }
                    }
                    else if (namedP[0].Equals("REMOTE"))
                    {
                        // One remote target is host, port, instance and an optional protocol that
                        // defaults to "0". Text that is not an IP address is resolved by DNS, and
                        // the first IPv4 address is used. A failed lookup or having no IPv4
                        // address leaves the device unchanged.
                        if (localOrRemoteParam.Length == 3 || localOrRemoteParam.Length == 4)
                        {
                            IPAddress ipAddress;
                            if (!IPAddress.TryParse(localOrRemoteParam[0], out ipAddress))
                            {
                                ipAddress = null;
                                IPHostEntry ipHostInfo;
                                try
                                {
                                    ipHostInfo = Dns.GetHostEntry(localOrRemoteParam[0]);
                                }
                                catch (Exception)
                                {
                                    ipHostInfo = null;
                                }
                                if (ipHostInfo != null)
                                {
                                    if (ipHostInfo.AddressList != null)
                                    {
                                        foreach (IPAddress ip in ipHostInfo.AddressList)
                                        {
                                            if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                                            {
                                                ipAddress = ip;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            if (ipAddress != null)
                            {
                                EcDevice device = GetSelectedDeviceTreeNode();
                                device.Emi.RemoteSystemGrp["IPAddress"].Value = ipAddress.ToString();
                                device.Emi.RemoteSystemGrp["Port"].Value = localOrRemoteParam[1];
                                device.Emi.RemoteSystemGrp["MasterInstance"].Value = localOrRemoteParam[2];
                                device.Emi.RemoteSystemGrp["Protocol"].Value = localOrRemoteParam.Length > 3 ? localOrRemoteParam[3] : "0";
                                SetCurrentMode(EcDeviceCfgSettings.MasterMode.ERemote);
                                ret = true;
                            }
                        }
                        else if (localOrRemoteParam.Length >= 6)
                        {
                            int deviceCount = _appInstance.Configuration.Devices.Count;
                            if (localOrRemoteParam.Length == deviceCount * 4)
                            {
                                int j = 0;
                                foreach (EcDevice device in _appInstance.Configuration.Devices)
                                {
                                    SelectNodeByDevice(device);
                                    IPAddress ipAddress;
                                    if (!IPAddress.TryParse(localOrRemoteParam[j], out ipAddress))
                                    {
                                        ipAddress = null;
                                        IPHostEntry ipHostInfo;
                                        try
                                        {
                                            ipHostInfo = Dns.GetHostEntry(localOrRemoteParam[j]);
                                        } catch (Exception)
                                        {
                                            ipHostInfo = null;
                                        }
                                        if (ipHostInfo != null)
                                        {
                                            if (ipHostInfo.AddressList != null)
                                            {
                                                foreach (IPAddress ip in ipHostInfo.AddressList)
                                                {
                                                    if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                                                    {
                                                        ipAddress = ip;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    if (ipAddress != null)
                                    {
                                        device.Emi.RemoteSystemGrp["IPAddress"].Value = ipAddress.ToString();
                                        device.Emi.RemoteSystemGrp["Port"].Value = localOrRemoteParam[j + 1];
                                        device.Emi.RemoteSystemGrp["MasterInstance"].Value = localOrRemoteParam[j + 2];
                                        device.Emi.RemoteSystemGrp["Protocol"].Value = localOrRemoteParam[j + 3];
                                        SetCurrentMode(EcDeviceCfgSettings.MasterMode.ERemote);
                                        ret = true;
                                    }

                                    j += 4;
                                }
                            }
                            else
                            {
                                LogMsg(Logger.LogLevel.EError, "Remote Parameter amount does not match Master Unit amount.");
                            }
                        }
                    }
                    else
                    {
                        // Local mode. If the parameter is an IP address, the adapter with a
                        // matching IPv4 unicast address is chosen; the inner break stops only that
                        // adapter's scan, so a later matching adapter wins. If nothing matches or
                        // the text is not an address and there are no link layers, adapter 0 is
                        // used.
                        EcDevice device = GetSelectedDeviceTreeNode();
                        int adapterIndex = 0;
                        IPAddress ipAddress;
                        if (IPAddress.TryParse(localOrRemoteParam[0], out ipAddress))
                        {
                            for (int j = 0; j < device.NetworkAdapters.Count; ++j)
                            {
                                EcDevice.NetworkAdapterInterface ni = device.NetworkAdapters[j];
                                System.Net.NetworkInformation.IPInterfaceProperties adapterProperties = null;
                                if (ni.NetworkAdapter != null)
                                {
                                    adapterProperties = ni.NetworkAdapter.GetIPProperties();
                                }
                                if (adapterProperties != null)
                                {
                                    foreach (System.Net.NetworkInformation.UnicastIPAddressInformation uniCast in adapterProperties.UnicastAddresses)
                                    {
                                        if (uniCast.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                                        {
                                            if (uniCast.Address.Equals(ipAddress))
                                            {
                                                adapterIndex = j;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (device.LinkLayers != null)
                        {
                            // Otherwise, when link layers exist, the parameter selects one by
                            // name; no match gives a null link layer. This path returns true
                            // without checking the SetLocalEniFile result.
                            if (device.LinkLayers.Length > 0)
                            {
                                device.LinkLayer = device.LinkLayers.FirstOrDefault(linkLayer => linkLayer.Equals(localOrRemoteParam[0]));
                                SetLocalEniFile(eni);
                                SetCurrentMode(EcDeviceCfgSettings.MasterMode.ELocal);
                                return true;
                            }
                        }

                        // Nothing is assigned when the device has no adapter at the chosen index.
                        // A failed ENI file set returns false before the mode is changed.
                        if (device.NetworkAdapters.Count > adapterIndex)
                        {
                            device.AssignedNetworkAdapter = device.NetworkAdapters[adapterIndex];
                            if (!SetLocalEniFile(eni)) return false;
                            SetCurrentMode(EcDeviceCfgSettings.MasterMode.ELocal);
                            ret = true;
                        }

                    }
                }
                return ret;
            }
        }

        #endregion
    }
}
