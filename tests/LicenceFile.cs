/*
 * Swaps in a licence XML holding a serial number and level under the common application data
 * folder, and undoes the change on dispose.
 */
using System;
using System.IO;

namespace welbeRex.Tests
{
    /// <summary>Puts the capture host's licence file in place (or takes it away) and restores what was there.</summary>
    sealed class LicenceFile : IDisposable
    {
        static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Kofax");
        static readonly string FilePath = Path.Combine(Path.Combine(Folder, "Kofax Express Licensing"), "KofaxLicenseManager.xml");
        /// <summary>
        /// Field initializers run before the constructor body, so these record whether the Kofax
        /// folder existed and what the file held before anything is written.
        /// </summary>
        readonly bool m_FolderCreated = !Directory.Exists(Folder);
        readonly string m_Old = File.Exists(FilePath) ? File.ReadAllText(FilePath) : null;

        /// <summary>A null serial number takes the file away.</summary>
        internal LicenceFile(string serialNumber, string licenseLevel)
        {
            // Created even when deleting, so File.Delete has an existing folder to work in.
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            if (serialNumber == null)
                File.Delete(FilePath);
            else
                File.WriteAllText(FilePath, "<SerializedRoot><KofaxLicenseManager><Version>1</Version><Members><CurrentLicense><Members><SerialNumber>"
                    + serialNumber + "</SerialNumber><LicenseLevel>" + licenseLevel + "</LicenseLevel></Members></CurrentLicense></Members></KofaxLicenseManager></SerializedRoot>");
        }

        public void Dispose()
        {
            // If the Kofax folder was made here, the whole folder goes; otherwise the earlier text
            // is written back, or the file is removed when none existed.
            if (m_FolderCreated)
                Directory.Delete(Folder, true);
            else if (m_Old != null)
                File.WriteAllText(FilePath, m_Old);
            else
                File.Delete(FilePath);
        }
    }
}
