using System.Windows.Forms;

namespace welbeRex
{
    /// <summary>Modal message box shown by the dialogs</summary>
    internal static class WonderMessageBox
    {
        internal static void Show(string text, string caption)
        {
            MessageBox.Show(text, caption);
        }
    }
}
