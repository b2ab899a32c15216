/*
 * Sends one UTF-8 text message to a named pipe on the local machine. Send connects outbound with a
 * timeout in milliseconds, starts an asynchronous write and returns, and AsyncSend then finishes
 * the write and closes the pipe. A timeout is only logged to debug output; other exceptions leave
 * Send.
 */
using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.Text;

namespace PipesClient
{
    internal class PipeClient
    {
        public void Send(string SendStr, string PipeName, int TimeOut=1000)
        {
            try
            {
                NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", PipeName,
                    PipeDirection.Out, PipeOptions.Asynchronous);
                pipeClient.Connect(TimeOut);  // 1 second

                byte[] _buffer = Encoding.UTF8.GetBytes(SendStr);
                // The pipe is passed as state so AsyncSend can end, flush and close it. The
                // PipeServer in this program decodes only the first 255 bytes of a message.
                pipeClient.BeginWrite(_buffer, 0, _buffer.Length,
                    new AsyncCallback(AsyncSend), pipeClient);
            }
            catch (TimeoutException oEX)
            {
                Debug.WriteLine(oEX.Message);
            }
        }
        private void AsyncSend(IAsyncResult iar)
        {
            try
            {
                // Get the pipe
                NamedPipeClientStream pipeStream = (NamedPipeClientStream)iar.AsyncState;
                // End the write
                pipeStream.EndWrite(iar);
                // Flush the original data in the pipe.
                pipeStream.Flush();
                // Close the pipe (this is equivalent to 
                // CloseHandle on the file handle) 
                pipeStream.Close();
                pipeStream.Dispose();
            }
            catch (Exception oEX)
            {
                Debug.WriteLine(oEX.Message);
            }
        }
    }
}
