using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.Text;


namespace PipesServer
{
    /// <summary>
    /// One-way server allowing a single instance. After each message it creates a fresh instance to
    /// wait for the next client.
    /// </summary>
    internal class PipeServer
    {
        string _pipeName;

        public event DelegateMessage PipeMessage;

        public void Listen(string PipeName)
        {
            try
            {
                _pipeName = PipeName;
                NamedPipeServerStream pipeServer =
                            new NamedPipeServerStream(PipeName,
                            PipeDirection.In, 1, PipeTransmissionMode.Byte,
                            PipeOptions.Asynchronous);
                pipeServer.BeginWaitForConnection(
                    new AsyncCallback(WaitForConnectionCallBack), pipeServer);
            }
            catch (Exception oEX)
            {
                Debug.WriteLine(oEX.Message);
            }
        }
        private void WaitForConnectionCallBack(IAsyncResult iar)
        {
            try
            {
                // Get the pipe
                NamedPipeServerStream pipeServer = (NamedPipeServerStream)iar.AsyncState;
                // End waiting for the connection
                pipeServer.EndWaitForConnection(iar);

                // A single Read of at most 255 bytes. Longer messages are cut off; only the bytes
                // read are decoded.
                byte[] buffer = new byte[255];
                // Read data from client
                int nBytes = pipeServer.Read(buffer, 0, 255);
                string sData = System.Text.Encoding.UTF8.GetString(buffer, 0, nBytes);
                
                // PipeMessage must be subscribed before the first message. Otherwise the exception
                // lands in the catch, which drops the message and listens again.
                PipeMessage.Invoke(sData);

                // Kill original sever and create new wait server
                pipeServer.Close();
                pipeServer = null;

                pipeServer = new NamedPipeServerStream(_pipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                // Recursively wait for the connection again and again....
                pipeServer.BeginWaitForConnection(new AsyncCallback(WaitForConnectionCallBack), pipeServer);
            }
            catch
            {
                // Any error drops this client: its server is closed and a new one waits.
                ((NamedPipeServerStream)iar.AsyncState).Close();
                Listen(_pipeName);
                return;
            }
        }
    }
}
