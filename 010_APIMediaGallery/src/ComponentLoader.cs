/*
 * Implements the host's IComponentLoader for the media gallery. MainEntry puts a CommandProcessor
 * into DataCenter and sets up the log file on a background thread. DataReceived decodes incoming
 * bytes as UTF-8: a GetTime prefix returns the local time, an MGDeleteFiles prefix deletes listed
 * files, and anything else goes to the CommandProcessor. SendData passes bytes out through
 * SendDataEvent.
 */
using SharedData;
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Controls;

namespace API_MediaGallery
{
    public class ComponentLoader : IComponentLoader
    {
        public event SendDataEventHandler SendDataEvent;
        readonly LogWriter logtofile = LogWriter.GlobalInstance;

        public string ComponentName()
        {
            return DataCenter.ComponentName;
        }

        public byte[] DataReceived(byte[] data)
        {
            // Before MainEntry has run there is no processor, so every message, even GetTime or a
            // delete request, is returned unchanged.
            if (DataCenter.CommandProcessor == null)
            {
                return data;
            }
            string str = System.Text.Encoding.UTF8.GetString(data);
            if (str.StartsWith("GetTime", StringComparison.InvariantCultureIgnoreCase))
            {
                return System.Text.Encoding.UTF8.GetBytes("Return Current DateTime from " + DataCenter.ComponentName + " : " + DateTime.Now.ToString());
            }
            // For example, "MGDeleteFiles: a.jpg,b.jpg" loses its 15-character prefix, and then
            // a.jpg and b.jpg are deleted; entries are not trimmed, so "a.jpg, b.jpg" looks for "
            // b.jpg".
            if (str.StartsWith("MGDeleteFiles: ", StringComparison.InvariantCultureIgnoreCase))
            {
                str = str.Remove(0, 15);
                DeleteMediaFiles(str);
                // Reports True even if some files were missing or could not be deleted; failures
                // show only in the log.
                return Encoding.UTF8.GetBytes(bool.TrueString);
            }
            return  DataCenter.CommandProcessor?.ProcessCommand(data);
        }

        private void DeleteMediaFiles(string dataStr)
        {
            logtofile.WriteLine("Receive delete files list: " + dataStr);
            string[] filelist = dataStr.Split(',');
            foreach (var filepath in filelist)
            {
                // Each path is tried on its own, so one failure does not stop the rest of the
                // list.
                try
                {
                    if (File.Exists(filepath))
                    {
                        File.Delete(filepath);
                    }
                }
                catch (Exception e)
                {
                    logtofile.WriteLine("DeleteMediaFiles exception: " + e.Message);
                }
            }
        }

        public string[] DisplayName()
        {
            return new[] { "Media Gallery" };
        }

        public int MainEntry()
        {
            DataCenter.CommandProcessor = new CommandProcessor();
            // MainEntry returns 1 without waiting for this thread to set the log path and
            // filename.
            Thread thread = new Thread(Process_MGInitial);
            thread.Start();
            return 1;
        }

        private void Process_MGInitial()
        {
            logtofile.SetPath(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\MSI\NormeLor\Media Gallery\");
            logtofile.SetFilename("PELRAVEL_MediaGallery.log");
        }

        public void MapToContent(string DisplayName, Grid Grid_Content)
        {
        }

        public void Release()
        {
        }

        public byte[] SendData(byte[] data)
        {
            // With no subscriber, returns a one-byte array holding zero rather than null.
            if (SendDataEvent == null)
            {
                return new byte[1];
            }
            else
            {
                return SendDataEvent(data);
            }
        }
    }
}
