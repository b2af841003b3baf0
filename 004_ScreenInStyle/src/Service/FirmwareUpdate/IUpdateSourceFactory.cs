namespace ScreenInStyle.Service.FirmwareUpdate
{
    internal interface IUpdateSourceFactory
    {
        IUpdateSource Create(string rootUri);
    }
}
