/*
 * Wraps Windows DPAPI with machine scope, so data protected by one process can be unprotected by
 * another on the same computer that passes the same entropy. Errors are logged to the console and
 * returned as null.
 */
using System;
using System.Security.Cryptography;

namespace NamedPipeRpc
{
    public static class Protect
    {
        public static byte[] Encrypt(byte[] data, byte[] optionalEntropy = null)
        {
            try
            {
                return ProtectedData.Protect(data, optionalEntropy, DataProtectionScope.LocalMachine);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Encryption Error: " + ex.Message);
                // Callers must test for null rather than catch, as TORVITRO_NPC does.
                return null;
            }
        }

        public static byte[] Decrypt(byte[] data, byte[] optionalEntropy = null)
        {
            try
            {
                return ProtectedData.Unprotect(data, optionalEntropy, DataProtectionScope.LocalMachine);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Decryption Error: " + ex.Message);
                return null;
            }
        }
    }
}
