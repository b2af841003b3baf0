/*
 * Holds the outcome reported for a Command. It copies the command's code and type, and it starts
 * with result false and no errors or info lists.
 */
using System.Collections.Generic;

namespace ScreenInStyle.Models.Server
{
    public class CommandResult
    {
        public string commandCode { get; set; }
        public int commandType { get; set; }
        public bool result { get; set; }
        public List<string> errors { get; set; }
        public List<string> info { get; set; }

        public CommandResult(Command command)
        {
            this.init(command);
        }

        public void init(Command command)
        {
            this.commandCode = command.commandCode;
            this.commandType = command.commandType;
            // The outcome stays a failure until result is set to true, and the error and info
            // lists start as null rather than empty.
            this.result = false;
            this.errors = null;
            this.info = null;
        }
    }
}
