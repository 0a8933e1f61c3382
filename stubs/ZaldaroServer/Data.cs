// Stands in for the Zaldaro server: loads its settings and accounts (companies, users, FTP root,
// NTRIP caster handed out, port) from the plain data file ZaldaroServer.data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Zaldaro.BasicServicesModel;

namespace ZaldaroServer
{
    class Company
    {
        public string Name;
        public SDKMode Mode;
        public ulong Quota;
        public string Address, City, Country, ZipCode, Email, Phone;
    }

    class User
    {
        public string Login, Password, Role, Name, Surname;
        public Company Company;
        public ulong InboxId;                                  // assigned by the server at start
        public readonly List<ulong> Unread = new List<ulong>(); // ids of chat messages not read yet
    }

    class Settings
    {
        public int Port = 62049;
        public string FtpRoot = "/tmp/zaldaro-ftp";
        public string CasterHost = "127.0.0.1";
        public uint CasterPort = 62101;
        public readonly List<Company> Companies = new List<Company>();
        public readonly List<User> Users = new List<User>();

        /// <summary>
        /// Reads "key = value" settings and "company:" / "user:" lines whose fields are separated by '|'.
        /// Blank lines and lines starting with '#' are ignored.
        /// </summary>
        public static Settings Load(string path)
        {
            var settings = new Settings();
            int lineNo = 0;
            foreach (string raw in File.ReadAllLines(path))
            {
                lineNo++;
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                try
                {
                    int colon = line.IndexOf(':'), equals = line.IndexOf('=');
                    if (colon > 0 && (equals < 0 || colon < equals))
                        settings.AddRecord(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Split('|').Select(f => f.Trim()).ToArray());
                    else if (equals > 0)
                        settings.Set(line.Substring(0, equals).Trim(), line.Substring(equals + 1).Trim());
                    else
                        throw new FormatException("neither a setting nor a record");
                }
                catch (Exception ex)
                {
                    throw new FormatException(string.Format("{0}:{1}: {2}", path, lineNo, ex.Message), ex);
                }
            }
            return settings;
        }

        public void Set(string key, string value)
        {
            switch (key)
            {
                case "port": Port = int.Parse(value, CultureInfo.InvariantCulture); break;
                case "ftp-root": FtpRoot = value; break;
                case "caster-host": CasterHost = value; break;
                case "caster-port": CasterPort = uint.Parse(value, CultureInfo.InvariantCulture); break;
                default: throw new FormatException("unknown setting " + key);
            }
        }

        void AddRecord(string kind, string[] f)
        {
            if (kind == "company" && f.Length == 9)
                Companies.Add(new Company
                {
                    Name = f[0],
                    Mode = (SDKMode)Enum.Parse(typeof(SDKMode), "eSDKMode" + f[1]),
                    Quota = ulong.Parse(f[2], CultureInfo.InvariantCulture),
                    Address = f[3], City = f[4], Country = f[5], ZipCode = f[6], Email = f[7], Phone = f[8],
                });
            else if (kind == "user" && f.Length == 6)
                Users.Add(new User
                {
                    Login = f[0], Password = f[1],
                    Company = Companies.FirstOrDefault(c => c.Name == f[2]) ?? throw new FormatException("unknown company " + f[2]),
                    Role = f[3], Name = f[4], Surname = f[5],
                });
            else
                throw new FormatException("expected company: (9 fields) or user: (6 fields)");
        }
    }
}
