/*
 * Wraps Windows DPAPI with machine scope, so any process on the same machine that uses the same
 * entropy bytes can reverse the protection. Failures are written to the console and returned as
 * null instead of being thrown.
 */
using System;
using System.Security.Cryptography;

namespace NamedPipeRpc
{
    public static class Protect
    {
        // 加密数据
        public static byte[] Encrypt(byte[] data, byte[] optionalEntropy = null)
        {
            try
            {
                return ProtectedData.Protect(data, optionalEntropy, DataProtectionScope.LocalMachine);
            }
            catch (Exception ex)
            {
                // 日志记录或错误处理
                Console.WriteLine($"Encryption Error: {ex.Message}");
                // Callers treat null as failure and close the connection instead of handling the
                // message.
                return null;
            }
        }

        // 解密数据
        public static byte[] Decrypt(byte[] data, byte[] optionalEntropy = null)
        {
            try
            {
                return ProtectedData.Unprotect(data, optionalEntropy, DataProtectionScope.LocalMachine);
            }
            catch (Exception ex)
            {
                // 日志记录或错误处理
                Console.WriteLine($"Decryption Error: {ex.Message}");
                return null;
            }
        }
    }
}
