/*
 * Gathers application-wide settings in one static holder: default names, command-line argument
 * keys, file names and the Version.ini section and key names, supported version and function bytes
 * for each file kind, and file size limits. A small class hierarchy describes each main device
 * kind. The abstract base supplies defaults, and each subclass overrides only what differs and
 * exposes its own UnitType string. The bitmap helpers pass straight through to
 * EcIconCache.Instance, so conversions made here share that one instance.
 */
using System;
using System.Windows.Media.Imaging;
using EcEniEngine;

namespace EcViewModel
{
    public class EcUtility
    {
        #region Enum and/or consant value

        /// <summary>
        /// These values are static readonly rather than const, so they are fixed once when the type
        /// initializes but cannot serve as switch case labels or attribute arguments.
        /// </summary>
        public static readonly string DefaultApplicationName = "EtherCAT Configuration";
        public static readonly string DefaultMasterName = "MainDevice";
        public static readonly string DefaultSlaveName = "SubDevice";

        public static readonly string SupportCWCVersion = "1.019V";

        public static readonly string CmdLineTypeHWND = "HWND";
        public static readonly string CmdLineTypeLanguage = "LANGUAGE";
        public static readonly string CmdLineTypeBoot = "BOOT";
        public static readonly string CmdLineTypeDir = "DIR";
        public static readonly string CmdLineTypeApp = "APP";
        public static readonly string CmdLineTypeTopIO = "TOPIO";
        public static readonly string CmdLineTypeMSGHWND = "MSGHWND";
        public static readonly string CmdLineTypeUnit = "UNIT";

        public static readonly string ProjectFileName = "project.ecc";
        public static readonly string ENIFileName = "eni.xml";
        public static readonly string CommsFileName = "B0C2H";
        public static readonly string B0C3HFileName = "B0C3H";
        public static readonly string B0C4HFileName = "B0C4H";
        public static readonly string B0C5HFileName = "B0C5H";
        public static readonly string B0C6HFileName = "B0C6H";
        public static readonly string VersionFileName = "Version.ini";

        public static readonly string SavedFileName = "SavedUExPatamer";

        public static readonly string ExecTypeSet = "SET";
        public static readonly string ExecTypeDiag = "DIAG";

        public static readonly string AppTypeGXW3 = "GXW3";
        public static readonly string AppTypeCWC = "CWC";


        public static readonly string VersionIniSectionName = "Version";
        public static readonly string VersionIniCommsKeyName = "comms";
        public static readonly string VersionIniProjectKeyName = "project";
        public static readonly string VersionIniB0C3KeyName = "B0C3";
        public static readonly string VersionIniB0C4KeyName = "B0C4";
        public static readonly string VersionIniB0C5KeyName = "B0C5";
        public static readonly string VersionIniB0C6KeyName = "B0C6";
        public static readonly string VersionIniENIKeyName = "eni";

        /// <summary>
        /// Version and function bytes come in pairs, one pair per file kind; as written, every
        /// version is 1 and every function byte is 0.
        /// </summary>
        public static readonly byte SupportENIFileVersion = 1;
        public static readonly byte SupportENIFuncByte = 0;

        public static readonly byte SupportECTProjectVersion = 1;
        public static readonly byte SupportECTReserve = 0;

        public static readonly byte SupportTSNToolVersion = 1;
        public static readonly byte SupportTSNFuncByte = 0;

        public static readonly byte SupportB0C3Version = 1;
        public static readonly byte SupportB0C3FuncByte = 0;

        public static readonly byte SupportB0C4Version = 1;
        public static readonly byte SupportB0C4FuncByte = 0;

        public static readonly byte SupportB0C5Version = 1;
        public static readonly byte SupportB0C5FuncByte = 0;

        public static readonly byte SupportB0C6Version = 1;
        public static readonly byte SupportB0C6FuncByte = 0;

        // 20 * 1024 * 1024 byte
        public static readonly long ENIFileSizeLimit = 20971520L;
        // 512 * 1024 byte
        public static readonly long EEPROMFileSizeLimit = 524288L;

        /// <summary>
        /// Win32 message number for WM_COPYDATA, the message that hands a block of data to another
        /// window.
        /// </summary>
        public static readonly int WM_COPYDATA = 0x004a;

        public static readonly int ExitCheckMaxMessages = 30;

        public static readonly String CustomPropertiesAxisCountKey = "AxisCount";
        public static readonly String CustomPropertiesGuidKey = "GUID";
        #endregion

        #region Main Device Info

        /// <summary>
        /// Getter-only auto properties take their initializer for each instance at construction.
        /// IsAxisConfigVisible has no initializer, so it is false unless a subclass overrides it.
        /// </summary>
        public abstract class MainDeviceInfo
        {
            public virtual string EmiPath { get; } = String.Empty;
            public virtual bool IsAxisConfigVisible { get; }
            public virtual bool IsCableRedundancyEnabled { get; } = true;
            public virtual string RegistryKey { get; } = "MNCforECAT";
            public virtual string ClipboardDataFormat { get; } = "MNCECAT";
            public virtual string SupportGXW3Version { get; } = String.Empty;
        }

        /// <summary>
        /// Overrides only the EMI path and the supported version. Cable redundancy therefore stays
        /// enabled, the axis configuration stays hidden, and the base registry key and clipboard
        /// format apply.
        /// </summary>
        public class RJ71EC92Info : MainDeviceInfo
        {
            public const string UnitType = "EC92";
            /// <summary>
            /// typeof(EcUtility).Namespace is EcViewModel, so this yields
            /// "EcViewModel.EMI.RJ71EC92.emi".
            /// </summary>
            public override string EmiPath { get; } = String.Format(@"{0}.EMI.RJ71EC92.emi", typeof(EcUtility).Namespace);
            public override string SupportGXW3Version { get; } = "1.110Q";
        }

        /// <summary>
        /// Turns cable redundancy off, shows the axis configuration, and uses its own registry key
        /// and clipboard format instead of the base values.
        /// </summary>
        public class MXFECInfo : MainDeviceInfo
        {
            public const string UnitType = "MXF";
            public override string EmiPath { get; } = String.Format(@"{0}.EMI.MXF100-EC.emi", typeof(EcUtility).Namespace);
            public override bool IsCableRedundancyEnabled { get; } = false;
            public override string RegistryKey { get; } = "MNCforECATC";
            public override string ClipboardDataFormat { get; } = "MNCECATC";
            public override bool IsAxisConfigVisible { get; } = true;
            public override string SupportGXW3Version { get; } = "1.125F";
        }
        #endregion

        #region method

        #region Bitmap method
        /// <summary>
        /// Decodes the byte array through the EcIconCache singleton; ArrayFromImage below converts
        /// in the reverse direction through the same instance.
        /// </summary>
        public static BitmapImage ArrayToImage(byte[] encodedImgData)
        {
            return EcIconCache.Instance.ArrayToImage(encodedImgData);
        }

        public static byte[] ArrayFromImage(BitmapImage imageSource)
        {
            return EcIconCache.Instance.ArrayFromImage(imageSource);
        }
        #endregion
        #endregion
    }
}
