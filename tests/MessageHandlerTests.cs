/*
 * Checks the message handler's lifecycle against its server process, and that DontCheck cannot be
 * set as the next message.
 */
using System;
using System.Diagnostics;
using Xunit;

namespace welbeRex.Tests
{
    public class MessageHandlerTests
    {
        [Fact]
        public void OpenStartExpectStopClose()
        {
            MessageHandler handler = new MessageHandler();
            handler.Open();
            // Open must leave a Commander_MsgHandler process running; it is kept so the test can
            // confirm that Close ends it within five seconds.
            Process server = Process.GetProcessesByName("Commander_MsgHandler")[0];
            Assert.NotEqual(0, handler.Start(new IntPtr(4242)));
            handler.NextMessage = MessageHandler.ExpectedMessage.Publish;
            Assert.Equal(MessageHandler.ExpectedMessage.Publish, handler.LastMessage);
            handler.Stop();
            // Stop resets the last message to None.
            Assert.Equal(MessageHandler.ExpectedMessage.None, handler.LastMessage);
            handler.Close();
            Assert.True(server.WaitForExit(5000));
        }

        [Fact]
        public void DontCheckIsNotSent()
        {
            Assert.Throws<Exception>(() => new MessageHandler().NextMessage = MessageHandler.ExpectedMessage.DontCheck);
        }
    }
}
