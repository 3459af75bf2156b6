using System.Windows.Controls;

namespace SharedData
{
    // What a component sends out on its own (the host attaches its pipe client's Send); returns the reply.
    public delegate byte[] SendDataEventHandler(byte[] data);

    // Every screen (UC_*) and service (API_*) component; the main window and the service create
    // them, run MainEntry, and route pipe traffic through DataReceived / SendData.
    public interface IComponentLoader
    {
        event SendDataEventHandler SendDataEvent;

        string ComponentName();

        string[] DisplayName();

        int MainEntry();

        void MapToContent(string DisplayName, Grid Grid_Content);

        byte[] DataReceived(byte[] data);

        byte[] SendData(byte[] data);

        void Release();
    }
}
