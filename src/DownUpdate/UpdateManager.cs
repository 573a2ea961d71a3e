/*
 * Runs the startup update check: it asks the server for update info, stores the channel, agent and
 * address values the reply carries, and then, by the reply's code, either enters the game,
 * downloads and unzips resource diff packages, or fetches a full installer package. Each download
 * URL becomes a DownTask in HttpDownLoad's queue, and StartDown starts the queue; when a primary
 * URL fails, a backup URL is queued if one is given. While downloading, a repeating timer watches
 * reachability and pauses or resumes the queue, asking before continuing on mobile data. Download
 * progress, unzip progress and completion steps go through MainDriver.Invoke before touching UI or
 * the shared unzip counter. The enterGame callback given to CheckUpdate is kept, reused by each
 * retry, and finally called to continue into the game.
 */
using Assets.Plugins.Scripts.Comlib;
using Assets.Plugins.Scripts.Comlib.Tools;
using Assets.Plugins.Scripts.Login;
using Assets.Plugins.Scripts.SendLose;
using Assets.Plugins.Scripts.Util;
using LitJson;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

//*************************************
//热更新

/// <summary>
/// 更新逻辑控制器
/// 1.下载更新内容
/// 2.下载新包
/// </summary>

namespace Assets.Plugins.Scripts.DownUpdate
{
    /// <summary>
    /// Singleton through Single&lt;UpdateManager&gt;; its fields carry state across the check,
    /// download and unzip phases, and CheckUpdate resets only the check flags and the watch-timer
    /// key.
    /// </summary>
    class UpdateManager : Single<UpdateManager>
    {
        /// <summary>
        /// Reply codes: CODE_DIFF leads to the resource diff path and CODE_APP to the full-package
        /// path; any other code enters the game at once.
        /// </summary>
        private const string CODE_DIFF = "302";
        private const string CODE_APP = "301";

        /// <summary>
        /// Compared with the "AppType" system config in UnZipFile; per-file resource versions are
        /// saved only when it equals APP_TYPE_IPA.
        /// </summary>
        private const string APP_TYPE_APK = "1";
        private const string APP_TYPE_IPA = "2";

        private System.Action _enterGame;
        /// <summary>
        /// Local path of the full package, set by CheckAppNetWork; CheckNetWork reads its size on
        /// disk to show how much is left.
        /// </summary>
        private string _downFileName;
        /// <summary>
        /// Full-package size from the reply's "size" field, kept in the unit AutoKbOrMb treats as
        /// kilobytes.
        /// </summary>
        private float _totalSize = 0;
        /// <summary>
        /// Opened only from the missing-size alert in CheckAppNetWork, and only when the "pfName"
        /// config is "mcios".
        /// </summary>
        private string _appStoreURL = "https://itunes.apple.com/app/apple-store/idYOUR_APP_ID?pt=YOUR_PROVIDER_TOKEN";

        /// <summary>
        /// Reachability baseline for CheckNetWork; it is taken when the reply arrives and taken
        /// again each time the user confirms a download prompt.
        /// </summary>
        private NetworkReachability _netState = NetworkReachability.NotReachable;
        /// <summary>
        /// Set by the first CheckReturn after each CheckUpdate so that later replies to the same
        /// request are ignored.
        /// </summary>
        private bool _checkUpdateTag = false;
        /// <summary>
        /// Stays false until StartDown runs, so the network watcher does nothing during the check
        /// and the prompts.
        /// </summary>
        private bool _readyDownLoad = false;
        /// <summary>
        /// Timer handle for CheckNetWork; 0 until CheckReturn creates the timer.
        /// </summary>
        private uint _checkNetWorkKey = 0;
        /// <summary>
        /// Number of dots, 0 to 3, added to the "checking for update" label.
        /// </summary>
        private int _updateTime = 0;
        private uint _updateKey = 0;
        /// <summary>
        /// Count of diff zips still to be unzipped; it is set before the downloads start, and the
        /// last decrement to zero triggers completion.
        /// </summary>
        private int _unZipLeft = 0;

        public UpdateManager()
        {
        }

        /// <summary>
        /// Entry point, and also the retry path used by every error alert, which passes _enterGame
        /// back in.
        /// </summary>
        public void CheckUpdate(System.Action enterGame)
        {
            // Starts the checking-label animation on a 500 ms timer; HideCenterLabel or CheckError
            // removes it.
            _updateKey = EventQueue.AddTimer(0, 500, UpdateCenterLabel);
            _checkNetWorkKey = 0;
            _checkUpdateTag = false;
            _readyDownLoad = false;
            // A null callback keeps the one stored earlier, so retries cannot erase it.
            if (enterGame != null){
                _enterGame = enterGame;
            }

            //调用获取内部更新地址的接口
            string url = UrlUtil.GetUpdateUrl();
            // CheckReturn receives the parsed reply; CheckError handles a failed request.
            UrlUtil.AsynGet(url, CheckReturn, CheckError);
        }

        private void CheckReturn(JsonData jsonData)
        {
            // Only the first reply per CheckUpdate call is handled.
            if (_checkUpdateTag){
                return;
            }
            _checkUpdateTag = true;

            HideCenterLabel();
            // The reachability at reply time becomes the baseline for deciding later whether a
            // download began on Wi-Fi.
            _netState = Application.internetReachability;
            // Deletes any watcher left by an earlier check before adding a new one every 5 s, so
            // retries do not stack timers.
            EventQueue.DelTimer(_checkNetWorkKey);
            _checkNetWorkKey = EventQueue.AddTimer(5000, 5000, CheckNetWork);
            
            string code = JsonUtil.GetJsonString(jsonData, "code", JsonUtil.jsonNotNull);
            
            //客户端IP
            Main.clientIp = JsonUtil.GetJsonString(jsonData, "srcIp", JsonUtil.jsonOption);
            //服务器分配的渠道号
            Main.REAL_PFNUM = Convert.ToInt32(JsonUtil.GetJsonString(jsonData, "pfId", JsonUtil.jsonOption));
            //服务器分配的渠道名称
            Main.REAL_PFNAME = JsonUtil.GetJsonString(jsonData, "pfName", JsonUtil.jsonOption);
            //服务器分配的来源代理号
            Main.REAL_AGENTID = Convert.ToInt32(JsonUtil.GetJsonString(jsonData, "agentId", JsonUtil.jsonOption));
            //服务器分配的来源代理名称
            Main.REAL_AGENTNAME = JsonUtil.GetJsonString(jsonData, "agentName", JsonUtil.jsonOption);
            //upf域名压力分配
            Main.UPF_NUM = Convert.ToInt32(JsonUtil.GetJsonString(jsonData, "upf", JsonUtil.jsonOption));

            SystemConfig.gmUrl = JsonUtil.GetJsonString(jsonData, "gmUrl", JsonUtil.jsonOption);
            SystemConfig.resStaticAddr = JsonUtil.GetJsonString(jsonData, "resStatic", JsonUtil.jsonOption);
            // Persists the UPF number so it is available to other config readers.
            SystemConfig.SaveExtCfg("upfNum", Main.UPF_NUM.ToString());
            switch (code) {
                case CODE_DIFF:
                    GameSendLose.SendLose("10202");
                    // The diff path checks the network and the list first; the download starts
                    // only from that step's callback.
                    CheckDiffNetWork(jsonData, ()=> {
                        DownDiffPackage(jsonData,DiffPackageComplete,DiffPackageError);
                    });
                    break;
                case CODE_APP:
                    GameSendLose.SendLose("10204");
                    // On iPhone nothing is downloaded; the newPacket URL goes straight to
                    // InstallIpa.
                    if (Application.platform == RuntimePlatform.IPhonePlayer) {
                        string url = JsonUtil.GetJsonString(jsonData, "newPacket", JsonUtil.jsonNotNull);
                        InstallIpa(url);
                    } else {
                        CheckAppNetWork(jsonData, () => {
                            DownApp(jsonData, AppDownComplete, AppDownError);
                        });
                    }
                    break;
                // No update needed, so the game is entered directly.
                default:
                    GameSendLose.SendLose("10203");
                    CallEnterGame();
                    break;
            }
        }

        /// <summary>
        /// 监控当前网络状态
        /// 当前网络优先后，切到wifi也继续用4g流量下载，
        /// 如果wifi先，切到4g弹出提示框，
        /// </summary>
        private void CheckNetWork() {
            // Inert until StartDown has set _readyDownLoad.
            if (!_readyDownLoad) {
                return;
            }
            NetworkReachability netState = Application.internetReachability;
            // Pauses when the connection is lost, or when the download began on Wi-Fi and the
            // device is now on carrier data. The reverse move, from carrier to Wi-Fi, goes to the
            // resume branch. Example: a download starts on Wi-Fi and the device switches to 4G, so
            // the queue pauses and the user is prompted; accepting sets _netState to carrier data,
            // and later ticks no longer pause.
            if (netState == NetworkReachability.NotReachable || (_netState == NetworkReachability.ReachableViaLocalAreaNetwork && netState == NetworkReachability.ReachableViaCarrierDataNetwork)) {
                GLog.Info("[bad network,we have to pause downloading]");
                HttpDownLoad.Instance.Pause();
                // The remaining amount shown is _totalSize minus the bytes already written to
                // _downFileName.
                float completeSize = FileUtils.GetFileSize(_downFileName);
                string downMBLab = AutoKbOrMb(_totalSize - completeSize);
                SystemAlert.Instance.Show("剩余"+ downMBLab + "资源等待下载，建议在wifi环境下更新。\n确认下载？", ()=> {
                    _netState = Application.internetReachability;
                    HttpDownLoad.Instance.RestartDownloadTask();
                }, "确定");
            } else {
                // Clears any pause prompt once the network is acceptable, then resumes only if the
                // queue is actually paused.
                SystemAlert.Instance.Hide(true);
                if (!HttpDownLoad.Instance.IsPauseState()) {
                    return;
                }
                GLog.Info("[network resume,we try to resume download]");
                HttpDownLoad.Instance.RestartDownloadTask();
            }
        }

        private void CheckError()
        {
            GameSendLose.SendLose("10206");
            // Stops the label animation so it does not run behind the alert.
            EventQueue.DelTimer(_updateKey);
            string message = "连接不到服务器，是否重新连接";
            NetworkReachability netState = Application.internetReachability;
            // The message depends only on whether the device reports any reachability at all.
            if (netState == NetworkReachability.NotReachable) {
                message = "检测到本地网络不稳定，是否重新连接";
            }
            // Confirm restarts the whole check with the stored callback; cancel quits the app.
            SystemAlert.Instance.Show(message, ()=> {
                CheckUpdate(_enterGame);
            }, ()=> {
                Application.Quit();
            }, "确定", "取消");
        }

        /// <summary>
        /// 下载前检查网络情况
        /// </summary>
        /// <param name="jsonData"></param>
        /// <param name="downDiff"></param>
        private void CheckDiffNetWork(JsonData jsonData, System.Action downDiff) {
            //检查临时目录
            FileUtils.CreateDirectory(SystemConfig.DownPath);
            // UpdateList is required; each entry describes one diff zip.
            JsonData updateList = JsonUtil.GetJsonData(jsonData, "UpdateList", JsonUtil.jsonNotNull);
            int listLen = updateList.Count;
            // An empty list means nothing to download, so the game is entered.
            if (listLen > 0) {
                // On Wi-Fi the download starts without asking.
                if (_netState == NetworkReachability.ReachableViaLocalAreaNetwork) {
                    GameSendLose.SendLose("10402");
                    downDiff();
                } else {
                    // Otherwise the "size" fields are summed for the prompt; int.Parse throws on a
                    // missing or non-numeric size. Example: sizes 512 and 1536 sum to 2048, which
                    // AutoKbOrMb shows as "2MB".
                    float sumSize = 0;
                    for (int i = 0; i < listLen; i++) {
                        JsonData listData = updateList[i];
                        sumSize += int.Parse(JsonUtil.GetJsonString(listData, "size", JsonUtil.jsonOption));
                    }
                    var mbLab = AutoKbOrMb(sumSize);
                    GameSendLose.SendLose("10403");
                    SystemAlert.Instance.Show(
                        "检测到新版本更新，总大小为" + mbLab + "，需要更新后方能进行游戏。\n" +
                        "建议使用WIFI网络下载新版本。",
                        () => {
                            // The baseline is refreshed right after the download starts, so the
                            // watcher compares later changes against the network the user
                            // accepted.
                            downDiff();
                            _netState = Application.internetReachability;
                        }, () => {
                            Application.Quit();
                        }, "确定", "取消");
                }
            } else {
                CallEnterGame();
            }
        }

        /// <summary>
        /// 下载差异包
        /// </summary>
        /// <param name="jsonData"></param>
        /// <param name="downComplete"></param>
        private void DownDiffPackage(JsonData jsonData, System.Action<JsonData> downComplete, System.Action downError) {
            GameSendLose.SendLose("10405");
            //获取一堆下载地址，循环来一个一个下载，下载完成后，解压zip包放到本地的散列文件路径下
            JsonData updateList = JsonUtil.GetJsonData(jsonData, "UpdateList", JsonUtil.jsonNotNull);
            int listLen = updateList.Count;
            // The counter must be set before any task is queued, because each successful unzip
            // decrements it.
            _unZipLeft = listLen;
            GameSendLose.SendLose("10404");
            for (int i = 0; i < listLen; i++) {
                JsonData listData = updateList[i];
                string url = JsonUtil.GetJsonString(listData, "url", JsonUtil.jsonNotNull);
                string url2 = JsonUtil.GetJsonString(listData, "url2", JsonUtil.jsonNotNull);
                string md5 = JsonUtil.GetJsonString(listData, "sign", JsonUtil.jsonOption);
                // Position label such as "2/3", passed to the progress display.
                var mLab = (i + 1) + "/" + listLen;
                // A successful download goes straight to unzipping; completion happens only when
                // the last unzip ends.
                DownByUrl(url, mLab,md5,(DownTask callTask)=> {
                    UnZipFile(callTask, downComplete, jsonData);
                },(DownTask failTask)=> {
                    GameSendLose.SendLose("10409");
                	GLog.Warning("下载差异包1失败：" + url);
                    // With a backup URL, a second task is queued and StartDown is called again so
                    // the queue runs it; without one, the failure is only reported and logged.
                    if (!string.IsNullOrEmpty(url2)) {
                        DownByUrl(url2, mLab, md5, (DownTask callTask2) => {
                            UnZipFile(callTask2, downComplete, jsonData);
                        }, (DownTask failTask2) => {
                            GameSendLose.SendLose("10410");
                            GLog.Warning("下载差异包2失败：" + url2);
                        });
                        StartDown(downError);
                    }
                });
            }
            // The queue starts only when at least one task was added.
            if (listLen > 0) {
                StartDown(downError);
            }
        }

        /// <summary>
        /// 差异下载完成
        /// </summary>
        private void DiffPackageComplete(JsonData jsonData) {
            Single<ApkLoading>.Instance.SetNoUseInfoShow(true);
            // Stops the network watcher, since downloading is over.
            CloseCheckNetWork();
            //需要保存版本号，根据zip包依次保存
            JsonData updateList = JsonUtil.GetJsonData(jsonData, "UpdateList", JsonUtil.jsonNotNull);
            int listLen = updateList.Count;
            if (listLen > 0) {
                // The saved resource version is the highest "version" among the entries; for
                // versions 5, 7 and 6 it saves 7. int.Parse throws on a value that is not a
                // number.
                int lastVersion = 0;
                for (int i = 0; i < listLen; i++) {
                    JsonData listData = updateList[i];
                    string versionStr = listData["version"].ToString();
                    int version = int.Parse(versionStr);
                    if (version >= lastVersion) {
                        lastVersion = version;
                    }
                }
                SystemConfig.SaveResVersion(lastVersion.ToString());
                GameSendLose.SendLose("10406");
                GLog.Info("--->保存版本号：" + lastVersion);
                SystemConfig.SaveExtCfg();
                // Clears the temporary download folder after the version is saved.
                FileUtils.Delete(SystemConfig.DownPath, null, true);
            }
            // The game is entered whether or not the list had entries.
            CallEnterGame();
        }
        private void DiffPackageError() {
            GameSendLose.SendLose("10408");
            CloseCheckNetWork();
            // Confirm restarts the whole check; cancel quits.
            SystemAlert.Instance.Show("下载差异包失败，是否重新下载", ()=> {
                CheckUpdate(_enterGame);
            },()=> {
                Application.Quit();
            }, "确定", "取消");
        }

        private void UnZipFile(DownTask task, System.Action<JsonData> completeAction, JsonData jsonData) {
            string zipPath = task.fileName;
            // Zips are extracted into the outside resource path, which is created first if needed.
            string downPath = SystemConfig.OutsideResPath;
            FileUtils.CreateDirectory(downPath);
            // Progress is num/total; for example num 30 of total 120 shows 0.25. The UI update
            // goes through MainDriver.Invoke.
            Tools.Zip.UnZip(zipPath, downPath, (long total, long num)=> {
                Single<MainDriver>.Instance.Invoke(()=> {
                    float rate = (float)num / total;
                    Single<ApkLoading>.Instance.ShowProgress("正在安装游戏数据", rate);
                });
            },(List<string> files)=> {
                // Only IPA builds record a version for each extracted file.
                if (SystemConfig.GetSysCfg("AppType") == APP_TYPE_IPA) {
                    Single<MainDriver>.Instance.Invoke(()=> {
                        SaveResVersion(files, zipPath);
                    });
                }
                Single<MainDriver>.Instance.Invoke(()=> {
                    //最后一个包解压完才进游戏
                    if (--_unZipLeft == 0) {
                        completeAction(jsonData);
                    }
                });
            });
        }

        private void SaveResVersion(List<string> files,string fileName) {
            try {
                // The version is the last underscore-separated part of the zip name: "res_12.zip"
                // gives "res_12" and then 12.
                string ver = Path.GetFileNameWithoutExtension(fileName);
                string[] verArr = ver.Split('_');
                int newVer = int.Parse(verArr[verArr.Length - 1]);
                // Each extracted file path becomes a PlayerPrefs key holding that version.
                for (int i = 0; i < files.Count; i++) {
                    string file = files[i];
                    PlayerPrefs.SetInt(file, newVer);
                }
                PlayerPrefs.Save();
            } catch (Exception err) {
                GLog.Error("保存版本号错误" + fileName + "\n" + err.Message);
            }
        }

        /// <summary>
        /// 下载前检查网络情况
        /// </summary>
        /// <param name="jsonData"></param>
        /// <param name="downApp"></param>
        private void CheckAppNetWork(JsonData jsonData,System.Action downApp) {
            //检查临时目录
            FileUtils.CreateDirectory(SystemConfig.DownPath);
            // "size" is optional here; a missing value or the text "null" means the package cannot
            // be downloaded in the app.
            string sizeStr = JsonUtil.GetJsonString(jsonData, "size", JsonUtil.jsonOption);
            GameSendLose.SendLose("10301");
            if (string.IsNullOrEmpty(sizeStr) || (sizeStr.ToLower()=="null")) {
                // The alert quits on confirm, opening the store page first only for the "mcios"
                // platform name.
                SystemAlert.Instance.Show("检测到有新版本，请前往商店进行更新！\n（错误码：1204502）", ()=> {
                    if (SystemConfig.GetSysCfg("pfName").Equals("mcios")) {
                        GameSendLose.SendLose("10302");
                        Application.OpenURL(_appStoreURL);
                    }
                    Application.Quit();
                }, "确定");
            } else {
                // Convert.ToInt32 throws on non-numeric text; the result is stored as a float for
                // the size arithmetic.
                float fileSize = Convert.ToInt32(sizeStr);
                _totalSize = fileSize;
                _downFileName = GetFileNameByJsonData(jsonData);
                // A file already on disk from an earlier attempt switches the prompt to the
                // remaining amount. Example: fileSize 20480 with 5120 done leaves 15360, shown as
                // "15MB".
                var completeSize = FileUtils.GetFileSize(_downFileName);
                string mbLab;
                var title = string.Empty;
                if (completeSize > 0) {
                    mbLab = AutoKbOrMb(fileSize - completeSize);
                    title = "当前有新的游戏版本，剩余" + mbLab + "资源等待下载,建议在WIFI环境下更新。\n确认下载？";
                } else {
                    mbLab = AutoKbOrMb(fileSize);
                    title = "检测到新版本更新，总大小为" + mbLab + "，需要更新后方能进行游戏。\n建议使用WIFI网络下载新版本。";
                }
                SystemAlert.Instance.Show(title, () => {
                    // The baseline is refreshed before the download, so the watcher judges changes
                    // against the network in use when the user confirmed.
                    _netState = Application.internetReachability;
                    downApp();
                }, () => {
                    Application.Quit();
                }, "确定", "取消");
            }
        }

        /// <summary>
        /// 下载安装包
        /// </summary>
        /// <param name="jsonData"></param>
        /// <param name="downError"></param>
        private void DownApp(JsonData jsonData, System.Action<JsonData> downComplete, System.Action downError) {
            GameSendLose.SendLose("10207");
            string url = JsonUtil.GetJsonString(jsonData, "newPacket", JsonUtil.jsonNotNull);
            string url2 = JsonUtil.GetJsonString(jsonData, "newPacket2", JsonUtil.jsonNotNull);
            // Unlike diff entries, the full package requires a "sign" value.
            string md5 = JsonUtil.GetJsonString(jsonData, "sign", JsonUtil.jsonNotNull);
            var mLab = "1/1";
            // Success is routed through MainDriver.Invoke before downComplete runs.
            DownByUrl(url, mLab, md5,(DownTask succTask)=> {
                Single<MainDriver>.Instance.Invoke(()=> {
                    downComplete(jsonData);
                });
            },(DownTask failTask)=> {
                GameSendLose.SendLose("10212");
                GLog.Warning("下载APP url1失败：" + url);
                // A backup URL gets its own task and another StartDown; without one, the failure
                // is only reported and logged.
                if (!string.IsNullOrEmpty(url2)) {
                    DownByUrl(url2, mLab, md5, (DownTask succTask2) => {
                        Single<MainDriver>.Instance.Invoke(() => {
                            downComplete(jsonData);
                        });
                    }, (DownTask failTask2) => {
                        GameSendLose.SendLose("10213");
                        GLog.Warning("下载APP url2失败：" + url2);
                    });
                    StartDown(downError);
                }
            });
            StartDown(downError);
        }
        private void AppDownComplete(JsonData jsonData) {
            GameSendLose.SendLose("10208");
            Single<ApkLoading>.Instance.SetNoUseInfoShow(true);
            CloseCheckNetWork();
            string url = JsonUtil.GetJsonString(jsonData, "newPacket", JsonUtil.jsonNotNull);
            // Rebuilds the local path with the same naming as DownByUrl, from the newPacket URL.
            string clientFileName = FileUtils.GetFileName(url, '/').Split('?')[0];
            string file = SystemConfig.DownPath + "/" + clientFileName;
            string fileExt = Path.GetExtension(clientFileName);
            if (Application.platform == RuntimePlatform.IPhonePlayer) {
                // A wrong extension is only logged; installation still proceeds.
                if(fileExt.ToLower() != ".ipa") {
                    GLog.Warning("此时应该安装IPA，但下载到的文件却不是IPA，检查一下文件类型："+ clientFileName);
                }
                GameSendLose.SendLose("10211");
                InstallIpa(file);
            } else if (Application.platform == RuntimePlatform.Android) {
                if (fileExt.ToLower() != ".apk") {
                    GLog.Warning("此时应该安装APK，但下载到的文件却不是APK，检查一下文件类型：" + clientFileName);
                }
                GameSendLose.SendLose("10210");
                InstallApk(file);
            } else {
                GLog.Warning("当前未支持该设备类型：" + Application.platform);
            }
        }
        private void AppDownError() {
            GameSendLose.SendLose("10209");
            CloseCheckNetWork();
            SystemAlert.Instance.Show("下载完整包失败，是否重新下载", () => {
                CheckUpdate(_enterGame);
            },()=> {
                Application.Quit();
            }, "确定", "取消");
        }

        /// <summary>
        /// 安装apk包
        /// </summary>
        /// <param name="apkFilePath"></param>
        private void InstallApk(string apkFilePath) {
            GLog.Info("开始安装：" + apkFilePath);
            // Installation is handed to the Java side through JavaIosBridge.
            Single<JavaIosBridge>.Instance.CallJava("InstallAPK", apkFilePath);
            // The app quits one second after starting the install.
            EventQueue.AddTimer(1000,0,()=> {
                Application.Quit();
            });
        }

        /// <summary>
        /// 安装IPa包
        /// </summary>
        /// <param name="ipaFilePath"></param>
        private void InstallIpa(string ipaFilePath) {
            GLog.Info("开始安装：" + ipaFilePath);
            // Debug builds install from a manifest link; release builds send the player to the App
            // Store and quit.
            if (SystemConfig.IsDebug) {
                // The URL must carry "?v="; the text after it is the version used in the manifest
                // link, for example "game.ipa?v=123" gives "123".
                int index = ipaFilePath.LastIndexOf("?v=");
                if (index == -1) {
                    Single<SystemAlert>.Instance.Show("ios更新完整包，请到发版页面下载安装", () => {
                        Application.Quit();
                    }, "确定");
                    return;
                }
                string fileVer = ipaFilePath.Substring(index + 3);
                string url = "itms-services://?action=download-manifest&url=https://ios.static.game.example/" + fileVer + "/" + Main.GetAgentName() + "_" + Main.GetPfName() + "_test.plist";
                Single<SystemAlert>.Instance.Show("ios更新完整包，点击确定安装新版本！", () => {
                    Application.OpenURL(url);
                }, "确定");
            } else {
                Single<SystemAlert>.Instance.Show("亲爱的玩家，我们已经发布了全新版本，请到AppStore下载最新版本，以获得更好的体验！", () => {
                    Application.Quit();
                }, "确定");
            }
        }

        /// <summary>
        /// 根据下载link，获取下载文件名
        /// </summary>
        /// <param name="jsonData"></param>
        /// <returns></returns>
        private string GetFileNameByJsonData(JsonData jsonData) {
            string url = JsonUtil.GetJsonString(jsonData, "newPacket", JsonUtil.jsonNotNull);
            // Keeps the last path segment without its query, so ".../pkg/game.apk?t=1" becomes
            // "game.apk" under DownPath; this must match DownByUrl so the partial-size check finds
            // the same file.
            string clientFileName = FileUtils.GetFileName(url, '/').Split('?')[0];
            return SystemConfig.DownPath + "/" + clientFileName;
        }

        /// <summary>
        /// 根据链接下载文件
        /// </summary>
        /// <param name="url"></param>
        /// <param name="succFun"></param>
        /// <param name="failFun"></param>
        private void DownByUrl(string url, string mLab, string md5, System.Action<DownTask> succFun, System.Action<DownTask> failFun) {
            // The primary and backup URLs for one package give the same local path when their file
            // names match.
            string clientFileName = FileUtils.GetFileName(url, '/').Split('?')[0];
            string clientFile = SystemConfig.DownPath + "/" + clientFileName;
            DownTask callTask = new DownTask {
                url = url,
                fileName = clientFile,
                mLab = mLab,
                Progress = OnProgress,
                CompleteFunc = succFun,
                FailFunc = failFun,
                md5 = md5
            };
            // Only queues the task; nothing downloads until StartDown.
            HttpDownLoad.Instance.AddDownQueue(callTask);
        }

        private void StartDown(System.Action downError) {
            // Turns on the network watcher for the rest of the session.
            _readyDownLoad = true;
            // The success callback is empty, because completion is handled by each task's
            // CompleteFunc; queue failure is routed through Invoke to downError.
            HttpDownLoad.Instance.StartDownloadTask(() => {
                
            }, ()=> {
                Single<MainDriver>.Instance.Invoke(downError);
            });
        }

        /// <summary>
        /// 下载进度
        /// </summary>
        /// <param name="rate"></param>
        /// <param name="mLab"></param>
        /// <param name="size"></param>
        private void OnProgress(float rate, string mLab, string size) {
            Single<MainDriver>.Instance.Invoke(()=> {
                // Shows the progress bar each time progress is reported during a download.
                Single<ApkLoading>.Instance.SetNoUseInfoShow(false);
                Single<ApkLoading>.Instance.ShowProgress("正在下载资源：<color=#f2e6ceff>"+ size + "</color>", rate);
            });
        }

        /// <summary>
        /// 自动以KB或MB 返回
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static string AutoByteOrMb(double size) {
            string mbLab;
            // The input is in bytes: 524288 gives "512KB", 1572864 gives "1.5MB".
            if (size < 1048576) {
                size = Math.Round(size / 1024);
                mbLab = size + "KB";
            } else {
                size = Math.Round(size / 1048576, 1);
                mbLab = size + "MB";
            }
            return mbLab;
        }

        /// <summary>
        /// The input is in kilobytes: 800 gives "800KB", 1536 gives "1.5MB". Math.Round(double)
        /// rounds halves to even, so 2.5 shows as "2KB".
        /// </summary>
        public static string AutoKbOrMb(double kb) {
            string mbLab;
            if (kb < 1024) {
                kb = Math.Round(kb);
                mbLab = kb + "KB";
            } else {
                kb = Math.Round(kb / 1024, 1);
                mbLab = kb + "MB";
            }
            return mbLab;
        }

        private void CallEnterGame() {
            _enterGame();
        }

        private void CloseCheckNetWork() {
            // Removes the CheckNetWork timer created in CheckReturn.
            EventQueue.DelTimer(_checkNetWorkKey);
        }

        private void UpdateCenterLabel() {
            string pointLab = string.Empty;
            for (int i = 0; i < _updateTime; i++) {
                pointLab += ".";
            }
            Single<ApkLoading>.Instance.ShowCenterLabel("正在检查更新" + pointLab);
            // Cycles the dot count 0, 1, 2, 3, 0: at 3 the increment gives 4, which is greater
            // than 3 and resets to 0.
            _updateTime = (++_updateTime > 3) ? 0 : _updateTime;
        }

        private void HideCenterLabel() {
            // The timer is removed before the label is hidden, so the next tick cannot show it
            // again.
            EventQueue.DelTimer(_updateKey);
            Single<ApkLoading>.Instance.HideCenterLabel();
        }
    }
}
