using System;
using System.Linq;
using System.Reflection;
using SeldaLor;

namespace EcEniEngine
{
    public class EcEniEngineDefaults
    {
        /// <summary>
        /// These are process-wide static settings, so a change affects every later use in the
        /// process.
        /// </summary>
        public static bool IndentXmlFiles = false;
        public static bool EnableXmlSlaveSupport = true;
        public static bool EnableGatewayMasters = true;
        public static bool EnableAutoRenamingDuplicateVariables = true;
        public static bool AllowDuplicateNames = false;
        public static bool ProcessSlavesWithValidEsiInfo = true;
        public static bool WriteVersionStringToEni = false;
        public static bool EnableNiSlotSlavePatch = true;
        public static bool EnableOmronSlavesPatch = true;
        public static bool EnableBeckhoffSlavesPatch = false;
        public static bool AddDcCommandsBeforeProcessDataCommands = false;
        public static bool EnableSmartNumberToStringConversion = true;
        public static bool ReportNotSupportedProtocolsAsError = false;
        public static bool DisableMergeMdpProfileOnRequest = false;
        public static bool EnhancedUtf8Support = false;
        public static bool ActivateInspectorHandling = false;
        public static bool DisablePdoSwap = false;
        public static bool DisableProcessDataBuffer = false;
        public static bool EnableGatewaySlavesSupport = true;
        public static bool EnableS2SInCycle = false;
        public static bool UseSgenXmlSerializers = false;

        /// <summary>
        /// Indentation of written XML files when IndentXmlFiles is set (the XmlWriter default).
        /// </summary>
        public static string IndentCharsForXmlFiles = "  ";

        /// <summary>
        /// Names given to new slaves, to the master and to padding entries; the program sets its
        /// own at start.
        /// </summary>
        public static string DefaultSlaveName = nameof(DefaultSlaveName);
        public static string DefaultMasterName = nameof(DefaultMasterName);
        public static string DefaultMasterNameCapital = nameof(DefaultMasterNameCapital);
        public static string DefaultNameForPadding = nameof(DefaultNameForPadding);

        /// <summary>
        /// Registry value that every installed driver service has.
        /// </summary>
        public const string Win32ServiceNameKey = "ImagePath";

        /// <summary>
        /// Output rules of earlier versions that can be asked for; ENone writes the current form.
        /// </summary>
        public enum ECompatibilityMode
        {
            ENone,
            COMPATIBILITY_36,
            COMPATIBILITY_38
        }

        public static ECompatibilityMode CompatibilityMode = ECompatibilityMode.ENone;

        /// <summary>
        /// Gateways are offered as long as gateway masters are enabled.
        /// </summary>
        public static bool IsSupported(EcEniGateway.EGatewayType gatewayType)
        {
            return EnableGatewayMasters;
        }

        /// <summary>
        /// Version of the process's entry assembly, which can be null when the process was not
        /// started from a managed executable.
        /// </summary>
        public static string ExecutableVersionString
        {
            get
            {
                return GetVersion(Assembly.GetEntryAssembly());
            }
        }

        public static string AssemblyVersionString
        {
            get
            {
                return GetVersion(Assembly.GetExecutingAssembly());
            }
        }

        /// <summary>
        /// Reports the file version attribute, not the assembly version, and falls back to N() when
        /// there is no assembly or no such attribute.
        /// </summary>
        private static string GetVersion(Assembly a)
        {
            if (a == null)
                return AppStrings.ResourceStrings.N();

            AssemblyFileVersionAttribute ersion
                = (AssemblyFileVersionAttribute)a
                    .GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false)
                    .FirstOrDefault();
            if (ersion != null)
                return ersion.Version;

            return AppStrings.ResourceStrings.N();
        }


    }
}
