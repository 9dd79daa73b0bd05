using System;
using System.IO;

namespace Grunt
{
    // ---------------------------------------------------------------------------
    // Logger
    // Duplicate entries collapse to "repeats every minute since".
    // Writes mirror to console when debug is enabled.
    // ---------------------------------------------------------------------------
    internal class Logger
    {
        private readonly string _logFile;
        private readonly string _version;
        private readonly string _user;
        private readonly bool _debug;

        public Logger(string logFile, string version, bool debug = false)
        {
            _logFile = logFile;
            _version = version;
            _debug = debug;
            _user = Environment.GetEnvironmentVariable("USERDOMAIN") + @"\" +
                    Environment.GetEnvironmentVariable("USERNAME");

            var dir = Path.GetDirectoryName(logFile);
            if (dir != null && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);
        }

        public void Log(string message)
        {
            try
            {
                var ts = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                var line = $"{ts} - v{_version} - {_user} - {message}";

                if (File.Exists(_logFile))
                {
                    var lines = File.ReadAllLines(_logFile);
                    if (lines.Length > 0)
                    {
                        var last = lines[lines.Length - 1];
                        var lastMsg = last.Contains("repeats") && lines.Length > 1
                            ? lines[lines.Length - 2]
                            : last;

                        if (lastMsg.EndsWith(message))
                        {
                            var roll = $"{ts} - v{_version} - The previous entry repeats every minute since";
                            if (last.Contains("repeats"))
                            {
                                lines[lines.Length - 1] = roll;
                                File.WriteAllLines(_logFile, lines);
                            }
                            else
                            {
                                File.AppendAllText(_logFile, roll + Environment.NewLine);
                            }

                            if (_debug) Console.WriteLine(message);
                            return;
                        }
                    }
                }

                File.AppendAllText(_logFile, line + Environment.NewLine);
            }
            catch { }

            if (_debug) Console.WriteLine(message);
        }
    }
}
