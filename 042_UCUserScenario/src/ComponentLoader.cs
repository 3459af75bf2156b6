using System;
using System.Text;
using System.Windows.Controls;
using SharedData;

namespace UC_UserScenario
{
    /// <summary>
    /// Entry object the main window creates for the User Scenario screen. The screen is chosen by
    /// the model name, in the order the service's UserScenarioX matches models.
    /// </summary>
    public class ComponentLoader : IComponentLoader
    {
        public ComponentLoader()
        {
            DataCenter.componentLoader = this;
        }

        public event SendDataEventHandler SendDataEvent;

        public string ComponentName()
        {
            return DataCenter.ComponentName;
        }

        public string[] DisplayName()
        {
            return new string[1] { "User Scenario" };
        }

        public int MainEntry()
        {
            return 1;
        }

        /// <summary>
        /// The screens take their state from the registry and the service; no host command
        /// changes them.
        /// </summary>
        public byte[] DataReceived(byte[] data)
        {
            return new byte[1];
        }

        UserControl screen;

        /// <summary>
        /// The screen is built once (its constructor starts the registry watchers that keep it
        /// current) and shown again on later visits. 1T41 shows UC_UserScenario, 1T42 and 1T52
        /// share one screen, 1T8K and 1T91 have their own, and any other model gets
        /// UC_UserScenario_202408.
        /// </summary>
        public void MapToContent(string DisplayName, Grid Grid_Content)
        {
            if (screen == null)
            {
                string modelName = API.GetModelName() ?? "";
                if (modelName.IgnoreCaseContains(Data.PELRAVEL_DEVICE_MODEL_A_1T41))
                {
                    screen = new UC_UserScenario();
                }
                else if (modelName.IgnoreCaseContains(Data.PELRAVEL_DEVICE_MODEL_A_1T42) || modelName.IgnoreCaseContains(Data.PELRAVEL_DEVICE_MODEL_A_1T52))
                {
                    screen = new UC_UserScenario_1T421T52();
                }
                else if (modelName.IgnoreCaseContains(Data.PELRAVEL_DEVICE_MODEL_A_1T8K))
                {
                    screen = new UC_UserScenario_1T8K();
                }
                else if (modelName.IgnoreCaseContains(Data.PELRAVEL_DEVICE_MODEL_A_1T91))
                {
                    screen = new UC_UserScenario_1T91();
                }
                else
                {
                    screen = new UC_UserScenario_202408();
                }
            }
            if (screen.Parent is Panel oldParent)
            {
                oldParent.Children.Remove(screen);
            }
            Grid_Content.Children.Add(screen);
        }

        public void Release()
        {
        }

        public byte[] SendData(byte[] data)
        {
            if (this.SendDataEvent == null)
            {
                return new byte[1];
            }
            return this.SendDataEvent.Invoke(data);
        }
    }
}
