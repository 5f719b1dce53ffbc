namespace Mileria.MNCForECATDataServer
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Constant class.
    /// </summary>
    [SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1202:ElementsMustBeOrderedByAccess", Justification = "Fixed.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1201:ElementsMustAppearInTheCorrectOrder", Justification = "Oder is fixed.")]
    public static class Const
    {
        // ReSharper disable InconsistentNaming

        /// <summary>
        /// Cmd line parameter's nam.
        /// </summary>
        public static class CmdLineParameterName
        {
            /// <summary>
            /// Dir.
            /// </summary>
            public const string Dir = "DIR";

            /// <summary>
            /// Spec data.
            /// </summary>
            public const string SpecData = "SPEC_DATA";
        }

        /// <summary>
        /// Data file name.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1519:CurlyBracketsMustNotBeOmittedFromSubStatement", Justification = "Reviewed.")]
        public static class FileName
        {
            /// <summary>
            /// Intermediate data file name.
            /// </summary>
            public const string IntermediateData = "IntermediateData.xml";
        }

        /// <summary>
        /// Data type.
        /// </summary>
        public enum DataType
        {
            /// <summary>
            /// Dose not set.
            /// </summary>
            None = 0,

            /// <summary>
            /// Intermediate data.
            /// </summary>
            IntermediateData = 1,
        }

        // ReSharper enable InconsistentNaming
    }
}
