/*
 * Echoes the incoming UTF-8 text back as UTF-8, prefixed with "After Process in API_" and the
 * component name.
 */
using System.Text;

namespace API_Service
{
    public class CommandProcessor
    {
        public byte[] ProcessCommand(byte[] data)
        {
            return Encoding.UTF8.GetBytes("After Process in API_" + DataCenter.ComponentName + ":" + Encoding.UTF8.GetString(data, 0, data.Length));
        }
    }
}
