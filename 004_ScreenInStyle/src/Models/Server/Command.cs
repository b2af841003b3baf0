namespace ScreenInStyle.Models.Server
{
    /// <summary>
    /// One command from the management server. commandType 1 sets the polling interval, 2 carries
    /// an AppConfig to merge into the settings, 3 a monitor configuration to apply.
    /// </summary>
    public class Command
    {
        public string commandCode { get; set; }
        public int commandType { get; set; }
        public int? interval { get; set; }
        public AppConfig appConfig { get; set; }
        public Monitor monitorConfig { get; set; }
    }
}
