using Ionic.Zip;
using KnownFolderPaths;
using Microsoft.Win32;
using Newtonsoft.Json;
using SharedData;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Reflection;
using System.Management;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Globalization;
using NamedPipeClientLib;

namespace API_LiveUpdate
{
    public class C_Update
    {
		#region Members of Object

		private WebClient m_webClient;
		
		internal WebClientWithTimeout m_downloadWebClient;

		private long _singleItemDownloadBytes;
		private long _singleItemTotalBytes;
		private int _singleItemProgressPercentage;

		DataSet m_dataset;
		int m_iProcessingItemIndex;

		List<Driver> m_DrvLst_Updating;
		List<Driver> m_DrvLst_FwUpdating; 

		int m_iInstallCompleteCounter;
        private int m_iTotalSize;
        private int m_iDownloadCompleteCounter;
        Process m_InstallProcess;
		public List<Process> m_ChildProcList;

        private bool _isQueryingBIOS;
		private bool _isQueryingFW;
		private bool _isQueryingUtility;

		const string __Inf_Install_Bat__ = "InfInstall.bat";
		
		Driver m_drvSelectedItem;
		bool m_bIsInfDriver;

		internal Thread Thread_Init;
		internal Thread Thread_CheckUpdate;
		internal Thread Thread_Install;
		static ManagementEventWatcher REG_LiveUpdate_QueryLink_Value_Watcher;
		string[] SizeSuffixes = { "B", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };
		string m_sFullPathOfTempFolder_Root = "";

        internal String OS = "win11";

        private StringBuilder ProcOutputStringBuilder = new StringBuilder();
        private StringBuilder ProcErrorStringBuilder = new StringBuilder();

        private const double Portion_download = 0.6;
        private const double Portion_unzip = 0.2;
        private const double Portion_install = 0.2;
        private const int WS_SHOWNORMAL = 1;
        private const int Interval_For_Installing_Progress = 300;
        private const int Timeout_For_Installing_Progress = 360000;
        private const int UpperBound_For_Installing_Progress = 95;

        [DllImport("User32.dll", EntryPoint = "ShowWindowAsync")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);

        [DllImport("USER32.DLL", EntryPoint = "SetForegroundWindow")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
        #endregion

        #region Process Variable

        private static object syncObject = new object();

        private static readonly string REG_LiveUpdate_Root_Key = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\MSI\NB\Live Update";
		private static readonly string REG_LiveUpdate_QueryLink_Value = @"QueryLink";
		private static readonly string REG_LiveUpdate_Status_Value = @"Status";
		private static readonly string LiveUpdateTestTool_ProcessesName = @"LiveUpdateTestTool";
		private static readonly string Status_ScanFinished = @"Scan Finished";
		
		public static object SyncObject
		{
			get
			{
				return syncObject;
			}
			set
			{
				syncObject = value;
			}
		}

        private bool IsInTestMode = false;
        string QueryLink;

        private enum ProgressStatusEnum
        {
            Downloading,
            Unzipping,
            Installing
        }

        public long SingleItemDownloadBytes
        {
            get
            {
                return _singleItemDownloadBytes;
            }
            set
            {
                _singleItemDownloadBytes = value;
            }
        }

        public long SingleItemTotalBytes
        {
            get
            {
                return _singleItemTotalBytes;
            }
            set
            {
                _singleItemTotalBytes = value;
            }
        }
        public int SingleItemProgressPercentage
        {
            get
            {
                return _singleItemProgressPercentage;
            }
            set
            {
                _singleItemProgressPercentage = value;
            }
        }
        public DataSet MyDataSet
        {
            get
            {
                return m_dataset;
            }
            set
            {
                m_dataset = value;
            }
        }

        public Driver SelectedDrv
        {
            get
            {
                return m_drvSelectedItem;
            }
        }

		int _buildNumber;
        
        #endregion

        #region Methods of link detection and query

        void CheckTestMode()
        {
            Process[] procs = Process.GetProcessesByName(LiveUpdateTestTool_ProcessesName);
            if ((procs != null && procs.Length > 0) && !String.IsNullOrEmpty(GetQueryLink()))
            {
                IsInTestMode = true;
            }
            else
            {
                IsInTestMode = false;
            }
        }

        String GetQueryLink()
        {
            QueryLink = null;
            try
            {
                QueryLink = (String)Registry.GetValue(REG_LiveUpdate_Root_Key, REG_LiveUpdate_QueryLink_Value, "");
                try
                {
                    REG_LiveUpdate_QueryLink_Value_Watcher = new ManagementEventWatcher(new WqlEventQuery(
                        "SELECT * FROM RegistryValueChangeEvent" +
                        " WHERE Hive = 'HKEY_LOCAL_MACHINE'" +
                        @"AND KeyPath = 'SOFTWARE\\Wow6432Node\\MSI\\NB\\Live Update' AND ValueName='" +
                        REG_LiveUpdate_QueryLink_Value + @"'"));
                    REG_LiveUpdate_QueryLink_Value_Watcher.EventArrived += new EventArrivedEventHandler(REG_LiveUpdate_QueryLink_Value_Watcher_EventArrived);
                    REG_LiveUpdate_QueryLink_Value_Watcher.Start();
                }
                catch (Exception e)
                {
                    Helpers.Log("Exception when set watcher of QueryLink:" + e.Message);
                }
            }
            catch (Exception e)
            {
                Helpers.Log("[ERROR]: Failed to query registry. " + e.Message);
            }
            return QueryLink;
        }
         
        void REG_LiveUpdate_QueryLink_Value_Watcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            if (String.IsNullOrEmpty((String)Registry.GetValue(REG_LiveUpdate_Root_Key, REG_LiveUpdate_QueryLink_Value, "")))
            {
                ReleaseRegWatcher();
            }
            return;
        }

        internal void ReleaseRegWatcher()
        {
            IsInTestMode = false;

            if (REG_LiveUpdate_QueryLink_Value_Watcher != null)
            {
                try
                {
                    REG_LiveUpdate_QueryLink_Value_Watcher.Stop();
                    REG_LiveUpdate_QueryLink_Value_Watcher.Dispose();
                    REG_LiveUpdate_QueryLink_Value_Watcher = null;
                }
                catch
                {

                }
            }
        }

        internal void Process_Main()
        {
            if (Thread_Init != null)
            {
                Helpers.Log(string.Format("Process_Main is already running Thread_Init, ThreadState={0}. Stop this calling.",Thread_Init.ThreadState));
                return;
            }
			#region Intel iGPU Device ID to GEN value
			SysInfo.GetIntelGenByMarketingName("");
			#endregion
			Thread_Init = new Thread(Init);
            Thread_Init.Start();
        }
        
        public void Init()
        {
            m_dataset = new DataSet();
            Version v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            String ver = $"{v.Major}.{v.Minor}.{v.Build}.{v.Revision.ToString("d4")}";
#if DEBUG
            ver += " DEBUG build";
#else
            ver += " RELEASE build";
#endif
            Helpers.Log("======== LiveUpdate, version:" + ver + " Launched ===================================================================");
            if (!System.Net.ServicePointManager.SecurityProtocol.HasFlag(SecurityProtocolType.Tls12))
            {
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                Helpers.Log("Add support to TLS 1.2.");
            }
            else Helpers.Log("Supports TLS 1.2.");
			_buildNumber = -1;
			try
			{
				int bn;
				if (int.TryParse((string)API.GetRegValue($"HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", $"CurrentBuildNumber", ""), out bn) && bn > 10000 )
				{
					_buildNumber = bn;
				}
			}
			catch (System.Exception e)
			{
				Helpers.Log("Exception on getting OS build number : " + e.Message);
			}
            if (_buildNumber >= 22000)
            {
                OS = "win11";
			}
			else if (_buildNumber > 0 && _buildNumber < 22000)
			{
				OS = "win10";
			}
        }

        private bool CultureExists(string cultureName)
        {
            try
            {
                return CultureInfo.GetCultures(CultureTypes.AllCultures)
                                  .Any(culture => string.Equals(culture.Name, cultureName, StringComparison.CurrentCultureIgnoreCase));
            }
            catch (Exception)
            {
                return false;
            }
        }

        bool TryGetCultureInfo(string cultureCode, string DefaultCultureCode /* or null .. */, out CultureInfo culture)
        {
            bool retVal;

            Debug.Assert(cultureCode != null);

            try
            {
                culture = CultureInfo.GetCultureInfo(cultureCode);
                retVal = true;
            }
            catch (CultureNotFoundException)
            {
                if (DefaultCultureCode == null)
                    culture = CultureInfo.CurrentCulture;
                else
                {
                    try
                    {
                        culture = CultureInfo.GetCultureInfo(DefaultCultureCode);
                    }
                    catch (CultureNotFoundException)
                    {
                        culture = CultureInfo.CurrentCulture;
                    }
                }

                retVal = false;
            }

            return retVal;
        }

        internal void Process_Scan(String currentCulture_UWP = null)
        {
            #region Look for culture of OS UI-Language
            if (!String.IsNullOrEmpty(currentCulture_UWP) && !String.IsNullOrEmpty(m_dataset.UiLanguage))
            {
                if (CultureExists(currentCulture_UWP))
                {
                    String[] names = currentCulture_UWP.Split('-');
                    if (names.Length > 1)
                    {
                        if ("zh" != names[0])
                        {
                            currentCulture_UWP = names[1].ToLower();
                        }
                        else if (names[1] == "TW" || names[1] == "Hant" || names[1] == "HK" || names[1] == "MO" || names[1] == "CHT")
                        {
                            currentCulture_UWP = "tw";
                        }
                        else
                        {
                            currentCulture_UWP = "cn";
                        }
                    }
                    else if (names.Length > 0)
                    {
                        currentCulture_UWP = names[0].ToLower();
                    }
                    else
                    {
                        currentCulture_UWP = "global";
                    }
                }
                if (!currentCulture_UWP.IgnoreCaseEquals(m_dataset.UiLanguage))
                {
                    lock (SyncObject)
                    {
                        m_dataset.UiLanguage = currentCulture_UWP;
                    }
                }
            }
            #endregion

            Thread_CheckUpdate = new Thread(CheckUpdate);
            lock (SyncObject)
            {
                DataCenter.IsScanThreadBusy = true;
                DataCenter.Timeout_Start = new TimeSpan(DateTime.Now.Ticks);
                DataCenter.Timeout_End = DataCenter.Timeout_Start.Add(new TimeSpan(0, 0, 100));
                Thread_CheckUpdate.Start();
            }
            
        }

        private void CheckUpdate()
        {
            if (DataCenter.IsCheckingUpdate) return;

            const int MAX = 30;
            int counter = 0;
			int interval = 500;
            while (((DataCenter.IsPreInstallThreadBusy || DataCenter.IsInstallThreadBusy) && counter< MAX))
            {
                Helpers.Log("wait for "+interval+"ms since "+ (DataCenter.IsPreInstallThreadBusy ? "PreInstallThread is Busy" : "") + " " + (DataCenter.IsInstallThreadBusy ? "InstallThread is Busy" : ""));
                SpinWait.SpinUntil(() => { return false; }, interval);
                counter++;
            }
            Helpers.Log("Checking updates, Thread ID = " + Thread.CurrentThread.ManagedThreadId);

            if (m_dataset == null)
                m_dataset = new DataSet();

            m_dataset.RefreshApAndDrvList("CheckUpdate");

            string fn = Path.Combine(Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__, "product_name_for_debug.txt");
            if (File.Exists(fn))
            {
                try
                {
                    string[] mktnames = File.ReadAllLines(fn);
                    if(mktnames[0].Length>0)
                        m_dataset.MarketingName = mktnames[0];
                }
                catch (Exception)
                {
                    
                }
            }

            CheckTestMode();
            if (IsInTestMode)
            {
                if (m_webClient == null)
                {
                    m_webClient = new WebClient();
                    IWebProxy proxy = WebRequest.GetSystemWebProxy();
                    proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    m_webClient.Proxy = proxy;
                    m_webClient.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                    m_webClient.Encoding = Encoding.UTF8;
                    m_webClient.OpenReadCompleted += new OpenReadCompletedEventHandler(testMode_OpenReadCompleted);
                }
                try
                {
                    DataCenter.IsCheckingUpdate = true;
                    Helpers.Log("vvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvv");
                    Helpers.Log("Checking for updates in test mode.");
                    m_webClient.OpenReadAsync(new System.Uri(QueryLink));
                }
                catch (WebException we)
                {
                    Helpers.Log("[ERROR]: Failed to check for update in test mode. " + we.Message);
                    LoadStoredList();
                    lock (SyncObject)
                    {
                        DataCenter.IsCheckingUpdate = false;
                        DataCenter.ResultCode = "";
                        DataCenter.ResultCode_Reason = we.Message;
                        DataCenter.IsScanThreadBusy = false;
                    }
                    Thread_CheckUpdate.Interrupt();
                }
                catch (Exception e)
                {
                    Helpers.Log("[ERROR]: Failed to check for update in test mode. " + e.Message);
                    LoadStoredList();
                    lock (SyncObject)
                    {
                        DataCenter.IsCheckingUpdate = false;
                        DataCenter.ResultCode = "";
                        DataCenter.ResultCode_Reason = e.Message;
                        DataCenter.IsScanThreadBusy = false;
                    }
                    Thread_CheckUpdate.Interrupt();
                }
            }
            else
            {
                QueryViaAWS(false, true, false, OS);
            }
        }

        private void testMode_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                Helpers.Log("User canceled checking for updates in test mode.");
                if (m_dataset.IsDebugging)
                {
                    m_dataset.DrvLst_NeedToBeUpdated.Clear();
                    Helpers.Log("Clear update list. (debugging)");
                }
                LoadStoredList();
                m_webClient.Dispose();
                UpdateTestModeStatus(Status_ScanFinished);
                lock (SyncObject)
                {
                    DataCenter.IsCheckingUpdate = false;
                    DataCenter.ResultCode = "";
                    DataCenter.ResultCode_Reason = "Canceled";
                    DataCenter.IsScanThreadBusy = false;
                }
                Thread_CheckUpdate.Interrupt();
                return;
            }
            if (e.Error != null)
            {
                String exMsg = e.Error.InnerException != null ? e.Error.InnerException.Message : e.Error.Message;
                Helpers.Log("Failed to check for update in test mode. " + exMsg);
                if (m_dataset.IsDebugging)
                {
                    m_dataset.DrvLst_NeedToBeUpdated.Clear();
                    Helpers.Log("Clear update list. (debugging)");
                }
                m_webClient.Dispose();
                UpdateTestModeStatus(Status_ScanFinished);
                if(m_dataset.DrvLst_NeedToBeUpdated.Count > 0)
                {
                    m_dataset.DrvLst_NeedToBeUpdated.Clear();
                    Helpers.Log("Clear update list. (test mode, status=error)");
                }
                lock (SyncObject)
                {
                    DataCenter.IsCheckingUpdate = false;
                    DataCenter.ResultCode = "";
                    DataCenter.ResultCode_Reason = exMsg;
                    DataCenter.IsScanThreadBusy = false;
                }
                Thread_CheckUpdate.Interrupt();
                return;
            }
            if (e.Result == null)
            {
                Helpers.Log("Check for update in test mode and receives null result. ");
                m_webClient.Dispose();
                UpdateTestModeStatus(Status_ScanFinished);
                lock (SyncObject)
                {
                    DataCenter.IsCheckingUpdate = false;
                    DataCenter.ResultCode = "Failed";
                    DataCenter.ResultCode_Reason = "";
                    DataCenter.IsScanThreadBusy = false;
                }
                Thread_CheckUpdate.Interrupt();
                return;
            }

            Stream stream = null;
            StreamReader reader = null;
            string resultStr = "";

            try
            {
                stream = e.Result;
                reader = new StreamReader(stream);
                resultStr = reader.ReadToEnd();
            }
            finally
            {
                if (reader != null) reader.Close();
                if (stream != null) stream.Close();
            }

            if (m_dataset.IsDebugging)
            {
                var parsedJson = JsonConvert.DeserializeObject(resultStr);
                var prettyJson = JsonConvert.SerializeObject(parsedJson, Newtonsoft.Json.Formatting.Indented);
            }
            if (!string.IsNullOrEmpty(resultStr))//If From AWS query, this may return some error that caused by API Gateway Maximum Size limitation
            {
                if(resultStr.ToLower().Contains(@"empty result"))
                {
                    Helpers.Log("There is no new updates.");
                    m_webClient.Dispose();
                    if (m_dataset.DrvLst_NeedToBeUpdated.Count > 0)
                    {
                        m_dataset.DrvLst_NeedToBeUpdated.Clear();
                        Helpers.Log("Clear update list. (test mode, empty result)");
                    }
                    m_dataset.DrvLst_NeedToBeUpdated.AddRange(m_dataset.CheckGearDeviceUpdate(OS));
                    if (m_dataset.DrvLst_NeedToBeUpdated.Count > 0)
                    {
                        Helpers.Log($"There are {m_dataset.DrvLst_NeedToBeUpdated.Count} new updates.");
                    }
                    m_dataset.SaveStoredUpdatesToFile(m_dataset.DrvLst_NeedToBeUpdated.ToList());
                    UpdateTestModeStatus(Status_ScanFinished);
                    lock (SyncObject)
                    {
                        DataCenter.IsCheckingUpdate = false;
                        DataCenter.ResultCode = "Succeed";
                        DataCenter.ResultCode_Reason = @"404";
                        DataCenter.IsScanThreadBusy = false;
                    }
                    Thread_CheckUpdate.Interrupt();
                    return;
                }
                else if (resultStr.Length < 100)
                {
                    Helpers.Log("Server returns following:" + Environment.NewLine + resultStr);
                    m_webClient.Dispose();
                    if (m_dataset.DrvLst_NeedToBeUpdated.Count > 0)
                    {
                        m_dataset.DrvLst_NeedToBeUpdated.Clear();
                        Helpers.Log("Clear update list. (test mode, return string too short)");
                    }
                    m_dataset.DrvLst_NeedToBeUpdated.AddRange(m_dataset.CheckGearDeviceUpdate(OS));
                    if (m_dataset.DrvLst_NeedToBeUpdated.Count > 0)
                    {
                        Helpers.Log($"There are {m_dataset.DrvLst_NeedToBeUpdated.Count} new updates.");
                    }
                    m_dataset.SaveStoredUpdatesToFile(m_dataset.DrvLst_NeedToBeUpdated.ToList());
                    UpdateTestModeStatus(Status_ScanFinished);
                    lock (SyncObject)
                    {
                        DataCenter.IsCheckingUpdate = false;
                        DataCenter.ResultCode = "Succeed";
                        DataCenter.ResultCode_Reason = @"404";
                        DataCenter.IsScanThreadBusy = false;
                    }
                    Thread_CheckUpdate.Interrupt();
                    return;
                }
                else
                {
                    m_dataset.CheckForDriverAndAppUpdates(resultStr, Driver.DriverCategory.Driver, OS);
                    if (m_dataset.DrvLst_NeedToBeUpdated.Count == 0)
                    {
                        Helpers.Log("There is no new updates.");
                        m_webClient.Dispose();
                        UpdateTestModeStatus(Status_ScanFinished);
                        lock (SyncObject)
                        {
                            DataCenter.IsCheckingUpdate = false;
                            DataCenter.ResultCode = "Succeed";
                            DataCenter.ResultCode_Reason = @"404";
                            DataCenter.IsScanThreadBusy = false;
                        }
                        Thread_CheckUpdate.Interrupt();
                        return;
                    }

                    RemoveItemsAfterQueryComplete();

                    Helpers.Log($"There are {m_dataset.DrvLst_NeedToBeUpdated.Count} new updates.");
                    m_dataset.SaveStoredUpdatesToFile(m_dataset.DrvLst_NeedToBeUpdated.ToList());
                    m_webClient.Dispose();
                    UpdateTestModeStatus(Status_ScanFinished);
                    lock (SyncObject)
                    {
                        DataCenter.IsCheckingUpdate = false;
                        DataCenter.ResultCode = "Succeed";
                        DataCenter.ResultCode_Reason = "";
                        DataCenter.IsScanThreadBusy = false;
                    }
                    Thread_CheckUpdate.Interrupt();
                    return;
                }
            }
            else
            {
                m_webClient.Dispose();
                UpdateTestModeStatus(Status_ScanFinished);
                lock (SyncObject)
                {
                    DataCenter.IsCheckingUpdate = false;
                    DataCenter.ResultCode = "Failed";
                    DataCenter.ResultCode_Reason = "";
                    DataCenter.IsScanThreadBusy = false;
                }
                Thread_CheckUpdate.Interrupt();
            }
        }

        internal void UpdateTestModeStatus(String status)
        {
            if (IsInTestMode)
            {
                try
                {
                    Registry.SetValue(REG_LiveUpdate_Root_Key, REG_LiveUpdate_Status_Value, status);
                    Helpers.Log("Test mode status:" + status);
                }
                catch (Exception e)
                {
                    Helpers.Log("[ERROR]: Failed to write registry. " + e.Message);
                }
            }
        }

        private void QueryViaAWS(bool isQueryingUtility, bool isQueryingBIOS, bool isQueryingFW, string queryOs, string MktName = null)
		{
			_isQueryingBIOS = isQueryingBIOS;
            _isQueryingFW = isQueryingFW;
            _isQueryingUtility = isQueryingUtility;

            #region Send JSON HTTP request to AWS

            if (_isQueryingUtility)
            {
                Thread queryThread = new Thread(new ThreadStart(() => QueryAwsInThread(MktName ?? m_dataset.MarketingName, m_dataset.UiLanguage, "utility", queryOs)));
                queryThread.Start();
            }
            else if (_isQueryingBIOS)
            {
                Thread queryThread = new Thread(new ThreadStart(() => QueryAwsInThread(MktName ?? m_dataset.MarketingName, m_dataset.UiLanguage, "bios", queryOs)));
                queryThread.Start();
            }
            else if (_isQueryingFW)
            {
                Thread queryThread = new Thread(new ThreadStart(() => QueryAwsInThread(MktName ?? m_dataset.MarketingName, m_dataset.UiLanguage, "firmware", queryOs)));
                queryThread.Start();
            }
            else
            {
                Thread queryThread = new Thread(new ThreadStart(() => QueryAwsInThread(MktName ?? m_dataset.MarketingName, m_dataset.UiLanguage, "driver", queryOs)));
                queryThread.Start();
            }
            #endregion
        }

        Stopwatch sw_bios;
        Stopwatch sw_fw;
        Stopwatch sw_driver;
        Stopwatch sw_utility;
        void QueryAwsInThread(String product_title, String country_code, String type,String os)// from API Gateway
        {
            string content = "";
            var req_info = new { product_title, country_code, type, os };

            AWS_Query.ApiRequest apiReq = new AWS_Query.ApiRequest();
            apiReq.AwsApiGatewayRequest.JsonData = JsonConvert.SerializeObject(req_info);
            try
            {
                DataCenter.IsCheckingUpdate = true;
                Helpers.Log("vvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvv");
                Helpers.Log($"Checking for updates of \"{product_title}\"'s {type}, country={country_code}, query os={os}");

                if(type.IgnoreCaseEquals("bios"))
                {
                    sw_bios = Stopwatch.StartNew();
                }
                else if (type.IgnoreCaseEquals("firmware"))
                {
                    sw_fw = Stopwatch.StartNew();
                }
                else if (type.IgnoreCaseEquals("driver"))
                {
                    sw_driver = Stopwatch.StartNew();
                }
                else if (type.IgnoreCaseEquals("utility"))
                {
                    sw_utility = Stopwatch.StartNew();
                }

                using (var stream = ((HttpWebResponse)apiReq.GetPostResponse(product_title, country_code, type, os)).GetResponseStream())
                {
                    if (stream != null)
                        using (var reader = new StreamReader(stream))
                        {
                            content = reader.ReadToEnd();
                        }
                }

                if (String.IsNullOrEmpty(content))
                {
                    Helpers.Log("Server responses null");
                    lock (SyncObject)
                    {
                        DataCenter.IsCheckingUpdate = false;
                        DataCenter.ResultCode = "Failed";
                        DataCenter.ResultCode_Reason = "";
                        DataCenter.IsScanThreadBusy = false;
                    }
                    Thread_CheckUpdate.Interrupt();
                }
                else if (content.Contains("status") && content.IndexOf("status") < 10 && content.IndexOf("\"result\": {") < 0)
                {
                    if(content.IndexOf("\"result\": {") < 0)
                    {
                        try
                        {
                            var JSonObj = new { status = "", result = "", message = "" };
                            var jObjRes = JsonConvert.DeserializeAnonymousType(content, JSonObj);

                            if (jObjRes.status.ToLower().Contains(@"success"))
                            {
                                // status=success, matched
                                if (m_dataset.DrvLst_NeedToBeUpdated.Count > 0)
                                {
                                    m_dataset.DrvLst_NeedToBeUpdated.Clear();
                                    Helpers.Log("Clear update list. (status=success)");
                                }
                                m_dataset.DrvLst_NeedToBeUpdated.AddRange(m_dataset.CheckGearDeviceUpdate(os));

                                if (m_dataset.DrvLst_NeedToBeUpdated.Count > 0)
                                {
                                    Helpers.Log($"There are {m_dataset.DrvLst_NeedToBeUpdated.Count} module updates.");
                                }
                                m_dataset.SaveStoredUpdatesToFile(m_dataset.DrvLst_NeedToBeUpdated.ToList());

                                if (jObjRes.result != null)
                                {
                                    if (jObjRes.result.IgnoreCaseContains("false"))
                                    {
                                        lock (SyncObject)
                                        {

                                            DataCenter.IsCheckingUpdate = false;
                                            DataCenter.ResultCode = "";
                                            DataCenter.ResultCode_Reason = "false (404)";
                                            DataCenter.IsScanThreadBusy = false;
                                        }
                                        Helpers.Log(DataCenter.ResultCode_Reason);
                                        Thread_CheckUpdate.Interrupt();
                                        return;
                                    }
                                }
                                else
                                {
                                    if (jObjRes.message != null)
                                    {
                                        lock (SyncObject)
                                        {
                                            DataCenter.IsCheckingUpdate = false;
                                            DataCenter.ResultCode = "";
                                            DataCenter.ResultCode_Reason = "false (404) " + (String.IsNullOrEmpty(jObjRes.message) ? "Can not find updates from server." : jObjRes.message);
                                            DataCenter.IsScanThreadBusy = false;
                                        }
                                        Helpers.Log(DataCenter.ResultCode_Reason);
                                        Thread_CheckUpdate.Interrupt();
                                        return;
                                    }
                                }
                                lock (SyncObject)
                                {
                                    DataCenter.IsCheckingUpdate = false;
                                    DataCenter.ResultCode = "Succeed";
                                    DataCenter.ResultCode_Reason = "";
                                    DataCenter.IsScanThreadBusy = false;
                                }
                                Thread_CheckUpdate.Interrupt();
                                return;
                            }
                            else if (jObjRes.status.ToLower().Contains(@"error"))//Server update status is still in building
                            {
                                if (_isQueryingBIOS)
                                {
                                    Helpers.Log(@"Failed to check for update. The update server replies ""Error: " + jObjRes.message + @""" for querying BIOS.");
                                    Helpers.Log(@"^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^");
                                    QueryViaAWS(false, false, true, os);
                                    return;
                                }
                                else if (_isQueryingFW)
                                {
                                    Helpers.Log(@"Failed to check for update. The update server replies ""Error: " + jObjRes.message + @""" for querying FW.");
                                    Helpers.Log(@"^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^");
                                    QueryViaAWS(false, false, false, os);
                                    return;
                                }
                                else
                                {
                                    if (m_dataset.DrvLst_NeedToBeUpdated.Count > 0)
                                    {
                                        m_dataset.DrvLst_NeedToBeUpdated.Clear();
                                        Helpers.Log("Clear update list. (status=error)");
                                    }
                                    m_dataset.DrvLst_NeedToBeUpdated.AddRange(m_dataset.CheckGearDeviceUpdate(os));
                                    if (m_dataset.DrvLst_NeedToBeUpdated.Count > 0)
                                    {
                                        Helpers.Log($"There are {m_dataset.DrvLst_NeedToBeUpdated.Count} module updates.");
                                    }
                                    m_dataset.SaveStoredUpdatesToFile(m_dataset.DrvLst_NeedToBeUpdated.ToList());
                                    lock (SyncObject)
                                    {

                                        DataCenter.IsCheckingUpdate = false;
                                        DataCenter.ResultCode = "";
                                        DataCenter.ResultCode_Reason = "false (404) " + (String.IsNullOrEmpty(jObjRes.message) ? "Can not find updates from server." : jObjRes.message);
                                        DataCenter.IsScanThreadBusy = false;
                                    }
                                    Helpers.Log("Status error.");
                                    Thread_CheckUpdate.Interrupt();
                                    return;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Helpers.Log(e.Message);
                            lock (SyncObject)
                            {
                                DataCenter.IsCheckingUpdate = false;
                                DataCenter.ResultCode = "Failed";
                                DataCenter.ResultCode_Reason = e.Message;
                                DataCenter.IsScanThreadBusy = false;
                            }
                            Thread_CheckUpdate.Interrupt();
                        }
                    }
                }
                else if (content.Contains("false") && content.IndexOf("false") < 10)//Server update status is still in building
                {
                    if (_isQueryingBIOS)
                    {
                        Helpers.Log(@"Failed to check for update. The update server replies ""false"" for querying BIOS.");
                        Helpers.Log(@"^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^");
                        QueryViaAWS(false, false, true, os);
                        return;
                    }
                    else if (_isQueryingFW)
                    {
                        Helpers.Log(@"Failed to check for update. The update server replies ""false"" for querying FW.");
                        Helpers.Log(@"^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^");
                        QueryViaAWS(false, false, false, os);
                        return;
                    }
                    else
                    {
                        Helpers.Log(@"Failed to check for update. The update server replies ""false""");
                        if (m_dataset.IsDebugging)
                        {
                            m_dataset.DrvLst_NeedToBeUpdated.Clear();
                            Helpers.Log("Clear update list. (debugging)");
                        }
                        if (m_dataset.DrvLst_NeedToBeUpdated.Count > 0)
                        {
                            m_dataset.DrvLst_NeedToBeUpdated.Clear();
                            Helpers.Log("Clear update list. (status=false)");
                        }
                        m_dataset.DrvLst_NeedToBeUpdated.AddRange(m_dataset.CheckGearDeviceUpdate(os));
                        if (m_dataset.DrvLst_NeedToBeUpdated.Count > 0)
                        {
                            Helpers.Log($"There are {m_dataset.DrvLst_NeedToBeUpdated.Count} module updates.");
                        }
                        m_dataset.SaveStoredUpdatesToFile(m_dataset.DrvLst_NeedToBeUpdated.ToList());
                        lock (SyncObject)
                        {

                            DataCenter.IsCheckingUpdate = false;
                            DataCenter.ResultCode = "";
                            DataCenter.ResultCode_Reason = @"false (404)";
                            DataCenter.IsScanThreadBusy = false;
                        }
                        Thread_CheckUpdate.Interrupt();
                        return;
                    }
                }
                else
                {
					string resultStr = content;
                    if (m_dataset.IsDebugging)
                    {
                        var parsedJson = JsonConvert.DeserializeObject(resultStr);
                        var prettyJson = JsonConvert.SerializeObject(parsedJson, Newtonsoft.Json.Formatting.Indented);

                        try
                        {
                            StreamWriter sw = File.CreateText(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\" + product_title + @"_" + (_isQueryingUtility ? "utility" : "driver") + @"_" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".json");
                            sw.WriteLine(prettyJson);
                            sw.Flush();
                            sw.Close();
                            sw.Dispose();
                        }
                        catch (Exception e)
                        {
                            Helpers.Log(e.Message);
                        }
                    }

                    if (!string.IsNullOrEmpty(resultStr))//If From AWS query, this may return some error that caused by API Gateway Maximum Size limitation
                    {
                        #region Empty Result

                        if (resultStr.ToLower().Contains(@"empty result") && resultStr.Length < 100)
                        {
                            Helpers.Log("There is no new updates.");
                            if (m_dataset.DrvLst_NeedToBeUpdated.Count > 0)
                            {
                                m_dataset.DrvLst_NeedToBeUpdated.Clear();
                                Helpers.Log("Clear update list. (status=empty result)");
                            }
                            m_dataset.DrvLst_NeedToBeUpdated.AddRange(m_dataset.CheckGearDeviceUpdate(os));

                            if (m_dataset.DrvLst_NeedToBeUpdated.Count > 0)
                            {
                                Helpers.Log($"There are {m_dataset.DrvLst_NeedToBeUpdated.Count} new updates.");
                            }
                            m_dataset.SaveStoredUpdatesToFile(m_dataset.DrvLst_NeedToBeUpdated.ToList());
                            lock (SyncObject)
                            {

                                DataCenter.IsCheckingUpdate = false;
                                DataCenter.ResultCode = "Succeed";
                                DataCenter.ResultCode_Reason = @"(404)";
                                DataCenter.IsScanThreadBusy = false;
                            }
                            Thread_CheckUpdate.Interrupt();
                            return;
                        }

						#endregion
						#region Normal

						else
						{
							if (!_isQueryingUtility)
							{
								if (_isQueryingBIOS)
								{
									m_dataset.CheckForDriverAndAppUpdates(resultStr, Driver.DriverCategory.BIOS, os);
									{
										String execTime = "";
                                        if (type.IgnoreCaseEquals("bios"))
                                        {
                                            sw_bios.Stop();
                                            execTime = sw_bios.ElapsedMilliseconds + " ms ";
                                        }
                                        else if (type.IgnoreCaseEquals("firmware"))
                                        {
                                            sw_fw.Stop();
                                            execTime = sw_fw.ElapsedMilliseconds + " ms ";
                                        }
                                        else if (type.IgnoreCaseEquals("driver"))
                                        {
                                            sw_driver.Stop();
                                            execTime = sw_driver.ElapsedMilliseconds + " ms ";
                                        }
                                        else if (type.IgnoreCaseEquals("utility"))
                                        {
                                            sw_utility.Stop();
                                            execTime = sw_utility.ElapsedMilliseconds + " ms ";
                                        }
                                        Helpers.Log(execTime + @"^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^");
									}
									QueryViaAWS(false, false, true, os);
									return;
								}
								else if (_isQueryingFW)
								{
									m_dataset.CheckForDriverAndAppUpdates(resultStr, Driver.DriverCategory.Firmware, os);
									{
										String execTime = "";
                                        if (type.IgnoreCaseEquals("bios"))
                                        {
                                            sw_bios.Stop();
                                            execTime = sw_bios.ElapsedMilliseconds + " ms ";
                                        }
                                        else if (type.IgnoreCaseEquals("firmware"))
                                        {
                                            sw_fw.Stop();
                                            execTime = sw_fw.ElapsedMilliseconds + " ms ";
                                        }
                                        else if (type.IgnoreCaseEquals("driver"))
                                        {
                                            sw_driver.Stop();
                                            execTime = sw_driver.ElapsedMilliseconds + " ms ";
                                        }
                                        else if (type.IgnoreCaseEquals("utility"))
                                        {
                                            sw_utility.Stop();
                                            execTime = sw_utility.ElapsedMilliseconds + " ms ";
                                        }
                                        Helpers.Log(execTime + @"^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^");
									}
									QueryViaAWS(false, false, false, os);
									return;
								}
								else
								{
									m_dataset.CheckForDriverAndAppUpdates(resultStr, Driver.DriverCategory.Driver, os);
									{
										String execTime = "";
                                        if (type.IgnoreCaseEquals("bios"))
                                        {
                                            sw_bios.Stop();
                                            execTime = sw_bios.ElapsedMilliseconds + " ms ";
                                        }
                                        else if (type.IgnoreCaseEquals("firmware"))
                                        {
                                            sw_fw.Stop();
                                            execTime = sw_fw.ElapsedMilliseconds + " ms ";
                                        }
                                        else if (type.IgnoreCaseEquals("driver"))
                                        {
                                            sw_driver.Stop();
                                            execTime = sw_driver.ElapsedMilliseconds + " ms ";
                                        }
                                        else if (type.IgnoreCaseEquals("utility"))
                                        {
                                            sw_utility.Stop();
                                            execTime = sw_utility.ElapsedMilliseconds + " ms ";
                                        }
                                        Helpers.Log(execTime + @"^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^");
									}
									QueryViaAWS(true, false, false, os);
									return;
								}
							}
							else//Query utility
							{
								m_dataset.CheckForDriverAndAppUpdates(resultStr, Driver.DriverCategory.Utility, os);
								_isQueryingUtility = false;
								{
									String execTime = "";
                                    if (type.IgnoreCaseEquals("bios"))
                                    {
                                        sw_bios.Stop();
                                        execTime = sw_bios.ElapsedMilliseconds + " ms ";
                                    }
                                    else if (type.IgnoreCaseEquals("firmware"))
                                    {
                                        sw_fw.Stop();
                                        execTime = sw_fw.ElapsedMilliseconds + " ms ";
                                    }
                                    else if (type.IgnoreCaseEquals("driver"))
                                    {
                                        sw_driver.Stop();
                                        execTime = sw_driver.ElapsedMilliseconds + " ms ";
                                    }
                                    else if (type.IgnoreCaseEquals("utility"))
                                    {
                                        sw_utility.Stop();
                                        execTime = sw_utility.ElapsedMilliseconds + " ms ";
                                    }
                                    Helpers.Log(execTime + @"^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^");
								}
								LoadStoredList();
								if (m_dataset.DrvLst_NeedToBeUpdated.Count == 0)
								{
									Helpers.Log("There is no new updates.");
								}
								else
								{
									RemoveItemsAfterQueryComplete();

									Helpers.Log($"There are {m_dataset.DrvLst_NeedToBeUpdated.FindAll(d => d.OS.IgnoreCaseEquals(os)).Count} new updates for \"{os}\".");
								}
								// With no updates too the scan ends here: its (empty) list is stored and reported.
								m_dataset.SaveStoredUpdatesToFile(m_dataset.DrvLst_NeedToBeUpdated.ToList());
								lock (SyncObject)
								{

									DataCenter.IsCheckingUpdate = false;
									DataCenter.ResultCode = "Succeed";
									DataCenter.ResultCode_Reason = "";
									DataCenter.IsScanThreadBusy = false;
								}
								Thread_CheckUpdate.Interrupt();
								return;
							}
						} 
						#endregion
					}
					else
					{
                        lock (SyncObject)
                        {
                            DataCenter.IsCheckingUpdate = false;
                            DataCenter.ResultCode = "Failed";
                            DataCenter.ResultCode_Reason = "";
                            DataCenter.IsScanThreadBusy = false;
                        }
                        Thread_CheckUpdate.Interrupt();
                    }
                }
            }
			catch (WebException awse)//Server update status is still in building
			{
                #region Handle HTTPS request

                String awsExError;
                if (awse.Response == null)
				{
					awsExError = String.Format("[Exception Message]:{0}\n[Exception Status]:{1}", awse.Message, awse.Status.ToString());
					Helpers.Log("[ERROR]: Failed to check for update. \n" + awsExError);

				}
				else
				{
					var webHeaders = awse.Response.Headers;

					string errType = "";
					if (webHeaders != null && webHeaders.HasKeys())
					{
						var resArr = webHeaders.GetValues(@"x-amzn-ErrorType");
						if (resArr != null && resArr.Length > 0)
							errType = resArr.First();
					}

					if (errType.Equals(@"InvalidSignatureException"))// send host TimeSkew message
					{
						try
						{
							DateTime timeNow = apiReq.GetNtpTime();
							Helpers.Log($"Current DateTime From Network = {timeNow}");
							Helpers.Log($"Current DateTime From LocalMachine  = {DateTime.Now}");
						}
						catch (Exception e)
						{
							Helpers.Log("[Error Message while querying NTP]:" + e.Message);
						}
					}

					awsExError = String.Format("[Exception Message]:{0}\n[Exception Status]:{1}\n[Exception Header]:{2}",
						awse.Message,
						awse.Status.ToString(),
						awse.Response.Headers
						);
					Helpers.Log("[ERROR]: Failed to check for update. \n" + awsExError);

				}
                #endregion
                if (m_dataset.IsDebugging)
				{
					m_dataset.DrvLst_NeedToBeUpdated.Clear();
					Helpers.Log("Clear update list. (debugging)");
				}
				if (m_dataset.DrvLst_NeedToBeUpdated.Count > 0)
				{
					m_dataset.DrvLst_NeedToBeUpdated.Clear();
					Helpers.Log("Clear update list. (status=Exception");
				}
				m_dataset.DrvLst_NeedToBeUpdated.AddRange(m_dataset.CheckGearDeviceUpdate(os));
				if (m_dataset.DrvLst_NeedToBeUpdated.Count > 0)
				{
					Helpers.Log($"There are {m_dataset.DrvLst_NeedToBeUpdated.Count} module updates.");
				}
				m_dataset.SaveStoredUpdatesToFile(m_dataset.DrvLst_NeedToBeUpdated.ToList());
				lock (SyncObject)
				{
					DataCenter.IsCheckingUpdate = false;
					DataCenter.ResultCode = "";
					DataCenter.ResultCode_Reason = awse.Message;
					DataCenter.IsScanThreadBusy = false;
				}
				Thread_CheckUpdate.Interrupt();
			}


            catch (Exception e)//Server update status is still in building
            {
                Helpers.Log("[ERROR]: Failed to check for update. " + e.Message);
                if (m_dataset.IsDebugging)
                {
                    m_dataset.DrvLst_NeedToBeUpdated.Clear();
                    Helpers.Log("Clear update list. (debugging)");
                }
                LoadStoredList();
                lock (SyncObject)
                {
                    DataCenter.IsCheckingUpdate = false;
                    DataCenter.ResultCode = "";
                    DataCenter.ResultCode_Reason = e.Message;
                    DataCenter.IsScanThreadBusy = false;
                }
                Thread_CheckUpdate.Interrupt();
            }
		}
        
        private void RemoveItemsAfterQueryComplete()
        {
            RemoveSpecificItem(Constants.__WINDOW_TITLE_OF_DRAGON_CENTER__, "Offline Package", "UWP;NOT_FOUND");
            RemoveSpecificItem(Constants.__WINDOW_TITLE_OF_CREATOR_CENTER__, "Offline Package", "UWP;NOT_FOUND");
            RemoveSpecificItem(Constants.__WINDOW_TITLE_OF_HELP_DESK__);
            RemoveSpecificItem(Constants.__WINDOW_TITLE_OF_DRIVER_AND_APP_CENTER__);
            RemoveSpecificItem(Constants.__WINDOW_TITLE_OF_BATTERY_CALIBRATION__);
            RemoveSpecificItem(Constants.__WINDOW_TITLE_OF_BURN_RECOVERY__);
            RemoveSpecificItem("MSI App Player CN", reason: "according to PM Jordan's request at 2021.01.05");
            RemoveSpecificItem("MSI App Player", flagToRemoveAll: true, reason: "according to PM Jordan's request at 2021.01.05");
            var intelRsteF6 = m_dataset.DrvLst_NeedToBeUpdated.FirstOrDefault(x => x.Name.IgnoreCaseContains("Intel Rapid Storage Technology F6".SplitRemoveEmptyEntries(' ')));
            if (intelRsteF6 != null)
            {
                RemoveSpecificItem("Intel Rapid Storage Technology F6");
            }

            var intelRsteFunc = m_dataset.DrvLst_NeedToBeUpdated.FirstOrDefault(x => x.Name.IgnoreCaseContains("Intel Rapid Storage Technology".SplitRemoveEmptyEntries(' ')));
            if (intelRsteFunc != null && intelRsteFunc.InstalledVersion.Equals("Not installed"))
            {
                RemoveSpecificItem("Intel Rapid Storage Technology", flagToRemoveAll: true);
            }

			#region Check True Color matched (if not, remove it.)

			try
			{
				var isNotTrueColor = true;

				string trueColorTag;
				if (Environment.Is64BitOperatingSystem)
				{
					trueColorTag = Path.Combine(
						Environment.GetFolderPath(Environment.SpecialFolder.Windows)
						, "Sysnative"
						, "drivers"
					);
					if (!Directory.Exists(trueColorTag))
					{
						trueColorTag = Environment.GetFolderPath(Environment.SpecialFolder.System);
					}
				}
				else
				{
					trueColorTag = Environment.GetFolderPath(Environment.SpecialFolder.System);
				}
				var matchedFiles = Directory.GetFiles(trueColorTag, "*.MRK");
				if (matchedFiles != null && matchedFiles.Length > 0)
				{
					if (matchedFiles[0].IgnoreCaseContains("TC"))
					{
						isNotTrueColor = false;
					}
				}
				if (isNotTrueColor)
				{
                    RemoveSpecificItem("True Color", reason: "since this is not TC model");
                    RemoveSpecificItem("True Color", flagToRemoveAll: true, reason: "since this is not TC model");
				}
			}
			catch (Exception e)
			{
				Helpers.Log(e.Message ?? "");
			} 
			#endregion

			#region Remove Intel driver update for NVIDIA VGA model.

			try
			{
				var vgaDrvLst = m_dataset.DrvLst_InPnPSignedDriver.FindAll(x => x.DeviceClass.IgnoreCaseEquals(@"DISPLAY"));
				if (vgaDrvLst?.Count == 1)
				{
					if (vgaDrvLst.All((vga) => { return vga.DeviceName.IgnoreCaseContains("NVIDIA"); }))
					{
                        RemoveSpecificItem("Intel Graphics Driver", reason: "since there is only one nVidia VGA adapter");
                    }
				}
			}
			catch (Exception e)
			{
				Helpers.Log(e.Message ?? "");
			} 
			#endregion

			RemoveDuplicateDeviceDrivers(Driver.DriverType.LAN, "realtek", "killer", "NET");
            RemoveDuplicateDeviceDrivers(Driver.DriverType.LAN, "", "", deleteIfNotInstalled: true);
            RemoveDuplicateDeviceDrivers(Driver.DriverType.Bluetooth, "", "", deleteIfNotInstalled: true);
            RemoveDuplicateDeviceDrivers(Driver.DriverType.Wireless_LAN, "", "", deleteIfNotInstalled: true);

			#region Remove Intel GPU driver version upgrade

			try
			{
				List<Driver> intelGraphicsDriver = m_dataset.DrvLst_NeedToBeUpdated.ToList().FindAll(x => x.Name.IgnoreCaseContains("Intel", "Graphics") &&
					x.Type.IgnoreCaseEquals(Driver.DriverType.Graphics.GetDescription())
					&& x.ServerHasNewerVersion == false
				);
				if (intelGraphicsDriver != null
					&& intelGraphicsDriver.Count > 1
				)
				{
					foreach (var drv in intelGraphicsDriver)
					{
						Helpers.Log("Found Intel Graphics Driver version " + drv.DisplayVersion + ", currently installed version is " + drv.InstalledVersion);
					}
					for (int i = intelGraphicsDriver.Count - 1; i > 0; i--)
					{
						var drv2delete = intelGraphicsDriver[i];
						var isDrvLaterNewer = m_dataset.CompareVersion(intelGraphicsDriver[i - 1].DisplayVersion.SplitRemoveEmptyEntries('.'), intelGraphicsDriver[i].DisplayVersion.SplitRemoveEmptyEntries('.'));
						if (isDrvLaterNewer.HasValue
							&& isDrvLaterNewer.Value == true
						)
						{
							drv2delete = intelGraphicsDriver[i - 1];
						}

						Helpers.Log("Remove duplicate " + drv2delete.Name + " version " + drv2delete.DisplayVersion + " since version " + drv2delete.InstalledVersion + " installed.");
						m_dataset.DrvLst_NeedToBeUpdated.Remove(drv2delete);
					}
				}
			}
			catch (Exception e)
			{
				Helpers.Log(e.Message);
			}
			#endregion
		}

        private void RemoveDuplicateDeviceDrivers(Driver.DriverType driverType, String keyword1_inDeviceNameAndDriverName, String keyword2_inDeviceNameAndDriverName, String deviceClass = "", bool deleteIfNotInstalled = false)
        {
            List<Driver> drvList = m_dataset.DrvLst_NeedToBeUpdated.ToList().FindAll(x => x.Type.IgnoreCaseEquals(driverType.GetDescription()));
            if (drvList == null)
            {
                return;
            }
            if (drvList.Count < 2)
            {
                return;
            }
            bool isRemoved = false;
            if (!String.IsNullOrEmpty(keyword1_inDeviceNameAndDriverName)
                && !String.IsNullOrEmpty(keyword2_inDeviceNameAndDriverName))
            {
                List<PnPSignedDriver> wifiModuleList = new List<PnPSignedDriver>();
                if (String.IsNullOrEmpty(deviceClass))
                {
                    wifiModuleList = m_dataset.DrvLst_InPnPSignedDriver.FindAll(x => x.DeviceName.IgnoreCaseContains(keyword1_inDeviceNameAndDriverName)
                        || x.DeviceName.IgnoreCaseContains(keyword2_inDeviceNameAndDriverName)
                    );
                }
                else
                {
                    wifiModuleList = m_dataset.DrvLst_InPnPSignedDriver.FindAll(x => x.DeviceClass.IgnoreCaseEquals(deviceClass) &&
                    (x.DeviceName.IgnoreCaseContains(keyword1_inDeviceNameAndDriverName)
                        || x.DeviceName.IgnoreCaseContains(keyword2_inDeviceNameAndDriverName)
                    ));
                }
                if (wifiModuleList != null && wifiModuleList.Count > 0)
                {
                    foreach (var wifiMdl in wifiModuleList)
                    {
                        foreach (var w6e in drvList)
                        {
                            // remove realtek one
                            if (wifiMdl.DeviceName.IgnoreCaseContains(keyword1_inDeviceNameAndDriverName)
                                && w6e.Name.IgnoreCaseContains(keyword2_inDeviceNameAndDriverName)
                            )
                            {
                                Helpers.Log("Remove duplicate " + driverType.GetDescription() + " driver : \"" + w6e.Name + "\" ; Device ID=\"" + w6e.DeviceID + "\" since it's not for \"" + wifiMdl.DeviceName + "\"");
                                m_dataset.DrvLst_NeedToBeUpdated.Remove(w6e);
                                isRemoved = true;
                                break;
                            }
                            // remove killer one
                            if (wifiMdl.DeviceName.IgnoreCaseContains(keyword2_inDeviceNameAndDriverName)
                                && w6e.Name.IgnoreCaseContains(keyword1_inDeviceNameAndDriverName)
                            )
                            {
                                Helpers.Log("Remove duplicate " + driverType.GetDescription() + " driver : \"" + w6e.Name + "\" ; Device ID=\"" + w6e.DeviceID + "\" since it's not for \"" + wifiMdl.DeviceName + "\"");
                                m_dataset.DrvLst_NeedToBeUpdated.Remove(w6e);
                                isRemoved = true;
                                break;
                            }
                        }
                        if (isRemoved)
                        {
                            break;
                        }
                    }
                }
            }
            if (!isRemoved
                & deleteIfNotInstalled
            )
            {
                List<Driver> installed = drvList.FindAll(d => !d.InstalledVersion.IgnoreCaseEquals("Not installed"));
                List<Driver> notInstalled = drvList.FindAll(d => d.InstalledVersion.IgnoreCaseEquals("Not installed"));
                if (installed != null
                    && installed.Count > 0
                    && notInstalled != null
                    && notInstalled.Count > 0
                )
                {
                    foreach (var ni in notInstalled)
                    {
                        m_dataset.DrvLst_NeedToBeUpdated.Remove(ni);
                        Helpers.Log($"Remove NOT_INSTALLED item \"{ni.Name}\" since \"{installed[0].Name}\" is installed for {driverType.GetDescription()}.");
                    }
                }
            }
        }

        private void RemoveSpecificItem(String specificName, String excludeName = "", String excludeGUID = "", String reason = "", bool flagToRemoveAll = false)
        {
            Driver drvToRemove = null;

            var foundItemsList = m_dataset.DrvLst_NeedToBeUpdated.FindAll(drv => {
                bool flag = false;
                if (drv.Name.IgnoreCaseEquals(specificName)
                    || drv.Name.IgnoreCaseContains(specificName.SplitRemoveEmptyEntries(' ', '&'))
                ){
                    if (String.IsNullOrEmpty(excludeName))
                    {
                        if (String.IsNullOrEmpty(excludeGUID))
                        {
                            flag = true;
                        }
                        else if (excludeGUID.SplitRemoveEmptyEntries(';').All(exGuid => { return !drv.Guid.Equals(exGuid); }))
                        {
                            flag = true;
                        }
                    }
                    else if (!drv.Name.IgnoreCaseContains(excludeName.SplitRemoveEmptyEntries(' ', '&')))
                    {
                        if (String.IsNullOrEmpty(excludeGUID))
                        {
                            flag = true;
                        }
                        else if (excludeGUID.SplitRemoveEmptyEntries(';').All(exGuid => { return !drv.Guid.Equals(exGuid); }))
                        {
                            flag = true;
                        }
                    }
                }
                return flag;
            });

            if (foundItemsList != null && foundItemsList.Count > 0)
            {
                if (flagToRemoveAll)
                {
                    foreach(Driver itemToRemove in foundItemsList)
                    {
                        try
                        {
                            m_dataset.DrvLst_NeedToBeUpdated.Remove(itemToRemove);
                            Helpers.Log("Ignore \"" + itemToRemove.Name + "\" update" + (String.IsNullOrEmpty(reason) ? "" : " " + reason) + ". OnlineVersion=" + itemToRemove.DisplayVersion + " ; GUID=" + itemToRemove.Guid);
                            DataCenter._update.UpdateTestModeStatus("Ignore \"" + itemToRemove.Name + "\" update" + (String.IsNullOrEmpty(reason) ? "" : " " + reason) + ". OnlineVersion=" + itemToRemove.DisplayVersion + " ; GUID=" + itemToRemove.Guid);
                        }
                        catch (Exception e)
                        {
                            Helpers.ShowDebug(e.Message);
                        }
                    }
                }
                else
                {
                    drvToRemove = foundItemsList.First();
                }
            }

            if (drvToRemove != null)
            {
                try
                {
                    m_dataset.DrvLst_NeedToBeUpdated.Remove(drvToRemove);
                    Helpers.Log("Ignore \"" + drvToRemove.Name + "\" update" + (String.IsNullOrEmpty(reason) ? "" : " " + reason) + ". OnlineVersion=" + drvToRemove.DisplayVersion + " ; GUID=" + drvToRemove.Guid);
                    DataCenter._update.UpdateTestModeStatus("Ignore \"" + drvToRemove.Name + "\" update" + (String.IsNullOrEmpty(reason) ? "" : " " + reason) + ". OnlineVersion=" + drvToRemove.DisplayVersion + " ; GUID=" + drvToRemove.Guid);
                }
                catch (Exception e)
                {
                    Helpers.ShowDebug(e.Message);
                }
            }
        }

        private void LoadStoredList()
        {
            Helpers.Log("Load Stored List");
            List<Driver> storedUpdates = m_dataset.LoadStoredUpdatesFromFile();
            if (storedUpdates.Count > 0)
            {
                try
                {
                    if (m_dataset.DrvLst_NeedToBeUpdated.Count <= 0)
                    {
                        foreach (Driver item in storedUpdates)
                        {
                            if (item.IsDownloading == true)
                            {
                                item.IsDownloading = false;
                                item.IsShowingDownloadButton = true;
                                item.IsShowingProgressBar = false;
                                item.ServerHasNewerVersion = item.IsShowingDownloadButton;
                            }
                        }
                        m_dataset.DrvLst_NeedToBeUpdated = new List<Driver>(storedUpdates);
                    }
                    else
                    {
                        string locationToSave = KnownFolders.GetPath(KnownFolder.Downloads);
                        foreach (Driver storedDrv in storedUpdates)
                        {
                            if (storedDrv.IsDownloading == true)
                            {
                                storedDrv.IsDownloading = false;
                                storedDrv.IsShowingDownloadButton = true;
                                storedDrv.IsShowingProgressBar = false;
                                storedDrv.ServerHasNewerVersion = storedDrv.IsShowingDownloadButton;
                            }
                            foreach (Driver drv in m_dataset.DrvLst_NeedToBeUpdated)
                            {
                                if (drv.Guid.IgnoreCaseEquals(storedDrv.Guid) && drv.Name.IgnoreCaseEquals(storedDrv.Name))
                                {
                                    String tempFolderPath;
                                    String pathToDownloadedFile;
                                    if (storedDrv.PathToDownloadedFile == null)
                                    {
                                        tempFolderPath = FileProcess.CombinePath(locationToSave, drv.Name.Replace(" ", ""));
                                        pathToDownloadedFile = FileProcess.CombinePath(tempFolderPath, drv.File);
                                    }
                                    else
                                    {
                                        tempFolderPath = storedDrv.TempFolderPath;
                                        pathToDownloadedFile = storedDrv.PathToDownloadedFile;
                                    }
                                    if (File.Exists(pathToDownloadedFile))
                                    {
                                        if (drv.Other.IgnoreCaseEquals(@"Mods") && drv.Crc.Length != 10 || (FileProcess.IsCrc32Match(pathToDownloadedFile, drv.Crc, out String computedCrc32) || drv.Name.IgnoreCaseContains("burn", "recovery")))
                                        {
                                            drv.TempFolderPath = tempFolderPath;
                                            drv.PathToDownloadedFile = pathToDownloadedFile;
                                        }
                                        else
                                        {
                                            Helpers.Log($"CRC is not matched after load stored list (size={FileProcess.GetFileSize(pathToDownloadedFile)}). ComputedCRC={computedCrc32} ; CRC from server={drv.Crc} ; Delete folder.");
                                            FileProcess.DeleteFolder(storedDrv.TempFolderPath);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Helpers.Log(e.Message);
                }
            }
        }

        internal void Process_Install()
        {
            if (Thread_Install != null
            && Thread_Install.ThreadState != System.Threading.ThreadState.Stopped
            )
            {
                Thread_Install.Interrupt();
                Thread_Install = null;
            }

			Thread_Install = new Thread(DownloadAndInstall);
            lock (SyncObject)
            {
                DataCenter.IsInstallThreadBusy = true;
                DataCenter.IsPreInstallThreadBusy = true;
                Thread_Install.Start();
            }
        }

		private void ProcessByStatus(Driver.ProcessStatus status, bool flag = false)
		{
            m_dataset.SaveUpdateProgressToFile(m_DrvLst_Updating);
            switch (status)
			{
				case Driver.ProcessStatus.Downloading:
					m_drvSelectedItem.IsDownloading = true;
					StartDownload(m_drvSelectedItem);
					break;
				case Driver.ProcessStatus.DownloadCompleted:
					m_drvSelectedItem.IsDownloading = false;
					Action_OneItemDownloadComplete(m_drvSelectedItem, flag);
					break;
				case Driver.ProcessStatus.Unzipping:
					Unzip(m_drvSelectedItem);
					break;
				default:
					break;
			}
		}

		private static void DoReboot()
        {
            Helpers.Log("Reboot...");

			System.Diagnostics.Process.Start(new ProcessStartInfo() { FileName = "shutdown.exe", Arguments = "-r -f -t 0", CreateNoWindow = true });
		}

		private void DownloadAndInstall()
        {
            if (m_dataset == null)
                m_dataset = new DataSet();
            m_DrvLst_Updating = m_dataset.LoadUpdateProgressFromFile();
            if (m_DrvLst_Updating != null && m_DrvLst_Updating.Count > 0)
            {
                for (int i = m_DrvLst_Updating.Count - 1; i >= 0; i--)
                {
                    if (!m_DrvLst_Updating[i].Other.Equals("Mods")
                        && !m_DrvLst_Updating[i].Guid.Equals("GEAR_DEVICE")
                        && !String.IsNullOrEmpty(m_DrvLst_Updating[i].Link)
                        && !Regex.IsMatch(m_DrvLst_Updating[i].Link, @"^((https:\/\/)([a-zA-Z0-9])+(\.)(msi|microsoft)+(\.)(com)\/)")
                        )
                    {
                        Helpers.Log($"\"{m_DrvLst_Updating[i].Name}\"'s download link \"{m_DrvLst_Updating[i].Link}\" is illegal. Ignore it.");
                        m_DrvLst_Updating.RemoveAt(i);
                    }
                }
            }
            m_DrvLst_FwUpdating = new List<Driver>();
            if (m_DrvLst_Updating != null && m_DrvLst_Updating.Count > 0)
            {
                m_iProcessingItemIndex = 0;
                m_iInstallCompleteCounter = 0;
				m_iDownloadCompleteCounter = 0;
                m_iTotalSize = 0;

                lock (SyncObject)
                {
                    DataCenter.TotalItemCount = m_DrvLst_Updating.Count;
                    DataCenter.CurrentIndex = m_iProcessingItemIndex;
                    DataCenter.CurrentDownloadIndex = m_iDownloadCompleteCounter;
                    DataCenter.CurrentUnzipAndInstallIndex = m_iInstallCompleteCounter;
                }
				foreach (var d in m_DrvLst_Updating)
				{
					m_iTotalSize += d.SizeInt;
				}

				m_sFullPathOfTempFolder_Root = SysInfo.GetTempFolderPath(m_iTotalSize);
				if (String.IsNullOrEmpty(m_sFullPathOfTempFolder_Root))
                {
                    Helpers.Log("Hard drive or SSD does not have enough space.");
                    lock (SyncObject)
                    {
                        DataCenter.InstallResultCode = "Failed";
                        DataCenter.InstallResultCode_Reason = "Hard drive or SSD does not have enough space.";
                        DataCenter.IsInstalling = false;
                        DataCenter.IsPreInstallThreadBusy = false;
                        DataCenter.IsInstallThreadBusy = false;
                    }
                    Thread_Install.Interrupt();
                    return;
                }

                Helpers.Log("Temp folder : " + m_sFullPathOfTempFolder_Root);
                if (m_downloadWebClient == null)
                    Init_DownloadWebClient();
                else
                {
					try
					{
						lock (SyncObject)
						{
							m_downloadWebClient.Dispose();
							m_downloadWebClient = null;
						}
					}
					catch (System.Exception e)
					{
						Helpers.Log("Exception when disposing DownloadWebClient that's busy : " + e.Message);
					}
					Init_DownloadWebClient();
                }

                m_drvSelectedItem = m_DrvLst_Updating[m_iProcessingItemIndex];
                lock (SyncObject)
                {
                    DataCenter.InstallResultCode = "Succeed";
                    DataCenter.IsPreInstallThreadBusy = false;
                }
                ProcessByStatus(Driver.ProcessStatus.Downloading);
            }
            else
            {
                lock (SyncObject)
                {
                    DataCenter.InstallResultCode = "Failed";
                    DataCenter.InstallResultCode_Reason = @"No update item selected";
                    DataCenter.IsInstalling = false;
                    DataCenter.IsPreInstallThreadBusy = false;
                    DataCenter.IsInstallThreadBusy = false;
                }
                Thread_Install.Interrupt();
                return;
            }
        }

		private void Init_DownloadWebClient()
		{
			m_downloadWebClient = new WebClientWithTimeout();
			m_downloadWebClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
			m_downloadWebClient.DownloadFileCompleted += new AsyncCompletedEventHandler(client_DownloadFileCompleted);
			IWebProxy proxy = WebRequest.GetSystemWebProxy();
			proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
			m_downloadWebClient.Proxy = proxy;
			m_downloadWebClient.Timeout = 30000;
			m_downloadWebClient.Headers.Add("User-Agent", "MSICenterAPP");
			m_downloadWebClient.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
			m_downloadWebClient.Headers.Add("Cache-Control", "no-cache");
		}

		private void SetCurrentStatusAndSaveUpdateProgress(Driver CurrDrv, Driver.ProcessStatus currStatus)
        {
            CurrDrv.CurrentStatus = currStatus;
            m_dataset.SaveUpdateProgressToFile(m_DrvLst_Updating);
        }

        private void StartDownload(Driver CurrDrv)
        {
            SingleItemProgressPercentage = 0;
            CurrDrv.File = CurrDrv.File.Remove(0, CurrDrv.File.LastIndexOf('/') + 1);//Remove '/web/cms/BIOS/' in filename.
            Helpers.Log("Start to download \"" + CurrDrv.Name + "\"");
            CurrDrv.TempFolderPath = FileProcess.CombinePath(m_sFullPathOfTempFolder_Root, CurrDrv.Name.Replace(" ", ""));
            CurrDrv.PathToDownloadedFile = FileProcess.CombinePath(CurrDrv.TempFolderPath, CurrDrv.File);
            if (Directory.Exists(CurrDrv.TempFolderPath) && File.Exists(CurrDrv.PathToDownloadedFile) && (new FileInfo(CurrDrv.PathToDownloadedFile).Length > 0))
            {
                Helpers.Log("Already exists the zip file: " + CurrDrv.File);
                if (!String.IsNullOrEmpty(CurrDrv.Crc))
                {
                    if (CurrDrv.Other.IgnoreCaseEquals(@"Mods") && CurrDrv.Crc.Length != 10)
                    {
                        ProcessByStatus(Driver.ProcessStatus.DownloadCompleted, true);
                        return;
                    }
                    else if (FileProcess.IsCrc32Match(CurrDrv.PathToDownloadedFile, CurrDrv.Crc, out String computedCrc32))
                    {
                        ProcessByStatus(Driver.ProcessStatus.DownloadCompleted, true);
                        return;
                    }
                    else
                    {
                        Helpers.Log($"CRC is not matched with exist file (size={FileProcess.GetFileSize(CurrDrv.PathToDownloadedFile)}). ComputedCRC={computedCrc32} ; CRC from server={CurrDrv.Crc} ; Delete folder and retry download again.");
                        FileProcess.DeleteFolder(CurrDrv, m_sFullPathOfTempFolder_Root, CurrDrv.TempFolderPath);
                    }
                }
            }
            CurrDrv.TempFolderPath = FileProcess.CreateTempFolder(CurrDrv, m_sFullPathOfTempFolder_Root);
            if (!string.IsNullOrEmpty(CurrDrv.TempFolderPath))
            {
                try
                {
                    SetCurrentStatusAndSaveUpdateProgress(CurrDrv, Driver.ProcessStatus.Downloading);
                    Helpers.Log("Downloading " + CurrDrv.Name);
                    if (m_downloadWebClient == null)
                        Init_DownloadWebClient();

                    m_downloadWebClient.DownloadFileAsync(new System.Uri(CurrDrv.Link), FileProcess.CombinePath(CurrDrv.TempFolderPath, CurrDrv.File));

					lock (SyncObject)
					{
						DataCenter.IsDownloading = true;
						DataCenter.Timeout_Start = new TimeSpan(DateTime.Now.Ticks);
						DataCenter.Timeout_End = new TimeSpan(DateTime.Now.Ticks);
					}
				}
                catch (Exception e)
                {
                    Helpers.Log("[ERROR]: Failed to download. " + e.Message);
                    SetCurrentStatusAndSaveUpdateProgress(CurrDrv, Driver.ProcessStatus.DownloadFailed);
                    lock (SyncObject)
                    {
                        DataCenter.IsDownloading = false;
                        DataCenter.InstallResultCode = "Failed";
                        DataCenter.InstallResultCode_Reason = @"[ERROR]: Failed to download. " + e.Message;
                        DataCenter.IsInstalling = false;
                        DataCenter.IsPreInstallThreadBusy = false;
                        DataCenter.IsInstallThreadBusy = false;
                    }
                    Thread_Install.Interrupt();
                }
            }
            else//Hard drive does not have enough space.
            {
                Helpers.Log("Hard drive does not have enough space.");
                lock (SyncObject)
                {
                    DataCenter.IsDownloading = false;
                    DataCenter.InstallResultCode = "Failed";
                    DataCenter.InstallResultCode_Reason = @"Does not have enough storage.";
                    DataCenter.IsInstalling = false;
                    DataCenter.IsPreInstallThreadBusy = false;
                    DataCenter.IsInstallThreadBusy = false;
                }
                Thread_Install.Interrupt();
            }
        }

        private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
			lock (SyncObject)
			{
                if (SingleItemDownloadBytes < e.BytesReceived)
                {
                    DataCenter.Timeout_Start = new TimeSpan(DateTime.Now.Ticks);
                }
			}
            SingleItemTotalBytes = e.TotalBytesToReceive;
            SingleItemDownloadBytes = e.BytesReceived;
            SingleItemProgressPercentage = e.ProgressPercentage;
            UpdateProgress(SingleItemProgressPercentage);
        }

        private void UpdateProgress(int percentage, ProgressStatusEnum progressStatus = ProgressStatusEnum.Downloading, bool finishedInstallation = false)
        {
            lock (SyncObject)
            {
                double downloadProgress = (m_iProcessingItemIndex) * 100;
                double unzipProgress = (m_iInstallCompleteCounter) * 100;
                double installProgress = (m_iInstallCompleteCounter) * 100;
                switch (progressStatus)
                {
                    case ProgressStatusEnum.Downloading:
                        {
                            DataCenter.DownloadProgress = percentage;
                            downloadProgress += percentage < 0 ? 0 : percentage > 100 ? 100 : percentage;
                            break;
                        }
                    case ProgressStatusEnum.Unzipping:
                        {
                            unzipProgress += percentage < 0 ? 0 : percentage > 100 ? 100 : percentage;
                            break;
                        }
                    case ProgressStatusEnum.Installing:
                        {
                            unzipProgress = (m_iInstallCompleteCounter + 1) * 100;
                            installProgress += percentage < 0 ? 0 : percentage > 100 ? 100 : percentage;
                            break;
                        }
                }
                DataCenter.TotalProgress = (int)((downloadProgress * 0.6 + unzipProgress * 0.2 + installProgress * 0.2) / m_DrvLst_Updating.Count);
            }
        }
        private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
            SingleItemDownloadBytes = 0;
			try
			{
				if (e == null)
				{
					Helpers.Log("DownloadFileCompleted Event == null");
				}
				else if (e.Error == null)
				{
					Helpers.Log("DownloadFileCompleted Event.Error == null");
				}
				else
				{
					Helpers.Log("DownloadFileCompleted Event = " + e.Error.Message);
				}
			}
			catch (Exception exce)
			{
				Helpers.Log("Exception on checking AsyncCompletedEventArgs : " + exce.Message);
			}

			if (e.Cancelled)
            {
                if (DataCenter.IsTimeOut == true)
                {
                    Helpers.Log("Timeout to cancel download.");
                    lock (SyncObject)
                    {
                        DataCenter.InstallResultCode_Reason = "Download Timeout";
                    }
                }
                else
                {
                    Helpers.Log("User cancels download.");
                    lock (SyncObject)
                    {
                        DataCenter.InstallResultCode_Reason = "User canceled download.";
                    }
                }
                SetCurrentStatusAndSaveUpdateProgress(m_drvSelectedItem, Driver.ProcessStatus.InWaitingList);
                if (m_downloadWebClient != null)
                {
                    m_downloadWebClient.Dispose();
                    m_downloadWebClient = null;
                }
                else
                {
                    Helpers.Log("DownloadFileCompletedEvent: downloadWebClient == null");
                }

                lock (SyncObject)
                {
                    DataCenter.IsDownloading = false;
                    DataCenter.InstallResultCode = @"Failed";
                    DataCenter.IsInstalling = false;
                    DataCenter.IsPreInstallThreadBusy = false;
                    DataCenter.IsInstallThreadBusy = false;
                }

                Thread_Install.Interrupt();
                return;
            }
            if (e.Error != null)
            {
                String WebExceptionStatus = "";
                try
                {
                    WebExceptionStatus = e.Error.InnerException != null ? e.Error.InnerException.Message : "inner exception message is null.";
                    WebExceptionStatus = @" WebException:" + ((WebException)e.Error).Status.ToString();
                }
                catch (Exception)
                {
                    Helpers.Log("Exception on getting download error status.");
                }

                String WebExceptionDetails = "";
                try
                {
                    if (((WebException)e.Error).Response != null)
                    {
                        WebExceptionDetails += Environment.NewLine + @"WebException Response Headers:" + Environment.NewLine + ((WebException)e.Error).Response.Headers;
                        string WebExceptionResponse = "";
                        using (var stream = ((WebException)e.Error).Response.GetResponseStream())
                        {
                            if (stream != null)
                                using (var reader = new StreamReader(stream))
                                {
                                    WebExceptionResponse = reader.ReadToEnd();
                                }
                        }

                        WebExceptionDetails += Environment.NewLine + @"WebException Response:" + Environment.NewLine + WebExceptionResponse;
                    }
                }
                catch (Exception)
                {
                    Helpers.Log("Exception on getting details of WebException.");
                }

                Helpers.Log("Download failed. " + e.Error.Message.Replace(@"downloads.vendor.example", @"update server") + " ; " + WebExceptionStatus + WebExceptionDetails);
                SetCurrentStatusAndSaveUpdateProgress(m_drvSelectedItem, Driver.ProcessStatus.DownloadFailed);
                UpdateTestModeStatus("Download failed : \"" + e.Error.Message + "\"");
                if (m_downloadWebClient != null)
                {
                    m_downloadWebClient.Dispose();
                    m_downloadWebClient = null;
                }
                else
                {
                    Helpers.Log("DownloadFileCompletedEvent: downloadWebClient == null");
                }

                lock (SyncObject)
                {
                    DataCenter.IsDownloading = false;
                    DataCenter.InstallResultCode = @"Failed" + WebExceptionStatus;
                    DataCenter.InstallResultCode_Reason = @"Download failed. " + e.Error.Message.Replace(@"downloads.vendor.example", @"update server") + WebExceptionStatus;
                    DataCenter.IsInstalling = false;
                    DataCenter.IsPreInstallThreadBusy = false;
                    DataCenter.IsInstallThreadBusy = false;
                }

                Thread_Install.Interrupt();
                return;
            }
            Helpers.Log($"AsyncCompletedEventArgs = {e}");
            Helpers.Log("Download complete.");
            ProcessByStatus(Driver.ProcessStatus.DownloadCompleted);
        }
        private void Action_OneItemDownloadComplete(Driver CurrDrv, bool CRC_Checked = false)
        {
            Helpers.Log("Process after an item download completed.");
            SetCurrentStatusAndSaveUpdateProgress(CurrDrv, Driver.ProcessStatus.DownloadCompleted);

            //Check CRC
            if (!String.IsNullOrEmpty(CurrDrv.Crc) && !CRC_Checked)
            {
                if (!CurrDrv.Other.IgnoreCaseEquals(@"Mods") || CurrDrv.Crc.Length == 10)
                {
                    if (!FileProcess.IsCrc32Match(CurrDrv.PathToDownloadedFile, CurrDrv.Crc, out String computedCrc32))
                    {
                        Helpers.Log($"CRC is not matched after download (size={FileProcess.GetFileSize(CurrDrv.PathToDownloadedFile)}). ComputedCRC={computedCrc32} ; CRC from server={CurrDrv.Crc} ; Delete folder.");
                        FileProcess.DeleteFolder(CurrDrv, m_sFullPathOfTempFolder_Root, CurrDrv.TempFolderPath);
                        SetCurrentStatusAndSaveUpdateProgress(CurrDrv, Driver.ProcessStatus.DownloadFailed);
                    }
                }
            }

            DataCenter.IsDownloading = false;

            m_iProcessingItemIndex++;

            if (m_iProcessingItemIndex >= m_DrvLst_Updating.Count)
            {
                SingleItemProgressPercentage = 100;
                m_iInstallCompleteCounter = 0;
                UnzipAndInstall();
            }
            else
            {
                Helpers.Log("Download next item.");
                m_drvSelectedItem = m_DrvLst_Updating[m_iProcessingItemIndex];
                StartDownload(m_drvSelectedItem);
            }
        }

        private void UnzipAndInstall()
        {
            m_drvSelectedItem = m_DrvLst_Updating[m_iInstallCompleteCounter];
            Helpers.Log("Start unzip and install process");

            if (m_DrvLst_Updating.Count > 0)
            {
                if (m_iInstallCompleteCounter == 0)
                {
                    foreach (var d in m_DrvLst_Updating)
                    {
                        d.IsDownloadCompleted = false;
                        d.IsDownloading = false;
                        d.IsVisibleCheckBox = false;
                    }
                }
                Unzip(m_drvSelectedItem);
            }
        }

        private void Unzip(Driver CurrDrv)
        {
            if (CurrDrv.CurrentStatus == Driver.ProcessStatus.DownloadFailed)
            {
                Helpers.Log("[ERROR]: Skip unzipping and installing '" + CurrDrv.Name + "' since its download did not pass the CRC check.");
                UpdateTestModeStatus("Skip installing \"" + CurrDrv.Name + "\" : CRC is not matched.");
                Action_AfterInstallCompleted(false);
                return;
            }
            Helpers.Log("Unzipping '" + CurrDrv.Name + "'");
            try
            {
                SetCurrentStatusAndSaveUpdateProgress(CurrDrv, Driver.ProcessStatus.Unzipping);
                if (Directory.Exists(CurrDrv.TempFolderPath))
                {
                    string sZipFileName = CurrDrv.Link.Remove(0, CurrDrv.Link.LastIndexOf('/') + 1);
                    if (File.Exists(CurrDrv.PathToDownloadedFile))
                    {
                        string unpackDirectory = CurrDrv.TempFolderPath;
                        if (sZipFileName.ToLower().Contains(@".exe"))
                        {
                            Helpers.Log("'" + m_drvSelectedItem.Name + "' is an executable file.");
                            SetCurrentStatusAndSaveUpdateProgress(m_drvSelectedItem, Driver.ProcessStatus.Unzipped);
                            Install(m_drvSelectedItem);
                        }
                        else//try to unzip
                        {
                            Thread thread = new Thread(() =>
                            {
                                try
                                {
                                    using (Ionic.Zip.ZipFile zip1 = Ionic.Zip.ZipFile.Read(CurrDrv.PathToDownloadedFile))
                                    {
                                        zip1.ExtractProgress += new System.EventHandler<Ionic.Zip.
                                        ExtractProgressEventArgs>(zip1_ExtractProgress);
                                        zip1.ExtractAll(unpackDirectory, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                                    }
                                }
                                catch (Ionic.Zip.ZipException e)
                                {
                                    UnzipError("ZipException : " + e.Message);
                                }
                                catch (Exception er)
                                {
                                    UnzipError("Exception : " + er.Message, er.HResult, er.StackTrace);
                                }
                            }
                            );
                            thread.Start();
                        }
                    }
                }
                else
                {
                    UnzipError(String.IsNullOrEmpty(CurrDrv.TempFolderPath) ? "TempFolderPath is null." : "TempFolderPath does not exist.");
                }
            }
            catch (Exception e)
            {
                UnzipError(e.Message);
            }
        }

        private void UnzipError(String errorMsg = "", int exHResult = 0, String exStackTrace = "")
        {
            Helpers.Log("[ERROR]: Unzip '" + m_drvSelectedItem.Name + "' failed. " + errorMsg);
            UpdateTestModeStatus("Unzip \"" + m_drvSelectedItem.Name + "\" failed : \"" + errorMsg + "\"");
            SetCurrentStatusAndSaveUpdateProgress(m_drvSelectedItem, Driver.ProcessStatus.UnzipFailed);
            /*personal folder might have TOO LONG path, cause the file.delete failed, */
            /* there for delete setup file and install again could resolved the problem. */
            if ((errorMsg.Contains(@"260") && errorMsg.Contains(@"248")) || exHResult == -2147024690 || exStackTrace.Contains(@"GetFullPathName"))
            {
                try
                {
                    DirectoryInfo target_dir = new DirectoryInfo(m_drvSelectedItem.TempFolderPath);
                    foreach (FileInfo file in target_dir.GetFiles())
                    {
                        if (!file.Name.IgnoreCaseContains(m_drvSelectedItem.File))
                            file.Delete();
                    }
                    foreach (DirectoryInfo subDir in target_dir.GetDirectories())
                    {
                        FileProcess.DeleteFolder(subDir.FullName);
                    }
                }
                catch (Exception e)
                {
                    Helpers.Log(e.Message ?? "");
                }
            }
            else
            {
                FileProcess.DeleteFolder(m_drvSelectedItem.TempFolderPath);
            }

            Action_AfterInstallCompleted(false);
            return;
        }

        private void zip1_ExtractProgress(Object sender, Ionic.Zip.ExtractProgressEventArgs e)
        {
            if (e.EventType == Ionic.Zip.ZipProgressEventType.Extracting_AfterExtractAll)
            {
                Helpers.Log("Unzip '" + m_drvSelectedItem.Name + "' succeeded.");
                SetCurrentStatusAndSaveUpdateProgress(m_drvSelectedItem, Driver.ProcessStatus.Unzipped);
                Install(m_drvSelectedItem);
            }
            else if (e.EntriesTotal > 0 && e.EntriesTotal >= e.EntriesExtracted)
            {
                int SingleProgressPercentage = Convert.ToInt32(e.EntriesExtracted / (.01 * e.EntriesTotal));
                UpdateProgress(SingleProgressPercentage, ProgressStatusEnum.Unzipping, false);
            }
        }

        private void Install(Driver CurrDrv)
        {
            Helpers.Log("Installing '" + CurrDrv.Name + "', parameter= " + (String.IsNullOrEmpty(CurrDrv.Siparam) ? "" : CurrDrv.Siparam));
            UpdateTestModeStatus("Installing \"" + CurrDrv.Name + "\" : silent install command = \"" + (String.IsNullOrEmpty(CurrDrv.Siparam) ? "null" : CurrDrv.Siparam) + "\"");
            if (CurrDrv.CurrentStatus == Driver.ProcessStatus.Unzipped)
            {
                String workingDirectory = CurrDrv.TempFolderPath;
                String executableFilename = "setup.exe";
                String executableArguments = (string.IsNullOrEmpty(CurrDrv.Siparam)) ? "" : CurrDrv.Siparam;
                bool bIsInfDriver = false;
                List<string> infFilenames = new List<string>();
                m_bIsInfDriver = false;
                if (!String.IsNullOrEmpty(executableArguments))
                {
					if (executableArguments.ToUpper().Contains(" N/A"))
					{
						executableArguments = executableArguments.Substring(0, executableArguments.IgnoreCaseIndexOf(" N/A"));
					}
					if (executableArguments.ToUpper().Contains(" N\\A"))
					{
						executableArguments = executableArguments.Substring(0, executableArguments.IgnoreCaseIndexOf(" N\\A"));
					}
					if (executableArguments.ToUpper().Contains(" NA"))
					{
						executableArguments = executableArguments.Substring(0, executableArguments.IgnoreCaseIndexOf(" NA"));
					}
					if (executableArguments.IgnoreCaseContains("pnputil"))
					{
						if (executableArguments.IgnoreCaseContains("pnputil "))
						{
							executableArguments = executableArguments.Replace("pnputil ", "pnputil.exe ");
						}
						else if (executableArguments.IgnoreCaseContains("pnputil/"))
						{
							executableArguments = executableArguments.Replace("pnputil/", "pnputil.exe /");
						}
					}
					if (executableArguments.ToLower().Contains(@".bat"))
					{
						int commandLen = executableArguments.IgnoreCaseIndexOf(@".bat") + 4;
						executableFilename = executableArguments.Substring(0, commandLen);
						executableArguments = executableArguments.Substring(commandLen);
					}
					else if (executableArguments.ToLower().Contains(@".exe"))
					{
						int commandLen = executableArguments.IgnoreCaseIndexOf(@".exe") + 4;
						executableFilename = executableArguments.Substring(0, commandLen);
						executableArguments = executableArguments.Substring(commandLen);
					}
					else if (executableArguments.ToLower().Contains(@".msi"))
					{
						int commandLen = executableArguments.IgnoreCaseIndexOf(@".msi") + 4;
						executableFilename = executableArguments.Substring(0, commandLen);
						executableArguments = executableArguments.Substring(commandLen);
					}
					else if (executableArguments.ToLower().Contains(@".inf"))
					{
						int commandLen = executableArguments.IgnoreCaseIndexOf(@".inf") + 4;
						executableFilename = executableArguments.Substring(0, commandLen);
						bIsInfDriver = true;
					}
					else
					{
						executableFilename = "";
					}
				}

                if (executableFilename.Contains(Path.DirectorySeparatorChar))
                {
					workingDirectory = Path.Combine(
						CurrDrv.TempFolderPath
						, executableFilename.Substring(
							0
							, executableFilename.LastIndexOf(Path.DirectorySeparatorChar) + 1
						)
					);
					if (!Directory.Exists(workingDirectory))
					{
						Helpers.Log($"\"{workingDirectory}\" does not exist.");
						String ignStr = workingDirectory;
						if (workingDirectory.IgnoreCaseContains($"\\{Path.GetFileNameWithoutExtension(CurrDrv.File)}\\"))
						{
							ignStr = workingDirectory.Replace($"{Path.GetFileNameWithoutExtension(CurrDrv.File)}\\", "");
						}
						else if( Path.GetFileNameWithoutExtension(CurrDrv.File).IgnoreCaseContains(
								executableFilename.Substring(0
									, executableFilename.IndexOf(Path.DirectorySeparatorChar)
								)
							)
						)
						{
							ignStr = workingDirectory.Replace(
								executableFilename.Substring(0
									, executableFilename.IndexOf(Path.DirectorySeparatorChar)
								)+"\\"
								, ""
							);
						}
						if (Directory.Exists(ignStr))
						{
							Helpers.Log($"\"{ignStr}\" exists. use it as Working Directory");
							workingDirectory = ignStr;
						}
					}
					executableFilename = executableFilename.Substring(executableFilename.LastIndexOf(Path.DirectorySeparatorChar) + 1);

					if (bIsInfDriver && executableArguments.Contains(Path.DirectorySeparatorChar))
					{
						executableArguments = executableArguments.Substring(executableArguments.LastIndexOf(Path.DirectorySeparatorChar)+1);
					}
				}
				
				if (bIsInfDriver)
				{
					if (executableArguments.IgnoreCaseContains("*.inf"))
					{
						infFilenames = new List<string>();
						if (Directory.Exists(workingDirectory))
						{
							var matchedFilesString = Directory.GetFiles(workingDirectory, "*.inf", SearchOption.TopDirectoryOnly);
							if (matchedFilesString != null && matchedFilesString.Length > 0)
							{
								infFilenames.AddRange(matchedFilesString);
							}
							else 
							{
								// look at all sub folder.
								foreach(var subD in Directory.GetDirectories(workingDirectory))
								{
									var matchedFilesStringInSubDir = Directory.GetFiles(subD, "*.inf", SearchOption.TopDirectoryOnly);
									if (matchedFilesStringInSubDir != null && matchedFilesStringInSubDir.Length > 0)
									{
										infFilenames.AddRange(matchedFilesStringInSubDir);
									}
								}
							}
						}
					}
					else
					{
						infFilenames = new List<string>(executableArguments.Split(' '));
						char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
						for (int i = infFilenames.Count - 1; i >= 0; i--)
						{
							infFilenames[i] = infFilenames[i].Trim();
							if (!infFilenames[i].EndsWith(".inf", StringComparison.InvariantCultureIgnoreCase))
							{
								infFilenames.RemoveAt(i);
								continue;
							}
							foreach (char c in invalidFileNameChars)
							{
								if (infFilenames[i].Contains(c))
								{
									infFilenames.RemoveAt(i);
									break;
								}
							}
						}
					}
					if (infFilenames.Count > 0)
					{
						m_bIsInfDriver = true;
					}

				}

				if (!String.IsNullOrEmpty(executableFilename))
				{
					bool exeFileFound = false;
					try
					{
						if (Directory.Exists(workingDirectory))
						{
							var matchedFilesList = Directory.GetFiles(workingDirectory, executableFilename, SearchOption.TopDirectoryOnly);
							if (matchedFilesList != null && matchedFilesList.Length > 0)
							{
								exeFileFound = true;
							}
							if (executableFilename.IgnoreCaseEquals("pnputil.exe"))
							{
								exeFileFound = true;
							}
							if (!exeFileFound)
							{
								foreach (var subDir in Directory.GetDirectories(workingDirectory))
								{
									var matchedFilesListInSubDir = Directory.GetFiles(subDir, executableFilename, SearchOption.TopDirectoryOnly);
									if (matchedFilesListInSubDir != null && matchedFilesListInSubDir.Length > 0)
									{
										workingDirectory = subDir;
										exeFileFound = true;
									}
								}
							}
						}
					}
					catch (Exception e)
					{
						Helpers.Log("[ERROR]: Failed to locate setup file. " + e.Message);
						SetCurrentStatusAndSaveUpdateProgress(CurrDrv, Driver.ProcessStatus.InstallFailed);
                        OpenFolderToSetupFiles(m_drvSelectedItem.TempFolderPath);
                        Action_AfterInstallCompleted(false);
                    }
					if (m_bIsInfDriver)
					{
						Helpers.Log($"Skip INF type \"{executableFilename}\".");
						UpdateTestModeStatus($"Skip INF type driver for now, please make sure use \"{executableFilename}\" to install \"{CurrDrv.Name}\".");
						OpenFolderToSetupFiles(m_drvSelectedItem.TempFolderPath);
                        Action_AfterInstallCompleted(false);
						return;
					}
					else if (exeFileFound)
					{
						StartInstallThread(CurrDrv, workingDirectory, executableFilename, executableArguments, infFilenames);
					}
					else
					{
						Helpers.Log($"Missing setup file \"{executableFilename}\" to start installation.");
						UpdateTestModeStatus($"Missing setup file \"{executableFilename}\" to install \"{CurrDrv.Name}\".");
						OpenFolderToSetupFiles(m_drvSelectedItem.TempFolderPath);
                        Action_AfterInstallCompleted(false);
					}
				}
				else
				{
					Helpers.Log("Missing setup filename to start installation.");
					OpenFolderToSetupFiles(m_drvSelectedItem.TempFolderPath);
					Action_AfterInstallCompleted(false);
				}
			}
		}
        private void OpenFolderToSetupFiles(string folder)
        {
            try
            {
                if (!String.IsNullOrEmpty(folder))
                {
                    Helpers.Log("Opening folder to installation files. ");

                    int processID = -1;
                    ProcessStartInfo startInfo = new ProcessStartInfo
                    {
                        FileName = @"C:\Windows\explorer.exe",
                        Arguments = folder,
                        CreateNoWindow = false
                    };
                    if (!File.Exists(startInfo.FileName))
                    {
                        startInfo.FileName = Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.Windows),
                            @"explorer.exe"
                        );
                    }
                    DateTime startTime = DateTime.Now;
                    bool runSuccess = false;
                    NativeNamedPipeClient.RunExecutableByService(startInfo, ref processID, ref runSuccess);
                    Helpers.Log($"processID = {processID} ; runSuccess = {runSuccess}");

                    if (runSuccess)
                    {
                        Process[] procs = Process.GetProcessesByName("explorer");
                        if (procs != null && procs.Length > 0)
                        {
                            foreach (var p in procs)
                            {
                                var thisPSTime = p.StartTime;
                                if (p.StartTime > startTime)
                                {
                                    if (p.StartTime.Subtract(startTime).TotalMilliseconds < 1000)
                                    {
                                        ShowWindowAsync(p.MainWindowHandle, WS_SHOWNORMAL);
                                        SetForegroundWindow(p.MainWindowHandle);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Helpers.Log($"Failed to open folder to install files. {e.Message}");
            }
        }

        private void StartInstallThread(Driver CurrDrv, String execWorkingDirectory, String execFilename, String execArgu, List<string> infFilenames = null)
        {
            if (m_bIsInfDriver
                && infFilenames != null
            )
            {
                try
                {
					string pnpUtilBatContents = "";
					foreach (var inf in infFilenames)
					{
						string pnpFullPath = Path.Combine(
							Environment.GetFolderPath(
								Environment.SpecialFolder.Windows
							)
							, "sysnative"
							, "PnPutil.exe"
						);
						if (!File.Exists(pnpFullPath))
						{
							pnpFullPath = Path.Combine(
								Environment.GetFolderPath(
									Environment.SpecialFolder.Windows
								)
								, "System32"
								, "PnPutil.exe"
							);
						}
						pnpUtilBatContents += 
							$"{pnpFullPath} /add-driver \"{Path.Combine(execWorkingDirectory, inf)}\" /install {Environment.NewLine}";
					}
					File.WriteAllText(Path.Combine(execWorkingDirectory, __Inf_Install_Bat__), pnpUtilBatContents);
					execFilename = __Inf_Install_Bat__;
				}
                catch (Exception e)
                {
                    Helpers.Log(e.Message);
                }
            }
            if (execFilename.IgnoreCaseContains(@".bat"))
            {
                try
                {
					string batContents = File.ReadAllText( Path.Combine(execWorkingDirectory, execFilename) );
					string[] batContentsArray = File.ReadAllLines( Path.Combine(execWorkingDirectory, execFilename) );

					bool batIsUpdated;
					var str2repl = batContents;

					if (str2repl.IgnoreCaseContains(" %~dp0\"")
						|| Regex.IsMatch(str2repl, "\\/wait\\s+\"%~dp0", RegexOptions.IgnoreCase))
					{
						Helpers.Log("batch file contains ' %~dp0\"', replace it by ' \"%~dp0'");
						str2repl = str2repl.Replace(" %~dp0\"", " \"%~dp0");
						str2repl = str2repl.RegexReplace("\\/wait\\s+\"\\s*%~dp0", "/wait \"\" \"%~dp0", RegexOptions.IgnoreCase);

						string batNameHasDp0 = execFilename.ToLowerInvariant().Replace(@".bat", @"_fix_dp0.bat");
						int i = 1;
						while (File.Exists(Path.Combine(execWorkingDirectory, batNameHasDp0)))
						{
							batNameHasDp0 = execFilename.ToLowerInvariant().Replace(@".bat", @"_fix_dp0_"+i+@".bat");
							i++;
						}
						try
						{
							File.WriteAllText(Path.Combine(execWorkingDirectory, batNameHasDp0), str2repl);
							execFilename = batNameHasDp0;
						}
						catch (Exception e)
						{
							Helpers.Log("Error when write bat file." + e.Message);
						}
					}
					if (str2repl.IgnoreCaseContains("pause"))
					{
						Helpers.Log("batch file contains 'pause', remove it.");
						str2repl = str2repl.Insert(str2repl.IgnoreCaseIndexOf("pause"), " rem ");

						string batNameHasDp0 = execFilename.ToLowerInvariant().Replace(@".bat", @"_remove_pause.bat");
						int i = 0;
						while (File.Exists(Path.Combine(execWorkingDirectory, batNameHasDp0)))
						{
							batNameHasDp0 = execFilename.ToLowerInvariant().Replace(@".bat", @"_remove_pause_" + i + @".bat");
							i++;
						}
						try
						{
							File.WriteAllText(Path.Combine(execWorkingDirectory, batNameHasDp0), str2repl);
							execFilename = batNameHasDp0;
						}
						catch (Exception e)
						{
							Helpers.Log("Error when write bat file." + e.Message);
						}
					}

					batIsUpdated = false;
					if (str2repl.IgnoreCaseContains(@"pnputil")
						|| str2repl.IgnoreCaseContains("net session")
						|| str2repl.IgnoreCaseContains("net stop")
						|| str2repl.IgnoreCaseContains("net start")
						|| str2repl.IgnoreCaseContains("timeout /")
						|| str2repl.IgnoreCaseContains("timeout/")
						)
					{
						if (m_dataset.isMatched(CurrDrv, Driver.DriverCategory.BIOS))
						{
							batIsUpdated = true;
						}
						else
						{
							var pnpBatStr = "SET PATH=%PATH%;%SystemRoot%\\sysnative" + Environment.NewLine;
							
							str2repl = str2repl.Insert(0, pnpBatStr);
							
							batIsUpdated = true;

							if (str2repl.Contains(@"start/wait """" "))
							{
								str2repl = str2repl.Replace(@"start/wait """" ", "");
							}
							else if (str2repl.Contains(@"start/wait pnputil"))
							{
								str2repl = str2repl.Replace(@"start/wait pnputil", "pnputil");
							}

							if (CurrDrv.ExistsInLocalMachine
								&& !String.IsNullOrEmpty(CurrDrv.hardwareIdInLocal)
								&& !String.IsNullOrEmpty(CurrDrv.InstalledInfName)
							)
							{
								if (CurrDrv.Name.IgnoreCaseContains("Intel")
									&& CurrDrv.InstalledInfName.StartsWith("oem", StringComparison.InvariantCultureIgnoreCase)
								)
								{
									var pnpDelStr = Environment.NewLine + @"PNPUTIL /delete-driver " + CurrDrv.InstalledInfName + " /uninstall /force" + Environment.NewLine;
									str2repl = str2repl.Insert(pnpBatStr.Length, pnpDelStr);
									Helpers.Log("new install.bat contents:" + Environment.NewLine + str2repl);
								}
								else
								{
									Helpers.Log($"CurrDrv.Name={CurrDrv.Name} ; CurrDrv.Name.IgnoreCaseContains(\"Intel\")={CurrDrv.Name.IgnoreCaseContains("Intel")}");
									Helpers.Log($"CurrDrv.InstalledInfName={CurrDrv.InstalledInfName} ; CurrDrv.InstalledInfName.StartsWith(\"oem\", StringComparison.InvariantCultureIgnoreCase)={CurrDrv.InstalledInfName.StartsWith("oem", StringComparison.InvariantCultureIgnoreCase)}");
								}
							}
							else
							{
								Helpers.Log($"CurrDrv.ExistsInLocalMachine={CurrDrv.ExistsInLocalMachine}");
								Helpers.Log($"CurrDrv.hardwareIdInLocal={CurrDrv.hardwareIdInLocal} ; !string.IsNullOrEmpty(CurrDrv.hardwareIdInLocal)={!string.IsNullOrEmpty(CurrDrv.hardwareIdInLocal)}");
								Helpers.Log($"CurrDrv.InstalledInfName={CurrDrv.InstalledInfName} ; !string.IsNullOrEmpty(CurrDrv.InstalledInfName)={!string.IsNullOrEmpty(CurrDrv.InstalledInfName)}");
							}
						}
					}
					if (batIsUpdated)
					{
						String batNameHasPnp = execFilename.ToLowerInvariant();
						int i = 1;
						while (File.Exists(Path.Combine(execWorkingDirectory, batNameHasPnp)))
						{
							batNameHasPnp = execFilename.ToLowerInvariant().Replace(@".bat", string.Format(@"({0}).bat", i++));
						}
						try
						{
							File.WriteAllText(Path.Combine(execWorkingDirectory, batNameHasPnp), str2repl);
							execFilename = batNameHasPnp;
						}
						catch (Exception e)
						{
							Helpers.Log("Error when write bat file." + e.Message);
						}
					}
				}
				catch (Exception e)
                {
                    Helpers.Log(e.Message);
                }
            }
            try
            {
                Thread thread = new Thread(() =>
                {
                    try
                    {
                        Helpers.Log("Start a new thread to install '" + CurrDrv.Name + "'");
                        SetCurrentStatusAndSaveUpdateProgress(CurrDrv, Driver.ProcessStatus.Installing);

                        m_InstallProcess = new Process();
                        m_InstallProcess.StartInfo.WorkingDirectory = execWorkingDirectory;
						if (execFilename.IgnoreCaseEquals("pnputil.exe"))
						{
							var pnpUtilFullPath = Path.Combine(
									Environment.GetFolderPath(
										Environment.SpecialFolder.Windows
									)
									, "sysnative"
									, "PnpUtil.exe"
								);
							if (!File.Exists(pnpUtilFullPath))
							{
								pnpUtilFullPath = Path.Combine(
										Environment.GetFolderPath(
											Environment.SpecialFolder.Windows
										)
										, "System32"
										, "PnpUtil.exe"
									);
							}
							m_InstallProcess.StartInfo.FileName = pnpUtilFullPath + " ";
						}
						else
						{
							m_InstallProcess.StartInfo.FileName = Path.Combine(execWorkingDirectory, execFilename);
						}
                        m_InstallProcess.StartInfo.UseShellExecute = string.IsNullOrEmpty(execArgu) ? true : false;
						if (m_InstallProcess.StartInfo.FileName.IgnoreCaseContains(@"MSI Center M Installer"))
						{
							Helpers.Log("MSI Center M Installer : change arguments " + execArgu + " to \"" + execArgu.Replace(@"VERY", "") + "\"");
							execArgu = execArgu.Replace(@"VERY", "");
						}
						m_InstallProcess.StartInfo.RedirectStandardOutput = false;
						m_InstallProcess.StartInfo.Arguments = execArgu;
                        m_InstallProcess.EnableRaisingEvents = true;
						m_InstallProcess.Exited += new EventHandler(InstallProcess_Exited);
						if (m_bIsInfDriver)
						{
							m_InstallProcess.StartInfo.UseShellExecute = false;
							m_InstallProcess.StartInfo.CreateNoWindow = true;
						}
                        if (execFilename.IgnoreCaseContains(@".msi"))
                        {
                            m_InstallProcess.StartInfo.UseShellExecute = true;
                            m_InstallProcess.StartInfo.RedirectStandardOutput = false;
                        }
                        else if (m_InstallProcess.StartInfo.FileName.IgnoreCaseContains("MSI Center M Installer")
                            || m_InstallProcess.StartInfo.FileName.IgnoreCaseContains("GamePad", "FW")
                            || CurrDrv.Name.IgnoreCaseContains("GamePad", "FW")
                            || CurrDrv.Guid.IgnoreCaseContains("GamePad", "FW")
                            || m_InstallProcess.StartInfo.FileName.IgnoreCaseContains("Controller", "FW")
                            || CurrDrv.Name.IgnoreCaseContains("Controller", "FW")
                            || CurrDrv.Guid.IgnoreCaseContains("Controller", "FW")
                        )
                        {
                            m_InstallProcess.StartInfo.UseShellExecute = true;
                            m_InstallProcess.StartInfo.CreateNoWindow = false;
                        }
                        else
                        {
                            m_InstallProcess.StartInfo.UseShellExecute = false;
                            m_InstallProcess.StartInfo.RedirectStandardOutput = true;
                            m_InstallProcess.OutputDataReceived += (sender, e) => Helpers.Log("Installation output: " + e.Data);
                            m_InstallProcess.StartInfo.RedirectStandardError = true;
                            m_InstallProcess.ErrorDataReceived += (sender, e) => Helpers.Log("Installation Error: " + e.Data);
                            m_InstallProcess.StartInfo.CreateNoWindow = true;
                        }
                        m_InstallProcess.Start();
                        if (m_InstallProcess.StartInfo.FileName.IgnoreCaseContains("MSI Center M Installer")
                            || m_InstallProcess.StartInfo.FileName.IgnoreCaseContains("GamePad", "FW")
                            || CurrDrv.Name.IgnoreCaseContains("GamePad", "FW")
                            || CurrDrv.Guid.IgnoreCaseContains("GamePad", "FW")
                            || m_InstallProcess.StartInfo.FileName.IgnoreCaseContains("Controller", "FW")
							|| CurrDrv.Name.IgnoreCaseContains("Controller", "FW")
							|| CurrDrv.Guid.IgnoreCaseContains("Controller", "FW")
						)
						{
							try
							{
								SetForegroundWindow(m_InstallProcess.MainWindowHandle);
							}
							catch (Exception e)
							{
								Helpers.Log("Exception on SetForgroundWindow: " + e.Message);

							}
						}
						if (m_InstallProcess.StartInfo.RedirectStandardOutput)
                        {
                            m_InstallProcess.BeginOutputReadLine();
                            m_InstallProcess.BeginErrorReadLine();
                        }



                        int ctrProg = 0;
						int currWaitTime = 0;
                        int timeout = Timeout_For_Installing_Progress;
                        while (!m_InstallProcess.HasExited)
                        {
                            UpdateProgress((ctrProg < UpperBound_For_Installing_Progress ? ctrProg++ : UpperBound_For_Installing_Progress), ProgressStatusEnum.Installing, false);
                            if (ctrProg < 50)
                            {
								currWaitTime += 1000;
								SpinWait.SpinUntil(() => { return false; }, 1000);
                            }
                            else if (ctrProg < 80)
                            {
								currWaitTime += 1000;
								SpinWait.SpinUntil(() => { return false; }, 1000);
							}
                            else if (ctrProg < UpperBound_For_Installing_Progress)
                            {
								currWaitTime += 1000;
								SpinWait.SpinUntil(() => { return false; }, 1000);
							}
                            else
                            {
								currWaitTime += 1000;
								SpinWait.SpinUntil(() => { return false; }, 1000);
							}
                            if (CurrDrv.Type.IgnoreCaseEquals(Driver.DriverType.Graphics.GetDescription()) ||
                            CurrDrv.Name.IgnoreCaseContains("Intel", "Graphics"))
                            {
                                //Intel Graphics Driver needs longer timeout for installation
                                timeout = 1800000;
                            }
							if (currWaitTime >= timeout)
							{
                                m_ChildProcList = m_InstallProcess.GetChildProcesses();
								Helpers.Log("Installation timeout. Killing installation process and all child processes.");
								m_InstallProcess.Kill();
								break;
							}
						}
                        if (currWaitTime < timeout)
						{
                            m_ChildProcList = m_InstallProcess.GetChildProcesses();
						}
					}
					catch (Exception e)
                    {
                        Helpers.Log("[ERROR]: Failed to launch setup file. " + e.Message);
                        SetCurrentStatusAndSaveUpdateProgress(CurrDrv, Driver.ProcessStatus.InstallFailed);
                        InstallProcess_Exited(null, null);
                    }
                });
                thread.Start();
            }
            catch (Exception e)
            {
                Helpers.Log("[ERROR]: Failed to start installation thread. " + e.Message);
            }
        }

		private string ReplaceExecutableWithPath(String[] batContentsArray , String executableName, string fullPathOfExe)
		{
			for (int i = 0; i < batContentsArray.Length; i++)
			{
				if (batContentsArray[i]
                    .TrimStart()
                    .StartsWith(executableName + @" ", StringComparison.InvariantCultureIgnoreCase)
				)
				{
					batContentsArray[i] = batContentsArray[i]
                        .TrimStart()
                        .Replace(executableName + " ", fullPathOfExe + " ");
				}
				else if (batContentsArray[i]
					.TrimStart()
					.StartsWith(executableName + @"/", StringComparison.InvariantCultureIgnoreCase)
				)
				{
					batContentsArray[i] = batContentsArray[i]
						.TrimStart()
						.Replace(executableName + @"/", fullPathOfExe + " /");
				}
				else if (batContentsArray[i]
					.TrimStart()
					.StartsWith(executableName + @".exe ", StringComparison.InvariantCultureIgnoreCase)
				)
				{
					batContentsArray[i] = batContentsArray[i]
						.TrimStart()
						.Replace(executableName + ".exe ", fullPathOfExe + " ");
				}
				if (batContentsArray[i].IgnoreCaseContains(" "+executableName + " "))
				{
					batContentsArray[i] = batContentsArray[i].Replace(" " + executableName + " ", " " + fullPathOfExe + " ");
				}
				if (batContentsArray[i].IgnoreCaseContains(" " + executableName + ".exe "))
				{
					batContentsArray[i] = batContentsArray[i].Replace(" " + executableName + ".exe ", " " + fullPathOfExe + " ");
				}
				if (batContentsArray[i].IgnoreCaseContains(" " + executableName + "/"))
				{
					batContentsArray[i] = batContentsArray[i].Replace(" " + executableName + "/", " " + fullPathOfExe + " /");
				}
				
			}

			return string.Join(Environment.NewLine, batContentsArray);
		}

		private void InstallProcess_Exited(object sender, EventArgs e)
        {
            if (m_InstallProcess != null)
            {
                if (m_ChildProcList == null || (m_ChildProcList != null && m_ChildProcList.Count == 0))
                {
                    m_ChildProcList = m_InstallProcess.GetChildProcesses();
                }
            }
			if (m_ChildProcList != null
			&& m_ChildProcList.Count > 0
			)
			{
                int waitSetupMaxTime = 30000;
                TimeSpan tmsStartToWait = new TimeSpan(DateTime.Now.Ticks);
                TimeSpan tmsStillWaiting = new TimeSpan(DateTime.Now.Ticks);
				try
				{
					if (!m_ChildProcList.All(x => x.HasExited))
					{
						Helpers.Log("Wait for child process to exit.");
					}
					while (!m_ChildProcList.All(x => x.HasExited))
					{
                        var allSetupHasExited = true;
                        var procName = "";
						m_ChildProcList.ForEach((p) =>
						{
							if (!p.HasExited)
							{
								procName += "\"" + p.ProcessName + "\" ";
                                allSetupHasExited &= !(p.ProcessName.ToLower().Contains("setup"));
							}
                        });

                        tmsStillWaiting = new TimeSpan(DateTime.Now.Ticks);
                        var ts = tmsStillWaiting.Subtract(tmsStartToWait).Duration();
                        if (ts.TotalMilliseconds > waitSetupMaxTime || allSetupHasExited)
                        {
                            if (!allSetupHasExited)
                            {
                                Helpers.Log($"Timeout! The child process {procName} does not exit.");
                            }
                            break;
                        }

                        SpinWait.SpinUntil(
							() => {
								return false;
							}
							, 1000 // 1sec
						);
					}
				}
				catch (Exception ex)
				{
					Helpers.Log("Installation process exited with error: " + ex.Message);
				}
			}

			Helpers.Log("Installation finished.");
            UpdateProgress(100, ProgressStatusEnum.Installing, false);
            if (m_dataset.IsSuccessfullyInstalled(m_drvSelectedItem))
            {
                m_drvSelectedItem.InstalledVersion = m_drvSelectedItem.DisplayVersion;
                switch (m_drvSelectedItem.FoundIn)
                {
                    case Driver.FoundInLocalBy.NULL:
                        Helpers.Log("The latest version number appears in Registry or HardWareID.");
                        UpdateTestModeStatus("Installation finished. The latest version number appears in Registry or HardWareID.");
                        break;
                    case Driver.FoundInLocalBy.Registry:
                        Helpers.Log("The latest version number appears in Registry.");
                        UpdateTestModeStatus("Installation finished. The latest version number appears in Registry.");
                        break;
                    case Driver.FoundInLocalBy.HardWareID:
                        Helpers.Log("The latest version number appears in HardWareID.");
                        UpdateTestModeStatus("Installation finished. The latest version number appears in HardWareID.");
                        break;
                    case Driver.FoundInLocalBy.BIOS:
                        Helpers.Log("The latest version number appears in BIOS.");
                        UpdateTestModeStatus("Installation finished. The latest version number appears in BIOS.");
                        break;
                    case Driver.FoundInLocalBy.Name:
                        if (m_drvSelectedItem.Guid.StartsWith("dism", StringComparison.InvariantCultureIgnoreCase))
						{
                            UpdateTestModeStatus("Installation finished. The latest version number appears in drivers from pnputil.");
						}
                        break;
                }
                Action_AfterInstallCompleted(true);
                return;
            }
            else// Installation success only if the version is found in the registry - unless HardWareID is found because hardware has no installation registry.
            {
                switch (m_drvSelectedItem.FoundIn)
                {
                    case Driver.FoundInLocalBy.NULL:
                        Helpers.Log("The latest version number DOES NOT appears in Registry or HardWareID.");
                        UpdateTestModeStatus("Installation finished. The latest version number DOES NOT appears in Registry or HardWareID.");
                        if(m_drvSelectedItem.Guid.Equals("GEAR_DEVICE"))
						{
                            m_drvSelectedItem.InstalledVersion = m_drvSelectedItem.DisplayVersion;
						}
                        break;
                    case Driver.FoundInLocalBy.Registry:
                        Helpers.Log("The latest version number DOES NOT appears in Registry.");
                        UpdateTestModeStatus("Installation finished. The latest version number DOES NOT appears in Registry.");
                        break;
                    case Driver.FoundInLocalBy.HardWareID:
                        Helpers.Log("The latest version number DOES NOT appears in HardWareID."); 
                        UpdateTestModeStatus("Installation finished. The latest version number DOES NOT appears in HardWareID.");
                        break;
                    case Driver.FoundInLocalBy.BIOS:
                        Helpers.Log("The latest version number DOES NOT appears in BIOS.");
                        UpdateTestModeStatus("Installation finished. The latest version number DOES NOT appears in BIOS.");
                        break;
                    case Driver.FoundInLocalBy.Name:
                        if (m_drvSelectedItem.Guid.StartsWith("dism", StringComparison.InvariantCultureIgnoreCase))
                        {
                            UpdateTestModeStatus("Installation finished. The latest version number DOES NOT appears in drivers from pnputil.");
                        }
						break;
                }

                OpenFolderToSetupFiles(m_drvSelectedItem.TempFolderPath);
                Action_AfterInstallCompleted(false);
                return;//manually check
            }
        }

        private void Action_AfterInstallCompleted(bool isInstallCompleted)
        {
            DataCenter.IsInstalling = false;
            Helpers.Log("Process after install complete.");
            m_drvSelectedItem.InstallDate = DateTime.Now.ToString("yyyy.MM.dd");
            if (isInstallCompleted)
            {
                m_drvSelectedItem.CurrentStatus = Driver.ProcessStatus.InstallCompleted;
                FileProcess.DeleteFolder(m_drvSelectedItem.TempFolderPath);
                if (m_drvSelectedItem.ServerHasNewerVersion)
                {
                    m_drvSelectedItem.ServerHasNewerVersion = false;
                }
            }
            else
            {
                if (m_drvSelectedItem.CurrentStatus != Driver.ProcessStatus.UnzipFailed)
                    m_drvSelectedItem.CurrentStatus = Driver.ProcessStatus.InstallFailed;
            }
            m_dataset.DrvLst_InHistory.Insert(0, m_drvSelectedItem);
            m_dataset.SaveUpdateHistoryToFile(m_dataset.DrvLst_InHistory);

            m_iInstallCompleteCounter++;
            if (m_iInstallCompleteCounter >= m_DrvLst_Updating.Count)
			{
                Helpers.Log("All installation finished. Update NB's AP and Driver list.");
                m_dataset.RefreshApAndDrvList("Action_AfterInstallCompleted");
                lock (SyncObject)
                {
                    DataCenter.InstallResultCode = "Succeed";
                    DataCenter.InstallResultCode_Reason = @"All installation finished.";
                    DataCenter.IsInstalling = false;
                    DataCenter.IsPreInstallThreadBusy = false;
                    DataCenter.IsInstallThreadBusy = false;
                }
                Thread_Install.Interrupt();

                return;
            }
            else
            {
                Helpers.Log("unzip and install next item.");
                UnzipAndInstall();
            }
        }

        private double ParseFileSize(string value, int kb_value)
        {
            value = value.Trim(); //remove whitespace : "14GB"
            try
            {
                int i = 0;
                //for example 14GB >> i=2, "14".length() = 2, i=2 or 3, i=3 "14.5GB"
                for (i = value.Length - 1; i >= 0; i--)
                {
                    if (!Char.IsLetter(value, i))// get to first char not a letter, "D"
                    {
                        i = i + 1;
                        break;
                    }
                }
                double d = Double.Parse(value.Substring(0, i)); //14 , 14.5

                string suffix;
                if (i < value.Length)
                {
                    suffix = value.Substring(i).Trim().ToUpper(); //"GB"
                }
                else suffix = "bytes";

                //SizeSuffixes as every 1024
                int exp = -1;
                for (int j = 0; j < SizeSuffixes.Length; j++)
                {
                    if (SizeSuffixes[j] == suffix)
                    {
                        exp = j;
                        break;
                    }
                }

                if (exp < 0)
                {
                    throw new FormatException("Unknown file size extension " + suffix + ".");
                }
                return Math.Round(d * Math.Pow(kb_value, exp));
            }
            catch (Exception e)
            {
                throw new FormatException("Invalid file size format", e);
            }
        }

        //1024, 8 digit
        public String ToFileSize(double value)
        {
            String[] suffix = new string[] { "B", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };
            for (int i = 2; i < suffix.Length; i++)
            {
                if (value <= (Math.Pow(1024, i + 1)))
                {
                    return ThreeNonZeroDigits(value / Math.Pow(1024, i)) + " " + suffix[i];
                }
            }

            return ThreeNonZeroDigits(value / Math.Pow(1024, suffix.Length - 1)) + " " + suffix[suffix.Length - 1];
        }

        private static String ThreeNonZeroDigits(double value)
        {
            return value.ToString("0.00");
        }
        #endregion
    }
}
