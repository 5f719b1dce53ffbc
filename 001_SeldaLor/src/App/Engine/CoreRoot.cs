/*
 * Owns one EngineState made at construction, gives out sessions tied to itself, and forwards alert
 * codes with their arguments to whoever subscribed to MessagePublished.
 */
namespace App.Engine
{
    internal partial class CoreRoot
    {
        public delegate void MessageHandler(EcEniEngine.EcEniEngineCode alert_code, params object[] args);
        internal event MessageHandler MessagePublished;

        internal EngineState Context { get; set; }

        public CoreRoot()
        {
            this.Context = new EngineState();
        }

        internal Session CreateSession()
        {
            // Each call builds a fresh Session that is handed this root, so several sessions can
            // share one root.
            return new Session(this);
        }

        /// <summary>
        /// A slave context that belongs to no project, for reading description data on its own.
        /// </summary>
        internal App.Diagnostics.Context CreateContext()
        {
            return new App.Diagnostics.Context(null);
        }

        public static string Sanitize(string input_string)
        {
            return null;
        }

        public static string Escape(string input_string)
        {
            return null;
        }

        public void Publish(EcEniEngine.EcEniEngineCode alert_code, params object[] args)
        {
            // With no subscribers the alert is dropped silently, and the args array is passed on
            // as a single array.
            if (MessagePublished != null)
                MessagePublished(alert_code, args);
        }
    }
}
