/*
 * Tests activation against a licence file put in place by LicenceFile. They check that the
 * activation dialog shows the express ID or an error, that settings refuse bad codes, and that the
 * usage dialog offers activation when the file exists. Each LicenceFile is disposed last, so the
 * machine's own licence file returns even when an assertion fails.
 */
using System;
using Xunit;

namespace welbeRex.Tests
{
    public class ActivationTests
    {
        [Fact]
        public void ShowsExpressIdFromLicenceFile()
        {
            using (new LicenceFile("AB", "Desktop"))
            using (ActivationDialog dialog = new ActivationDialog(string.Empty))
            {
                dialog.Show();
                Assert.Equal("welbeRex Activation", dialog.Text);
                // Serial AB at level Desktop must yield the express ID 2R0AB.
                Assert.Equal("2R0AB", dialog.Controls["txtExpressID"].Text);
                Assert.True(dialog.Controls["btnActivate"].Enabled);
                dialog.Close();
            }
        }

        [Fact]
        public void WithoutLicenceFileActivationIsDisabled()
        {
            // A null serial number deletes the file, so no licence information can be read.
            using (new LicenceFile(null, null))
            using (ActivationDialog dialog = new ActivationDialog(string.Empty))
            {
                dialog.Show();
                Assert.Equal("Unable to retrieve license information.", dialog.Controls["txtExpressID"].Text);
                Assert.False(dialog.Controls["btnActivate"].Enabled);
                dialog.Close();
            }
        }

        [Fact]
        public void LoadRefusesEmptyAndWrongCodes()
        {
            using (new LicenceFile("AB", "Desktop"))
            {
                ProgramSettings settings = new ProgramSettings();
                // Assert.Throws<Exception> matches only the exact Exception type, so Load must
                // throw a plain Exception for both the empty code and a wrong code in grouped
                // form.
                Assert.Equal("Invalid activation code.", Assert.Throws<Exception>(() => settings.Load("")).Message);
                Assert.Equal("Invalid activation code.", Assert.Throws<Exception>(() => settings.Load("ABCDE-FGHIJ-KLMNO-PQRST-UVWXY-Z1234-56789")).Message);
                Assert.False(settings.IsActivated);
            }
        }

        [Fact]
        public void UnactivatedProgramOffersActivationOnceLicenceFileExists()
        {
            using (new LicenceFile("AB", "Desktop"))
            using (UsageDialog dialog = new UsageDialog())
            {
                ProgramSettings settings = new ProgramSettings();
                Assert.False(settings.IsActivated || settings.IsExpiring);
                Assert.False(settings.CheckActivated());
                dialog.Show();
                // Activation is offered though nothing is activated, because the licence file
                // exists.
                Assert.True(dialog.Controls["btnActivate"].Enabled);
                dialog.Close();
            }
        }
    }
}
