/*
 * Echoes any UTF-8 command back, prefixed with "After Process in API_", the component name and a
 * colon.
 */
namespace API_MediaGallery
{
    public class CommandProcessor
    {
        public byte[] ProcessCommand(byte[] data)
        {
            return System.Text.Encoding.UTF8.GetBytes(("After Process in API_" + DataCenter.ComponentName + ":" + System.Text.Encoding.UTF8.GetString(data, 0, data.Length)).ToCharArray());
        }
    }
}
