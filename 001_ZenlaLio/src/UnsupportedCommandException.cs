/*
 * Exception holding the name of an unsupported command; no message is passed to the base class.
 */
using System;

namespace ZenlaLio
{
    [Serializable]
    public class UnsupportedCommandException : Exception
    {
        public string Command { get; }

        public UnsupportedCommandException(string command)
        {
            Command = command;
        }
    }
}
