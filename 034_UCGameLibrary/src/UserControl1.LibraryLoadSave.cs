/*
 * Loads, merges and saves the game library shown by this control, and handles choosing a custom
 * background for the selected game. InitialMainGameLibrary fills GL_Items in a fixed order: a
 * headline entry at index 0, then restored runtime entries that TryValidateAndSyncGame keeps, then
 * newly found games from the parsed game-data JSON that lofdelete.dat does not block, and an
 * add-game entry last. SaveMainGameLibrary writes the whole GL_Items list back to the runtime
 * file, including the two special entries, which is why loading drops the first and last saved
 * records. Image loading goes through two LoadImageSafely overloads and LoadAnimationFrame, and
 * the named argument at each call chooses the overload.
 */
using NamedPipeClientLib;
using Newtonsoft.Json;
using SharedData;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace UC_GameLibrary
{
    /// <summary>
    /// UserControl1.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        /// <summary>
        /// Lets the user pick a background image for the game named in uc_gp_game_name. Around the
        /// modal file dialog it sets DialogOP to "1" and back to "0" on both outcomes. Unless
        /// DeviceStatusUserSet reads "0", it also switches the control mode to desktop before the
        /// dialog and back to PELRAVEL mode after it. On accept the new image is applied to the
        /// matching entries and shown. On cancel the radio buttons fall back to default when the
        /// game has no custom background yet.
        /// </summary>
        private void Uc_gp_gi_bgsetting_custom_radiobtn_Click(object sender, RoutedEventArgs e)
        {
            string DeviceStatusUserSetValue = "";
            bool bCheck1st;
            try
            {
                // Any exception here, including one from ToString, is caught and logged.
                DeviceStatusUserSetValue = SharedData.API.GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\OsdEditor", "DeviceStatusUserSet", "1").ToString();
            }
            catch (System.Exception ex)
            {
                LoggerToFile.WriteAsync("GetRegValue failed:" + ex.Message + ".");
            }
            // DialogOP is written through the named-pipe client under HKLM. It stays "1" while the
            // dialog is open and is set back to "0" on both the accept and cancel paths. The
            // returned bool is only logged, so a failed write does not stop the dialog.
            bCheck1st = NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKLM, @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\", "DialogOP", "1");
            LoggerToFile.WriteAsync($"Set DialogOP 1 before OP: {bCheck1st}.");
            // The desktop-mode switch and the later return to PELRAVEL mode both happen only when
            // DeviceStatusUserSet is not "0". If reading the registry fails, the value stays empty
            // and the switch still happens.
            if ("0" != DeviceStatusUserSetValue) { //快捷鍵 觸發 switch control mode
                byte[] controlModeResult_1call = SharedData.API.SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("GoToDesktopMode"));
                LoggerToFile.WriteAsync("GoToDesktopMode command returns: " + Encoding.UTF8.GetString(controlModeResult_1call));
            }
            // ShowDialog blocks until the window closes, and making the main window its Owner
            // keeps the dialog in front of it. bResult and filename are read from this same
            // instance afterwards.
            _wnd_openDialog = new WndOpenDialog(2);// 參數為app index value
            _wnd_openDialog.Owner = Application.Current.MainWindow;
            _wnd_openDialog.ShowDialog();
            // The registry flag and control mode are restored before any image work, so an
            // exception while applying the image cannot leave DialogOP at "1".
            if (_wnd_openDialog.bResult == true)
            {
                bCheck1st = NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKLM, @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\", "DialogOP", "0");
                LoggerToFile.WriteAsync($"Set DialogOP 1 before OP: {bCheck1st}.");
                if ("0" != DeviceStatusUserSetValue) //還原 control mode
                {
                    byte[] controlModeResult = SharedData.API.SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("GoToPELRAVELMode"));
                    LoggerToFile.WriteAsync("GoToPELRAVELMode command returns: " + Encoding.UTF8.GetString(controlModeResult));
                }
                // filename is used as a full path: new Uri below throws UriFormatException for a
                // relative path, and the catch further down logs it.
                string fullFilePath = _wnd_openDialog.filename;
                string fileNameWithoutExt = Path.GetFileNameWithoutExtension(fullFilePath);
                string fileNameWithExt = Path.GetFileName(fullFilePath);

                try
                {
                    int iindex = 0;
                    // The three lists are searched in a nested way, each time by case-insensitive
                    // Id equal to the game name text. GL_Items is updated only after a match in
                    // glItems, and Manipulate_GL_Items only after a match in GL_Items. Each list
                    // gets its own BitmapImage built from the same path.
                    foreach (Item gITem in glItems)
                    {
                        if (gITem.Id.Equals(uc_gp_game_name.Text, StringComparison.OrdinalIgnoreCase))
                        {
                            gITem.BackgroundSetting = true;
                            gITem.BgImageSource = new BitmapImage(new Uri(fullFilePath));

                            int iIndex = 0;
                            foreach (Item GITem in GL_Items)
                            {
                                if (GITem.Id.Equals(uc_gp_game_name.Text, StringComparison.OrdinalIgnoreCase))
                                {
                                    GITem.BackgroundSetting = true;
                                    GITem.BgImageSource = new BitmapImage(new Uri(fullFilePath));
                                    int iii = 0;
                                    foreach (Item Manipulate_GL_Item in Manipulate_GL_Items)
                                    {
                                        if (Manipulate_GL_Item.Id.Equals(uc_gp_game_name.Text, StringComparison.OrdinalIgnoreCase))
                                        {
                                            Manipulate_GL_Item.BackgroundSetting = true;
                                            Manipulate_GL_Item.BgImageSource = new BitmapImage(new Uri(fullFilePath));
                                            break;
                                        }
                                        iii++;
                                    }
                                    try
                                    {
                                        // Shows only the file name with extension, e.g.
                                        // C:\Pics\sky.jpg gives sky.jpg.
                                        uc_gp_gi_bgsetting_custom_txt.Text = System.IO.Path.GetFileName(fullFilePath);

                                    }
                                    catch (System.Exception ex)
                                    {
                                        uc_gp_gi_bgsetting_custom_txt.Text = "";
                                        Console.WriteLine(ex.Message);
                                    }

                                    uc_gp_gi_backingSetting_img.Visibility = Visibility.Visible;
                                    // iIndex counts the position of GITem in GL_Items, so this
                                    // shows the image just assigned to the matched entry.
                                    uc_gp_gi_backingSetting_img.Source = GL_Items[iIndex].BgImageSource;

                                    break;
                                }
                                iIndex++;
                            }
                            break;
                        }
                        iindex++;
                    }
                }
                catch (System.Exception ex)
                {
                    LoggerToFile.WriteAsync($"glItems[uc_gl_itemcontrols.SelectedIndex] failed: {ex.Message}.");
                }
                // Runs after the try block whether or not a matching entry was found, and
                // refreshes the background from the entry selected in listView_GL.
                UpdateBackground(Manipulate_GL_Items[listView_GL.SelectedIndex]);
            }
            else
            {
                //確定背景尚未更換
                bCheck1st = NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKLM, @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\", "DialogOP", "0");
                LoggerToFile.WriteAsync($"Set DialogOP 0 before OP: {bCheck1st}.");
                if ("0" != DeviceStatusUserSetValue) //還原 control mode
                {
                    byte[] controlModeResult = SharedData.API.SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("GoToPELRAVELMode"));
                    LoggerToFile.WriteAsync("GoToPELRAVELMode command returns: " + Encoding.UTF8.GetString(controlModeResult));
                }
                // Stays false when no entry matches the game name or the search throws; in both
                // cases the radio buttons are reset to default below.
                bool bFlag = false;
                try
                {
                    int iindex = 0;
                    foreach (Item gITem in glItems)
                    {
                        if (gITem.Id.Equals(uc_gp_game_name.Text, StringComparison.OrdinalIgnoreCase))
                        {
                            bFlag = gITem.BackgroundSetting;
                            break;
                        }
                        iindex++;
                    }
                }
                catch (System.Exception ex)
                {
                    LoggerToFile.WriteAsync($"glItems[uc_gl_itemcontrols.SelectedIndex] failed: {ex.Message}.");
                }
                // A cancelled dialog keeps the custom radio button checked only when the game
                // already had a custom background. Otherwise the selection reverts, so the buttons
                // match the item state.
                if (bFlag == false)
                {
                    uc_gp_gi_bgsetting_custom_radiobtn.IsChecked = false;
                    uc_gp_gi_bgsetting_default_radiobtn.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// When the warning becomes visible, keyboard focus moves to its button. IsVisible also
        /// turns false when an ancestor is hidden. Setting the element's own Visibility to Hidden
        /// then keeps it hidden when the ancestor is shown again.
        /// </summary>
        private void Uc_gl_grid_addgame_warning_message_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (uc_gl_grid_addgame_warning_message.IsVisible)
            {
                uc_gl_grid_addgame_warning_btn.Focus();
            }
            else
            {
                uc_gl_grid_addgame_warning_message.Visibility = Visibility.Hidden;
            }
            return;
        }
        #region SubFunctions

        /// <summary>
        /// Rebuilds GL_Items from scratch. Each phase has its own try/catch, so a bad runtime file
        /// still lets parsed games and the add-game entry load. The add-game entry is appended even
        /// when both phases fail.
        /// </summary>
        private void InitialMainGameLibrary()
        {
            // Index 0 of the returned list is used as the headline entry. IdentificationCode "game
            // library" marks it, just as "add game" marks the last entry.
            GL_Items = Item.GetItems(1);
            string headline = this.FindResource("String_main_gl_headline") as string;
            GL_Items[0].Id = headline.ToUpper();
            GL_Items[0].ImageType = "0";
            GL_Items[0].IdentificationCode = "game library";

            //Runtime-Load Data
            try
            {
                if (System.IO.File.Exists(pathOfRunTimeDataFile))
                {
                    // A file holding the JSON literal null deserializes to null, which is replaced
                    // by an empty list.
                    List<ItemSave> RTList = JsonConvert.DeserializeObject<List<ItemSave>>(File.ReadAllText(pathOfRunTimeDataFile, Encoding.UTF8)) ?? new List<ItemSave>();
                    // More than two records are needed because the saved list begins with the
                    // headline entry and ends with the add-game entry. For example, a saved list
                    // [headline, A, B, add game] has four records and becomes [A, B] after the two
                    // removals. A file holding only the two special entries adds nothing.
                    if (RTList.Count > 2)
                    {
                        try
                        {
                            RTList.RemoveAt(RTList.Count - 1);
                            RTList.RemoveAt(0);

                            // Duplicates are collapsed by exact, case-sensitive Id, keeping the
                            // first entry. The dictionary built later from GL_Items ignores case
                            // and keeps the first of two Ids that differ only in case.
                            RTList = RTList.GroupBy(x => x.Id).Select(g => g.First()).ToList();
                        }
                        catch (Exception ex)
                        {
                            LoggerToFile.WriteAsync("RTList cleanup failed: " + ex.Message);
                        }

                        try
                        {
                            RTList = RTList.GroupBy(x => x.Id).Select(g => g.First()).ToList();
                        }
                        catch (Exception ex)
                        {
                            LoggerToFile.WriteAsync("Remove duplicate failed: " + ex.Message);
                        }

                        if (RTList.Count != 0)
                        {

                            // Maps each parsed game's executable path, or its launch URI, to its
                            // data. Keys compare case-insensitively, so paths that differ only in
                            // letter case hit the same entry.
                            Dictionary<string, GameData_Common> pgDict = new Dictionary<string, GameData_Common>(StringComparer.OrdinalIgnoreCase);
                            if (System.IO.File.Exists(pathOfParseGameDataFile))
                            {
                                List<GameData_Common> pgList = JsonConvert.DeserializeObject<List<GameData_Common>>(File.ReadAllText(pathOfParseGameDataFile, Encoding.UTF8)) ?? new List<GameData_Common>();

                                // 進入字典之前，先清除 PG 清單內的重複項
                                try
                                {
                                    // Keeps the first record for each DisplayName, compared
                                    // case-sensitively.
                                    pgList = pgList.GroupBy(x => x.DisplayName).Select(g => g.First()).ToList();
                                }
                                catch (Exception ex)
                                {
                                    LoggerToFile.WriteAsync("Remove duplicate failed: " + ex.Message);
                                }

                                // 將解析出來的 PG 清單放入字典內 (以 EXE 路徑或啟動 URI 為 Key)
                                foreach (GameData_Common pgData in pgList)
                                {
                                    // DisplayIcon becomes the key only when it ends in ".exe" in
                                    // any letter case; otherwise LaunchUri does. For example, a
                                    // DisplayIcon ending in "game.EXE" is the key, while one
                                    // ending in ".ico" leaves LaunchUri as the key.
                                    string pgKey = (!string.IsNullOrEmpty(pgData.DisplayIcon) && pgData.DisplayIcon.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                                                   ? pgData.DisplayIcon : pgData.LaunchUri;

                                    // Empty keys are never stored, and when two records share a
                                    // key the first one stays.
                                    if (!string.IsNullOrEmpty(pgKey) && !pgDict.ContainsKey(pgKey))
                                    {
                                        pgDict[pgKey] = pgData;
                                    }
                                }
                            }

                            // 核查 Runtime 記錄
                            foreach (ItemSave iM in RTList)
                            {
                                // Each record is handled in its own try, so one failing record is
                                // logged and skipped without stopping the rest.
                                // TryValidateAndSyncGame may rename iM.Id to the parsed
                                // DisplayName, which is what lets the second phase find this entry
                                // by name.
                                try
                                {
                                    // 1. 執行核查與同步 (如果回傳 false 代表無效或解安裝，略過)
                                    if (!TryValidateAndSyncGame(iM, pgDict)) continue;

                                    // LastExecuteDate 轉換
                                    if (string.IsNullOrEmpty(iM.LastExecuteDate))
                                    {
                                        // A missing LastExecuteDate is filled with the current
                                        // time in en-US format, the same format used for
                                        // CreateDate of new items.
                                        iM.LastExecuteDate = DateTime.Now.ToString(new CultureInfo("en-US"));
                                    }

                                    // 將 ItemSave 轉為 Item 並指派 WPF 圖像來源
                                    Item it = new Item()
                                    {
                                        Id = iM.Id,
                                        FileExePath = iM.FileExePath,
                                        WorkPath = iM.WorkPath,
                                        Index = iM.Index,
                                        CreateDate = iM.CreateDate,
                                        LastExecuteDate = iM.LastExecuteDate,
                                        Publisher = iM.Publisher,
                                        GameCover = iM.GameCover,
                                        BackgroundSetting = iM.BackgroundSetting,
                                        ImageType = iM.ImageType,
                                        ImageSourceIcon = null,
                                    };

                                    // Fills all four image properties of the new Item. It may also
                                    // reset GameCover, BackgroundSetting and ImageType when a
                                    // saved custom image no longer loads.
                                    AssignImagesToRuntimeItem(iM, it);

                                    // 計算 UI 主題顏色
                                    try
                                    {
                                        // Unescaping turns sequences such as %20 in the URI path
                                        // back into characters, so the path can be opened as a
                                        // file. A null ImageSource or UriSource throws here and is
                                        // logged, leaving LGBrush unset.
                                        string iconPath = System.Uri.UnescapeDataString(it.ImageSource.UriSource.AbsolutePath)?.Replace("file:///", "") ?? "";
                                        it.LGBrush = CalculateIconColor(iconPath);
                                    }
                                    catch (Exception)
                                    {
                                        LoggerToFile.WriteAsync($"Runtime get icon failed: {it.ImageSource}");
                                    }

                                    // Restored entries keep their saved order after the headline
                                    // entry.
                                    GL_Items.Add(it);
                                }
                                catch (Exception ex)
                                {
                                    LoggerToFile.WriteAsync("pathOfParseGameDataFile RTList item processing failed: " + ex.Message);
                                }
                            }
                            LoggerToFile.WriteAsync("parse runtime success.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure reading or parsing the runtime file ends this phase; entries already
                // added stay in GL_Items.
                LoggerToFile.WriteAsync("Initial main GL runtime failed: " + ex.Message);
            }

            try
            {
                try
                {
                    // Second phase: the parsed game-data file is read again, this time without
                    // removing duplicate names, and merged into the entries restored above.
                    if (System.IO.File.Exists(pathOfParseGameDataFile))
                    {
                        List<GameData_Common> pgList = JsonConvert.DeserializeObject<List<GameData_Common>>(File.ReadAllText(pathOfParseGameDataFile, Encoding.UTF8))
                                              ?? new List<GameData_Common>();
                        // New added game
                        HashSet<string> deletedIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        // Ids of the ItemSave records in lofdelete.dat, compared
                        // case-insensitively, stop a parsed game from being added as a new entry.
                        // They do not stop updates to entries already present.
                        string lofDeleteDataFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"PELRAVEL\NormeLor\Game Library\Data\lofdelete.dat");
                        if (File.Exists(lofDeleteDataFile))
                        {
                            var deletedList = JsonConvert.DeserializeObject<List<ItemSave>>(File.ReadAllText(lofDeleteDataFile, Encoding.UTF8)) ?? new List<ItemSave>();
                            foreach (var deletedItem in deletedList)
                            {
                                deletedIds.Add(deletedItem.Id);
                            }
                        }
                        // 將 Runtime 既有項目建立成字典，供後續同步更新
                        Dictionary<string, Item> existingItemsDict = GL_Items.GroupBy(item => item.Id, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

                        // existingItemsDict is built once before this loop from the headline and
                        // restored entries. It is keyed case-insensitively by Id, keeps the first
                        // entry for each key, and does not include entries added inside the loop.
                        foreach (GameData_Common gdc in pgList)
                        {
                            // 檢查該遊戲圖示路徑是否為空或檔案不存在，如果是，則記錄錯誤並直接跳過
                            if (string.IsNullOrEmpty(gdc.IconLocation) || !System.IO.File.Exists(gdc.IconLocation))
                            {
                                LoggerToFile.WriteAsync($"Game {gdc.DisplayName}, can't get icon location (File missing or empty).");
                                continue;
                            }
                            // 檢查 runtime 資料(快取資料)與遊戲實體關聯性
                            Item existingItem;
                            // The match is by DisplayName against Id. The icon check above runs
                            // first, so a game whose icon file is missing is skipped entirely: an
                            // entry already restored for it is kept but not refreshed.
                            bool isExistInCache = existingItemsDict.TryGetValue(gdc.DisplayName, out existingItem);
                            bool isInDeletedIds = deletedIds.Contains(gdc.DisplayName);
                            try
                            {
                                if (isExistInCache)
                                {
                                    // 若該遊戲條目遊戲在 runtime 已經存在，則進行即時資料更新
                                    UpdateExistingGame(existingItem, gdc);
                                }
                                else if (!isInDeletedIds)
                                {
                                    // 如果是全新發現的遊戲且不在 lofdelete 黑名單內，則建立全新的 Item 並放入前端
                                    Item newItem = CreateNewGameItem(gdc);
                                    if (newItem != null)
                                    {
                                        GL_Items.Add(newItem);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Exceptions from image loading in UpdateExistingGame or
                                // CreateNewGameItem land here, and that game is logged and
                                // skipped. A partly updated existing entry keeps the changes made
                                // before the throw.
                                LoggerToFile.WriteAsync("pathOfParseGameDataFile PGList item processing failed: " + ex.Message);
                            }
                        }
                        LoggerToFile.WriteAsync("parse game success.");
                    }
                }
                catch (Exception ex)
                {
                    LoggerToFile.WriteAsync("Initial main GL pg failed: " + ex.Message);
                }
            }
            catch (Exception ex)
            {
                LoggerToFile.WriteAsync("Initial main GL pg failed: " + ex.Message);
            }
            // The add-game entry must stay last, as the headline entry must stay first, because
            // the loader removes the first and last saved records.
            string uc_gl_headline_addgame = this.FindResource("String_main_gl_AddGame_headline") as string;

            Item addGameItem = new Item()
            {
                Id = uc_gl_headline_addgame.ToUpper(),
                FileExePath = string.Empty,
                ImageSource = new BitmapImage(new Uri("pack://application:,,,/UC_GameLibrary;component/Images/ic_ico_addgame.png")),
                BgImageSource = new BitmapImage(new Uri("pack://application:,,,/UC_GameLibrary;component/Images/bg_default.png")),
                Default_ImageSource = new BitmapImage(new Uri("pack://application:,,,/UC_GameLibrary;component/Images/ic_ico_addgame.png")),
                Default_BgImageSource = new BitmapImage(new Uri("pack://application:,,,/UC_GameLibrary;component/Images/bg_default.png")),
                CreateDate = DateTime.Now.ToString(new CultureInfo("en-US")),
                LastExecuteDate = string.Empty,
                Publisher = "default",
                ImageType = "0",
                IdentificationCode = "add game"
            };
            GL_Items.Add(addGameItem);
            LoggerToFile.WriteAsync("parse game success done...");
        }
        /// <summary>
        /// Refreshes an entry already in GL_Items from its parsed data. Store images are applied
        /// only when both the large cover file and the background file exist. In that case the
        /// default images are always replaced, while the shown images are replaced only where the
        /// user has not set a custom cover or background. Publisher is always overwritten, and
        /// WorkPath only when blank.
        /// </summary>
        private void UpdateExistingGame(Item item, GameData_Common gdc)
        {
            // Steam is recognised by "Steam App" in KeyPath with a case-sensitive Contains, and
            // Xbox by Publisher ignoring case. The other stores are recognised by text in
            // DisplayIcon. File.Exists returns false for null or empty paths, so missing locations
            // skip the image update.
            bool isSwitchStore = gdc.KeyPath?.Contains("Steam App") == true ||
                                 gdc.Publisher?.Equals("xbox", StringComparison.OrdinalIgnoreCase) == true ||
                                 gdc.DisplayIcon?.IgnoreCaseContains("ubisoft") == true ||
                                 gdc.DisplayIcon?.IgnoreCaseContains("epic") == true ||
                                 gdc.DisplayIcon?.IgnoreCaseContains("gog galaxy") == true;

            if (isSwitchStore && File.Exists(gdc.BigLVLocation) && File.Exists(gdc.BgLocation))
            {
                if (item.GameCover == false)
                {
                    // These calls match the overload with debugDecodeWidth, which has no
                    // try/catch. An unreadable file therefore throws out of this method before
                    // Publisher and WorkPath are updated.
                    item.ImageSource = LoadImageSafely(gdc.BigLVLocation, debugDecodeWidth: 400);
                }
                item.Default_ImageSource = LoadImageSafely(gdc.BigLVLocation, debugDecodeWidth: 400);

                if (item.BackgroundSetting == false)
                {
                    item.BgImageSource = LoadImageSafely(gdc.BgLocation, debugDecodeWidth: 1920);
                }
                item.Default_BgImageSource = LoadImageSafely(gdc.BgLocation, debugDecodeWidth: 1920);
                // ImageType "1" is set only together with the store images and stays unchanged
                // when either file is missing.
                item.ImageType = "1";
            }

            // 同步 Publisher，並在安裝路徑為空時補上
            item.Publisher = gdc.Publisher;
            if (string.IsNullOrWhiteSpace(item.WorkPath))
            {
                item.WorkPath = gdc.InstallLocation;
            }
        }
        /// <summary>
        /// Builds a new entry from a parsed game. BlueStack entries take CreateDate from
        /// CompareData and always use LaunchUri as the executable path. Other entries use
        /// DisplayIcon when it ends in ".exe".
        /// </summary>
        private Item CreateNewGameItem(GameData_Common gdc)
        {
            bool isBS = gdc.Publisher?.Equals("BlueStack", StringComparison.OrdinalIgnoreCase) == true;
            bool isValid = (File.Exists(gdc.BigLVLocation) && File.Exists(gdc.BgLocation));
            // The image branches below are tested in order. BlueStack, or a missing cover or
            // background file, overrides everything else, and a game matching both the store flags
            // and Steam takes the store branch.
            bool isSteam = gdc.KeyPath?.Contains("Steam App") == true;
            // 商城遊戲旗標 (Xbox, Ubisoft, Epic, GOG)
            bool isSwitchStoreAnimationGame = gdc.Publisher?.Equals("xbox", StringComparison.OrdinalIgnoreCase) == true ||
                                              gdc.DisplayIcon?.IgnoreCaseContains("ubisoft") == true ||
                                              gdc.DisplayIcon?.IgnoreCaseContains("epic") == true ||
                                              gdc.DisplayIcon?.IgnoreCaseContains("gog galaxy") == true;
            Item newItem = new Item()
            {
                Id = gdc.DisplayName,
                WorkPath = gdc.InstallLocation,
                Index = 0,
                CreateDate = (isBS == true) ? gdc.CompareData : DateTime.Now.ToString(new CultureInfo("en-US")),
                Publisher = gdc.Publisher,
                ImageSourceIcon = null
            };

            // 執行檔路徑為空時，取協議路徑 (如 GOG 平台)
            string anExecutePathResult = isBS ? string.Empty : gdc.DisplayIcon;
            // For example, a DisplayIcon of C:\Games\Run.exe is used directly. An empty
            // DisplayIcon, or one ending in .ico, falls back to LaunchUri, which may be a protocol
            // URI.
            newItem.FileExePath = (!string.IsNullOrEmpty(anExecutePathResult) && anExecutePathResult.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                                  ? anExecutePathResult : gdc.LaunchUri;

            // 圖示與背景指派邏輯
            if (isBS == true || isValid == false)
            {
                // The background uses the packaged default image. The icon file exists here
                // because the caller skips games without one.
                newItem.ImageSource = LoadImageSafely(gdc.IconLocation, debugDecodeWidth: 400);
                newItem.BgImageSource = LoadImageSafely("pack://application:,,,/UC_GameLibrary;component/Images/bg_default.png", debugDecodeWidth: 1920);
            }
            else if (isSwitchStoreAnimationGame)
            {
                // Store covers and backgrounds are decoded at reduced width to limit memory.
                // LoadAnimationFrame returns null instead of throwing when a file is missing.
                newItem.ImageSource = LoadAnimationFrame(gdc.BigLVLocation, true);
                newItem.BgImageSource = LoadAnimationFrame(gdc.BgLocation, false);
                newItem.ImageType = "1";
            }
            else if (isSteam)
            {
                newItem.ImageSource = LoadImageSafely(gdc.BigLVLocation, debugDecodeWidth: 400);
                newItem.BgImageSource = LoadImageSafely(gdc.BgLocation, debugDecodeWidth: 1920);
                newItem.ImageType = "1";
            }

            // When none of the branches applies (a non-store, non-Steam game with both files
            // present), no image or ImageType is assigned above. The defaults then copy whatever
            // the new Item already holds, and they share the same BitmapImage objects as the shown
            // images.
            newItem.Default_ImageSource = newItem.ImageSource;
            newItem.Default_BgImageSource = newItem.BgImageSource;

            // 色彩亮度分析
            try
            {
                // IconLocation is non-empty here because the caller skips games without an
                // existing icon file.
                string iconPath = gdc.IconLocation.Replace("file:///", "");
                newItem.LGBrush = CalculateIconColor(iconPath);
            }
            catch (Exception ex)
            {
                LoggerToFile.WriteAsync($"Failed to get icon color for {gdc.IconLocation}: {ex.Message}");
            }

            return newItem;
        }

        // 以 OnLoad 快取載入圖片 (debugDecodeWidth 目前未使用)
        private BitmapImage LoadImageSafely(string uriPath, int? debugDecodeWidth = null)
        {
            // OnLoad reads the whole image during EndInit, so the file is not held open
            // afterwards. Freeze makes the image read-only and usable from other threads. Nothing
            // is caught, so a bad URI or an unreadable file throws to the caller.
            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            bi.CacheOption = BitmapCacheOption.OnLoad;
            bi.UriSource = new Uri(uriPath, UriKind.RelativeOrAbsolute);
            bi.EndInit();
            bi.Freeze();
            return bi;
        }
        /// <summary>
        /// Decides whether a restored runtime record stays in the library, returning true to keep
        /// it. A platform game is kept when its path or launch URI is a key in pgDict, and then
        /// takes the parsed DisplayName as its Id; failing that, it is kept when its file exists.
        /// Other records are kept only when FileExePath names an existing file.
        /// </summary>
        private bool TryValidateAndSyncGame(ItemSave im, Dictionary<string, GameData_Common> pgDict)
        {
            // 1. 判斷是否為快捷方式類 (.lnk)
            bool isShortcut = im.Id?.Contains("lnk") == true || im.FileExePath?.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase) == true;

            // 2. 判斷是否為一般核心 EXE 或平台執行檔
            bool isValidExeRegular = im.FileExePath?.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) == true;
            string exePath = im.FileExePath;

            // 處理 GOG 平台的管道特例
            if (im.FileExePath?.IgnoreCaseContains("GOG") == true)
            {
                // For a GOG command line, the text after " /command=runGame " becomes the lookup
                // key, so "A /command=runGame B" gives "B". Without that separator, exePath stays
                // the full FileExePath.
                string[] paths = im.FileExePath.Split(new[] { " /command=runGame " }, StringSplitOptions.None);
                if (paths.Length > 1) exePath = paths[1];
            }

            // Paths ending in ".exe" and store launch URIs found in pgDict count as platform
            // games; any other entry needs a file to exist at that exact path.
            bool isPlatformExist = (isValidExeRegular || pgDict.ContainsKey(exePath ?? "")) && (im.Publisher?.IgnoreCaseContains("XBox") == true ||
                                 im.FileExePath?.IgnoreCaseContains("Steam") == true ||
                                 im.FileExePath?.IgnoreCaseContains("Ubisoft") == true ||
                                 im.FileExePath?.IgnoreCaseContains("uplay") == true ||
                                 im.FileExePath?.IgnoreCaseContains("Epic") == true ||
                                 im.FileExePath?.Contains("--instance Pie64") == true ||
                                 im.FileExePath?.IgnoreCaseContains("GOG") == true);

            if (isPlatformExist)
            {
                // 若為平台遊戲，直接進行 PG 字典檢索
                if (pgDict.TryGetValue(exePath ?? "", out GameData_Common pgMatch))
                {
                    // 套用 PG 最新的 DisplayName
                    if (im.Id != pgMatch.DisplayName)
                    {
                        im.Id = pgMatch.DisplayName;
                    }
                    return true;
                }

                // 字典中找不到該平台遊戲
                if (im.FileExePath?.Contains("--instance Pie64") == false) // 若是模擬器，有些不是真實的執行檔，僅對非模擬器執行實體檔案存活檢查
                {
                    if (!System.IO.File.Exists(im.FileExePath))
                    {
                        LoggerToFile.WriteAsync($"Platform EXE missing and not in PG List: {im.FileExePath}");
                        return false; // 從 UI 中移除該殘影
                    }
                    return true;
                }
            }
            else // 一般核心遊戲、DMM、DownPath 等
            {
                // File.Exists returns false for a null path, so a record without FileExePath is
                // dropped here.
                if (!System.IO.File.Exists(im.FileExePath))
                {
                    LoggerToFile.WriteAsync($"Standard EXE missing: {im.FileExePath}");
                    return false; // 執行檔不存在
                }
                return true;
            }

            // Reached only by a platform record whose FileExePath contains "--instance Pie64" and
            // that has no pgDict match. Such records are dropped rather than checked on disk.
            return false;
        }

        /// <summary>
        /// Rebuilds the four image properties from saved paths. A saved custom cover or background
        /// that no longer loads falls back to the default and clears GameCover or
        /// BackgroundSetting, so the next save stores the default state. Only backgrounds have a
        /// packaged fallback; a missing default icon leaves the image null.
        /// </summary>
        private void AssignImagesToRuntimeItem(ItemSave im, Item it)
        {
            // Base 初始化
            it.Default_ImageSource = LoadImageSafely(im.Default_ImageSource, fallbackUri: null);
            it.Default_BgImageSource = LoadImageSafely(im.Default_BgImageSource, fallbackUri: "pack://application:,,,/UC_GameLibrary;component/Images/bg_default.png");

            // 指派來源與版型控制
            if (im.GameCover == true)
            {
                it.ImageSource = LoadImageSafely(im.ImageSource, fallbackUri: null);
                if (it.ImageSource == null)
                {
                    it.ImageSource = LoadImageSafely(im.Default_ImageSource, fallbackUri: null);
                    // ImageType "0" goes with the default icon once the custom cover is dropped.
                    it.ImageType = "0";
                    it.GameCover = false;
                }
            }
            else
            {
                it.ImageSource = LoadImageSafely(im.Default_ImageSource, fallbackUri: null);
            }

            if (im.BackgroundSetting == true)
            {
                it.BgImageSource = LoadImageSafely(im.BgImageSource, fallbackUri: null);
                if (it.BgImageSource == null)
                {
                    it.BgImageSource = LoadImageSafely(im.Default_BgImageSource, fallbackUri: "pack://application:,,,/UC_GameLibrary;component/Images/bg_default.png");
                    it.BackgroundSetting = false;
                }
            }
            else
            {
                it.BgImageSource = LoadImageSafely(im.Default_BgImageSource, fallbackUri: "pack://application:,,,/UC_GameLibrary;component/Images/bg_default.png");
            }
        }

        /// <summary>
        /// Returns an image for primaryUri, else for fallbackUri, else null. Any failure with the
        /// primary is swallowed, such as a missing file found when OnLoad reads it at EndInit; only
        /// a failing fallback is logged. For example, a deleted custom background with the
        /// bg_default pack URI as fallback yields the packaged image.
        /// </summary>
        private BitmapImage LoadImageSafely(string primaryUri, string fallbackUri = null)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(primaryUri))
                {
                    BitmapImage bi = new BitmapImage();
                    bi.BeginInit();
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.UriSource = new Uri(primaryUri, UriKind.RelativeOrAbsolute);
                    bi.EndInit();
                    bi.Freeze();
                    return bi;
                }
            }
            catch (Exception)
            {

            }

            // 主要路徑失敗或無效時，退回安全的 Pack URI
            if (!string.IsNullOrWhiteSpace(fallbackUri))
            {
                try
                {
                    BitmapImage bi = new BitmapImage();
                    bi.BeginInit();
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.UriSource = new Uri(fallbackUri, UriKind.RelativeOrAbsolute);
                    bi.EndInit();
                    bi.Freeze();
                    return bi;
                }
                catch (Exception ex)
                {
                    LoggerToFile.WriteAsync($"Image loading totally failed for fallback {fallbackUri}: {ex.Message}");
                }
            }

            return null;
        }

        // 專門對 Xbox、Ubisoft、Epic、GOG 處理大圖載入
        private BitmapImage LoadAnimationFrame(string filePath, bool bGameCover)
        {
            // Unlike the LoadImageSafely overloads, a missing file returns null here; other load
            // errors still throw.
            if (!System.IO.File.Exists(filePath)) return null;

            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            bi.UriSource = new Uri(filePath, UriKind.RelativeOrAbsolute);
            // Setting only DecodePixelWidth keeps the aspect ratio. For example, a 3840 by 2160
            // background decodes to 1920 by 1080, and a cover decodes 400 pixels wide.
            if (bGameCover == true)
                bi.DecodePixelWidth = 400;
            else
                bi.DecodePixelWidth = 1920;
            bi.CacheOption = BitmapCacheOption.OnLoad;
            bi.EndInit();
            bi.Freeze();
            return bi;
        }
        /// <summary>
        /// Queues the save on the control's dispatcher with BeginInvoke and returns at once, so the
        /// file may not be written yet when this method returns. Every path sets
        /// bSaveGameLibraryFinished to false. The headline and add-game entries are saved too, and
        /// the loader relies on them being the first and last records.
        /// </summary>
        private void SaveMainGameLibrary()
        {
            string jso = "";
            try
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        // 先凍結當前 UI Thread 上的所有遊戲資料物件
                        List<Item> frozenGLItems = GL_Items.ToList();
                        List<ItemSave> RTList = new List<ItemSave>();

                        foreach (Item iItem in frozenGLItems)
                        {
                            try
                            {
                                // Image properties are stored as unescaped URI paths, and the
                                // saved ImageSourceIcon is always null.
                                ItemSave itemSave = new ItemSave
                                {
                                    GameCover = iItem.GameCover,
                                    BackgroundSetting = iItem.BackgroundSetting,
                                    ImageSourceIcon = null,
                                    Id = iItem.Id,
                                    FileExePath = iItem.FileExePath,
                                    WorkPath = iItem.WorkPath,
                                    Index = iItem.Index,
                                    CreateDate = iItem.CreateDate,
                                    LastExecuteDate = iItem.LastExecuteDate,
                                    Publisher = iItem.Publisher,
                                    ImageType = iItem.ImageType
                                };

                                // --- 【安全與 Null 偵錯護城河】---
                                if (iItem.ImageSource != null)
                                {
                                    try
                                    {
                                        // When the image has no UriSource, the access throws and
                                        // the field is left unset. The empty catch lets the rest
                                        // of the record still be saved.
                                        itemSave.ImageSource = Uri.UnescapeDataString(iItem.ImageSource.UriSource.AbsolutePath);
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        // With no shown icon, the default icon's path is saved in
                                        // its place, so the next load still finds a cover path.
                                        itemSave.ImageSource = Uri.UnescapeDataString(iItem.Default_ImageSource.UriSource.AbsolutePath);
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }

                                if (iItem.Default_ImageSource != null)
                                {
                                    // Each image field is saved on its own, so a failure leaves
                                    // just that field null.
                                    try { itemSave.Default_ImageSource = Uri.UnescapeDataString(iItem.Default_ImageSource.UriSource.AbsolutePath); }
                                    catch (Exception) { itemSave.Default_ImageSource = null; /* 安全縮手 */ }
                                }

                                if (iItem.BgImageSource != null)
                                {
                                    try { itemSave.BgImageSource = Uri.UnescapeDataString(iItem.BgImageSource.UriSource.AbsolutePath); }
                                    catch (Exception ex)
                                    {
                                    }
                                }
                                if (iItem.Default_BgImageSource != null)
                                {
                                    try { itemSave.Default_BgImageSource = Uri.UnescapeDataString(iItem.Default_BgImageSource.UriSource.AbsolutePath); }
                                    catch (Exception ex) { itemSave.Default_BgImageSource = null; }
                                }

                                RTList.Add(itemSave);
                            }
                            catch (Exception ex)
                            {
                                // A record that fails to build is left out of the saved list.
                                Console.WriteLine(ex.Message);
                            }
                        }

                        // jso is declared outside the lambda so the catch below can forward
                        // whatever was serialized. It is still empty if SerializeObject itself
                        // threw.
                        jso = JsonConvert.SerializeObject(RTList);

                        // The whole file is overwritten with the new list.
                        File.WriteAllText(pathOfRunTimeDataFile, jso, Encoding.UTF8);
                        bSaveGameLibraryFinished = false;
                    }
                    catch (Exception ex)
                    {
                        // When writing the file fails, the JSON is sent to the component loader as
                        // a SetRunTimeData message instead.
                        DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("SetRunTimeData:" + jso));
                        bSaveGameLibraryFinished = false;
                        Console.WriteLine(ex.Message);
                    }
                }));
            }
            catch (Exception ex)
            {
                // Only a failure to queue the work reaches this catch; errors inside the queued
                // work are handled in the lambda.
                LoggerToFile.WriteAsync("Runtime save errors: " + ex.Message);
                bSaveGameLibraryFinished = false;
            }
        }
        #endregion
    }
}
