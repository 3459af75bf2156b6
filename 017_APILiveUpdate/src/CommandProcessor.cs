namespace API_LiveUpdate
{
    public class CommandProcessor
    {
        public byte[] ProcessCommand(byte[] data)
        {
            // Echoes the whole input decoded as UTF-8, prefixed with this component's name, so the
            // host can see who handled it.
            return System.Text.Encoding.UTF8.GetBytes(("After Process in API_" + DataCenter.ComponentName + ":" + System.Text.Encoding.UTF8.GetString(data, 0, data.Length)).ToCharArray());
        }
    }
}
