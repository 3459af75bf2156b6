/*
 * Runs a named-pipe server that keeps a set number of listening instances and admits a client only
 * when its executable lies under one of a few allowed install locations. Each message is handed to
 * an IServerCallback. OnClientConnected registers an accepted connection in m_pipes, replaces it
 * with a fresh listener through Create, and starts a read loop in which BeginRead and
 * OnAsyncMessage start each other until a read fails or returns zero bytes. m_pipes and m_running
 * are shared across thread-pool callbacks and guarded by locking m_pipes. Stop clears m_running
 * and waits until the read loops have unregistered every pipe.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Security.AccessControl;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Threading;

namespace NamedPipeRpc
{
    /// <summary>
    /// Per-connection record passed as the async state of each read: the pipe, the state object
    /// produced by OnAsyncConnect, and a receive buffer of SERVER_IN_BUFFER_SIZE bytes that every
    /// read on that pipe reuses.
    /// </summary>
    internal struct PipeData
    {
        public PipeStream pipe;
        public object state;
        public byte[] data;
    }

    /// <summary>
    /// OnAsyncConnect supplies a state object that is handed back unchanged to the later message
    /// and disconnect calls for the same pipe. In OnAsyncMessage only the first bytes entries of
    /// data are valid, and the next read refills the array once the call returns.
    /// </summary>
    public interface IServerCallback
    {
        void OnAsyncConnect(PipeStream pipe, out object state);
        void OnAsyncDisconnect(PipeStream pipe, object state);
        void OnAsyncMessage(PipeStream pipe, byte[] data, int bytes, object state);
    }

    public class RpcServer
    {
        private readonly string m_pipename = null;
        private readonly IServerCallback m_callback = null;
        private readonly PipeSecurity m_ps = null;
        /// <summary>
        /// Cleared by Stop under the m_pipes lock; OnClientConnected reads it under the same lock,
        /// so no connection is registered once Stop has begun.
        /// </summary>
        private bool m_running = true;

        /// <summary>
        /// 1024 * 1024 = 1,048,576 bytes, used as the pipe buffer size and as the length of each
        /// connection's receive buffer, so one read returns at most this many bytes.
        /// </summary>
        public const int SERVER_IN_BUFFER_SIZE = 1024 * 1024;
        public const int SERVER_OUT_BUFFER_SIZE = 1024 * 1024;

        public RpcServer(string pipename, IServerCallback callback, int instances)
        {
            this.m_pipename = pipename;
            this.m_callback = callback;

            this.m_ps = new PipeSecurity();
            // The server's own account gets full control, and the next rule lets any authenticated
            // account read and write. Which clients are served is therefore decided by the
            // executable path check in OnClientConnected, not by this ACL.
            this.m_ps.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().User, PipeAccessRights.FullControl, AccessControlType.Allow));
            // 添加对认证用户的读写权限，用于允许其他用户访问
            this.m_ps.AddAccessRule(new PipeAccessRule(
                new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null),
                PipeAccessRights.ReadWrite,
                AccessControlType.Allow
            ));

            // Each call leaves one instance waiting for a client; accepted connections are
            // replaced one-for-one, so this many listeners stay pending while the server runs.
            for (int i = 0; i < instances; ++i)
            {
                Create();
            }
        }

        /// <summary>
        /// Registered live connections; only the keys are read here. Its lock also guards
        /// m_running.
        /// </summary>
        private Dictionary<PipeStream, PipeData> m_pipes = new Dictionary<PipeStream, PipeData>();
        private List<NamedPipeServerStream> m_pipeSrvs = new List<NamedPipeServerStream>();

        public void Stop()
        {
            // The flag is set and the pipes are closed under one lock. Read-loop cleanup needs
            // this same lock to remove entries, so the dictionary cannot change during the
            // enumeration.
            lock (m_pipes)
            {
                m_running = false;
                foreach (PipeStream pipe in m_pipes.Keys)
                {
                    // Closing makes the pipe's outstanding read end with an error or zero bytes,
                    // which routes it through OnAsyncMessage's cleanup and removes it from
                    // m_pipes.
                    pipe.Close();
                }
            }

            // Polls every 5 ms until every read loop has unregistered its pipe; the lock is
            // released between checks so those removals can proceed.
            while (true)
            {
                lock (m_pipes)
                {
                    if (m_pipes.Count == 0) { break; }
                }
                Thread.Sleep(5);
            }
            lock (m_pipeSrvs)
            {
                m_running = false;
            }
        }

        private void Create()
        {
            // Message mode with asynchronous I/O. MaxAllowedServerInstances lets the constructor
            // and every accepted connection add another instance under the same name.
            NamedPipeServerStream pipeServer = new NamedPipeServerStream(m_pipename,
                                                                         PipeDirection.InOut,
                                                                         NamedPipeServerStream.MaxAllowedServerInstances,
                                                                         PipeTransmissionMode.Message,
                                                                         PipeOptions.Asynchronous | PipeOptions.WriteThrough,
                                                                         RpcServer.SERVER_IN_BUFFER_SIZE,
                                                                         RpcServer.SERVER_IN_BUFFER_SIZE,
                                                                         m_ps);

            // The instance passes itself as the async state, so OnClientConnected can finish the
            // wait and then reuse or close it.
            pipeServer.BeginWaitForConnection(OnClientConnected, pipeServer);
            m_pipeSrvs.Add(pipeServer);
        }

        private const uint PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetNamedPipeClientProcessId(
            SafePipeHandle Pipe,
            out uint ClientProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenProcess(
            uint processAccess,
            bool bInheritHandle,
            uint processId);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool QueryFullProcessImageName(
            IntPtr hProcess,
            uint dwFlags,
            System.Text.StringBuilder lpExeName,
            ref uint lpdwSize);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// Looks up the connected client's process id, opens that process with only the
        /// limited-query right, and asks for its full image path. Any failed step or exception
        /// yields null, and the process handle is closed in finally however the query ends.
        /// </summary>
        private static string GetClientExecutablePath(System.IO.Pipes.NamedPipeServerStream pipeServer)
        {
            try
            {
                uint clientPid;
                if (!GetNamedPipeClientProcessId(pipeServer.SafePipeHandle, out clientPid))
                {
                    return null;
                }

                IntPtr hProcess = OpenProcess(PROCESS_QUERY_LIMITED_INFORMATION, false, clientPid);
                if (hProcess == IntPtr.Zero)
                {
                    return null;
                }

                try
                {
                    const int MAX_PATH = 1024;
                    // nSize is counted in characters: it goes in as the buffer capacity and comes
                    // back as the length written.
                    uint nSize = MAX_PATH;

                    var exePathBuilder = new System.Text.StringBuilder((int)nSize);
                    // Flags 0 asks for the Win32 drive-letter form of the path, which is the form
                    // the folder prefixes in IsPathValid are built from.
                    if (!QueryFullProcessImageName(hProcess, 0, exePathBuilder, ref nSize))
                    {
                    }
                    else
                    {
                        return exePathBuilder.ToString();
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.EventLog.WriteEntry("RPC_Server", "QueryFullProcessImageName : " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
                }
                finally
                {
                    CloseHandle(hProcess); // 关闭句柄
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.EventLog.WriteEntry("RPC_Server", "GetClientExecutablePath : " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }

            return null;
        }

        /// <summary>
        /// Accepts the path when it lies inside a fixed folder under Program Files (x86). It also
        /// accepts a path inside a WindowsApps package folder under Program Files whose name is one
        /// of two fixed prefixes, then a version of digits and dots, an alphanumeric field and a
        /// fixed suffix. Comparisons ignore case, and any other path returns false.
        /// </summary>
        private bool IsPathValid(string clientExePath)
        {
            // The trailing separator makes the prefix test match only the folder itself. A file in
            // a sibling folder whose name merely begins with the same text fails StartsWith.
            string installFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "PELRAVEL") + Path.DirectorySeparatorChar;
            if (clientExePath.StartsWith(installFolder, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            string programFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

            // Regex.Escape turns the Program Files path's backslashes into literals. The pattern
            // is anchored with ^ and ends in a separator, so the executable has to lie inside the
            // package folder, not just beside it.
            System.Text.RegularExpressions.Regex regex1 = new System.Text.RegularExpressions.Regex(
                "^" + System.Text.RegularExpressions.Regex.Escape(programFilesPath) +
                @"\\WindowsApps\\9426TELLAREL.PELRAVELCenterS_[0-9\.]+_[a-zA-Z0-9]+__kzh8wxbdkxb8p\\",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase
            );
            if (regex1.IsMatch(clientExePath))
            {
                return true;
            }

            System.Text.RegularExpressions.Regex regex2 = new System.Text.RegularExpressions.Regex(
                "^" + System.Text.RegularExpressions.Regex.Escape(programFilesPath) +
                @"\\WindowsApps\\9426TELLAREL.64797CC12EF8E_[0-9\.]+_[a-zA-Z0-9]+__kzh8wxbdkxb8p\\",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase
            );
            if (regex2.IsMatch(clientExePath))
            {
                return true;
            }

            // 不满足，返回 false
            return false;
        }

        /// <summary>
        /// Completes the wait, then either rejects the client and re-arms this same instance, or
        /// registers the connection and starts its read loop.
        /// </summary>
        private void OnClientConnected(IAsyncResult result)
        {
            NamedPipeServerStream pipeServer = (NamedPipeServerStream)result.AsyncState;
            try
            {
                pipeServer.EndWaitForConnection(result);

                string exePath = GetClientExecutablePath(pipeServer);
                // Without a path the client cannot be checked, so it is disconnected. Re-arming
                // the same instance keeps the number of listeners unchanged.
                if (string.IsNullOrEmpty(exePath))
                {
                    if (pipeServer.IsConnected)
                    {
                        pipeServer.Disconnect();
                    }
                    System.Diagnostics.EventLog.WriteEntry("RPC_Server", "The path of client's exe is not exist.", System.Diagnostics.EventLogEntryType.Warning);
                    pipeServer.BeginWaitForConnection(OnClientConnected, pipeServer);
                    return;
                }
                if (!IsPathValid(exePath))
                {
                    // 不符合预期的路径，主动断开
                    if (pipeServer.IsConnected)
                    {
                        pipeServer.Disconnect();
                    }
                    System.Diagnostics.EventLog.WriteEntry("RPC_Server", "The path \"" + exePath + "\" is invalid.", System.Diagnostics.EventLogEntryType.Warning);
                    pipeServer.BeginWaitForConnection(OnClientConnected, pipeServer);
                    return;
                }

                PipeData pd = new PipeData();
                pd.pipe = pipeServer;
                pd.state = null;
                // Each connection gets its own buffer, so reads on different pipes never share
                // memory.
                pd.data = new byte[RpcServer.SERVER_IN_BUFFER_SIZE];

                bool created;
                // Registration and the m_running check happen under one lock. Once Stop has
                // cleared the flag, a late connection is closed instead of being added to a set
                // that Stop is already draining.
                lock (m_pipes)
                {
                    created = m_running;
                    if (m_running)
                    {
                        // The struct is copied into the dictionary before OnAsyncConnect fills
                        // pd.state. The read loop runs on the local pd, which carries the state.
                        m_pipes.Add(pd.pipe, pd);
                    }
                }

                if (created)
                {
                    // The replacement listener is created before the callback runs, so a slow
                    // OnAsyncConnect does not leave the pipe name without a waiting instance.
                    Create();
                    m_callback.OnAsyncConnect(pipeServer, out pd.state);

                    BeginRead(pd);
                }
                else
                {
                    pipeServer.Close();
                }
            }
            catch (Exception ex)
            {
                // If the pipe is still unregistered and the server is running, it is closed and
                // replaced with a fresh listener, so the count of waiting instances holds.
                System.Diagnostics.EventLog.WriteEntry("RPC_Server", "OnClientConnected : " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
                bool rearm;
                lock (m_pipes)
                {
                    rearm = m_running && !m_pipes.ContainsKey(pipeServer);
                }
                if (rearm)
                {
                    pipeServer.Close();
                    Create();
                }
            }
        }

        /// <summary>
        /// Starts one read on the connection. A pipe that is already disconnected, or a BeginRead
        /// that throws, ends the connection: the pipe is closed, the callback is told, and the
        /// entry is removed so Stop's wait can finish.
        /// </summary>
        private void BeginRead(PipeData pd)
        {
            bool ok = pd.pipe.IsConnected;
            if (ok)
            {
                try
                {
                    pd.pipe.BeginRead(pd.data, 0, pd.data.Length, OnAsyncMessage, pd);
                }
                catch (Exception)
                {
                    ok = false;
                }
            }

            if (!ok)
            {
                pd.pipe.Close();
                m_callback.OnAsyncDisconnect(pd.pipe, pd.state);
                lock (m_pipes)
                {
                    m_pipes.Remove(pd.pipe);
                }
            }
        }

        /// <summary>
        /// Zero bytes and an exception from EndRead both mean the client is gone. Otherwise the
        /// callback handles the message before the next read starts. Messages on one pipe are thus
        /// handled one at a time and in order, and the buffer is not overwritten while the callback
        /// uses it.
        /// </summary>
        private void OnAsyncMessage(IAsyncResult result)
        {
            PipeData pd = (PipeData)result.AsyncState;
            int bytes = 0;

            try
            {
                bytes = pd.pipe.EndRead(result);
            }
            catch
            {
                bytes = 0;
            }

            if (bytes == 0)
            {
                pd.pipe.Close();
                m_callback.OnAsyncDisconnect(pd.pipe, pd.state);
                lock (m_pipes)
                {
                    m_pipes.Remove(pd.pipe);
                }
                return;
            }

            m_callback.OnAsyncMessage(pd.pipe, pd.data, bytes, pd.state);

            BeginRead(pd);
        }
    }
}
