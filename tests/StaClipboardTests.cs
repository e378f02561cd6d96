/*
 * Checks that StaClipboard.SetText has placed the text by the time it returns.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace welbeRex.Tests
{
    public class StaClipboardTests
    {
        [Fact]
        public void TextIsOnClipboardWhenSetTextReturns()
        {
            string text = Guid.NewGuid().ToString(), pasted = null;
            StaClipboard.SetText(text);
            // Clipboard access needs a single-threaded apartment, so the text is read back on a
            // separate STA thread, which is joined before comparing.
            Thread paste = new Thread(() => pasted = Clipboard.GetText());
            paste.SetApartmentState(ApartmentState.STA);
            paste.Start();
            paste.Join();
            Assert.Equal(text, pasted);
            // The fifth failed attempt reaches the caller instead of ending the process.
            Assert.Throws<ArgumentNullException>(() => StaClipboard.SetText(null));
        }
    }
}
