/*
 * Sets or reads the state of every radio instance that an IMediaRadioManager exposes. Both methods
 * follow the same steps: get the instance collection, get its count, then visit each instance by
 * index. They stop at the first nonzero status and return it; zero means success, and an exception
 * becomes -1.
 */
using System;

namespace MibeTo
{
    public class RadioManager
    {
        /// <summary>
        /// Sets every radio to RadioState. A failure partway leaves the earlier radios already
        /// changed; with no radios the loop is skipped and 0 is returned.
        /// </summary>
        public static int SetRadioStatus(IMediaRadioManager _IMediaRadioManager, DEVICE_RADIO_STATE RadioState)
        {
            int Status = 0;
            try
            {
                UInt32 Count = 0;
                UInt32 I = 0;
                IRadioInstanceCollection pRadioInstanceCollection;
                Status = _IMediaRadioManager.GetRadioInstances(out pRadioInstanceCollection);
                if (Status != 0)
                {
                    return Status;
                }

                Status = pRadioInstanceCollection.GetCount(out Count);
                if (Status != 0)
                {
                    return Status;
                }

                for (I = 0; I < Count; I++)
                {
                    IRadioInstance pIRadioInstance;
                    Status = pRadioInstanceCollection.GetAt(I, out pIRadioInstance);
                    if (Status != 0)
                    {
                        return Status;
                    }

                    Status = pIRadioInstance.SetRadioState(RadioState, 5);
                    if (Status != 0)
                    {
                        return Status;
                    }
                }
            }
            catch (Exception)
            {
                Status = -1;
            }
            return Status;
        }

        /// <summary>
        /// RadioState starts as software-off, so a caller sees off when there are no radios or when
        /// a step fails before any read. With several radios the last read wins: on then off
        /// reports off. Exceptions are logged before -1 is returned.
        /// </summary>
        public static int GetRadioStatus(IMediaRadioManager _IMediaRadioManager, out DEVICE_RADIO_STATE RadioState)
        {
            int Status = 0;
            UInt32 Count = 0;
            UInt32 I = 0;

            RadioState = DEVICE_RADIO_STATE.DRS_SW_RADIO_OFF;
            try
            {
                IRadioInstanceCollection pRadioInstanceCollection;
                Status = _IMediaRadioManager.GetRadioInstances(out pRadioInstanceCollection);
                if (Status != 0)
                {
                    return Status;
                }

                Status = pRadioInstanceCollection.GetCount(out Count);
                if (Status != 0)
                {
                    return Status;
                }

                for (I = 0; I < Count; I++)
                {
                    IRadioInstance pIRadioInstance;
                    Status = pRadioInstanceCollection.GetAt(I, out pIRadioInstance);
                    if (Status != 0)
                    {
                        return Status;
                    }

                    Status = pIRadioInstance.GetRadioState(out RadioState);
                    if (Status != 0)
                    {
                        return Status;
                    }
                }
            }
            catch(Exception ex)
            { MibeTo.WriteLog("GetRadioStatus Exception : " + ex.ToString());
                Status = -1;
            }
            return Status;
        }
    }
}
