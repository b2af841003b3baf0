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
            _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        }
    }
}
