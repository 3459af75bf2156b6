/*
 * Echoes the received UTF-8 text back, prefixed with the component name, as the reply to
 * unrecognized commands.
 */
using System.Text;

namespace API_Battery
{
    public class CommandProcessor
    {
        public byte[] ProcessCommand(byte[] data)
        {
            return Encoding.UTF8.GetBytes(("After Process in API_" + DataCenter.ComponentName + ":" +
                Encoding.UTF8.GetString(data, 0, data.Length)).ToCharArray());
        }
    }
}
