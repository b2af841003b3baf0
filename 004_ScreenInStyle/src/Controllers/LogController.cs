using log4net;
using log4net.Config;
using log4net.Repository;

using System.Reflection;

namespace ScreenInStyle.Controllers
{
    // LogController class
    public class LogController
    {
        private ILog _logger;

        public ILog logger { get { return _logger; } }

        // constructor
        public LogController()
        {
            init();
        }

        // init
        public void init()
        {
            // The logger is named after LogController itself, so every message appears under one
            // logger name whichever class logs it.
            // log4net.config beside the program says where the log is written.
            ILoggerRepository repository = log4net.LogManager.GetRepository(Assembly.GetEntryAssembly());
            XmlConfigurator.Configure(repository, new System.IO.FileInfo(System.IO.Path.Combine(System.AppContext.BaseDirectory, "log4net.config")));
            _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        }
    }
}
