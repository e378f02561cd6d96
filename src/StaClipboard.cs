/******************************************************************************************
  Product: CB Capture Commander
  
  Name: StaClipboard.cs
  Description: Clipboard copier for use in Singled-Threaded Apartment languages
 ******************************************************************************************/

using System;               // Exception
using System.Threading;     // ManualResetEvent
using System.Windows.Forms; // Clipboard

namespace welbeRex
{
    /// <summary>Places the given text onto the clipboard</summary>
    class StaClipboard
    {
        /// <summary>Places the given text onto the clipboard</summary>
        internal static void SetText (string text)
        {
            // Each call uses a new instance, so concurrent calls never share Data or the
            // completion event.
            StaClipboard sc = new StaClipboard();
            sc.Data = text;
            sc.Copy();
        }

        /// <summary>Copies the Data to the clipboard</summary>
        private void Copy()
        {
            // The Windows Forms clipboard needs a single-threaded apartment thread, so a dedicated
            // STA thread is used whatever the caller's apartment is.
            Thread thread = new Thread(ThreadFunc) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA); 
            thread.Start();
            m_Complete.WaitOne();
            if (m_Error != null) throw m_Error;
        }

        private object Data;
        private Exception m_Error;
        private readonly ManualResetEvent m_Complete = new ManualResetEvent(false);

        // Assign assigned data onto the clipboard
        /// <summary>Performs the data transfer in a dedicated thread</summary>
        private void ThreadFunc()
        {
            m_Complete.Reset();

            try
            {
                // Clipboard is often locked by another thread, so try this a few times.
                for (int count = 0; ; ++count)
                {
                    try
                    {
                        // Passing true keeps the data on the clipboard after this thread and
                        // process end.
                        Clipboard.SetDataObject(Data, true);
                        break;
                    }
                    catch (Exception ex)
                    {
                        // The first five attempts may fail with one second between them; the fifth
                        // failure is handed back to Copy, which throws it to the caller.
                        if (count > 3) { m_Error = ex; break; }
                        // Somebody else (or something else) is using the clipboard.
                        System.Threading.Thread.Sleep(1000);
                    }
                }
            }
            finally
            {
                m_Complete.Set();
            }
        }
    }
}
