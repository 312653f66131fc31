// Stand-in for Census's VNDBUtils library: the service's logon file, in the installation.
using System;
using System.IO;
using System.Linq;

namespace VNDBUtils
{
    public class VNLogonInfoFile
    {
        /// <summary>Reads "User=…" and "SessionFile=…" lines; without a file, the service user and the installation's own session file.</summary>
        public VNLogonInfoFile(string file)
        {
            string folder = Path.GetDirectoryName(file);
            string[] lines = File.Exists(file) ? File.ReadAllLines(file) : new string[0];
            User = Value(lines, "User") ?? "Census Service";
            CenSessionFile = Path.Combine(folder, Value(lines, "SessionFile") ?? "censession.xml");
        }

        public string User { get; private set; }

        public string CenSessionFile { get; private set; }

        public static string GetServiceLogonInfoFile()
        {
            return Path.Combine(Environment.GetEnvironmentVariable("CENSUS_SERVER_LOCATION") ?? "", "ServiceLogon.txt");
        }

        private static string Value(string[] lines, string name)
        {
            return lines.Where(l => l.StartsWith(name + "=")).Select(l => l.Substring(name.Length + 1).Trim()).FirstOrDefault();
        }
    }
}
