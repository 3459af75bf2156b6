/*
 * Sets up Windows named-pipe messaging in both directions. PELRAVEL_PipeServer and
 * PELRAVEL_PipeClient each build the server end of a named pipe on a background task. Each adds a
 * read/write rule for a fixed SID and a full-control rule for the current account, then blocks
 * until a peer connects. The first class reads UTF-8 text in a callback loop and raises
 * DataReceived; the second writes text lines. TestClient opens a named pipe as a client, reads in
 * a loop raising its own DataReceived, and can write raw bytes back, with DataReceivedEventArgs
 * carrying the text.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Text;
using System.Security.AccessControl;
using System.Threading.Tasks;
using System.Linq;
using System.Threading;

namespace VelvoTro
{
    public class PELRAVEL_PipeServer
    {

        /// <summary>
        /// Static, so every instance grants read/write on its pipe to this same SID.
        /// </summary>
        private static string UserID = "S-1-15-2-1";
        private string ServerNamedPiped = "";
        /// <summary>
        /// Shared by CreateServer, BeginRead, ReadCallback, ReturnMessage and Stop, and replaced by
        /// a new stream each time CreateServer runs.
        /// </summary>
        private NamedPipeServerStream p_ReadPipe;

        #region delegate handler and event and wrapper

        public delegate void DataReceivedEventHandler(object sender, DataReceivedEventArgs e);

        public event DataReceivedEventHandler DataReceived;

        // Wrapper method to invoke the event
        protected virtual void OnDataReceived(DataReceivedEventArgs e)
        {
            DataReceived?.Invoke(this, e);
        }
        #endregion

        public PELRAVEL_PipeServer() { }

        /// <summary>
        /// Returns at once; the pipe is built and connected on a thread-pool task, so p_ReadPipe
        /// can still be null or unconnected if ReturnMessage is called straight after.
        /// </summary>
        public void CreateServer(string pipeName)
        {

            System.Threading.Tasks.Task.Run(async () =>
            {
                ServerNamedPiped = pipeName;
                // A max instance count of -1 allows any number of instances with this name, and
                // the ChangePermissions right lets SetAccessControl below write the new access
                // list.
                p_ReadPipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, -1, PipeTransmissionMode.Byte, PipeOptions.None, 0, 0, null, HandleInheritability.None, PipeAccessRights.ChangePermissions);
                PipeSecurity ps = p_ReadPipe.GetAccessControl();
                PipeAccessRule clientRule = new PipeAccessRule(new SecurityIdentifier(UserID), PipeAccessRights.ReadWrite, AccessControlType.Allow);
                PipeAccessRule ownerRule = new PipeAccessRule(WindowsIdentity.GetCurrent().User, PipeAccessRights.FullControl, AccessControlType.Allow);
                ps.AddAccessRule(clientRule);
                ps.AddAccessRule(ownerRule);
                p_ReadPipe.SetAccessControl(ps);
                // Blocks this task until a client opens the pipe; reading starts only after that.
                p_ReadPipe.WaitForConnection();
                BeginRead(pipeName);
            });

        }

        /// <summary>
        /// Sends raw UTF-8 with no terminator or length prefix, then calls Stop, which closes the
        /// pipe, so each connection gets one reply.
        /// </summary>
        public void ReturnMessage(string sMessage)
        {
            byte[] writePipeByte = System.Text.Encoding.UTF8.GetBytes(sMessage);
            p_ReadPipe.Write(writePipeByte, 0, writePipeByte.Length);
            p_ReadPipe.Flush();
            Stop();
        }

        /// <summary>
        /// The pipeName argument is not used; restarts take the name from ServerNamedPiped.
        /// </summary>
        private void BeginRead(string pipeName)
        {
            if (p_ReadPipe.IsConnected)
            {
                try
                {
                    byte[] buffer = new byte[4096];
                    // The buffer travels as the async state so ReadCallback can decode it. A
                    // message longer than 4096 bytes arrives over several callbacks and raises
                    // several events.
                    p_ReadPipe.BeginRead(buffer, 0, buffer.Length, new AsyncCallback(ReadCallback), buffer);
                }
                catch (Exception)
                {
                    // The failed pipe is disposed and a new server with the same name waits for
                    // the next client.
                    Stop();
                    CreateServer(ServerNamedPiped);
                }

            }
            else
            {
                Stop();
                CreateServer(ServerNamedPiped);
            }
        }

        private void ReadCallback(IAsyncResult ar)
        {
            try
            {
                // A zero-byte result means the client closed its end; no event fires, and
                // BeginRead then finds the pipe disconnected and restarts the server.
                int bytesRead = p_ReadPipe.EndRead(ar);

                if (bytesRead > 0)
                {
                    byte[] buffer = (byte[])ar.AsyncState;
                    // Each read is decoded alone, so a multi-byte character split at the 4096-byte
                    // boundary turns into replacement characters. Only leading U+FEFF and U+200B
                    // are trimmed.
                    string message = System.Text.Encoding.UTF8.GetString(buffer, 0, bytesRead).TrimStart('\uFEFF', '\u200B'); // rimuove il carattere di BOM >> U+FEFF; -> si rimuovono anche spaziature
                    OnDataReceived(new DataReceivedEventArgs(message));
                }
                // Re-arming the read here forms the loop; any exception ends it silently in the
                // empty catch.
                BeginRead(ServerNamedPiped);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The null-conditional calls make this a no-op before a pipe exists, and errors while
        /// closing are discarded.
        /// </summary>
        public void Stop()
        {
            try
            {
                p_ReadPipe?.Close();
                p_ReadPipe?.Dispose();
            }
            catch
            {

            }
        }
    }

    public class PELRAVEL_PipeClient
    {

        private static string UserID = "S-1-15-2-1";

        /// <summary>
        /// Like CreateServer, this creates the server end and waits for a peer. bCreateClient is
        /// false while the task builds and waits, and true once a peer connects.
        /// </summary>
        public void CreateClient(string pipeName)
        {
            System.Threading.Tasks.Task.Run(async () =>
            {
                bCreateClient = false;
                ClientNamedPiped = pipeName;
                p_WritePipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, -1, PipeTransmissionMode.Byte, PipeOptions.None,0, 0, null, HandleInheritability.None, PipeAccessRights.ChangePermissions);
                PipeSecurity ps = p_WritePipe.GetAccessControl();
                PipeAccessRule clientRule = new PipeAccessRule(new SecurityIdentifier(UserID), PipeAccessRights.ReadWrite, AccessControlType.Allow);
                // Full control goes to the owner SID of the current token.
                PipeAccessRule ownerRule = new PipeAccessRule(WindowsIdentity.GetCurrent().Owner, PipeAccessRights.FullControl, AccessControlType.Allow);
                ps.AddAccessRule(clientRule);
                ps.AddAccessRule(ownerRule);
                p_WritePipe.SetAccessControl(ps);
                p_WritePipe.WaitForConnection();
                bCreateClient = true;
            });
        }

        /// <summary>
        /// A reconnect starts only when bCreateClient is true, so no second task is started while
        /// one is still waiting for a peer.
        /// </summary>
        public void SendMessage(string sData)
        {
            try
            {
                if (p_WritePipe != null && p_WritePipe.IsConnected)
                {

                    byte[] messageBytes = System.Text.Encoding.UTF8.GetBytes(sData);
                    // WriteLine appends a line ending the peer can split on. Disposing this writer
                    // would also close p_WritePipe, and it is only flushed, so the pipe stays open
                    // for later calls.
                    StreamWriter sw = new StreamWriter(p_WritePipe, System.Text.Encoding.UTF8);
                    sw.WriteLine(sData);
                    sw.Flush();
                }
                else
                {
                    Console.WriteLine("Pipe is not connected. Reconnecting...");
                    if (bCreateClient)
                    CreateClient(ClientNamedPiped);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception in SendMessage: " + ex.Message);
                if (bCreateClient)
                CreateClient(ClientNamedPiped);
            }
        }

        // ---------------- PUBLIC --------------------
        public PELRAVEL_PipeClient() { }

        // ---------------- PRIVATE --------------------
        private string ClientNamedPiped = "";
        private NamedPipeServerStream p_WritePipe;
        private bool bCreateClient = false;
    }

    public class TestClient
    {
        private NamedPipeClientStream clientPipe;

        public void CreateClient(string pipeName)
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    // The server name "." means the local machine.
                    clientPipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
                    clientPipe.Connect();
                    // ReadFromServer is async void and not awaited, so it returns at its first
                    // await. The task then sleeps one second and ends while the read loop keeps
                    // running.
                    ReadFromServer();
                    System.Threading.Thread.Sleep(1000);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Exception in CreateClient: {ex.Message}");
                }
            });
        }

        private async void ReadFromServer()
        {
            try
            {
                byte[] buffer = new byte[4096];
                while (true)
                {
                    int bytesRead;
                    // After a zero-byte read, the outer loop sleeps one second and reads again;
                    // only an exception ends the method.
                    while ((bytesRead = await clientPipe.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        string message = System.Text.Encoding.UTF8.GetString(buffer, 0, bytesRead);

                        // The event is raised on whichever thread resumes after ReadAsync, before
                        // the console echo.
                        OnDataReceived(new DataReceivedEventArgs(message));
                        Console.WriteLine("Received from server: " + message);
                    }
                    System.Threading.Thread.Sleep(1000);
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine($"Exception in ReadFromServer: {ex.Message}");
            }
        }

        public void WriteToServer(string sData)
        {
            try
            {
                // If CreateClient's task has not yet set clientPipe, this throws and the catch
                // logs it; if the pipe is not connected, the data is dropped without notice.
                if (clientPipe.IsConnected)
                {
                    byte[] buffer = System.Text.Encoding.UTF8.GetBytes(sData);
                    clientPipe.Write(buffer, 0, buffer.Length);
                    clientPipe.Flush();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Exception in SendMessageToClient: {ex.Message}");
            }
        }

        #region delegate handler and event and wrapper

        public delegate void DataReceivedEventHandler(object sender, DataReceivedEventArgs e);

        public event DataReceivedEventHandler DataReceived;

        // Wrapper method to invoke the event
        protected virtual void OnDataReceived(DataReceivedEventArgs e)
        {
            DataReceived?.Invoke(this, e);
        }
        #endregion
    }

    /// <summary>
    /// Carries one decoded chunk of received text to DataReceived handlers.
    /// </summary>
    public class DataReceivedEventArgs : EventArgs
    {
        public string Data { get; }

        public DataReceivedEventArgs(string data)
        {
            Data = data;
        }
    }
}
