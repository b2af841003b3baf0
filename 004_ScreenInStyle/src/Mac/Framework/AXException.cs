/*
 * Defines the accessibility exceptions: AXException for general failures, and AXErrorException,
 * which keeps the failing AXError code and names it in the message.
 */
namespace ScreenInStyle.Mac.Framework;

[Serializable]
public class AXException : Exception
{
    public AXException() { }
    public AXException(string message) : base(message) { }
    public AXException(string message, Exception inner) : base(message, inner) { }
}

[Serializable]
public class AXErrorException : AXException
{
    public AXError Error { get; private set; }

    public AXErrorException(AXError error)
        : base($"AXError: {error}.")
    {
        Error = error;
    }

    public AXErrorException(AXError error, Exception inner)
        : base($"AXError: {error}.", inner)
    {
        Error = error;
    }
}
