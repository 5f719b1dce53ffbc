/*
 * Builds an editable tree from an EcEmi definition and turns that tree back into an EcEmi.
 * Convert(EcEmi) creates one top-level EditEmiFilesDialogEntry per settings group in Entries. It
 * fills each group with named child entries that hold either a value or a visible or fixed flag.
 * Convert(EditEmiFilesDialogFile) walks the same group and child names through the string indexers
 * to write the values back. The two converters share only these name strings, so a name added,
 * renamed or removed on one side must be changed on the other. The copy constructor rebuilds the
 * entry list through each entry's Copy, and Icon lazily decodes IconAsBytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using SeldaLor;
using EcViewResources;
using Microsoft.Win32;
using System.Windows.Media.Imaging;

namespace EcViewModel.DialogsVM
{
	/// <summary>
	/// File containing several reduced emi definitions
	/// </summary>
	public class EditEmiFilesDialogFile
	{
		/// <summary>
		/// Cache for Icon. It is filled on first read and never cleared by this class, so later
		/// changes to IconAsBytes do not show up in Icon.
		/// </summary>
		private BitmapImage _icon;

		/// <summary>
		/// C'tor
		/// </summary>
		public EditEmiFilesDialogFile()
		{
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="emi"></param>
		public EditEmiFilesDialogFile(EditEmiFilesDialogFile emi)
		{
			// The byte array is shared with the source rather than duplicated. _icon is not
			// carried over, so the new instance decodes its own Icon from the same bytes on first
			// access.
			IconAsBytes = emi.IconAsBytes;
			Name = emi.Name;
			Description = emi.Description;
			Simulator = emi.Simulator;
			// A fresh collection means adds and removes on one file's Entries do not touch the
			// other's. emi.Entries must not be null, or the loop below throws.
			Entries = new ObservableCollection<EditEmiFilesDialogEntry>();
			foreach (var child in emi.Entries)
			{
				// Copy is handed the new file, matching how Convert passes the owning file to each
				// top-level entry's constructor.
				Entries.Add(child.Copy(this));
			}
		}

		/// <summary>
		/// Access an entry using its name
		/// </summary>
		public EditEmiFilesDialogEntry this[string name]
		{
			// Returns the first top-level entry whose Name equals name under an ordinal,
			// case-sensitive compare, or null when none matches. The reverse Convert then throws
			// NullReferenceException when it indexes into a missing group. An entry with a null
			// Name throws here before later entries are checked, and Entries must already be set.
			get { return Entries.FirstOrDefault(child => child.Name.Equals(name)); }
		}

		/// <summary>
		/// Converts a simple emi
		/// </summary>
		/// <param name="emi">Source data</param>
		/// <returns></returns>
		public static EditEmiFilesDialogFile Convert(EcEmi emi)
		{
			// Builds the tree in a fixed order: one top-level entry per group, each added before
			// its children. Every child is appended to LastEntry, the entry most recently added to
			// Entries, so moving a group's Add below its children would attach them to the
			// previous group.
			EditEmiFilesDialogFile target = new EditEmiFilesDialogFile();
			target.Name = emi.Name;
			if (emi.FileName != null && emi.FileName.LastIndexOf('\\') != -1)
			{ // take version as provided by file name
				target.Name = emi.FileName.Substring(emi.FileName.LastIndexOf('\\') + 1);
			}

			// IconAsBytes takes the raw image bytes, and Icon decodes them only when first read.
			target.IconAsBytes = emi.ImageData16X14;
			target.Name = emi.Name;
			target.Description = emi.Description;
			// Entries must exist before the first group is added, because LastEntry reads it.
			target.Entries = new ObservableCollection<EditEmiFilesDialogEntry>();
			// ReadOnly is copied only in this direction; the reverse Convert does not write it to
			// EcEmi.
			target.ReadOnly = emi.ReadOnly;
			target.Simulator = emi.Simulator;

			// master group
			target.Entries.Add(new EditEmiFilesDialogEntry(target) { Name = "MasterGrp", LangId = 5574 });
			// Groups that carry group flags start with ShowGroup and LockGroup children, which
			// mirror the group's own Visible and Fixed through ValueForFixedOrVisible. These two
			// names and their LangIds are the same in every group that has them, and the reverse
			// Convert reads them back by these names.
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "ShowGroup", LangId = 5550, ValueForFixedOrVisible = emi.MasterGrp.Visible });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "LockGroup", LangId = 5580, ValueForFixedOrVisible = emi.MasterGrp.Fixed });
			// Per-setting children follow a pattern: the value under the setting's own name, then
			// Show and Lock children carrying that setting's Visible and Fixed. For example,
			// UnitName yields UnitName, ShowUnitName and LockUnitName. The reverse Convert maps
			// these back to MasterGrp["UnitName"].Value, .Visible and .Fixed.
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "UnitName", LangId = 5551, Value = emi.MasterGrp["UnitName"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "ShowUnitName", LangId = 5552, ValueForFixedOrVisible = emi.MasterGrp["UnitName"].Visible });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "LockUnitName", LangId = 5581, ValueForFixedOrVisible = emi.MasterGrp["UnitName"].Fixed });
			// The setter chosen decides how the source value is stored: ValueAsUInt32 here,
			// ValueAsBool for switches, and plain Value for text and list settings. The reverse
			// Convert reads every one of them back through Value.
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "CycleTime", LangId = 5553, ValueAsUInt32 = emi.MasterGrp["CycleTime"].Value });
			// DiagCycleTime has no Show or Lock child, so only its value travels in both
			// directions.
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "DiagCycleTime", LangId = 6635, ValueAsUInt32 = emi.MasterGrp["DiagCycleTime"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "ShowCycleTime", LangId = 5554, ValueForFixedOrVisible = emi.MasterGrp["CycleTime"].Visible });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "LockCycleTime", LangId = 5582, ValueForFixedOrVisible = emi.MasterGrp["CycleTime"].Fixed });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "CycleTimeList", LangId = 5555, Value = emi.MasterGrp["CycleTimeList"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "Frequency", LangId = 6624, ValueAsUInt32 = emi.MasterGrp["Frequency"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "ShowFrequency", LangId = 6625, ValueForFixedOrVisible = emi.MasterGrp["Frequency"].Visible });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "LockFrequency", LangId = 6626, ValueForFixedOrVisible = emi.MasterGrp["Frequency"].Fixed });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "FrequencyList", LangId = 6627, Value = emi.MasterGrp["FrequencyList"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "CycleTimeMode", LangId = 6628, Value = emi.MasterGrp["CycleTimeMode"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "MasterStateList", LangId = 6636, Value = emi.MasterGrp["MasterStateList"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "RequestedMasterState", LangId = 6637, Value = emi.MasterGrp["RequestedMasterState"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "DcmModes", LangId = 6638, Value = emi.MasterGrp["DcmModes"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "DiagDcmMode", LangId = 6639, Value = emi.MasterGrp["DiagDcmMode"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "InitCmdsRetries", LangId = 5556, ValueAsUInt32 = emi.MasterGrp["InitCmdsRetries"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "MaxSlaveCount", LangId = 5557, ValueAsUInt32 = emi.MasterGrp["MaxSlaveCount"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "SlaveStartAddress", LangId = 5558, ValueAsUInt32 = emi.MasterGrp["SlaveStartAddress"].Value });
			// From here on, most MasterGrp settings are switches set through ValueAsBool.
			// ProcessImageWithHeaders and CyclicFrameLayout use ValueAsUInt32, and
			// OutputPortVendorId uses plain Value.
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "MdpScan", LangId = 5559, ValueAsBool = emi.MasterGrp["MdpScan"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "PdoScan", LangId = 6631, ValueAsBool = emi.MasterGrp["PdoScan"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "ByteAlignProcessImage", LangId = 5560, ValueAsBool = emi.MasterGrp["ByteAlignProcessImage"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "EditCompleteVariableName", LangId = 5591, ValueAsBool = emi.MasterGrp["EditCompleteVariableName"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "ProcessImageWithHeaders", LangId = 5592, ValueAsUInt32 = emi.MasterGrp["ProcessImageWithHeaders"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "OutputPortVendorId", LangId = 5594, Value = emi.MasterGrp["OutputPortVendorId"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "WordAlignEthercatDatagrams", LangId = 5597, ValueAsBool = emi.MasterGrp["WordAlignEthercatDatagrams"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "CyclicFrameLayout", LangId = 5598, ValueAsUInt32 = emi.MasterGrp["CyclicFrameLayout"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "EtherTypeUdp", LangId = 5599, ValueAsBool = emi.MasterGrp["EtherTypeUdp"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "RemoveDcNopCommand", LangId = 6602, ValueAsBool = emi.MasterGrp["RemoveDcNopCommand"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "CableRedActive", LangId = 6630, ValueAsBool = emi.MasterGrp["CableRedActive"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "JunctionRedActive", LangId = 6640, ValueAsBool = emi.MasterGrp["JunctionRedActive"].Value });

			// local system group
			target.Entries.Add(new EditEmiFilesDialogEntry(target) { Name = "LocalSystemGrp", LangId = 5575 });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "ShowGroup", LangId = 5550, ValueForFixedOrVisible = emi.LocalSystemGrp.Visible });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "LockGroup", LangId = 5580, ValueForFixedOrVisible = emi.LocalSystemGrp.Fixed });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "NetworkAdapter", LangId = 5561, ValueAsUInt32 = emi.LocalSystemGrp["NetworkAdapter"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "ShowNetworkAdapter", LangId = 5562, ValueForFixedOrVisible = emi.LocalSystemGrp["NetworkAdapter"].Visible });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "LockNetworkAdapter", LangId = 5583, ValueForFixedOrVisible = emi.LocalSystemGrp["NetworkAdapter"].Fixed });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "DcmOn", LangId = 6632, ValueAsBool = emi.LocalSystemGrp["DcmOn"].Value });

			// remote system group
			target.Entries.Add(new EditEmiFilesDialogEntry(target) { Name = "RemoteSystemGrp", LangId = 5576 });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "ShowGroup", LangId = 5550, ValueForFixedOrVisible = emi.RemoteSystemGrp.Visible });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "LockGroup", LangId = 5580, ValueForFixedOrVisible = emi.RemoteSystemGrp.Fixed });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "Protocol", LangId = 6603, Value = emi.RemoteSystemGrp["Protocol"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "ShowProtocol", LangId = 6604, ValueForFixedOrVisible = emi.RemoteSystemGrp["Protocol"].Visible });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "LockProtocol", LangId = 6605, ValueForFixedOrVisible = emi.RemoteSystemGrp["Protocol"].Fixed });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "IPAddress", LangId = 5563, Value = emi.RemoteSystemGrp["IPAddress"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "ShowIPAddress", LangId = 5564, ValueForFixedOrVisible = emi.RemoteSystemGrp["IPAddress"].Visible });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "LockIPAddress", LangId = 5584, ValueForFixedOrVisible = emi.RemoteSystemGrp["IPAddress"].Fixed });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "Port", LangId = 5565, ValueAsUInt32 = emi.RemoteSystemGrp["Port"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "ShowPort", LangId = 5566, ValueForFixedOrVisible = emi.RemoteSystemGrp["Port"].Visible });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "LockPort", LangId = 5585, ValueForFixedOrVisible = emi.RemoteSystemGrp["Port"].Fixed });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "MasterInstance", LangId = 5567, ValueAsUInt32 = emi.RemoteSystemGrp["MasterInstance"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "ShowMasterInstance", LangId = 5568, ValueForFixedOrVisible = emi.RemoteSystemGrp["MasterInstance"].Visible });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "LockMasterInstance", LangId = 5586, ValueForFixedOrVisible = emi.RemoteSystemGrp["MasterInstance"].Fixed });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "SecureToken", LangId = 6641, Value = emi.RemoteSystemGrp["SecureToken"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "ShowSecureToken", LangId = 6642, ValueForFixedOrVisible = emi.RemoteSystemGrp["SecureToken"].Visible });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "LockSecureToken", LangId = 6643, ValueForFixedOrVisible = emi.RemoteSystemGrp["SecureToken"].Fixed });
			
			// offline diagnosis group group
			target.Entries.Add(new EditEmiFilesDialogEntry(target) { Name = "OfflineDiagnosisGrp", LangId = 6601 });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "ShowGroup", LangId = 5550, ValueForFixedOrVisible = emi.OfflineDiagnosisGrp.Visible });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "LockGroup", LangId = 5580, ValueForFixedOrVisible = emi.OfflineDiagnosisGrp.Fixed });

			// simulator function group
			target.Entries.Add(new EditEmiFilesDialogEntry(target) { Name = "SimulatorFunctionsGrp", LangId = 6629 });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "ShowGroup", LangId = 5550, ValueForFixedOrVisible = emi.SimulatorFunctionsGrp.Visible });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "LockGroup", LangId = 5580, ValueForFixedOrVisible = emi.SimulatorFunctionsGrp.Fixed });
			
			// dc group
			target.Entries.Add(new EditEmiFilesDialogEntry(target) { Name = "DcGrp", LangId = 5577 });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "ShowGroup", LangId = 5550, ValueForFixedOrVisible = emi.DcGrp.Visible });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "ClockAdjustment", LangId = 5569, ValueAsUInt32 = emi.DcGrp["ClockAdjustment"].Value });
			// The flags of ClockAdjustment are named FixedClockAdjustment and
			// VisibleClockAdjustment instead of using the Lock and Show prefixes. The reverse
			// Convert looks them up under these same names.
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "FixedClockAdjustment", LangId = 5570, ValueForFixedOrVisible = emi.DcGrp["ClockAdjustment"].Fixed });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "VisibleClockAdjustment", LangId = 6633, ValueForFixedOrVisible = emi.DcGrp["ClockAdjustment"].Visible });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "ContinuousPropagationCompensation", LangId = 5587, ValueAsBool = emi.DcGrp["ContinuousPropagationCompensation"].Value });
			// ShowContinuousPropagationCompensation and, below, ShowExternalMode are settings in
			// their own right, set with ValueAsBool and read through Value. They are not
			// visibility flags taken from another setting's Visible.
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "ShowContinuousPropagationCompensation", LangId = 6600, ValueAsBool = emi.DcGrp["ShowContinuousPropagationCompensation"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "SyncWindowMonitoring", LangId = 5588, ValueAsBool = emi.DcGrp["SyncWindowMonitoring"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "ShowExternalMode", LangId = 5593, ValueAsBool = emi.DcGrp["ShowExternalMode"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "SystemTime64Bit", LangId = 6623, ValueAsBool = emi.DcGrp["SystemTime64Bit"].Value });
			
			// features group
			target.Entries.Add(new EditEmiFilesDialogEntry(target) { Name = "FeaturesGrp", LangId = 5578 });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "AoE", LangId = 6607, ValueAsBool = emi.FeaturesGrp["AoE"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "EoE", LangId = 6608, ValueAsBool = emi.FeaturesGrp["EoE"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "FoE", LangId = 5571, ValueAsBool = emi.FeaturesGrp["FoE"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "SoE", LangId = 5596, ValueAsBool = emi.FeaturesGrp["SoE"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "VoE", LangId = 6609, ValueAsBool = emi.FeaturesGrp["VoE"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "ExportVariables", LangId = 5572, ValueAsBool = emi.FeaturesGrp["ExportVariables"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "ShowEnableColumnForExport", LangId = 6606, ValueAsBool = emi.FeaturesGrp["ShowEnableColumnForExport"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "ExportSlaveNameWithType", LangId = 5573, ValueAsBool = emi.FeaturesGrp["ExportSlaveNameWithType"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "LockVariables", LangId = 5589, ValueAsBool = emi.FeaturesGrp["LockVariables"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "ShowVariableChart", LangId = 5590, ValueAsBool = emi.FeaturesGrp["ShowVariableChart"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "ShowVariableComments", LangId = 5595, ValueAsBool = emi.FeaturesGrp["ShowVariableComments"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "AllowEbusAsHcHead", LangId = 6610, ValueAsBool = emi.FeaturesGrp["AllowEbusAsHcHead"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "EniDeployment", LangId = 6611, Value = emi.FeaturesGrp["EniDeployment"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "EniDeploymentMode", LangId = 6612, ValueAsUInt32 = emi.FeaturesGrp["EniDeploymentMode"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "EniDeploymentPath", LangId = 6613, Value = emi.FeaturesGrp["EniDeploymentPath"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "HotConnect", LangId = 6634, ValueAsBool = emi.FeaturesGrp["HotConnect"].Value });
			
			// script group
			target.Entries.Add(new EditEmiFilesDialogEntry(target) { Name = "ScriptsGrp", LangId = 6614 });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "ShowGroup", LangId = 5550, ValueForFixedOrVisible = emi.ScriptsGrp.Visible });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "ScanStartScript1", LangId = 6615, Value = emi.ScriptsGrp["ScanStartScript1"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "ScanStartScript2", LangId = 6616, Value = emi.ScriptsGrp["ScanStartScript2"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "ScanStopScript3", LangId = 6620, Value = emi.ScriptsGrp["ScanStopScript3"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "ScanStopScript4", LangId = 6619, Value = emi.ScriptsGrp["ScanStopScript4"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "DiagStartScript1", LangId = 6617, Value = emi.ScriptsGrp["DiagStartScript1"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "DiagStartScript2", LangId = 6618, Value = emi.ScriptsGrp["DiagStartScript2"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "DiagStopScript3", LangId = 6622, Value = emi.ScriptsGrp["DiagStopScript3"].Value });
			target.LastEntry.Children.Add(new EditEmiFilesDialogEntry(target.LastEntry) { Name = "DiagStopScript4", LangId = 6621, Value = emi.ScriptsGrp["DiagStopScript4"].Value });
			
			// params group
			target.Entries.Add(new EditEmiFilesDialogEntry(target) { Name = "ParamsGrp", LangId = 5579 });
			// In this method, GroupIsChangeable is set only on this group.
			target.LastEntry.GroupIsChangeable = true;
			// Properties is enumerated in its own order, and each key reads the matching property
			// through the ParamsGrp indexer. An empty Properties leaves the group without
			// children, and the reverse Convert then writes back no parameters.
			foreach (var param in emi.ParamsGrp.Properties)
			{
				// Each child is an EditEmiFilesDialogEntryParamGrp, and the reverse Convert
				// recognises children by that type. The entry's Name comes from the property's
				// Name field rather than the key. The reverse Convert uses that Name as the key,
				// so a property whose Name differs from its key comes back under its Name.
				target.LastEntry.Children.Add(new EditEmiFilesDialogEntryParamGrp(target.LastEntry)
				{
					Name = emi.ParamsGrp[param.Key].Name,
					Value = emi.ParamsGrp[param.Key].Value,
					DataType = emi.ParamsGrp[param.Key].DataType,
					Description = emi.ParamsGrp[param.Key].Description,
					Visible = emi.ParamsGrp[param.Key].Visible
				});
			}

			// The returned tree has nine top-level groups in this order: MasterGrp,
			// LocalSystemGrp, RemoteSystemGrp, OfflineDiagnosisGrp, SimulatorFunctionsGrp, DcGrp,
			// FeaturesGrp, ScriptsGrp, ParamsGrp.
			return target;
		}

		/// <summary>
		/// Converts a file with several emi definitions
		/// </summary>
		/// <param name="file">Source data</param>
		/// <returns></returns>
		public static EcEmi Convert(EditEmiFilesDialogFile file)
		{
			// Starts from a new EcEmi and overwrites each setting the tree holds. Anything with no
			// entry in the tree keeps whatever a new EcEmi has. This covers ReadOnly, FileName,
			// the Visible and Fixed of FeaturesGrp, and the Fixed of DcGrp and ScriptsGrp.
			EcEmi target = new EcEmi();

			// The icon bytes are assigned by reference, so the EcEmi and this file share one
			// array.
			target.ImageData16X14 = file.IconAsBytes;
			target.Name = file.Name;
			target.Description = file.Description;
			target.Simulator = file.Simulator;
			// Each lookup below finds the group by name through the file indexer, then the child
			// by name through the entry's indexer. file must hold every group that Convert(EcEmi)
			// creates. A missing group yields null from the file indexer, and the next index
			// access throws NullReferenceException.
			target.MasterGrp.Visible = file["MasterGrp"]["ShowGroup"].ValueForFixedOrVisible;
			target.MasterGrp.Fixed = file["MasterGrp"]["LockGroup"].ValueForFixedOrVisible;
			// Values are copied through Value, whichever typed setter filled them. Visible and
			// Fixed come from the matching Show and Lock children through ValueForFixedOrVisible.
			target.MasterGrp["UnitName"].Value = file["MasterGrp"]["UnitName"].Value;
			target.MasterGrp["UnitName"].Visible = file["MasterGrp"]["ShowUnitName"].ValueForFixedOrVisible;
			target.MasterGrp["UnitName"].Fixed = file["MasterGrp"]["LockUnitName"].ValueForFixedOrVisible;
			target.MasterGrp["CycleTime"].Value = file["MasterGrp"]["CycleTime"].Value;
			target.MasterGrp["DiagCycleTime"].Value = file["MasterGrp"]["DiagCycleTime"].Value;
			target.MasterGrp["CycleTime"].Visible = file["MasterGrp"]["ShowCycleTime"].ValueForFixedOrVisible;
			target.MasterGrp["CycleTime"].Fixed = file["MasterGrp"]["LockCycleTime"].ValueForFixedOrVisible;
			target.MasterGrp["CycleTimeList"].Value = file["MasterGrp"]["CycleTimeList"].Value;
			target.MasterGrp["Frequency"].Value = file["MasterGrp"]["Frequency"].Value;
			target.MasterGrp["Frequency"].Visible = file["MasterGrp"]["ShowFrequency"].ValueForFixedOrVisible;
			target.MasterGrp["Frequency"].Fixed = file["MasterGrp"]["LockFrequency"].ValueForFixedOrVisible;
			target.MasterGrp["FrequencyList"].Value = file["MasterGrp"]["FrequencyList"].Value;
			target.MasterGrp["CycleTimeMode"].Value = file["MasterGrp"]["CycleTimeMode"].Value;
			target.MasterGrp["MasterStateList"].Value = file["MasterGrp"]["MasterStateList"].Value;
			target.MasterGrp["RequestedMasterState"].Value = file["MasterGrp"]["RequestedMasterState"].Value;
			target.MasterGrp["DcmModes"].Value = file["MasterGrp"]["DcmModes"].Value;
			target.MasterGrp["DiagDcmMode"].Value = file["MasterGrp"]["DiagDcmMode"].Value;
			target.MasterGrp["InitCmdsRetries"].Value = file["MasterGrp"]["InitCmdsRetries"].Value;
			target.MasterGrp["MaxSlaveCount"].Value = file["MasterGrp"]["MaxSlaveCount"].Value;
			target.MasterGrp["SlaveStartAddress"].Value = file["MasterGrp"]["SlaveStartAddress"].Value;
			target.MasterGrp["MdpScan"].Value = file["MasterGrp"]["MdpScan"].Value;
			target.MasterGrp["PdoScan"].Value = file["MasterGrp"]["PdoScan"].Value;
			target.MasterGrp["ByteAlignProcessImage"].Value = file["MasterGrp"]["ByteAlignProcessImage"].Value;
			target.MasterGrp["EditCompleteVariableName"].Value = file["MasterGrp"]["EditCompleteVariableName"].Value;
			target.MasterGrp["ProcessImageWithHeaders"].Value = file["MasterGrp"]["ProcessImageWithHeaders"].Value;
			target.MasterGrp["OutputPortVendorId"].Value = file["MasterGrp"]["OutputPortVendorId"].Value;
			target.MasterGrp["WordAlignEthercatDatagrams"].Value = file["MasterGrp"]["WordAlignEthercatDatagrams"].Value;
			target.MasterGrp["CyclicFrameLayout"].Value = file["MasterGrp"]["CyclicFrameLayout"].Value;
			target.MasterGrp["EtherTypeUdp"].Value = file["MasterGrp"]["EtherTypeUdp"].Value;
			target.MasterGrp["RemoveDcNopCommand"].Value = file["MasterGrp"]["RemoveDcNopCommand"].Value;
			target.MasterGrp["CableRedActive"].Value = file["MasterGrp"]["CableRedActive"].Value;
			target.MasterGrp["JunctionRedActive"].Value = file["MasterGrp"]["JunctionRedActive"].Value;
			// LocalSystemGrp and RemoteSystemGrp write back both group flags and the flags of each
			// setting that has Show and Lock children.
			target.LocalSystemGrp.Visible = file["LocalSystemGrp"]["ShowGroup"].ValueForFixedOrVisible;
			target.LocalSystemGrp.Fixed = file["LocalSystemGrp"]["LockGroup"].ValueForFixedOrVisible;
			target.LocalSystemGrp["NetworkAdapter"].Value = file["LocalSystemGrp"]["NetworkAdapter"].Value;
			target.LocalSystemGrp["NetworkAdapter"].Visible = file["LocalSystemGrp"]["ShowNetworkAdapter"].ValueForFixedOrVisible;
			target.LocalSystemGrp["NetworkAdapter"].Fixed = file["LocalSystemGrp"]["LockNetworkAdapter"].ValueForFixedOrVisible;
			target.LocalSystemGrp["DcmOn"].Value = file["LocalSystemGrp"]["DcmOn"].Value;
			target.RemoteSystemGrp.Visible = file["RemoteSystemGrp"]["ShowGroup"].ValueForFixedOrVisible;
			target.RemoteSystemGrp.Fixed = file["RemoteSystemGrp"]["LockGroup"].ValueForFixedOrVisible;
			target.RemoteSystemGrp["Protocol"].Value = file["RemoteSystemGrp"]["Protocol"].Value;
			target.RemoteSystemGrp["Protocol"].Visible = file["RemoteSystemGrp"]["ShowProtocol"].ValueForFixedOrVisible;
			target.RemoteSystemGrp["Protocol"].Fixed = file["RemoteSystemGrp"]["LockProtocol"].ValueForFixedOrVisible;
			target.RemoteSystemGrp["IPAddress"].Value = file["RemoteSystemGrp"]["IPAddress"].Value;
			target.RemoteSystemGrp["IPAddress"].Visible = file["RemoteSystemGrp"]["ShowIPAddress"].ValueForFixedOrVisible;
			target.RemoteSystemGrp["IPAddress"].Fixed = file["RemoteSystemGrp"]["LockIPAddress"].ValueForFixedOrVisible;
			target.RemoteSystemGrp["Port"].Value = file["RemoteSystemGrp"]["Port"].Value;
			target.RemoteSystemGrp["Port"].Visible = file["RemoteSystemGrp"]["ShowPort"].ValueForFixedOrVisible;
			target.RemoteSystemGrp["Port"].Fixed = file["RemoteSystemGrp"]["LockPort"].ValueForFixedOrVisible;
			target.RemoteSystemGrp["MasterInstance"].Value = file["RemoteSystemGrp"]["MasterInstance"].Value;
			target.RemoteSystemGrp["MasterInstance"].Visible = file["RemoteSystemGrp"]["ShowMasterInstance"].ValueForFixedOrVisible;
			target.RemoteSystemGrp["MasterInstance"].Fixed = file["RemoteSystemGrp"]["LockMasterInstance"].ValueForFixedOrVisible;
			target.RemoteSystemGrp["SecureToken"].Value = file["RemoteSystemGrp"]["SecureToken"].Value;
			target.RemoteSystemGrp["SecureToken"].Visible = file["RemoteSystemGrp"]["ShowSecureToken"].ValueForFixedOrVisible;
			target.RemoteSystemGrp["SecureToken"].Fixed = file["RemoteSystemGrp"]["LockSecureToken"].ValueForFixedOrVisible;
			target.OfflineDiagnosisGrp.Visible = file["OfflineDiagnosisGrp"]["ShowGroup"].ValueForFixedOrVisible;
			target.OfflineDiagnosisGrp.Fixed = file["OfflineDiagnosisGrp"]["LockGroup"].ValueForFixedOrVisible;
			target.SimulatorFunctionsGrp.Visible = file["SimulatorFunctionsGrp"]["ShowGroup"].ValueForFixedOrVisible;
			target.SimulatorFunctionsGrp.Fixed = file["SimulatorFunctionsGrp"]["LockGroup"].ValueForFixedOrVisible;
			// For DcGrp, only the group's Visible flag is written. ClockAdjustment takes its flags
			// from the FixedClockAdjustment and VisibleClockAdjustment children.
			target.DcGrp.Visible = file["DcGrp"]["ShowGroup"].ValueForFixedOrVisible;
			target.DcGrp["ClockAdjustment"].Value = file["DcGrp"]["ClockAdjustment"].Value;
			target.DcGrp["ClockAdjustment"].Fixed = file["DcGrp"]["FixedClockAdjustment"].ValueForFixedOrVisible;
			target.DcGrp["ClockAdjustment"].Visible = file["DcGrp"]["VisibleClockAdjustment"].ValueForFixedOrVisible;
			target.DcGrp["ContinuousPropagationCompensation"].Value = file["DcGrp"]["ContinuousPropagationCompensation"].Value;
			target.DcGrp["ShowContinuousPropagationCompensation"].Value = file["DcGrp"]["ShowContinuousPropagationCompensation"].Value;
			target.DcGrp["SyncWindowMonitoring"].Value = file["DcGrp"]["SyncWindowMonitoring"].Value;
			target.DcGrp["ShowExternalMode"].Value = file["DcGrp"]["ShowExternalMode"].Value;
			target.DcGrp["SystemTime64Bit"].Value = file["DcGrp"]["SystemTime64Bit"].Value;
			// FeaturesGrp has no group flags in the tree, so only its values are written.
			target.FeaturesGrp["AoE"].Value = file["FeaturesGrp"]["AoE"].Value;
			target.FeaturesGrp["EoE"].Value = file["FeaturesGrp"]["EoE"].Value;
			target.FeaturesGrp["FoE"].Value = file["FeaturesGrp"]["FoE"].Value;
			target.FeaturesGrp["SoE"].Value = file["FeaturesGrp"]["SoE"].Value;
			target.FeaturesGrp["VoE"].Value = file["FeaturesGrp"]["VoE"].Value;
			target.FeaturesGrp["ExportVariables"].Value = file["FeaturesGrp"]["ExportVariables"].Value;
			target.FeaturesGrp["ShowEnableColumnForExport"].Value = file["FeaturesGrp"]["ShowEnableColumnForExport"].Value;
			target.FeaturesGrp["ExportSlaveNameWithType"].Value = file["FeaturesGrp"]["ExportSlaveNameWithType"].Value;
			target.FeaturesGrp["LockVariables"].Value = file["FeaturesGrp"]["LockVariables"].Value;
			target.FeaturesGrp["ShowVariableChart"].Value = file["FeaturesGrp"]["ShowVariableChart"].Value;
			target.FeaturesGrp["ShowVariableComments"].Value = file["FeaturesGrp"]["ShowVariableComments"].Value;
			target.FeaturesGrp["AllowEbusAsHcHead"].Value = file["FeaturesGrp"]["AllowEbusAsHcHead"].Value;
			target.FeaturesGrp["EniDeployment"].Value = file["FeaturesGrp"]["EniDeployment"].Value;
			target.FeaturesGrp["EniDeploymentMode"].Value = file["FeaturesGrp"]["EniDeploymentMode"].Value;
			target.FeaturesGrp["EniDeploymentPath"].Value = file["FeaturesGrp"]["EniDeploymentPath"].Value;
			target.FeaturesGrp["HotConnect"].Value = file["FeaturesGrp"]["HotConnect"].Value;
			// ScriptsGrp writes only its Visible flag at group level, then the eight script
			// values.
			target.ScriptsGrp.Visible = file["ScriptsGrp"]["ShowGroup"].ValueForFixedOrVisible;
			target.ScriptsGrp["ScanStartScript1"].Value = file["ScriptsGrp"]["ScanStartScript1"].Value;
			target.ScriptsGrp["ScanStartScript2"].Value = file["ScriptsGrp"]["ScanStartScript2"].Value;
			target.ScriptsGrp["ScanStopScript3"].Value = file["ScriptsGrp"]["ScanStopScript3"].Value;
			target.ScriptsGrp["ScanStopScript4"].Value = file["ScriptsGrp"]["ScanStopScript4"].Value;
			target.ScriptsGrp["DiagStartScript1"].Value = file["ScriptsGrp"]["DiagStartScript1"].Value;
			target.ScriptsGrp["DiagStartScript2"].Value = file["ScriptsGrp"]["DiagStartScript2"].Value;
			target.ScriptsGrp["DiagStopScript3"].Value = file["ScriptsGrp"]["DiagStopScript3"].Value;
			target.ScriptsGrp["DiagStopScript4"].Value = file["ScriptsGrp"]["DiagStopScript4"].Value;
			// Any parameter already in the new EcEmi is dropped here, so the result holds only the
			// parameters present as children of ParamsGrp.
			target.ParamsGrp.Properties.Clear();
			// This first pass only registers each child's Name as a key with an empty
			// EcEmiProperty. What AddProperty does with a repeated name is decided by EcEmi.
			foreach (var param in file["ParamsGrp"].Children)
			{
				target.ParamsGrp.AddProperty(param.Name, new EcEmiProperty());
			}
			foreach (var param in file["ParamsGrp"].Children)
			{ // can not reuse above loop because it poses problems with the AddProperty function
				// The child is looked up again by name instead of being used from the loop
				// variable. The as cast returns null for any child that is not an
				// EditEmiFilesDialogEntryParamGrp.
				var val = file["ParamsGrp"][param.Name] as EditEmiFilesDialogEntryParamGrp;
				// A child of another type keeps the empty EcEmiProperty registered in the first
				// pass.
				if (val != null)
				{
					target.ParamsGrp[param.Name].Name = val.Name;
					target.ParamsGrp[param.Name].Value = val.Value;
					target.ParamsGrp[param.Name].DataType = val.DataType;
					target.ParamsGrp[param.Name].Description = val.Description;
					target.ParamsGrp[param.Name].Visible = val.Visible;
				}
			}

			// The result is a new EcEmi. This file and its entries are only read, though the icon
			// array is shared.
			return target;
		}
		
		/// <summary>Gets the icon.</summary>
		public BitmapImage Icon
		{
			// On first read, decodes IconAsBytes with EcUtility.ArrayToImage, or takes logo.png
			// from EcIconManager when no bytes are set, and caches the result in _icon. A null
			// result is not cached, so it is computed again on the next read.
			get
			{
				return _icon ?? (_icon = IconAsBytes != null ? EcUtility.ArrayToImage(IconAsBytes) : EcIconManager.Instance["logo.png"]);
			}
		}

		/// <summary>
		/// Raw image bytes for the icon. Setting them after Icon has been read does not change
		/// Icon, because of the cache.
		/// </summary>
		public byte[] IconAsBytes { get; set; }

		public string Name { get; set; }

		public string Description { get; set; }

		public bool ReadOnly { get; set; }

		/// <summary>
		/// Carried by both converters and by the copy constructor.
		/// </summary>
		public bool Simulator { get; set; }

		/// <summary>
		/// The group most recently added to Entries; Convert(EcEmi) relies on it to append children
		/// to the group it just created. Last throws InvalidOperationException when Entries is
		/// empty and ArgumentNullException when Entries is null.
		/// </summary>
		public EditEmiFilesDialogEntry LastEntry
		{
			get { return Entries.Last(); }
		}

		/// <summary>
		/// Top-level group entries. This stays null after the parameterless constructor until a
		/// caller or Convert assigns a collection, and both the indexer and LastEntry need it set.
		/// </summary>
		public ObservableCollection<EditEmiFilesDialogEntry> Entries { get; set; }
	}
}
