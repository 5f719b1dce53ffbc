namespace SeldaLor.UpgradeV30.SeldaLor
{
    using global::EcEniEngine;

    /// <summary>
    /// Default settings.
    /// </summary>
    public class EcDefaultSettings : EcEniEngineDefaults
    {
        /// <summary>
        /// Whether the SGEN XML serializers are used.
        /// </summary>
        public static bool UseSgenXmlSerializers = false;

        /// <summary>
        ///  Flag to compare the ENI settings on project upgrade.
        /// </summary>
        public static bool CompareEniOnProjectUpgrade = true;

        /// <summary>
        /// Default limit.
        /// </summary>
        internal static readonly int DefaultLimit = 20;

        /// <summary>
        /// Default level.
        /// </summary>
        internal static readonly int DefaultLevel = 1;
    }
}
