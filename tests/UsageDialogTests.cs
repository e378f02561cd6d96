/*
 * Checks the usage dialog's title and usage tree, and that formatted resource strings resolve.
 */
using System.Windows.Forms;
using Xunit;

namespace welbeRex.Tests
{
    public class UsageDialogTests
    {
        [Fact]
        public void ShowsVersionLicenceModeAndExpandedUsage()
        {
            using (UsageDialog dialog = new UsageDialog())
            {
                dialog.Show();
                // Without activation, the title ends in Demonstration mode after the assembly
                // version.
                Assert.Equal("welbeRex " + Utilities.GetAssemblyVersion(typeof(UsageDialog)) + " - Demonstration mode", dialog.Text);
                // The first node of the usage tree must be expanded and hold seven children.
                TreeNode root = ((TreeView)dialog.Controls["lstUsage"]).Nodes[0];
                Assert.True(root.IsExpanded);
                Assert.Equal(7, root.Nodes.Count);
                dialog.Close();
            }
        }

        [Fact]
        public void MessageStringsResolve()
        {
            Assert.Equal("Batch \"B1\" does not exist", string.Format(Properties.Resources.Err_BatchDoesNotExist, "B1"));
        }
    }
}
