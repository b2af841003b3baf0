/*
 * Loads server connection settings from a JSON file with Newtonsoft.Json. deserialize returns null
 * when the file is absent, unreadable or unparsable, or when it has no server address; otherwise
 * it returns a new Connection built from the parsed values.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace ScreenInStyle.Models
{
    public class Connection
    {
        /// <summary>
        /// Deserialize connection information from 'path'.
        /// </summary>
        /// <param name="path">Save path</param>
        /// <returns>Connection</returns>
        public static Connection deserialize(string path)
        {
            Connection retVal = null;

            // A missing file is not treated as an error: nothing is logged and null is returned.
            if (File.Exists(path))
            {
                try
                {
                    // Get the connection information from the file
                    Connection connection = JsonConvert.DeserializeObject<Connection>(File.ReadAllText(path));

                    // A JSON null literal yields a null object, and a file without serverAddress
                    // yields a null address; both end as a null result.
                    if ((null != connection) && (null != connection.serverAddress))
                    {
                        // Newtonsoft fills this constructor's parameters by name, so an absent
                        // serverConnectionEnabled arrives as false.
                        retVal = new Connection(connection.serverConnectionEnabled, connection.serverAddress);
                    }
                }
                catch (Exception e)
                {
                    // Read and parse failures are logged and swallowed, so the caller only sees
                    // null.
                    App.appController.logController.logger.Error("0", e);
                }
            }

            return retVal;
        }

        public bool serverConnectionEnabled { get; set; }
        public string serverAddress { get; set; }

        public Connection(bool serverConnectionEnabled, string serverAddress)
        {
            init(serverConnectionEnabled, serverAddress);
        }

        public void init(bool serverConnectionEnabledTemp, string serverAddressTemp)
        {
            this.serverConnectionEnabled = serverConnectionEnabledTemp;
            this.serverAddress = serverAddressTemp;
        }
    }
}
