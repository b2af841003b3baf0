/*
 * Copies config.json from a source directory into a machine-wide application-data folder, then
 * writes server connection settings into that copy. Main runs the steps in order, each only when
 * the previous one returned true: choose the source directory from -src, copy config.json, read
 * connection.json, apply -server, rewrite the copied config. The steps share static fields: the
 * source directory, the enabled flag, the server address and an _update flag raised by any step
 * that sets connection values. Because -server is read after connection.json, a command-line
 * server overrides the file.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;


namespace ConnectionReader
{
    class Program
    {
        /// <summary>
        /// Destination folder under the common application data folder. importConfig copies into it
        /// and exportConfig edits the file there.
        /// </summary>
        static string OutputDirPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/EVSATOR/Screen InStyle";
        static string ConfigFileName = "config.json";
        static string ConnectionFileName = "connection.json";
        static string _currentDirPath = Directory.GetCurrentDirectory();
        static bool _serverConnectionEnabled = false;
        static string _serverAddress = string.Empty;
        /// <summary>
        /// Set when connection values came from connection.json or -server. exportConfig rewrites
        /// the config only when it is true.
        /// </summary>
        static bool _update = false;

        static void Main(string[] args)
        {
            if (readSrcArgs(args))
            {
                if (importConfig())
                {
                    if (importConnection())
                    {
                        if (readServerArgs(args))
                        {
                            exportConfig();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Accepts zero, two or four arguments; any other count returns false and stops Main. With
        /// two arguments that are not -src it returns true, leaving the pair for readServerArgs. An
        /// empty directory value returns false.
        /// </summary>
        static bool readSrcArgs(string[] args)
        {
            if (args.Length == 0)
            {
                return true;
            }
            else if (args.Length == 2)
            {
                if (args[0] == "-src")
                {
                    if (args[1] != "")
                    {
                        _currentDirPath = args[1];
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
            else if (args.Length == 4)
            {
                // With four arguments, -src is looked for only at index 0 or 2. When args[0] is
                // -src but args[1] is empty, the index 2 branch is not tried and false results.
                if (args[0] == "-src")
                {
                    if (args[1] != "")
                    {
                        _currentDirPath = args[1];
                        return true;
                    }
                }
                else if (args[2] == "-src")
                {
                    if (args[3] != "")
                    {
                        _currentDirPath = args[3];
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when the source has no config.json, so a missing file does not stop Main. A
        /// copy that throws, for example when the output folder does not exist, returns false.
        /// </summary>
        static bool importConfig()
        {
            if (File.Exists(_currentDirPath + "/" + ConfigFileName))
            {
                try
                {
                    File.Copy(_currentDirPath + "/" + ConfigFileName, OutputDirPath + "/" + ConfigFileName, true);
                    return true;
                }
                catch (Exception)
                {

                }
                return false;
            }
            return true;
        }


        static bool importConnection()
        {
            if (File.Exists(_currentDirPath + "/" + ConnectionFileName))
            {
                try
                {
                    // The Replace calls turn capitalised keys into the lower-case-initial names
                    // the token lookups use. They act on the whole text, so matching text inside
                    // values changes too.
                    JObject readJson = JObject.Parse(File.ReadAllText(_currentDirPath + "/" + ConnectionFileName).Replace("ServerConnectionEnabled", "serverConnectionEnabled").Replace("ServerAddress", "serverAddress"));
                    if (readJson != null)
                    {
                        var serverConnectionEnabled = readJson.SelectToken("$.serverConnectionEnabled");
                        if (serverConnectionEnabled != null)
                        {
                            var sce = false;
                            // The token's text must parse as a boolean; a JSON true renders as
                            // "True", which TryParse accepts. A missing or unparseable flag, or an
                            // absent serverAddress, returns false. A parsed flag is stored before
                            // serverAddress is checked.
                            if (Boolean.TryParse(serverConnectionEnabled.ToString(), out sce))
                            {
                                _serverConnectionEnabled = sce;
                                var serverAddress = readJson.SelectToken("$.serverAddress");
                                if (serverAddress != null)
                                {
                                    _serverAddress = serverAddress.ToString();
                                    _update = true;
                                    return true;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {

                }
                return false;
            }
            // Without connection.json the defaults and _update stay unchanged.
            return true;
        }


        /// <summary>
        /// Uses the same argument shapes as readSrcArgs, but for -server. A non-empty value enables
        /// the connection, stores the address and raises _update. Example: for
        /// ["-src","in","-server","host1"], index 0 is not -server, so index 2 matches and host1
        /// becomes the address.
        /// </summary>
        static bool readServerArgs(string[] args)
        {
            if (args.Length == 0)
            {
                return true;
            }
            else if (args.Length == 2)
            {
                if (args[0] == "-server")
                {
                    if (args[1] != "")
                    {
                        _serverConnectionEnabled = true;
                        _serverAddress = args[1];
                        _update = true;
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
            else if (args.Length == 4)
            {
                if (args[0] == "-server")
                {
                    if (args[1] != "")
                    {
                        _serverConnectionEnabled = true;
                        _serverAddress = args[1];
                        _update = true;
                        return true;
                    }
                }
                else if (args[2] == "-server")
                {
                    if (args[3] != "")
                    {
                        _serverConnectionEnabled = true;
                        _serverAddress = args[3];
                        _update = true;
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Edits the copy in the output folder, not the source. It sets the two keys and writes the
        /// file back as indented JSON, and other keys keep their values. With _update false it
        /// writes nothing and returns true. With _update true but no config in the output folder it
        /// returns false. Main ignores the result.
        /// </summary>
        static bool exportConfig()
        {
            if (_update)
            {
                if (File.Exists(OutputDirPath + "/" + ConfigFileName))
                {
                    try
                    {
                        JObject readJson = JObject.Parse(File.ReadAllText(OutputDirPath + "/" + ConfigFileName));
                        if (readJson != null)
                        {
                            readJson["serverConnectionEnabled"] = _serverConnectionEnabled;
                            readJson["serverAddress"] = _serverAddress;

                            File.WriteAllText(OutputDirPath + "/" + ConfigFileName, readJson.ToString(), UTF8Encoding.UTF8);
                            return true;
                        }
                    }
                    catch (Exception)
                    {

                    }
                    return false;
                }
            }
            else
            {
                return true;
            }
            return false;
        }
    }
}
