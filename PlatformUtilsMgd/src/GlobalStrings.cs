using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace PlatformUtilsMgd
{
    /// <summary>
    /// Names, version and paths of the installation. The paths are read from
    /// HKEY_CURRENT_USER\Software\&lt;CompanyNameDirectory&gt;\&lt;ProductNameDirectory&gt; (values ProgramPath,
    /// DataPath, UserPath), which the installer writes. Where a value is missing, the path falls back to
    /// &lt;LocalApplicationData&gt;\&lt;CompanyNameDirectory&gt;\&lt;ProductNameDirectory&gt;, created with the
    /// config folder that SharedParameter expects below the user path.
    /// </summary>
    public static class GlobalStrings
    {
        public const string CompanyNameDirectory = "pit";
        public const string ProductNameDirectory = "pitFM";

        /// <summary>
        /// The assembly's informational version up to its first '+' or '-', else its assembly version.
        /// </summary>
        public static readonly Version AssemblyInformationalVersion = readVersion();

        public static string ProgramPath
        {
            get { return readPath("ProgramPath"); }
        }

        public static string DataPath
        {
            get { return readPath("DataPath"); }
        }

        public static string UserPath
        {
            get { return readPath("UserPath"); }
        }

        private static string readPath(string pi_cValueName)
        {
            string cPath = Registry.GetValue(@"HKEY_CURRENT_USER\Software\" + CompanyNameDirectory + @"\" + ProductNameDirectory, pi_cValueName, null) as string;
            if (!String.IsNullOrEmpty(cPath))
            {
                return cPath;
            }

            cPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), CompanyNameDirectory, ProductNameDirectory);
            Directory.CreateDirectory(Path.Combine(cPath, "apps", "PitAppISRevitInterface", "config"));
            return cPath;
        }

        private static Version readVersion()
        {
            Assembly ass = typeof(GlobalStrings).Assembly;
            AssemblyInformationalVersionAttribute attr = ass.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
            Version ver;
            if (attr != null && Version.TryParse(attr.InformationalVersion.Split('+', '-')[0], out ver))
            {
                return ver;
            }
            return ass.GetName().Version;
        }
    }
}
