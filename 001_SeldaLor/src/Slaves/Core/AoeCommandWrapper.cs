using App.Engine.Models;

namespace Slaves.Core
{
    /// <summary>
    /// A Aoe init command of a slave's mailbox configuration, with the mailbox opcode it is
    /// sent with.
    /// </summary>
    internal class AoeCommandWrapper
    {
        public AoeCommandWrapper(AoeCommand command)
        {
            Command = command;
        }

        public AoeCommand Command { get; set; }

        public uint Opcode { get; set; }

        public AoeCommand GetCommand()
        {
            return Command;
        }
    }
}
