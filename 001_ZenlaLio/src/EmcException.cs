/*
 * Exception whose message is the failing command's name, with an EmError value kept as Detail.
 */
using System;

namespace ZenlaLio
{

    [Serializable]
    public class EmcException : Exception
    {
        public string Command { get; }
        public EmError Detail { get; }

        public EmcException(string command, EmError error)
            : base(command)
        {
            Command = command;
            Detail = error;
        }
    }
}
