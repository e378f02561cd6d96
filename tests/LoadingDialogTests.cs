/*
 * Checks that the loading dialog appears at a top of 100 and that Close is ignored while cancel is
 * allowed.
 */
using Xunit;

namespace welbeRex.Tests
{
    public class LoadingDialogTests
    {
        [Fact]
        public void ShowsAtTopAndClosesOnlyWhenCancelNotAllowed()
        {
            using (LoadingDialog dialog = new LoadingDialog())
            {
                dialog.Show();
                Assert.Equal(100, dialog.Top);
                dialog.CancelAllowed = true;
                dialog.Close();
                // Still visible, because closing was refused.
                Assert.True(dialog.Visible);
                dialog.CancelAllowed = false;
                dialog.Close();
                Assert.False(dialog.Visible);
            }
        }
    }
}
