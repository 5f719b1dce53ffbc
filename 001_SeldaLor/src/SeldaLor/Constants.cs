namespace SeldaLor
{
    /// <summary>
    /// Fixed names of the core; like the hidden string tables, each returns its own name.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Name of the DC operation mode keyed by its name alone.
        /// </summary>
        public static string RaTOpModeCplx => nameof(RaTOpModeCplx);

        public static class Message
        {
            public static string ArgumentNull => nameof(ArgumentNull);
        }

        public static class Predefine
        {
            /// <summary>
            /// Catalog group of the service devices of the PROFIBUS gateway.
            /// </summary>
            public static string Service => nameof(Service);
        }

        public static class Text
        {
            public static string UnknownName => nameof(UnknownName);
        }
    }
}
