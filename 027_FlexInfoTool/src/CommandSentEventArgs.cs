/*
 * Event data pairing a command with its number, set through the constructor and still publicly
 * settable afterwards.
 */
using System;

namespace FlexInfoTool
{
    public class CommandSentEventArgs : EventArgs
    {
        public int CommandNumber
        {
            get;
            set;
        }

        public Command Command
        {
            get;
            set;
        }

        public CommandSentEventArgs(int CommandNumber, Command Command)
        {
            this.CommandNumber = CommandNumber;
            this.Command = Command;
        }
    }
}
