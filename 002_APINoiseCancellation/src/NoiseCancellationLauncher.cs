/*
 * Holds static state shared across the component: DataCenter.launcher is set by
 * ComponentLoader.MainEntry and checked by DataReceived before any command is handled.
 * NoiseCancellationLauncher starts the external program through the shell and can echo text back
 * with a prefix.
 */
using System.Diagnostics;
using System.Text;

namespace API_NoiseCancellation
{
    public static class DataCenter
    {
        public static ComponentLoader componentLoader = null;
        public static NoiseCancellationLauncher launcher = null;
        public static string ComponentName = "NoiseCancellation";
    }
    public class NoiseCancellationLauncher
    {
        public byte[] ProcessCommand(byte[] data)
        {
            // For example, the bytes of "abc" come back as the UTF-8 bytes of "After Process in
            // API_NoiseCancellation:abc".
            string s = "After Process in API_" + DataCenter.ComponentName + ":" + Encoding.UTF8.GetString(data, 0, data.Length);
            return UTF8Encoding.UTF8.GetBytes(s.ToCharArray());
        }
        public void ExcuteNoiseCancellationMExe(string str_Path)
        {
            try
            {
                // 실행할 .exe 파일 지정
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = str_Path,
                    UseShellExecute = true,
                    // CreateNoWindow : true이면 콘솔 창을 표시하지 않음.
                    CreateNoWindow = true
                };

                // 프로세스 시작
                using (Process process = new Process())
                {
                    process.StartInfo = startInfo;
                    // Disposing the Process object afterwards releases only the handle and leaves
                    // the started program running; the empty catch swallows any start failure.
                    process.Start();
                }
            }
            catch
            {
            }
        }
    }
}
