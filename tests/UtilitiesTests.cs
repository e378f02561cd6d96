/*
 * Tests the Kofax Express version check against the registry and the executable, the tagging of
 * special-folder paths, and the grouping of codes. The version test writes under HKLM and into a
 * temp folder, so it needs write rights to the local machine registry, and it removes both in its
 * finally block.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace welbeRex.Tests
{
    public class UtilitiesTests
    {
        [Fact]
        public void ExpressVersionMustPrefixRegistryVersion()
        {
            // Before any key is written, the machine must not already report an expected version.
            Assert.False(Utilities.IsExpectedKofaxExpressVersion());
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            string express = Path.Combine(folder, "KofaxExpress.exe");
            // Remembered so that cleanup deletes the whole Kofax key only if this test created it.
            bool kofaxCreated = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Kofax") == null;
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Kofax\Kofax Express"))
                {
                    key.SetValue("ApplicationPath", folder);
                    key.SetValue("Version", "3.2.1234");
                    // Registry entries alone are not enough; the executable at ApplicationPath
                    // must exist and carry a version.
                    Assert.False(Utilities.IsExpectedKofaxExpressVersion());
                    File.WriteAllText(express, "no version");
                    Assert.False(Utilities.IsExpectedKofaxExpressVersion());
                    // The test assembly's product version is 3.2.0.
                    File.Copy(typeof(UtilitiesTests).Assembly.Location, express, true);
                    Assert.True(Utilities.IsExpectedKofaxExpressVersion());
                    key.SetValue("Version", "3.1.1234");
                    // Product 3.2 does not prefix registry version 3.1.1234, so the check fails.
                    Assert.False(Utilities.IsExpectedKofaxExpressVersion());
                    // welbeRex.exe's product version is 1.0.0, which is not supported.
                    File.Copy(typeof(Utilities).Assembly.Location, express, true);
                    key.SetValue("Version", "1.0.1234");
                    Assert.False(Utilities.IsExpectedKofaxExpressVersion());
                }
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(kofaxCreated ? @"SOFTWARE\Kofax" : @"SOFTWARE\Kofax\Kofax Express");
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void PathTagsRoundTrip()
        {
            string desktop = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "scan.tif");
            string personal = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "scan.tif");
            // TagPath replaces a desktop or Personal folder prefix with that SpecialFolder name
            // between percent signs, and ExpandPathTag turns the tag back into the full path.
            Assert.StartsWith("%" + Environment.SpecialFolder.DesktopDirectory + "%", Utilities.TagPath(desktop));
            Assert.StartsWith("%" + Environment.SpecialFolder.Personal + "%", Utilities.TagPath(personal));
            Assert.Equal(desktop, Utilities.ExpandPathTag(Utilities.TagPath(desktop)));
            Assert.Equal(personal, Utilities.ExpandPathTag(Utilities.TagPath(personal)));
            // A path under neither folder comes back unchanged, and an unknown tag throws a plain
            // Exception naming the whole input.
            Assert.Equal("/var/tmp/scan.tif", Utilities.ExpandPathTag(Utilities.TagPath("/var/tmp/scan.tif")));
            Assert.Equal("Unexpected path tag: %Nowhere%/scan.tif",
                Assert.Throws<Exception>(() => Utilities.ExpandPathTag("%Nowhere%/scan.tif")).Message);
        }

        [Fact]
        public void CodesAreGroupedAndUnknownLevelsRefused()
        {
            // Spaces and dashes are dropped and the eleven remaining letters are regrouped in
            // fives, so ABCDEFGHIJK becomes ABCDE-FGHIJ-K.
            Assert.Equal("ABCDE-FGHIJ-K", Utilities.Format("ABC DE-FGHIJK"));
            // An unknown licence level gives the same error text that the activation dialog shows
            // without a licence file.
            Assert.Equal("Unable to retrieve license information.",
                Assert.Throws<Exception>(() => Utilities.ExpressID("AB", "Platinum")).Message);
        }
    }
}
