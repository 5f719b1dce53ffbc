using App.Engine.Models;

namespace Slaves.Core
{
    /// <summary>
    /// A Coe init command of a slave's mailbox configuration, with the mailbox opcode it is
    /// sent with.
    /// </summary>
    internal class CoeCommandWrapper
    {
        public CoeCommandWrapper(CoeCommand command)
        {
            Command = command;
        }

        public CoeCommand Command { get; set; }

        public uint Opcode { get; set; }

        public CoeCommand GetCommand()
        {
            return Command;
        }
    }
}
