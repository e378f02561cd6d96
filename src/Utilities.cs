/******************************************************************************************
  Product: welbeRex
  
  Name: Utilities.cs
  Description: static utility methods used throughout program, kept here to prevent 
               code duplication
  Notes: date, path, path tag and rectangle utilities
         registry and file utilities
 ******************************************************************************************/

using Microsoft.Win32;  // Registry
using System;           // AppDomain
using System.Diagnostics; // FileVersionInfo
using System.IO;        // Path
using System.Reflection;// Assembly
using System.Text;      // StringBuilder
namespace welbeRex
{
    internal class Utilities
    {
        /// <summary> List of known Kofax Express versions that CB can run</summary>
        internal const string ExpressVersions = "3.1, 3.2";

        internal static string GetAssemblyVersion(Type type) {
            // Return assembly version
            Version version = Assembly.GetAssembly(type).GetName().Version;
            return string.Format("{0}.{1}({2})", version.Major, version.Minor, version.Build);
        }

        internal static bool IsExpectedKofaxExpressVersion()
        {
            using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Kofax\Kofax Express"))
            {
                if (regKey != null)
                {
                    object value = regKey.GetValue(@"Version");
                    string version = ExpressVer();
                    // The major.minor part of the executable's version must prefix the
                    // registry Version value and be one of the supported versions.
                    if (value != null && value.ToString().StartsWith(version))
                        foreach (string expected in ExpressVersions.Split(','))
                            if (VersionsMatch(version.Split('.'), expected.Trim().Split('.')))
                                return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the current Kofax Express version number without the trailing 
        /// build number (number after second dot).
        /// </summary>
        /// <returns>3.#</returns>
        internal static string ExpressVer()
        {
            // An empty or dotless version gives an empty string, which matches no supported version.
            String[] version = ExpressVersion().Split(new[] { '.' });
            if (version.Length < 2) return string.Empty;
            return String.Format("{0}.{1}", version[0], version[1]);
        }

        // Get the version number of the Kofax Express found in the registry
        private static string ExpressVersion()
        {
            try
            {
                string path = RegistryValue(@"SOFTWARE\Kofax\Kofax Express", @"ApplicationPath");
                FileVersionInfo version = FileVersionInfo.GetVersionInfo(Path.Combine(path,@"KofaxExpress.exe"));
                return version.ProductVersion ?? string.Empty; // no product version
            }
            catch (Exception)
            {
                return string.Empty; // KofaxExpress.exe not found
            }
        }

        // True if the two version numbers match (up to length of shorter one)
        private static bool VersionsMatch(string[] productVersion, string[] expectedVersion)
        {
            // If product version is null, return false
            if (productVersion != null)
            {
                // Check for match up to length of shorter array
                for (int i = 0; i < productVersion.Length; ++i)
                {
                    // When the expected array is shorter, its full length matched, so the match
                    // counts as true.
                    if (i >= expectedVersion.Length)
                        // Never found non-match, so true
                        return true;
                    if (productVersion[i] != expectedVersion[i])
                        // Found non-match, so false
                        return false;
                }
            }
            return productVersion != null;
        }

        // Get the specified value from the registry
        internal static string RegistryValue(string keyName, string valueName)
        {
            try
            {
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(keyName))
                {
                    // A missing key gives null here, and the NullReferenceException is caught
                    // below so string.Empty is returned.
                    return regKey.GetValue(valueName) as string;
                }
            }
            catch (Exception)
            {
                // keyName not found
            }
            return string.Empty;
        }

        /// <summary>
        /// The result is "2", a check letter, the level number, then the serial number.
        /// </summary>
        internal static string ExpressID(string expressSerialNumber, string expressLicenseLevel)
        {
            try 
            {
                // Get the license level value
                int llv = LicenseLevelNumber(expressLicenseLevel) + expressSerialNumber.Length;

                // Add the value of each serial number string character modulo 26
                for (int i = 0; i < expressSerialNumber.Length; i++)
                {
                    // Worked example: serial "AB" at level Desktop starts at 0 + 2, then adds
                    // (1*65)%26 = 13 and (2*66)%26 = 2, giving 17 and check letter 'R'.
                    llv += ((i + 1) * Convert.ToInt32(expressSerialNumber[i])) % 26;
                }

                return String.Format("2{0}{1}{2}"
                    , Convert.ToChar(Convert.ToByte('A') + (llv % 26)) 
                    , LicenseLevelNumber(expressLicenseLevel)
                    , expressSerialNumber);
            }
            catch (Exception)
            {
                // Any failure, including a null serial or an unknown level, is reported as this
                // one message.
                throw new Exception("Unable to retrieve license information.");
            }
        }

        /// <summary>
        /// The numbers are not in list order; Workstation is 6 while LV to SHV take 2 to 5.
        /// </summary>
        private static int LicenseLevelNumber(string expressLicenseLevel)
        {
            if (String.Compare(expressLicenseLevel,"Desktop",true) == 0)
                return 0;
            if (String.Compare(expressLicenseLevel,"Workgroup",true) == 0)
                return 1;
            if (String.Compare(expressLicenseLevel,"Workstation",true) == 0)
                return 6;
            if (String.Compare(expressLicenseLevel,"LV",true) == 0)
                return 2;
            if (String.Compare(expressLicenseLevel,"MV",true) == 0)
                return 3;
            if (String.Compare(expressLicenseLevel,"HV",true) == 0)
                return 4;
            if (String.Compare(expressLicenseLevel,"SHV",true) == 0)
                return 5;
            throw new Exception(@"Unhandled license level: " + expressLicenseLevel);
        }

        #region Display
        // Turns a string with spaces into one that is formatted with groups of 5 characters
        internal static string Format(string str)
        {
            StringBuilder format = new StringBuilder();
            // Starting at -1 makes the first kept character index 0, so a dash goes before every
            // sixth kept character, as in "ABCDE-FGHIJ-K".
            int i = -1;

            foreach (char ch in str)
            {
                // Skip spaces and dashes
                if (ch != ' ' && ch != '-')
                {
                    if (++i >= 5)
                    {
                        i = 0;
                        format.Append('-');
                    }
                    format.Append(ch);
                }
            }
            return format.ToString();
        }

        #endregion Display

        #region Path Tag Wrangling
        // For translation of full path for CB form
        internal static string TagPath(string path)
        {
            // Handle paths that use any of the trusted locations
            // those path are substituted with ↓path tags↓ to make them (hopefully) more readable.
            // In reality these path tags are the Enum text that identifies the common physical locations on any given Windows machine.
            Environment.SpecialFolder[] tags = new[] {
                                                             Environment.SpecialFolder.CommonApplicationData,
                                                             Environment.SpecialFolder.DesktopDirectory,
                                                             Environment.SpecialFolder.Personal
            };

            foreach (Environment.SpecialFolder special in tags)
            {
                string prefix = Environment.GetFolderPath(special);
                // Compares without regard to case and only over the prefix length, so a folder
                // that starts with the same text also matches.
                if (String.Compare(prefix, 0, path, 0, prefix.Length, true) == 0)
                {
                    // Tag the path
                    return String.Format("%{0}%", special) + path.Substring(prefix.Length);
                }
            }
            // unknown prefix
            return path;
        }
        // For translation of kofax express setup paths that use path tags
        internal static string ExpandPathTag(string taggedPath)
        {
            // Expand any path tags included
            if (0 < taggedPath.Length && '%' == taggedPath[0])
            {
                // Expand the special folder tag, if there is one
                foreach (Environment.SpecialFolder special in Enum.GetValues(typeof(Environment.SpecialFolder)))
                {
                    // The tag is the enum name wrapped in percent signs, as TagPath writes it,
                    // matched here without regard to case.
                    string tag = String.Format("%{0}%",special);
                    if (String.Compare(tag, 0, taggedPath, 0, tag.Length, true) == 0)
                    {
                        // Substitute the special value for the path tag
                        return Environment.GetFolderPath(special) + taggedPath.Substring(tag.Length);
                    }
                }
                // Non-matching tag found
                throw new Exception(String.Format("Unexpected path tag: {0}", taggedPath));
            }
            // Paths not starting with '%' pass through unchanged, and an empty path returns empty.
            return taggedPath; // Path is not tagged
        }
        #endregion Path Tag Wrangling
    }
}
