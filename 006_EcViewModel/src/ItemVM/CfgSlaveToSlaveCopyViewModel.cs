/*
 * Backs a page where the user links an input-side item to an output-side item. The input item is a
 * trace variable, PDO, variable or alias; the output item is a PDO, variable or alias. The page
 * also lists the copy links that already exist for one mode, cyclic or not. Update rebuilds both
 * trees with CreateItems and adopts them through the selection helpers, then rebuilds the link
 * list with FillLink and FindItem. Choosing a tree item or a link goes through the OnSelectLink
 * overloads, which keep SelectedLink, SelectedItemIn and SelectedItemOut in step. Apply and Clear
 * only write to the device's slave-to-slave data; the page reloads when a matching notification
 * arrives or on activation.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using SeldaLor;
using EcViewModel.TreeVM;
using EcViewResources;

namespace EcViewModel.ItemVM
{
	/// <summary>
	/// Each instance is fixed to one mode by _inCycle. The constructor leaves the trees and links
	/// unset and only marks a refresh as pending, so nothing is shown until OnActivation or a
	/// notification runs Update.
	/// </summary>
	public class CfgSlaveToSlaveCopyViewModel : ViewModelBase
	{
		protected static BitmapImage DefaultImg = ViewModelSettings.ConfigDeviceIcon;
		public static BitmapImage ConnectedImg = EcIconManager.Instance["connect.png"];
		public static BitmapImage DisconnectedImg = EcIconManager.Instance["disconnect.png"];

		private readonly MainDialogViewModel _mainDialogVm;
		private readonly DeviceViewModel _deviceVm;
		/// <summary>
		/// Chooses which copy links are listed (link.InCycle must match), whether trace variables
		/// appear as inputs, and whether the bus-order rule applies to applying links and to
		/// dimming.
		/// </summary>
		private readonly bool _inCycle;

		public TreeSelectionHelper SelectionHelperInputs { get; private set; }
		public TreeSelectionHelper SelectionHelperOutputs { get; private set; }
		public ListSelectionHelper SelectionHelperLinks { get; private set; }

		/// <summary>
		/// Set by the constructor and by notifications that arrive while the page is not the active
		/// view; OnActivation consumes it and Update clears it.
		/// </summary>
		private bool _isRefreshPending;

		private RelayCommand _applySlaveLinkCommand;
		public ICommand ApplySlaveLinkCommand
		{
			get
			{
				// Created lazily; if disposal has begun before the first read, the getter returns
				// null.
				if (_applySlaveLinkCommand == null && !IsDisposing)
					_applySlaveLinkCommand = new RelayCommand(param => ApplySlaveLink(), param => CanApplyLinkSlave);
				return _applySlaveLinkCommand;
			}
		}

		private RelayCommand _clearSlaveLinkCommand;
		public ICommand ClearSlaveLinkCommand
		{
			get
			{
				if (_clearSlaveLinkCommand == null && !IsDisposing)
					_clearSlaveLinkCommand = new RelayCommand(param => ClearSlaveLink(), param => CanClearSlaveLink);
				return _clearSlaveLinkCommand;
			}
		}


		private ObservableCollection<CfgSlaveToSlaveViewModelSlaveVm> _slavesIn;
		public ObservableCollection<CfgSlaveToSlaveViewModelSlaveVm> SlavesIn
		{
			get { return _slavesIn; }
			set
			{
				if (_slavesIn == value) return;
				_slavesIn = value;
				OnPropertyChanged("SlavesIn");
			}
		}

		private ObservableCollection<CfgSlaveToSlaveViewModelSlaveVm> _slavesOut;
		public ObservableCollection<CfgSlaveToSlaveViewModelSlaveVm> SlavesOut
		{
			get { return _slavesOut; }
			set
			{
				if (_slavesOut == value) return;
				_slavesOut = value;
				OnPropertyChanged("SlavesOut");
			}
		}

		private CfgSlaveToSlaveCopyViewModelBaseVm _selectedItemIn;
		public CfgSlaveToSlaveCopyViewModelBaseVm SelectedItemIn
		{
			get { return _selectedItemIn; }
			set
			{
				if (_selectedItemIn == value) return;
				_selectedItemIn = value;
				OnPropertyChanged("SelectedItemIn");
				// Runs before the link lookup below, so output nodes are dimmed for the new input
				// even when no link is selected afterwards.
				UpdateOpacity();

				if (_selectedItemIn != null && _selectedItemIn.FirstLink != null)
					OnSelectLink(_selectedItemIn.FirstLink);
			}
		}

		private CfgSlaveToSlaveCopyViewModelBaseVm _selectedItemOut;
		public CfgSlaveToSlaveCopyViewModelBaseVm SelectedItemOut
		{
			get { return _selectedItemOut; }
			set
			{
				if (_selectedItemOut == value) return;
				_selectedItemOut = value;
				OnPropertyChanged("SelectedItemOut");

				if (_selectedItemOut != null && _selectedItemOut.FirstLink != null)
					OnSelectLink(_selectedItemOut.FirstLink);
			}
		}

		/// <summary>
		/// Both sides must be chosen below slave level and have equal BitLen. In cyclic mode the
		/// input slave must also come earlier in bus order than the output slave, unless the
		/// input's GetSlaveIdx is -1.
		/// </summary>
		private bool CanApplyLinkSlave
		{
			get
			{
				if (IsDisposing) return false;

				if (SelectedItemIn == null) return false;
				if (SelectedItemOut == null) return false;
				if (SelectedItemIn is CfgSlaveToSlaveViewModelSlaveVm) return false;
				if (SelectedItemOut is CfgSlaveToSlaveViewModelSlaveVm) return false;
				if (SelectedItemIn.BitLen() != SelectedItemOut.BitLen()) return false;

				// Example: input index 3 and output index 2 is rejected; 2 and 3 is allowed; a
				// trace variable input with -1 skips the check.
				if (_inCycle && SelectedItemIn.GetSlaveIdx() != -1 && SelectedItemIn.GetSlaveIdx() >= SelectedItemOut.GetSlaveIdx())
					return false;

				return true;
			}
		}

		private bool CanClearSlaveLink
		{
			get
			{
				if (IsDisposing) return false;

				if (SelectedLink == null) return false;
				if (SelectedLink.Link == null) return false;
				return !SelectedLink.Link.IsReadOnly;
			}
		}

		private ObservableCollection<CfgSlaveToSlaveViewModelLink> _links;
		public ObservableCollection<CfgSlaveToSlaveViewModelLink> Links
		{
			get { return _links; }
			set
			{
				if (_links == value) return;
				_links = value;
				OnPropertyChanged("Links");
			}
		}

		/// <summary>
		/// Records the user action that causes the next Update. After Apply, Update restores the
		/// tree selections but not the link selection; after Clear, it restores the link selection
		/// but not the tree selections. Update resets it to EUnknown.
		/// </summary>
		private enum ELastAction { EUnknown, EApply, EClear }
		private ELastAction _lastLastAction;
		private CfgSlaveToSlaveViewModelLink _selectedLink;
		public CfgSlaveToSlaveViewModelLink SelectedLink
		{
			get { return _selectedLink; }
			set
			{
				if (_selectedLink == value) return;
				_selectedLink = value;
				OnPropertyChanged("SelectedLink");

				// If the link lacks either resolved tree item, OnSelectLink clears both tree
				// selections and collapses both trees.
				if (SelectedLink != null)
					OnSelectLink(SelectedLink.SelectedItemIn, SelectedLink.SelectedItemOut);
			}
		}


		public CfgSlaveToSlaveCopyViewModel(MainDialogViewModel mainDialogVm, DeviceViewModel deviceVm, bool inCycle = false)
		{
			_mainDialogVm = mainDialogVm;
			_deviceVm = deviceVm;
			_inCycle = inCycle;
			SelectionHelperInputs = new TreeSelectionHelper();
			SelectionHelperOutputs = new TreeSelectionHelper();
			SelectionHelperLinks = new ListSelectionHelper();
			_isRefreshPending = true;
		}

		/// <summary>
		/// Resolves each side into slave, bit offset, bit size and PdoInfo, then stores the link
		/// through ApplyLink2. The page does not refresh here; that happens through Update.
		/// </summary>
		public void ApplySlaveLink()
		{
			// Baseline validation (further rules like BitLen are in CanApplyLinkSlave)
			if (SelectedItemIn == null) return;
			if (SelectedItemOut == null) return;

			// Input
			EcSlave slaveIn;
			uint offsetIn, sizeIn;
			EcDeviceCfgSlaveToSlave.PdoInfo pdoInfoIn;
			if (GetSelectedItemData(SelectedItemIn, out slaveIn, out offsetIn, out sizeIn, out pdoInfoIn) == false) return;

			// Output
			EcSlave slaveOut;
			uint offsetOut, sizeOut;
			EcDeviceCfgSlaveToSlave.PdoInfo pdoInfoOut;
			if (GetSelectedItemData(SelectedItemOut, out slaveOut, out offsetOut, out sizeOut, out pdoInfoOut) == false) return;

			// Repeats the bit-length rule on the resolved sizes, because the command may be
			// invoked without its CanExecute check.
			if (sizeIn != sizeOut) return;

			// Build new link
			_lastLastAction = ELastAction.EApply;
			_deviceVm.Device.SlaveToSlaveData.ApplyLink2(
				slaveIn, slaveOut,
				offsetIn, offsetOut,
				pdoInfoIn, pdoInfoOut,
				_inCycle, sizeIn,
				false, false);
		}

		/// <summary>
		/// Turns a tree node into link-endpoint data and returns false for slave nodes or unknown
		/// types, with all outputs left at null or 0. A trace variable gets no slave, offset 0 and
		/// its bit offset in PdoIndex. A PDO gets its computed PDO offset and PdoIndex only. A
		/// variable gets its offset and full entry coordinates. An alias gets the same coordinates
		/// plus AliasOffset.
		/// </summary>
		public bool GetSelectedItemData(CfgSlaveToSlaveCopyViewModelBaseVm item, out EcSlave slave, out uint offset, out uint size, out EcDeviceCfgSlaveToSlave.PdoInfo pdoInfo)
		{
			slave = null;
			offset = 0;
			size = 0;
			pdoInfo = null;

			var vm = item as CfgSlaveToSlaveViewModelPdoVm;
			if (vm != null)
			{
				if (vm.TraceVariable != null)
				{
					size = vm.BitLen();
					// Storing the bit offset in PdoIndex matches FillLink's trace lookup and the
					// GetLinks call for trace nodes, which uses UniqueId 0 and offset 0.
					pdoInfo = new EcDeviceCfgSlaveToSlave.PdoInfo { PdoIndex = vm.TraceVariable.BitOffset };
					return true;
				}

				slave = vm.Slave;
				offset = vm.Slave.VariablesData.CalculatePdoOffset(vm.Pdo);
				size = vm.BitLen();
				pdoInfo = new EcDeviceCfgSlaveToSlave.PdoInfo { PdoIndex = vm.Pdo.Index };
				return true;
			}

			var vm2 = item as CfgSlaveToSlaveViewModelVariableVm;
			if (vm2 != null)
			{
				slave = vm2.Variable.Slave;
				offset = vm2.Variable.Offset;
				size = vm2.Variable.Size;
				pdoInfo = new EcDeviceCfgSlaveToSlave.PdoInfo { PdoIndex = vm2.Variable.PdoIndex, PdoEntryIndex = vm2.Variable.PdoEntryIndex, PdoEntrySubIndex = vm2.Variable.PdoEntrySubIndex };
				return true;
			}

			var vm3 = item as CfgSlaveToSlaveViewModelAliasVariableVm;
			if (vm3 != null)
			{
				slave = vm3.Variable.Slave;
				// Example: a variable at bit 32 with an alias at AbsoluteOffset 8 gives an
				// endpoint offset of 40.
				offset = vm3.Variable.Offset + vm3.AliasVariable.AbsoluteOffset;
				size = vm3.AliasVariable.Size;
				pdoInfo = new EcDeviceCfgSlaveToSlave.PdoInfo { PdoIndex = vm3.Variable.PdoIndex, PdoEntryIndex = vm3.Variable.PdoEntryIndex, PdoEntrySubIndex = vm3.Variable.PdoEntrySubIndex, AliasOffset = vm3.AliasVariable.AbsoluteOffset };
				return true;
			}

			return false;
		}

		public void ClearSlaveLink()
		{
			// Baseline validation (further rules like IsReadOnly are in CanClearSlaveLink)
			if (SelectedLink == null || SelectedLink.Link == null || SelectedLink.Link.IsReadOnly) return;

			_lastLastAction = ELastAction.EClear;
			// The selection is left as it is; the next Update sees EClear and keeps the link-list
			// helper's selection instead of the tree selections.
			_deviceVm.Device.SlaveToSlaveData.ClearLink(SelectedLink.Link);
		}

		public override void OnActivation()
		{
			base.OnActivation();
			// Rebuilds only if something changed while the page was inactive.
			if (_isRefreshPending)
			{
				_isRefreshPending = false;
				Update();
			}
		}

		public override void OnRefresh()
		{
			Update();
		}

		public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
		{
			switch (code)
			{
				case NotificationCode.EOnSlaveCopyTabChanged:
				case NotificationCode.EOnApplySlaveLink:
				case NotificationCode.EOnClearSlaveLink:
				case NotificationCode.EOnUpdateTree:
					// Only the active view rebuilds at once; any other instance defers until its
					// next activation.
					if (_mainDialogVm != null && _mainDialogVm.IsActiveView(this))
						Update();
					else
						_isRefreshPending = true;
					break;
			}
		}

		/// <summary>
		/// Returns without change when the view model has no device.
		/// </summary>
		private void Update()
		{
			var plc = _deviceVm.Device;
			if (plc == null) return;

			var vmItemsIn = CreateItems(true);
			var vmItemsOut = CreateItems(false);

			// New trees are adopted only when the helper's Update returns true. Outputs are
			// handled first because the SelectedItemIn setter calls UpdateOpacity, which walks
			// SlavesOut and must see the new output nodes.
			if (SelectionHelperOutputs.Update(SlavesOut, vmItemsOut, SelectedItemOut as TreeSelectionHelper.IItem))
			{
				SlavesOut = vmItemsOut;

				// After a clear, the removed link's items are not reselected.
				if (_lastLastAction != ELastAction.EClear)
					SelectedItemOut = (CfgSlaveToSlaveCopyViewModelBaseVm)SelectionHelperOutputs.SelectedItem;
			}

			if (SelectionHelperInputs.Update(SlavesIn, vmItemsIn, SelectedItemIn as TreeSelectionHelper.IItem))
			{
				SlavesIn = vmItemsIn;

				if (_lastLastAction != ELastAction.EClear)
					SelectedItemIn = (CfgSlaveToSlaveCopyViewModelBaseVm)SelectionHelperInputs.SelectedItem;
			}

			var links = new ObservableCollection<CfgSlaveToSlaveViewModelLink>();
			foreach (var link in plc.SlaveToSlaveData.CopyLinks)
			{
				// Links of the other mode are left out of this list.
				if (link.InCycle != _inCycle) continue;

				// An endpoint whose UniqueId matches no slave gives null, which FillLink handles
				// as a trace variable.
				var slaveSrc = plc.Slaves.FirstOrDefault(s => s.UniqueId == link.Src.UniqueId);
				var slaveDst = plc.Slaves.FirstOrDefault(s => s.UniqueId == link.Dst.UniqueId);

				var vmLink = new CfgSlaveToSlaveViewModelLink();
				vmLink.Link = link;
				vmLink.BitSize = link.BitSize;
				vmLink.InOutConnect = " >> ";
				FillLink(slaveSrc, link.Src, vmLink, true);
				FillLink(slaveDst, link.Dst, vmLink, false);
				links.Add(vmLink);
			}

			if (SelectionHelperLinks.Update(Links, links, SelectedLink))
			{
				Links = links;

				// After an apply, the link selection is not changed; the tree selections restored
				// above stay as they are.
				if (_lastLastAction != ELastAction.EApply)
					SelectedLink = SelectionHelperLinks.SelectedItem as CfgSlaveToSlaveViewModelLink;
			}

			_lastLastAction = ELastAction.EUnknown;
			_isRefreshPending = false;
		}

		/// <summary>
		/// Fills one side of a list row with a display name, a byte.bit offset and the matching
		/// tree node. The checks run in this order: no slave means a trace variable, then alias
		/// coordinates, then a whole PDO, then a variable found by bit offset. If none of these
		/// matches, the row shows the slave name and the raw BitOffset.
		/// </summary>
		private void FillLink(EcSlave srcSlave, EcDeviceCfgSlaveToSlave.CopyLinkEntry src, CfgSlaveToSlaveViewModelLink vmLink, bool isSrc)
		{
			if (srcSlave == null)
			{
				// Plc Trace Variable (note: PdoIndex holds the bit offset of Trace Variables)

				var bitOffset = src.PdoIndex ?? 0;
				// If no trace variable has that bit offset, the name shows "Unknown" and the
				// offset is 0.
				var var = _deviceVm.Device.TraceData.Variables.FirstOrDefault(v => v.BitOffset == bitOffset);
				uint offset = var != null ? EcDeviceCfgTraceData.CalcAbsoluteBitOffsetOfVariable(_deviceVm.Device, var) : 0;

				vmLink.InputName = string.Format("{0}.{1}", _deviceVm.Device.Name, var != null ? var.Name : "Unknown");
				// Prints the byte right-aligned in 10 characters, then the bit; for example,
				// offset 43 prints as byte 5, bit 3.
				vmLink.InputOffset = string.Format("{0,10}.{1:0}", (offset / 8), (offset % 8));
				vmLink.SelectedItemIn = FindItem(SlavesIn, null, null, null, null, var);
				return;
			}

			else if ((src.PdoIndex != null) && (src.PdoEntryIndex != null) && src.AliasOffset != null)
			{
				uint offset = srcSlave.Device.SlaveToSlaveData.CalcAbsoluteBitOffset(src, isSrc);
				var variable = srcSlave.VariablesData.Variables.FirstOrDefault(v => ((v.IsInput == isSrc) && (v.PdoIndex == src.PdoIndex.Value) && (v.PdoEntryIndex == src.PdoEntryIndex.Value) && (v.PdoEntrySubIndex == src.PdoEntrySubIndex.GetValueOrDefault(0))));
				if (variable != null)
				{
					var alias = variable.AliasList.FirstOrDefault(a => a.AbsoluteOffset == src.AliasOffset.Value);
					if (alias != null)
					{
						if (isSrc)
						{
							vmLink.InputName = alias.FullName;
							vmLink.InputOffset = string.Format("{0,10}.{1:0}", (offset / 8), (offset % 8));
							vmLink.SelectedItemIn = FindItem(SlavesIn, srcSlave, null, variable, alias);
						}
						else
						{
							vmLink.OutputName = alias.FullName;
							vmLink.OutputOffset = string.Format("{0,10}.{1:0}", (offset / 8), (offset % 8));
							vmLink.SelectedItemOut = FindItem(SlavesOut, srcSlave, null, variable, alias);
						}

						return;
					}
				}
			}

			if ((src.PdoIndex != null) && (src.PdoEntryIndex == null))
			{
				// The source side takes input PDOs (IsOutput false) and the destination side takes
				// output PDOs.
				var pdo = srcSlave.PdosData.Pdos.FirstOrDefault(p => ((p.IsOutput != isSrc) && (p.Index == src.PdoIndex)));
				if (pdo != null)
				{
					var offset = srcSlave.Device.SlaveToSlaveData.CalcAbsoluteBitOffset(src, isSrc);

					if (isSrc)
					{
						vmLink.InputName = srcSlave.Name + "." + pdo.Name;
						vmLink.InputOffset = string.Format("{0,10}.{1:0}", (offset / 8), (offset % 8));
						vmLink.SelectedItemIn = FindItem(SlavesIn, srcSlave, pdo, null, null);
					}
					else
					{
						vmLink.OutputName = srcSlave.Name + "." + pdo.Name;
						vmLink.OutputOffset = string.Format("{0,10}.{1:0}", (offset / 8), (offset % 8));
						vmLink.SelectedItemOut = FindItem(SlavesOut, srcSlave, pdo, null, null);
					}

					return;
				}
			}

			else
			{
				var offset = srcSlave.Device.SlaveToSlaveData.CalcAbsoluteBitOffset(src, isSrc);

				// Matches the variable whose Offset equals the stored BitOffset, on the same input
				// or output side.
				var variable = srcSlave.VariablesData.Variables.FirstOrDefault(v => ((v.IsInput == isSrc) && (v.Offset == src.BitOffset)));
				if (variable != null)
				{
					if (isSrc)
					{
						vmLink.InputName = variable.FullName;
						vmLink.InputOffset = string.Format("{0,10}.{1:0}", (offset / 8), (offset % 8));
						vmLink.SelectedItemIn = FindItem(SlavesIn, srcSlave, null, variable, null);
					}
					else
					{
						vmLink.OutputName = variable.FullName;
						vmLink.OutputOffset = string.Format("{0,10}.{1:0}", (offset / 8), (offset % 8));
						vmLink.SelectedItemOut = FindItem(SlavesOut, srcSlave, null, variable, null);
					}
					return;
				}
			}

			if (isSrc)
			{
				vmLink.InputName = srcSlave.Name;
				// Uses the stored BitOffset directly, not CalcAbsoluteBitOffset as the branches
				// above do.
				vmLink.InputOffset = string.Format("{0,10}.{1:0}", (src.BitOffset / 8), (src.BitOffset % 8));
				vmLink.SelectedItemIn = FindItem(SlavesIn, srcSlave, null, null, null);
			}
			else
			{
				vmLink.OutputName = srcSlave.Name;
				vmLink.OutputOffset = string.Format("{0,10}.{1:0}", (src.BitOffset / 8), (src.BitOffset % 8));
				vmLink.SelectedItemOut = FindItem(SlavesOut, srcSlave, null, null, null);
			}
		}

		/// <summary>
		/// Collapses slave and PDO nodes only; the expansion state of variable nodes is kept.
		/// </summary>
		private void CollapseAll(IEnumerable<CfgSlaveToSlaveViewModelSlaveVm> items)
		{
			foreach (var slave in items)
			{
				foreach (var pdo in slave.Pdos)
				{
					pdo.IsExpanded = false;
				}

				slave.IsExpanded = false;
			}
		}

		/// <summary>
		/// Searches only the first slave node whose Slave equals the given slave; a null slave
		/// matches the trace root node. It checks the trace variable, then the PDO, then the
		/// variable. For a variable, only the first PDO node with the variable's Pdo is searched,
		/// and an alias node is returned only if it exists under that variable. Returns null when
		/// nothing matches.
		/// </summary>
		private CfgSlaveToSlaveCopyViewModelBaseVm FindItem(IEnumerable<CfgSlaveToSlaveViewModelSlaveVm> items, EcSlave slave, EcSlaveCfgPdo.Pdo pdo, EcSlaveCfgVariables.Variable variable, EcSlaveCfgVariables.AliasVariable alias, EcDeviceCfgTraceData.Variable traceVariable = null)
		{
			foreach (var slaveVm in items)
			{
				if (slaveVm.Slave == slave)
				{
					// Plc TraceVariable
					if (traceVariable != null)
					{
						foreach (var pdoVm in slaveVm.Pdos)
							if (pdoVm.TraceVariable == traceVariable)
								return pdoVm;
					}

					// Pdo
					if (pdo != null)
					{
						foreach (var pdoVm in slaveVm.Pdos)
							if (pdoVm.Pdo == pdo)
								return pdoVm;
					}

					// EtherCAT Variable, AliasVariable
					if (variable != null)
					{
						foreach (var pdoVm in slaveVm.Pdos)
						{
							if (pdoVm.Pdo != variable.Pdo) continue;
							foreach (var variableVm in pdoVm.Variables)
							{
								if (variableVm.Variable != variable) continue;
								if (alias != null)
								{
									var aliasVm = variableVm.AliasVariables.FirstOrDefault(a => (a.AliasVariable == alias));
									if (aliasVm != null)
										return aliasVm;
								}
								return variableVm;
							}
							break;
						}
					}

					break;
				}
			}
			return null;
		}

		/// <summary>
		/// Builds a new tree on each call. The trace root appears only on the input side in cyclic
		/// mode and only when trace variables exist. Disabled slaves, and slaves with no variable
		/// on this side, are skipped. Each node's Links come from GetLinks with the same
		/// coordinates that GetSelectedItemData produces for it.
		/// </summary>
		private ObservableCollection<CfgSlaveToSlaveViewModelSlaveVm> CreateItems(bool isInput)
		{
			var items = new ObservableCollection<CfgSlaveToSlaveViewModelSlaveVm>();

			// PLC Trace Variables
			if (isInput && _inCycle && (_deviceVm.Device.TraceData.Variables.Count > 0))
			{
				var slaveVm = new CfgSlaveToSlaveViewModelSlaveVm
				{
					Parent = this,
					InCycle = _inCycle,
					Slave = null,
					Name = _deviceVm.Device.Name,
					Image = DefaultImg,
				};

				foreach (var variable in _deviceVm.Device.TraceData.Variables)
				{
					var pdoVm = new CfgSlaveToSlaveViewModelPdoVm
					{
						Parent = slaveVm,
						InCycle = _inCycle,
						TraceVariable = variable,
						Name = variable.Name,
						Links = GetLinks(true, null, 0, variable.BitOffset, null, null)
					};
					slaveVm.Pdos.Add(pdoVm);
				}

				items.Add(slaveVm);
			}

			// EtherCAT Slaves
			var list = (_inCycle) ? _deviceVm.Device.ProcessImage.GetSlavesInBusOrder() : null;
			foreach (var slave in _deviceVm.Device.Slaves)
			{
				if (slave.IsDisabled) continue;
				if (!slave.VariablesData.Variables.Any(v => v.IsInput == isInput)) continue;

				// Slave
				var image = (slave.EniSlave.IconAsBytes != null) ? EcUtility.ArrayToImage(slave.EniSlave.IconAsBytes) : DefaultImg;

				var slaveVm = new CfgSlaveToSlaveViewModelSlaveVm
				{
					Parent = this,
					InCycle = _inCycle,
					Slave = slave,
					Name = slave.Name,
					Image = image,
				};

				// Pdos
				var pdos = isInput ? slave.PdosData.InputPdos : slave.PdosData.OutputPdos;
				foreach (var pdo in pdos)
				{
					// PDOs without a Sm value are left out.
					if (!pdo.Sm.HasValue) continue;

					var pdoVm = new CfgSlaveToSlaveViewModelPdoVm
					{
						Parent = slaveVm,
						InCycle = _inCycle,
						Slave = slave,
						SlaveIdx = (list != null) ? list.IndexOf(slave) : -1,
						Pdo = pdo,
						Name = string.Format("{0} [{1} Bits]", pdo.Name, pdo.BitLen),
						Variables = new ObservableCollection<CfgSlaveToSlaveViewModelVariableVm>(),
						Links = GetLinks(isInput, slave, slave.VariablesData.CalculatePdoOffset(pdo), pdo.Index, null, null)
					};
					slaveVm.Pdos.Add(pdoVm);

					// Variables
					foreach (var variable in slave.VariablesData.Variables)
					{
						if (variable.Pdo != pdo) continue;

						// A variable with an empty name is shown as "---".
						var name = string.IsNullOrEmpty(variable.Name) ? "---" : variable.Name;
						var variableVm = new CfgSlaveToSlaveViewModelVariableVm
						{
							Parent = pdoVm,
							InCycle = _inCycle,
							Variable = variable,
							Name = string.Format("{0} [{1} Bits]", name, variable.Size),
							Links = GetLinks(isInput, slave, variable.Offset, variable.PdoIndex, variable.PdoEntryIndex, null),
						};
						pdoVm.Variables.Add(variableVm);

						// Alias
						if (variable.AliasList != null)
						{
							foreach (var alias in variable.AliasList)
							{
								var aliasVm = new CfgSlaveToSlaveViewModelAliasVariableVm
								{
									Parent = variableVm,
									InCycle = _inCycle,
									Variable = variable,
									AliasVariable = alias,
									Name = string.Format("{0} [{1} Bits]", alias.Name, alias.Size),
									Links = GetLinks(isInput, slave, variable.Offset + alias.AbsoluteOffset, variable.PdoIndex, variable.PdoEntryIndex, alias.AbsoluteOffset)
								};
								variableVm.AliasVariables.Add(aliasVm);
							}
						}
					}
				}

				items.Add(slaveVm);
			}

			return items;
		}

		/// <summary>
		/// Picks the links whose endpoint on the given side has the slave's UniqueId (0 for none)
		/// and exactly this bit offset. It then filters by node kind, and the four conditions below
		/// are mutually exclusive, so a link is added at most once. InCycle is not checked here.
		/// </summary>
		private List<EcDeviceCfgSlaveToSlave.CopyLink> GetLinks(bool isSrc, EcSlave slave, uint offset, uint? pdoIndex, uint? pdoEntryIndex, uint? aliasOffset)
		{
			var copyLinks = new List<EcDeviceCfgSlaveToSlave.CopyLink>();

			foreach (var link in _deviceVm.Device.SlaveToSlaveData.CopyLinks)
			{
				var copyLink = isSrc ? link.Src : link.Dst;

				uint uniqueId = (slave != null) ? slave.UniqueId : 0;
				if (copyLink.UniqueId != uniqueId || copyLink.BitOffset != offset) continue;

				// PDO node: the endpoint's PdoIndex must match.
				if ((pdoIndex != null) && (pdoEntryIndex == null))
				{
					if (copyLink.PdoIndex != null)
					{
						if (pdoIndex.Value == copyLink.PdoIndex.Value)
							copyLinks.Add(link);
					}
				}

				// Alias node: PdoIndex, PdoEntryIndex and AliasOffset must all match.
				if ((pdoIndex != null) && (pdoEntryIndex != null) && (aliasOffset != null))
				{
					if (copyLink.PdoIndex != null)
					{
						if (pdoIndex.Value == copyLink.PdoIndex.Value)
						{
							if (copyLink.PdoEntryIndex != null)
							{
								if (pdoEntryIndex.Value == copyLink.PdoEntryIndex.Value)
								{
									if (copyLink.AliasOffset != null)
									{
										if (aliasOffset.Value == copyLink.AliasOffset.Value)
											copyLinks.Add(link);
									}
								}
							}

						}
					}
				}

				// Variable node: only endpoints without an alias are accepted. The offset match
				// above already places the variable, so the indices are not compared.
				if ((pdoIndex != null) && (pdoEntryIndex != null) && (aliasOffset == null))
				{
					if (copyLink.AliasOffset == null)
						copyLinks.Add(link);
				}

				// No coordinates at all: every link at this slave and offset counts.
				if ((pdoIndex == null) && (pdoEntryIndex == null) && aliasOffset == null)
				{
					copyLinks.Add(link);
				}
			}

			return copyLinks;
		}

		/// <summary>
		/// Dims output nodes that cannot take the selected input, with 0.25 for dimmed and 1.0 for
		/// full. At PDO level only a PDO-level input counts. In cyclic mode a PDO stays full only
		/// if its BitLen is equal and its slave comes later in bus order, so every PDO is dimmed
		/// when nothing is selected. In non-cyclic mode a PDO is dimmed only when the lengths
		/// differ.
		/// </summary>
		private void UpdateOpacity()
		{
			var variable = _selectedItemIn as CfgSlaveToSlaveViewModelPdoVm;

			foreach (var item in SlavesOut)
			{
				foreach (var pdo in item.Pdos)
				{
					if (_inCycle)
					{
						bool connectable = (variable != null) && (variable.BitLen() == pdo.BitLen());
						if (connectable) connectable = (variable.GetSlaveIdx() < pdo.GetSlaveIdx());
						pdo.Opacity = (connectable) ? 1.0 : 0.25;
					}
					else
					{
						pdo.Opacity = (variable != null) && (variable.BitLen() != pdo.BitLen()) ? 0.25 : 1.0;
					}
				}
			}

			{
				var item = _selectedItemIn;
				foreach (var slave in SlavesOut)
				{
					foreach (var pdo in slave.Pdos)
					{
						foreach (var variableVm in pdo.Variables)
						{
							// Variables and aliases are compared with any selected input's BitLen,
							// without the bus-order rule. For example, a 16-bit input dims an
							// 8-bit variable.
							variableVm.Opacity = (item != null) && (item.BitLen() != variableVm.Variable.Size) ? 0.25 : 1.0;
							foreach (var aliasVariableVm in variableVm.AliasVariables)
							{
								aliasVariableVm.Opacity = (item != null) && (item.BitLen() != aliasVariableVm.AliasVariable.Size) ? 0.25 : 1.0;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Finds the listed link joining exactly these two tree nodes. If either node is null, both
		/// selections are cleared and both trees are collapsed.
		/// </summary>
		private void OnSelectLink(CfgSlaveToSlaveCopyViewModelBaseVm selectedItemIn, CfgSlaveToSlaveCopyViewModelBaseVm selectedItemOut)
		{
			if ((selectedItemIn == null) || (selectedItemOut == null))
			{
				SelectedItemIn = null;
				CollapseAll(SlavesIn);
				SelectedItemOut = null;
				CollapseAll(SlavesOut);
				return;
			}

			var link = Links.FirstOrDefault(l => (l.SelectedItemIn == selectedItemIn) && (l.SelectedItemOut == selectedItemOut));
			if (link == null) return;

			OnSelectLink(link);
		}

		/// <summary>
		/// Maps a stored copy link to its row in Links, if it has one.
		/// </summary>
		private void OnSelectLink(EcDeviceCfgSlaveToSlave.CopyLink selectedLink)
		{
			var link = Links.FirstOrDefault(l => (l.Link == selectedLink));
			if (link == null) return;

			OnSelectLink(link);
		}

		/// <summary>
		/// Selects the row and then aligns both tree selections, collapsing a tree before its
		/// selection changes. The setters call back into OnSelectLink, and their equality checks
		/// end that chain when a value is already set.
		/// </summary>
		private void OnSelectLink(CfgSlaveToSlaveViewModelLink link)
		{
			SelectedLink = link;

			if (SelectedItemIn != SelectedLink.SelectedItemIn)
			{
				CollapseAll(SlavesIn);
				SelectedItemIn = SelectedLink.SelectedItemIn;
			}
			if (SelectedItemOut != SelectedLink.SelectedItemOut)
			{
				CollapseAll(SlavesOut);
				SelectedItemOut = SelectedLink.SelectedItemOut;
			}
		}
	}
}
