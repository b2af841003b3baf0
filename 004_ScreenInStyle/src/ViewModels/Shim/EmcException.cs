/*
 * Exception thrown by the monitor shim when a control call fails; it carries the command name as
 * its message and an EmError detail.
 */
using ScreenInStyle.Libs.Emerror;
using ScreenInStyleCommon.MonitorManagement;
using System.Runtime.CompilerServices;

namespace ScreenInStyle.ViewModels.Shim;

internal class EmcException : Exception
{
    public string Command { get; }
    public NativeMethods.EmError Detail { get; }

    public EmcException(string command, NativeMethods.EmError error) : base(command)
    {
        Command = command;
        Detail = error;
    }
}
