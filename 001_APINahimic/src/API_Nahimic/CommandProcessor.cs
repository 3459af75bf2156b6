/*
 * Echoes a received payload back as UTF-8 text, prefixed with a note that names this component.
 */
using System.Text;

namespace API_Nahimic
{
    public class CommandProcessor
    {
        public byte[] ProcessCommand(byte[] data) {
            
            return Encoding.UTF8.GetBytes(("After Process in API_" + DataCenter.ComponentName + ":" + Encoding.UTF8.GetString(data, 0, data.Length)).ToCharArray());
        }
    }
}
