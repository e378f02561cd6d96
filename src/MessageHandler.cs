/*****************************************************************************************
  Product: CB Capture Commander
  
  Name: MessageHandler.cs
  Description: Performs IPC with Message Handler
  
 ******************************************************************************************/

using System;                       // Exception
using System.Diagnostics;           // Process
using System.IO;                    // Directory
using System.Runtime.InteropServices; // DllImport
using System.Text;                  // StringBuilder
using System.Threading;             // Thread
using System.Windows.Forms;         // Application

namespace welbeRex
{
    /// <summary>Interface to a Message Handler through which results are acquired</summary>
    internal class MessageHandler
    {
        /// <summary>
        /// DontCheck and None are never sent to the handler; NextMessage rejects them, and
        /// LastMessage returns None for any reply outside 0 to 4.
        /// </summary>
        internal enum ExpectedMessage {Export, Publish, CouldNotFind, FolderScanSetup, InDemoMode, DontCheck=1000, None};

        // Open a communication channel for passing messages to and from a message handler (server)
        internal void Open()
        {
            // Launch the Message Handler
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Application.ExecutablePath));
            // The relative file name resolves against the current directory, which the line above
            // sets to the executable's folder.
            Process messageHandler = new Process
            {
                StartInfo = {
                    FileName = @".\Commander_MsgHandler.exe",
                    Arguments = "/CB", // tell UI we're under Commander control
                    WindowStyle = ProcessWindowStyle.Hidden
                }
            };
            // See if shift and control keys are down
            bool shiftKeyDown = 0 != (GetKeyState(VKey.Shift) & 0xFF00);
            // The high-order byte of GetKeyState is set while the key is held down, so masking
            // with 0xFF00 tests for a pressed key.
            bool controlKeyDown = 0 != (GetKeyState(VKey.Control) & 0xFF00);

            // Holding Control and Shift at launch shows the handler window instead of hiding it.
            if (controlKeyDown && shiftKeyDown) messageHandler.StartInfo.WindowStyle = ProcessWindowStyle.Normal;

            // Start throws if the executable is missing, so Open fails before any window search
            // begins.
            messageHandler.Start();
            // Wait for it to be up and running, & looking for a window after this.
            messageHandler.WaitForInputIdle();
            messageHandler.Dispose();

            // Get the handle as soon as it is registered, so we have the option to
            // kill it.
            m_HandlerWindow = HandlerWindow(30);

            // Allow the user to get the pid of the handler and attach to it.
            if (controlKeyDown && shiftKeyDown) System.Threading.Thread.Sleep(10000);

            // Send a message to the Message Handler thru proprietary IPC
            // to verify that the server is still running and register the client
            m_ClientId = SendMessage(m_HandlerWindow, WM_MsgOpen, IntPtr.Zero, IntPtr.Zero);
            // SendMessage returns zero when the handler does not process the open message, so zero
            // is treated as no registered client.
            if (m_ClientId == 0) throw new System.TimeoutException("Message Handler is not responding.");
        }

        // Start recognition in the Capture Kernel specified by the handle
        internal int Start(IntPtr hWndKxp)
        {
            // The return value is whatever the handler window answers for the start message.
            return SendMessage(m_HandlerWindow, WM_MsgStart, hWndKxp, IntPtr.Zero);
        }

        // Stop any current recognition server activity
        internal int Stop()
        {
            return SendMessage(m_HandlerWindow, WM_MsgStop, IntPtr.Zero, IntPtr.Zero);
        }

        // Close the communication channel used to talk into the Message Handler
        internal void Close()
        {
            // Close ends the handler itself, not just this client, by finding its window and
            // sending the close message.
            Kill();
        }

        // The message we expect to receive the next time we look for a message.
        internal ExpectedMessage NextMessage
        {
            set
            {
                // These wire numbers must stay in step with the cases in LastMessage, which map
                // replies back the same way.
                int next;
                switch (value)
                {
                    case ExpectedMessage.Export: next = 0; break;
                    case ExpectedMessage.Publish: next = 1; break;
                    case ExpectedMessage.CouldNotFind: next = 2; break;
                    case ExpectedMessage.FolderScanSetup: next = 3; break;
                    case ExpectedMessage.InDemoMode: next = 4; break;
                    // DontCheck and None have no wire number, so setting either one throws.
                    default: throw new Exception("Unhandled message " + value);
                }
                SendMessage(m_HandlerWindow, WM_MsgExpected, new IntPtr(next), IntPtr.Zero);
            }
        }

        // The message, if any, that we received last time through.
        internal ExpectedMessage LastMessage
        {
            get
            {
                // The handler's reply is mapped to an enum value; any unknown reply, including
                // zero from a failed send, maps differently: zero reads as Export.
                switch (SendMessage(m_HandlerWindow, WM_MsgLast, IntPtr.Zero, IntPtr.Zero))
                {
                    case 0: return ExpectedMessage.Export;
                    case 1: return ExpectedMessage.Publish;
                    case 2: return ExpectedMessage.CouldNotFind;
                    case 3: return ExpectedMessage.FolderScanSetup  ;
                    case 4: return ExpectedMessage.InDemoMode;
                    default: return ExpectedMessage.None;
                }
            }
        }

        private static void Kill()
        {
            // A zero timeout searches once and returns IntPtr.Zero instead of throwing when no
            // handler window exists.
            IntPtr hWnd = HandlerWindow(0);
            if (IntPtr.Zero != hWnd)
                SendMessage(hWnd, WM_MsgClose, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Scans the desktop's top-level windows for the handler, retrying every 200 ms until
        /// timeout seconds have passed; zero means a single pass.
        /// </summary>
        private static IntPtr HandlerWindow(int timeout)
        {
            DateTime start = DateTime.Now;
            do
            {
                for (IntPtr hWnd = GetWindow(GetDesktopWindow(), GetWindowMode.Child); hWnd != IntPtr.Zero; hWnd = GetWindow(hWnd, GetWindowMode.Next))
                {
                    StringBuilder label = new StringBuilder(256);
                    GetWindowText(hWnd, label, 256);
                    // The title alone is not enough, so the window's process must also be a
                    // running Commander_MsgHandler process.
                    if ("Commander - Message Handler" == label.ToString() && WindowIsMessageHandler(hWnd, @"Commander_MsgHandler"))
                        return hWnd;
                }

                // Only a zero timeout returns zero; a positive timeout throws TimeoutException
                // once it expires.
                if (0 == timeout) return IntPtr.Zero;

                Thread.Sleep(200);

            } while (timeout >= (DateTime.Now - start).TotalSeconds);

            throw new System.TimeoutException("Message Handler is not responding.");
        }

        // Determine if window is from our Message Handler server process
        private static bool WindowIsMessageHandler(IntPtr window, string serverId)
        {
            // GetWindowThreadProcessId fills windowProcess with the owning process id; the
            // returned thread id is not needed.
            int windowProcess; GetWindowThreadProcessId(window, out windowProcess);
            foreach (Process messageHandlerProcess in Process.GetProcessesByName(serverId))
            {
                if (windowProcess == messageHandlerProcess.Id) return true;
            }

            return false;
        }

        /// <summary>
        /// Set by Open; every message method other than Close sends to this handle.
        /// </summary>
        private IntPtr m_HandlerWindow;
        private int m_ClientId;

        /// <summary>Enum of window visitation options</summary>
        [Flags]
        public enum GetWindowMode : uint
        {
            /// <summary>The first sibling window, with the GW_HWNDFIRST flag</summary>
            First = 0,
            /// <summary>The last sibling window, with the GW_HWNDLAST flag</summary>
            Last = 1,
            /// <summary>The next sibling window, with the GW_HWNDNEXT flag</summary>
            Next = 2,
            /// <summary>The previous sibling window, with the GW_HWNDPREV flag</summary>
            Previous = 3,
            /// <summary>The owner window specified, with the GW_OWNER flag</summary>
            Owner = 4,
            /// <summary>The top-most child window of the specified window</summary>
            Child = 5,
        }

        /// <summary>Enum for virtual key codes</summary>
        public enum VKey
        {
            /// <summary>
            /// Virtual-key codes passed to GetKeyState.
            /// </summary>
            Shift = 0x10,
            Control = 0x11
        }

        [DllImport("user32.dll")]
        static extern IntPtr GetDesktopWindow();
        [DllImport("user32.dll")]
        static extern short GetKeyState(VKey vkey);
        [DllImport("user32.dll")]
        static extern IntPtr GetWindow(IntPtr hWnd, GetWindowMode uCmd);
        [DllImport("user32.dll")]
        static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);
        [DllImport("user32.dll")]
        static extern int GetWindowThreadProcessId(IntPtr hWnd, out int lpProcessId);
        [DllImport("user32.dll")]
        private static extern uint RegisterWindowMessage(string lpString);
        [DllImport("user32.dll")]
        static extern int SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        // Window messages we send from client (our) thread to handler (external) thread
        private static readonly uint WM_MsgClose = RegisterWindowMessage("CB_Commander_MsgHandler_Close");
        /// <summary>
        /// Registered names give the same message numbers in both processes as long as the handler
        /// registers identical strings.
        /// </summary>
        private static readonly uint WM_MsgExpected = RegisterWindowMessage("CB_Commander_MsgHandler_Expected");
        private static readonly uint WM_MsgLast = RegisterWindowMessage("CB_Commander_MsgHandler_Last");
        private static readonly uint WM_MsgOpen = RegisterWindowMessage("CB_Commander_MsgHandler_Open");
        private static readonly uint WM_MsgStart = RegisterWindowMessage("CB_Commander_MsgHandler_Start");
        private static readonly uint WM_MsgStop = RegisterWindowMessage("CB_Commander_MsgHandler_Stop");
    }
}
