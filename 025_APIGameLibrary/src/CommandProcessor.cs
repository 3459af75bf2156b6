using Newtonsoft.Json;
using System.Net.Http;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using Windows.Storage;
using System.Security.Cryptography;
using Windows.System;
using System.Management;
using SharedData;

namespace API_GameLibrary
{
    public class CommandProcessor
    {
        public CommandProcessor()
        {
        }
        public byte[] ProcessCommand(byte[] data)
        {
            // Invalid UTF-8 bytes decode to U+FFFD, so the echoed command may not match the input
            // byte for byte. A null array throws.
            return Encoding.UTF8.GetBytes(("After Process in API_" + DataCenter.ComponentName + ":" + Encoding.UTF8.GetString(data, 0, data.Length)).ToCharArray());
        }
    }
}
