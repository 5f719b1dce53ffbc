using System;

namespace EcEniEngine
{
    /// <summary>
    /// Keeps the first error of a schema validated parse, so that the report names the place
    /// where reading went wrong first.
    /// </summary>
    internal class EcSchemaParserFacade
    {
        private int m_Line;
        private int m_Position;
        private Exception m_Error;

        public void Init()
        {
            this.m_Line = 0;
            this.m_Position = 0;
            this.m_Error = null;
        }

        public void CatchElementError(int line, int position, Exception error)
        {
            if (this.m_Error != null)
            {
                return;
            }
            this.m_Line = line;
            this.m_Position = position;
            this.m_Error = error;
        }

        /// <summary>
        /// Gives the first caught error; the arguments are left as they are when none was caught.
        /// </summary>
        public void ComputeErrorDetails(out int line, out int position, out Exception error)
        {
            line = this.m_Line;
            position = this.m_Position;
            error = this.m_Error;
        }
    }
}
