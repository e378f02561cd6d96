using System;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using System.Text;

namespace welbeRex
{
    /// <summary>
    /// This class manages the welbeRex.MELDATECSettings file.
    /// The file is located in the folder: 
    ///  DorreNia\Express\Programs\welbeRex of the common application data
    /// The file is an XML file that contains the activation code.
    /// </summary>
    internal class ProgramSettings
    {
        #region Public Events
        /// <summary>
        /// Activated fires at the end of a successful Load. Expired fires just before Load throws
        /// for an expired code.
        /// </summary>
        internal event EventHandler Activated;
        internal event EventHandler Expired;
        #endregion

        #region Public Properties
        internal const string ApplicationStringId = "Kommander";
        internal string ApplicationName = "welbeRex";

        internal bool IsActivated { get; private set; }

        internal bool IsExpiring { get; private set; }

        internal bool IsExpired { get; private set; }

        internal bool ExpressActivated { get { return !string.IsNullOrEmpty(ExpressID); } }

        internal string ExpressID { get; private set; }
        internal string ActivationCode { get; private set; }
        internal string ExpressSerialNumber { get; private set; }
        internal string ExpressLicenseLevel { get; private set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Reads the stored code, then validates it. Any failure leaves the object not activated
        /// instead of throwing, so callers inspect IsActivated, IsExpiring and IsExpired.
        /// </summary>
        internal ProgramSettings()
        {
            // Default value of ActivationCode. May be overwritten by a valid one.
            ActivationCode = string.Empty;
            try
            {
                string activationId;
                XmlDocument settingsDocument = new XmlDocument();
                settingsDocument.Load(FileName());
                XmlNode root = settingsDocument.DocumentElement;
                XmlNode serializedObject = root.SelectSingleNode("welbeRex");
                // A missing or non-numeric Version makes the whole read fail, which leaves
                // ActivationCode empty.
                int version = Convert.ToInt32(serializedObject.SelectSingleNode("Version").InnerText);
                XmlNode members = serializedObject.SelectSingleNode("Members");
                XmlNode activationNode = members.SelectSingleNode("ActivationCode");
                activationId = activationNode.InnerText;
                ActivationCode = activationId;
            }
            catch (Exception)
            {
                // ActivationCode remains empty.
            }
            try
            {
                Load(ActivationCode); // Not an error for the constructor if this is invalid
            }
            catch (Exception)
            {
                // Ignore since it is private
            }
        }
        #endregion

        /// <summary>
        /// Loads the license information the validation id (or activation code).
        /// </summary>
        internal void Load(string dataId)
        {
            // Default values
            IsActivated = false;
            IsExpiring = false;
            IsExpired = false;
            ExpressID = string.Empty;
            XmlNode memberNode;
            // Get ExpressID and license level from Express itself
            try
            {
                XmlDocument expressSettingsDocument = new XmlDocument();
                // The license file is read from the common application data folder, shared by all
                // users.
                expressSettingsDocument.Load(Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Kofax"), "Kofax Express Licensing"), "KofaxLicenseManager.xml"));
                XmlNode root = expressSettingsDocument.DocumentElement;
                XmlNode serializedObject = root.SelectSingleNode("KofaxLicenseManager");
                int version = Convert.ToInt32(serializedObject.SelectSingleNode("Version").InnerText);
                memberNode = serializedObject.SelectSingleNode("Members/CurrentLicense/Members");
                ExpressSerialNumber = memberNode.SelectSingleNode("SerialNumber").InnerText;
                ExpressLicenseLevel = memberNode.SelectSingleNode("LicenseLevel").InnerText;
            }
            catch (Exception)
            {
                throw new Exception("Unable to retrieve Express License information.\r\nPlease close Express and retry.");
            }
            // Reached only when both license fields were read. Any read failure surfaces as one
            // generic exception and leaves ExpressID empty, so ExpressActivated is false.
            ExpressID = Utilities.ExpressID(ExpressSerialNumber, ExpressLicenseLevel);
            // Analyse the licensing code
            string validId = Utilities.Format(dataId);
            // The formatted activation code must be 41 characters long.
            if (41 != validId.Length)
            {
                throw new Exception("Invalid activation code.");
            }
            // Convert the 2 last bytes
            ushort date = BitConverter.ToUInt16(new byte[] 
                {
                    Byte.Parse(validId.Substring(37, 2), System.Globalization.NumberStyles.HexNumber),
                    Byte.Parse(validId.Substring(39, 2), System.Globalization.NumberStyles.HexNumber)
                }, 0);

            // Computation of the checkSum
            string old = string.Format("{0:D5}{1}{2}2", date, ExpressID, "Kommander New");
            // The date is zero-padded to five digits (123 becomes 00123) and hashed as UTF-16, two
            // bytes per character.
            byte[] asciiBytesOld = Encoding.Unicode.GetBytes(old); // Enforces Unicode
            MD5 md5Old = new MD5CryptoServiceProvider();
            byte[] bytval1 = md5Old.ComputeHash(asciiBytesOld);
            // The expected code is the hash bytes followed by the date bytes, written as
            // dash-separated hex with the first character dropped and passed through
            // Utilities.Format. Codes built with either "Kommander New" or ApplicationStringId are
            // accepted.
            if (string.Compare(validId,
                Utilities.Format((BitConverter.ToString(bytval1) +
                    BitConverter.ToString(BitConverter.GetBytes(date))).Substring(1))) != 0)
            {
                old = string.Format("{0:D5}{1}{2}2", date, ExpressID, ApplicationStringId);
                bytval1 = new MD5CryptoServiceProvider().ComputeHash(Encoding.Unicode.GetBytes(old));
                if (string.Compare(validId,
                    Utilities.Format((BitConverter.ToString(bytval1) +
                        BitConverter.ToString(BitConverter.GetBytes(date))).Substring(1))) != 0)
                {
                    throw new Exception("Invalid activation code.");
                }
            }

            // Only a date value of exactly 45678 means no expiry. Any other value is a trial
            // limit.
            IsExpiring = (45678 != date);
            // Check a possible validity upper bound
            if (IsExpiring) // Activated but to expiration
            {
                // The date holds day-of-year times 100 plus a two-digit year: 15324 gives day 153
                // of 2024. A day part of 0 falls on the last day of the previous year.
                DateTime ValidityLimit = new DateTime(2000 + date % 100, 1, 1).AddDays((date / 100) - 1);
                if (DateTime.Now >= ValidityLimit)
                {
                    IsExpired = true;
                    if (Expired != null)
                    {
                        Expired(this, new EventArgs());
                    }
                    throw new Exception("This Activation Code has expired.");
                }
            }
            // The formatted form is kept, so Save writes the normalized code.
            ActivationCode = validId;
            IsActivated = true;
            if (Activated != null)
                Activated(this, new EventArgs());
        }

        /// <summary>
        /// Saves the settings in the file.
        /// </summary>
        internal void Save()
        {
            // Rewrites the whole file in the layout the constructor reads, with Version fixed at
            // 1.
            XmlDocument settingsDocument = new XmlDocument();
            settingsDocument.AppendChild(settingsDocument.CreateXmlDeclaration("1.0", "utf-8", null));
            XmlNode root = settingsDocument.AppendChild(settingsDocument.CreateElement("SerializedRoot"));
            XmlNode serializedObject = root.AppendChild(settingsDocument.CreateElement("welbeRex"));
            XmlNode versionNode = serializedObject.AppendChild(settingsDocument.CreateElement("Version"));
            versionNode.InnerText = "1";
            XmlNode members = serializedObject.AppendChild(settingsDocument.CreateElement("Members"));
            XmlNode validationNode = members.AppendChild(settingsDocument.CreateElement("ActivationCode"));
            validationNode.InnerText = ActivationCode;
            // Set the settings in the file
            settingsDocument.Save(FileName());
        }

        /// <summary>
        /// Activation check-up
        /// </summary>
        /// <returns>true if activated</returns>
        internal bool CheckActivated()
        {
            if (IsExpiring)
            {
                string expiring = FileName();
                FileInfo expiringFile = new FileInfo(expiring);
                // A settings file written more than a minute later than the current clock is
                // rejected. Otherwise re-saving it moves its write time forward, so each check
                // records the latest time seen.
                if ((DateTime.Now + new TimeSpan(0, 1, 0)) < expiringFile.LastWriteTime)
                {
                    throw new Exception("Time trial license error. Please contact support@vendor.example.");
                }
                XmlDocument finish = new XmlDocument();
                finish.Load(expiring);
                finish.Save(expiring);
            }
            // For codes without expiry the file is neither checked nor rewritten.
            return IsActivated;
        }

        /// <summary>
        /// Returns the filename of the file in which settings are stored.
        /// The folder is created automatically if it does not exist yet.
        /// </summary>
        /// <returns>Returns the a fully qualified filename of the setting file.</returns>
        private static string FileName()
        {
            return Path.Combine(ProfilePath, "welbeRex.MELDATECSettings");
        }

        private static string ProfilePath
        {
            get
            {
                string SettingsPath = Path.Combine(Path.Combine(Environment.GetFolderPath(
                    Environment.SpecialFolder.CommonApplicationData), "DorreNia"), "Express\\Programs\\welbeRex");
                // CreateDirectory does nothing when the folder exists, so the folder is present
                // even before the first Save.
                Directory.CreateDirectory(SettingsPath); // Create folder structure if necessary
                return SettingsPath;
            }
        }
    }
}
