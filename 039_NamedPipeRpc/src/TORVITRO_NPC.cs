/*
 * Sends byte requests over a named pipe, with each request and reply protected by machine-scope
 * DPAPI using entropy shared with the server side. The entropy is the UTF-8 pipe name, or the
 * SHA-256 of a secret key when one is given; Connect(string) keeps a key-derived value when it
 * switches pipes. Send encrypts the request, connects if needed, sends it through RpcClient and
 * decrypts the reply. On any failure it drops the connection, reconnects once and resends the same
 * ciphertext. Errors reach the caller as UTF-8 text rather than as exceptions.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Concurrent;

namespace NamedPipeRpc
{
    public class TORVITRO_NPC
    {
        RpcClient client = null;
        private string m_pipename;
        private byte[] m_entropy;
        private bool m_keyedEntropy;
        /// <summary>
        /// Static, so Send calls from every instance in the process run one at a time, not only
        /// calls that share a pipe.
        /// </summary>
        private static readonly object syncLockObj = new object();


        /// <summary>
        /// 将所有 Console.WriteLine 的输出重定向到指定的 TextWriter。
        /// </summary>
        /// <param name="textWriter">自定义的文本输出流。</param>
        public void RedirectLogTo(TextWriter textWriter)
        {
            if (textWriter != null)
            {
                // Console.SetOut is process-wide, so this also redirects output from RpcClient,
                // Protect and any other code in the process.
                Console.SetOut(textWriter);
            }
        }

        public TORVITRO_NPC()
        {
            m_pipename = "TORVITRO";
            m_entropy = Encoding.UTF8.GetBytes(m_pipename);
        }

        public TORVITRO_NPC(string pipeName)
        {
            m_pipename = pipeName;
            m_entropy = Encoding.UTF8.GetBytes(pipeName);
        }

        public TORVITRO_NPC(string pipeName, string secretKey)
        {
            m_pipename = pipeName;
            if (string.IsNullOrEmpty(secretKey))
            {
                m_entropy = Encoding.UTF8.GetBytes(pipeName);
                return;
            }
            // The hash always gives 32 bytes of entropy, whatever the key length. The flag stops
            // Connect(string) from replacing it with the pipe name.
            using (var sha256 = new SHA256Managed())
            {
                this.m_entropy = sha256.ComputeHash(Encoding.UTF8.GetBytes(secretKey));
                this.m_keyedEntropy = true;
            }
        }


        /// <summary>
        /// 仅检查命名管道是否存在。
        /// </summary>
        public bool IsServerAvailable(string pipeName)
        {
            return RpcClient.Exists(pipeName);
        }
        public void Connect(string pipeName)
        {
            if (!IsServerAvailable(pipeName))
            {
                // A missing pipe returns silently, leaving the client and the pipe name unchanged.
                return;
            }
            // When a client is already connected, the new pipe name is ignored and the existing
            // connection is kept.
            if (client?.IsConnected() != true)
            {
                this.m_pipename = pipeName;
                // This resets the entropy to the pipe name unless it was derived from a secret key.
                if (!this.m_keyedEntropy)
                {
                    this.m_entropy = Encoding.UTF8.GetBytes(pipeName);
                }
                client = new RpcClient(this.m_pipename);
                // The result is discarded; a failed connect leaves a disconnected client, which
                // Send later replaces through Connect().
                client.Connect();
            }
        }
        /// <summary>
        /// 确保客户端已连接到服务器。
        /// </summary>
        /// <returns>true 如果连接成功或已处于连接状态，否则为 false。</returns>
        public bool Connect()
        {
            // 如果已经连接，则直接返回 true
            if (client != null && client.IsConnected())
            {
                return true;
            }
            // 关闭旧的连接（如果存在）
            client?.Close();

            // 创建一个新的客户端实例并尝试连接
            client = new RpcClient(m_pipename);
            bool connected = client.Connect(); // 这会尝试连接到管道

            return connected;
        }
        public bool IsConnected()
        {
            return client != null && client.IsConnected();
        }
        public void Close()
        {
            if (client != null)
            {
                client.Close();
                client = null; // 让垃圾回收器清理对象
            }
        }
        public byte[] Send(byte[] messageByte)
        {
            lock (syncLockObj)
            {
                var encrypted_data = Protect.Encrypt(messageByte, m_entropy);
                if (encrypted_data == null)
                { // 如果加密失败，直接返回错误，不尝试网络通信
                    return Encoding.UTF8.GetBytes("Error: Client-side encryption failed.");
                }
                try
                {
                    if (!IsConnected() && !Connect())
                    { // 如果未连接且连接失败，抛出异常
                        throw new IOException("Failed to connect to pipe.");
                    }

                    // Example: if the server replies with plain text, Decrypt returns null and
                    // TrySendAndDecrypt throws. The catch below then closes, reconnects and sends
                    // once more.
                    return TrySendAndDecrypt(encrypted_data);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"First send attempt failed: {ex.Message}. Retrying...");

                    // 如果第一次尝试失败，关闭当前连接并尝试重新连接后再次发送
                    Close();
                    if (!Connect())
                    {
                        return Encoding.UTF8.GetBytes("Error: Failed to reconnect to pipe.");
                    }

                    try
                    {
                        // 重试发送和解密
                        return TrySendAndDecrypt(encrypted_data);
                    }
                    catch (Exception retryEx)
                    {
                        // A second failure is not retried; its message is returned as error bytes.
                        return Encoding.UTF8.GetBytes($"Error: Retry attempt failed: {retryEx.Message}");
                    }
                }
            }
        }

        private byte[] TrySendAndDecrypt(byte[] dataToSend)
        {
            if (!IsConnected())
            {
                throw new IOException("Client is not connected.");
            }

            // RpcClient.Send 发送加密数据并接收响应
            byte[] encrypted_response = client.Send(dataToSend);

            // 使用DPAPI解密从服务器接收到的数据
            var decrypted_response = Protect.Decrypt(encrypted_response, m_entropy);
            // RpcClient.Send's own "Exception:" text also ends up here, because it is not DPAPI
            // output.
            if (decrypted_response == null)
            {
                // 解密失败，可能数据损坏或密钥错误，或者服务器返回了错误信息（非加密格式）
                throw new CryptographicException("Failed to decrypt server response. Response may be corrupt or key is mismatched.");
            }
            return decrypted_response;
        }
    }
}
