/*
 * Holds process-wide view model settings as static properties, with defaults assigned once by the
 * static constructor before first use. The private constructor stops the class from being
 * instantiated, so it is used only through its statics. The file also defines the project template
 * settings holder and the variable export format descriptors. Each descriptor comes from a factory
 * method that fixes its type tag, two integer ids and base file name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using SeldaLor;
using EcEniEngine;
using static EcViewModel.EcUtility;
using EcViewModel.DialogsVM;
using EcViewResources;

namespace EcViewModel
{
    /// <summary>
    /// Plain settings holder. The static constructor creates it with all values at their defaults:
    /// false and null.
    /// </summary>
    public class ProjectTemplateSettings
    {
        public bool Activate { get; set; }
        public string Path { get; set; }
        public bool IgnoreRevision { get; set; }
        public string CmdLinePath { get; set; }
    }

    /// <summary>
    /// Setters are private, so instances come only from the factory methods below. DiagOnly stays
    /// false except in CsvWithValues.
    /// </summary>
    public class VariablesExportFormat
    {
        public string Type { get; private set; }
        public Int32 Name { get; private set; }
        public Int32 Filter { get; private set; }
        public String FileName { get; private set; }
        public Boolean DiagOnly { get; private set; }

        public static VariablesExportFormat Csv()
        {
            return new VariablesExportFormat
                {
                    Type = "CSV",
                    Name = 2241,
                    Filter = 2242,
                    FileName = "variables"
                };
        }

        public static VariablesExportFormat CsvWithValues()
        {
            return new VariablesExportFormat
            {
                Type = "CSV-WITH-VALUES",
                Name = 2284,
                Filter = 2285,
                FileName = "variables",
                DiagOnly = true
            };
        }

        public static VariablesExportFormat Plc()
        {
            return new VariablesExportFormat
            {
                Type = "PLC",
                Name = 2252,
                Filter = 2253,
                FileName = "variables"
            };
        }
        
        /// <summary>
        /// The only format whose base file name is "pdlayout" rather than "variables".
        /// </summary>
        public static VariablesExportFormat PdLayout()
        {           
            return new VariablesExportFormat
            {
                Type = "PDLAYOUT", 
                Name = 2254,
                Filter = 2255,
                FileName = "pdlayout"
            };
        }
        
        public static VariablesExportFormat Xml()
        {  
            return new VariablesExportFormat
            {
                Type = "XML",
                Name = 2280,
                Filter = 2281,
                FileName = "variables"
            };
        }

    }


    /// <summary>
    /// Properties the static constructor does not assign keep the language defaults. Examples are
    /// AutoSaveConfig, UseWutMode, DisableUpdateCheck (all false) and WorkingDirectory and
    /// LastUpdateCheck (null).
    /// </summary>
    public class ViewModelSettings
    {
        // Topology view
        public static bool UseTopologyView { get; set; }
        
        public static bool AutoSaveConfig { get; set; }
        
        public static bool UseEcLyserMode { get; set; }

        public static bool UseEcInspectorMode { get; set; }

		public static bool UseSingleInstanceMode { get; set; }

        public static bool DisableInvisibleCmdlineSupport { get; set; }

        public static bool UseWutMode { get; set; }

        public static bool UseDalnolorMode { get; set; }

		public static bool MoveSubsequentModules { get; set; }

        // Working directory
        public static string WorkingDirectory { get; set; }

        // Plugin search mask setting
        public static string PluginSearchMask { get; set; }

        // Settings for capture file management
        public static EcCaptureFile.Settings CaptureFileSettings { get; set; }
        public static EcCaptureFile.CollectSettings CaptureFileCollectSettings { get; set; }

        // Settings for PCAP file writer
        public static EcPcapFile.Settings PcapFileSettings { get; set; }

        // Settings for project template directory
        public static ProjectTemplateSettings ProjectTemplate { get; set; }

        // Hidden codes
        public static List<EcEniEngineCode> HiddenEniEngineCodes { get; private set; }
        /// <summary>
        /// Both hidden-code lists are created once and have private setters, so callers change
        /// their contents rather than replacing them.
        /// </summary>
        public static List<SeldaLorCode> HiddenCoreCodes { get; private set; }

        // Available export formats
        public static List<VariablesExportFormat> VariablesExportFormats { get; private set; }

        // Last selected vendor for the SlaveSelectDialog
        public static SlaveSelectDialogViewModel.SlaveSelectDialogVendor LastSelectedVendorOfSlaveSelectDialog { get; set; }
        public static string LastUpdateCheck { get; set; }
        public static bool DisableUpdateCheck { get; set; }

        public static BootMode BootMode { get; set; }

        public static MainDeviceInfo MainDeviceInfo { get; set; }


        /// <summary>
        /// Icons are fetched from EcIconManager during type initialization. The Op and DiagOk icons
        /// ask for the same file name, as do the Init and DiagWarn icons.
        /// </summary>
        public static readonly BitmapImage ConfigDeviceIcon = EcIconManager.Instance["ecat.png"];
        public static readonly BitmapImage DiagDeviceInitIcon = EcIconManager.Instance["led_red.png"];
        public static readonly BitmapImage DiagDevicePreOpIcon = EcIconManager.Instance["led_blue.png"];
        public static readonly BitmapImage DiagDeviceSafeOpIcon = EcIconManager.Instance["led_orange.png"];
        public static readonly BitmapImage DiagDeviceOpIcon = EcIconManager.Instance["led_green.png"];
        public static readonly BitmapImage StatusIconConfig = EcIconManager.Instance["led_gray.png"];
        public static readonly BitmapImage StatusIconDiagOk = EcIconManager.Instance["led_green.png"];
        public static readonly BitmapImage StatusIconDiagWarn = EcIconManager.Instance["led_red.png"];
        
        /// <summary>
        /// Runs once, before the first access to any static member, so every default below is in
        /// place before other code reads the settings.
        /// </summary>
        static ViewModelSettings()
        {
            UseTopologyView = true;
            UseEcLyserMode = false;
            UseEcInspectorMode = false;
            UseSingleInstanceMode = false;
            MoveSubsequentModules = true;
            PluginSearchMask = String.Empty;
            CaptureFileSettings = new EcCaptureFile.Settings();
            CaptureFileCollectSettings = new EcCaptureFile.CollectSettings();
            PcapFileSettings = new EcPcapFile.Settings();
            ProjectTemplate = new ProjectTemplateSettings();
            // Only the CSV format is listed by default. The other factory formats must be added to
            // the list before they appear.
            VariablesExportFormats = new List<VariablesExportFormat>
                {
                    VariablesExportFormat.Csv()
                };

            HiddenEniEngineCodes = new List<EcEniEngineCode>();
            HiddenCoreCodes = new List<SeldaLorCode>();
            BootMode = BootMode.SET;
            // The main device defaults to an RJ71EC92Info instance, and BootMode defaults to SET.
            MainDeviceInfo = new RJ71EC92Info();
            // Side effect: touching ViewModelSettings also turns on the device diagnostic flag in
            // EcDefaultSettings.
            EcDefaultSettings.EnableDeviceDiagDiagnostic = true;
        }

        private ViewModelSettings()
        {
        }

    }
}
