/*
 * Keeps a local cache of asset bundles in step with a server file list and downloads whatever is
 * missing or out of date. PrepareDownload reads the packaged list from Resources and indexes the
 * cache directory on a worker thread. StartRequiredDownload then fetches and decrypts
 * filelist.csv. CreateDownloadTask waits for both steps before CheckFileList splits the entries
 * into bundles needed now and deferred bundles, and deletes stale cache files.
 * DownloadAssetsBundleQueue keeps at most MaxClients downloads in flight and reports through three
 * callbacks. StartLagDownload and BoostLagDownload fetch the deferred bundles by tuning shared
 * static throttle fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO; 
using System.Linq;
using System.Text.RegularExpressions;
using DG.Tweening;
using JallaRio.Framework;
using ProtoCoder.Protodata;
using UnityEngine;
using Application = UnityEngine.Application;
using Debug = UUNI.Utilities.Debugger;
using Gateway = JallaRio.ServiceClient.Gateway;
using PackageManager = UUNI.Utilities.PackageManager;

namespace JallaRio.AssetFrameWork
{
    /// <summary>
    /// Singleton component whose three public callbacks are invoked without null checks, so each
    /// must be assigned before StartRequiredDownload runs.
    /// </summary>
    public class AssetsDownloader : SingletonMono<AssetsDownloader>
    {
        /// <summary>
        /// Receives true when required bundles are ready; when nothing needed downloading it
        /// receives whether stale cache files were deleted.
        /// </summary>
        public System.Action<bool> OnDownLoadFinish;
        /// <summary>
        /// Receives a decryption exception, the gateway's error, or a generic exception when a
        /// bundle failed on both attempts.
        /// </summary>
        public System.Action<Exception> OnFaild;
        /// <summary>
        /// Arguments are (downloaded count, total count); the first call is (0, total) just before
        /// the queue starts.
        /// </summary>
        public System.Action<int, int> ProgressChanged;

        /// <summary>
        /// One file found in or written to the cache directory; Valid turns true once the server
        /// list confirms its MD5, and CheckFileList deletes the file of any entry left false.
        /// </summary>
        public class CacheFile
        {
            public string Fullname;
            public string Md5;
            public bool Valid;
        }

        private const string FilelistName = "filelist.csv";
        private readonly List<BundleFileInfo> _currentDownloadFileList = new List<BundleFileInfo>();
        private readonly List<BundleFileInfo> _lagDownloadFileList = new List<BundleFileInfo>();
        /// <summary>
        /// Packaged bundle name to MD5, read from the list in Resources.
        /// </summary>
        private readonly Dictionary<string, string> _streamAssetsFileList = new Dictionary<string, string>();
        /// <summary>
        /// Bundle name, the cache-relative path without its ___md5 suffix, to its cache entry;
        /// filled by the worker thread in GetCacheMd5 and updated by download callbacks.
        /// </summary>
        private readonly Dictionary<string, CacheFile> _cacheFileList = new Dictionary<string, CacheFile>();
        /// <summary>
        /// Bundles now in flight, keyed by name; its count is what gets compared with MaxClients.
        /// </summary>
        private readonly Dictionary<string, BundleFileInfo> _downloadingBundleList = new Dictionary<string, BundleFileInfo>();
        /// <summary>
        /// Names finished in the current queue run, used as the progress numerator; the Contains
        /// check makes a retried bundle count once.
        /// </summary>
        private readonly List<string> _downloadedBundle = new List<string>();
        private bool _loadStreamAssetsFileListComplete = false;
        private bool _getCacheMd5Complete = false;

        /// <summary>
        /// Set once the required bundles are present; a later StartRequiredDownload then finishes
        /// at once, and StartLagDownload does nothing until it is set.
        /// </summary>
        private bool _requiredDownloadCompletion = false;
        private int _quantity = 0;
        /// <summary>
        /// Highest level fetched immediately; entries with a higher level go to the deferred list.
        /// </summary>
        private static int _level = 0;
        /// <summary>
        /// Throttle shared by every queue run: MaxClients caps concurrent downloads, LowSpeed makes
        /// a full queue wait one second instead of a frame, and BackGroundDownLoad suppresses
        /// progress and completion reports.
        /// </summary>
        public static bool BackGroundDownLoad = false;
        public static bool LowSpeed = false;
        public static int MaxClients = 30;

        /// <summary>
        /// Returns the MD5 recorded for a cached bundle name, or an empty string when the name is
        /// not indexed.
        /// </summary>
        public string GetChcheMd5(string file)
        {
            return _cacheFileList.ContainsKey(file) ? _cacheFileList[file].Md5 : String.Empty;
        }

        /// <summary>
        /// Must be called before StartRequiredDownload, because CreateDownloadTask only proceeds
        /// once the packaged-list flag and the cache-index flag are both set.
        /// </summary>
        public void PrepareDownload()
        {
            _requiredDownloadCompletion = false;
            // The packaged file list is read whenever bundles are used, so that packaged files are not
            // downloaded again; CreateDownloadTask waits for it.
            if (Game.Current.ResourcesFile != Game.ResourcesFiles.Primary)
            {
                LoadFileListFromStreamAssets();  
            }
            // Indexing runs on a worker thread, so this method returns while the cache dictionary
            // is still being filled.
            GetCacheMd5(Config.CacheDirectory);
        }

        /// <summary>
        /// Fetches the server file list and starts downloading every bundle whose level is at or
        /// below the given level.
        /// </summary>
        public void StartRequiredDownload(int level)
        {
            Debug.Debug("检查{0}级以前的资源", level);
            _level = level;
            // A repeat call after completion skips the network, although the new level is still
            // stored.
            if (_requiredDownloadCompletion)
            {
                OnDownLoadFinish.Invoke(true);
                return;
            }
            Gateway.DownloadFile(FilelistName, (or, bytes) =>
            {
                // Only a null Error together with ErrorCode 1 goes on; any other result reports
                // or.Error, which can be null when only the code differs.
                if (or.Error == null && or.ErrorCode == 1)
                {
                    try
                    {
                         // The list arrives encrypted; a decryption failure goes to OnFaild and no
                         // task is created.
                         bytes = UUNI.Utilities.Cryptography.Decrypt(bytes);
                    }
                    catch (Exception e)
                    {
                        OnFaild.Invoke(e);
                        return;
                    }
                    // Runs as a coroutine so it can wait for the asynchronous work that
                    // PrepareDownload started.
                    StartCoroutine(CreateDownloadTask(bytes));
                }
                else
                {
                    OnFaild.Invoke(or.Error);
                }
            });
        }

        /// <summary>
        /// Deferred bundles are fetched only after the required set completed and only over a local
        /// area network connection, using one client, background mode and one-second waits.
        /// </summary>
        public void StartLagDownload()
        {
            if (!_requiredDownloadCompletion || Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork)
            {
                return;
            }
            if (_lagDownloadFileList.Count > 0)
            {
                MaxClients = 1;
                BackGroundDownLoad = true;
                LowSpeed = true;
                StartCoroutine(DownloadAssetsBundleQueue(_lagDownloadFileList));
            }
        }

        /// <summary>
        /// Raises the throttle of a running queue, which rereads these fields each loop, or starts
        /// the deferred queue when nothing runs; returns false only when nothing runs and nothing
        /// is deferred.
        /// </summary>
        public bool BoostLagDownload()
        {
            MaxClients = 10;
            BackGroundDownLoad = false;
            LowSpeed = false;
            // _waitDownloadBundleList stays null until the first queue run.
            if (_downloadingBundleList.Count == 0 && (_waitDownloadBundleList == null || _waitDownloadBundleList.Count == 0))
            {
                if (_lagDownloadFileList.Count > 0)
                {
                    StartCoroutine(DownloadAssetsBundleQueue(_lagDownloadFileList));
                    return true;
                }
                return false;
            }
            return true;
        }

        private void LoadFileListFromStreamAssets()
        {
            _loadStreamAssetsFileListComplete = false;
            StartCoroutine(LoadFileListFromStreamAssetsAsyn());
        }

        /// <summary>
        /// Each usable line has at least three comma-separated fields; only the name and MD5 are
        /// kept, and a repeated name overwrites the earlier value.
        /// </summary>
        private IEnumerator LoadFileListFromStreamAssetsAsyn()
        {
            const char comma = ',';
            // Resources.Load takes the path without an extension, so this looks for a per-platform
            // filelist asset under Resources.
            string path = string.Format("{0}/filelist", PackageManager.GetPlatform());
            var ta = Resources.Load<TextAsset>(path);
            if (ta == null)
            {
                Debug.Error("Can't find \"{0}\" in \"Resources\" folder.", path);
                yield break;
            }
            using (var reader = new StreamReader(new MemoryStream(ta.bytes)))
            {
                while (!reader.EndOfStream)
                {
                    string line = reader.ReadLine();
                    if (string.IsNullOrEmpty(line))
                    {
                        continue;
                    }
                    string[] splits = line.Split(comma);
                    if (splits.Length < 3)
                    {
                        continue;
                    }
                    _streamAssetsFileList[splits[0]] = splits[1];
                }
            }
            _loadStreamAssetsFileListComplete = true;
            yield return null;
        }

        /// <summary>
        /// Indexes every file under the cache root except .meta, .csv and .DS_Store files.
        /// </summary>
        private void GetCacheMd5(string cachePathRoot)
        {
            _getCacheMd5Complete = false;
            UnityThreadHelper.CreateThread(()=>
            {
                // Cache files are named name___md5 with a 32-character lowercase hex hash;
                // AssetBundles/iOS/audio___4465ebf526a0a9f777c3065c6166258e yields the name
                // AssetBundles/iOS/audio and that MD5, while files without the suffix are hashed
                // from their contents.
                var regex = new Regex(@"(.+)___([0-9a-z]{32})$");
                var files = new List<BundleFileInfo>();
                var di = new DirectoryInfo(cachePathRoot);
                FileHelper.TraversalDirectory(di.FullName, new[] { ".meta", ".csv", ".DS_Store" }, ref files);
                foreach (var f in files)
                {
                    // Makes the path relative to the cache root with forward slashes, so names
                    // match the entries of the server list.
                    f.Name = f.FullPath.Replace(di.FullName + Path.DirectorySeparatorChar, string.Empty).Replace("\\", "/");
                    Match m = regex.Match(f.Name);
                    string name = m.Success ? m.Groups[1].Value : f.Name;
                    string md5 = m.Success ? m.Groups[2].Value : Assets.Farm.Scripts.Helper.MD5.Compute(f.FullPath);
                    // Every entry starts invalid; CheckFileList marks the ones the server list
                    // still names.
                    _cacheFileList[name] = new CacheFile
                    {
                        Fullname = f.FullPath,
                        Md5 = md5,
                        Valid = false,
                    };
                }
                _getCacheMd5Complete = true;
            });
        }

        /// <summary>
        /// Polls once a frame until both preparation flags are set, then classifies the list and
        /// either starts the queue or finishes at once.
        /// </summary>
        private IEnumerator CreateDownloadTask(byte[] bytes)
        {
            while (!_loadStreamAssetsFileListComplete || !_getCacheMd5Complete)
            {
                yield return null;
            }
            var needReloadManifest = CheckFileList(bytes);
            _quantity = _currentDownloadFileList.Count;
            if (_quantity > 0)
            {
                Debug.Debug("下载：{0}", _currentDownloadFileList.Count);
                ProgressChanged.Invoke(0, _quantity);
                MaxClients = 30;
                BackGroundDownLoad = false;
                LowSpeed = false;
                // Largest files start first; OrderByDescending and ToList make a new list, so the
                // queue consumes that copy and not _currentDownloadFileList.
                StartCoroutine(DownloadAssetsBundleQueue(_currentDownloadFileList.OrderByDescending((file) => file.Size).ToList()));
            }
            else
            {
                Debug.Debug("无需下载");
                _requiredDownloadCompletion = true;
                // With nothing to download, the argument tells the caller whether stale cache
                // files were deleted.
                OnDownLoadFinish.Invoke(needReloadManifest);
            }
        }

        /// <summary>
        /// Returns true if any cached file the server list did not confirm was deleted.
        /// </summary>
        private bool CheckFileList(byte[] serverFileListBuffer)
        {
            const char comma = ',';
            bool needReloadManifest = false;
            _currentDownloadFileList.Clear();
            _lagDownloadFileList.Clear();
            var fileTags = new List<string>();
            using (var reader = new StreamReader(new MemoryStream(serverFileListBuffer)))
            {
                while (!reader.EndOfStream)
                {
                    // Line: AssetBundles/iOS/audio,4465ebf526a0a9f777c3065c6166258e,1,1.02319335937
                    string line = reader.ReadLine();
                    if (String.IsNullOrEmpty(line))
                    {
                        continue;
                    }
                    string[] splits = line.Split(comma);
                    // A usable line needs name, MD5, level and size.
                    if (splits.Length < 4)
                    {
                        continue;
                    }
                    string name = splits[0];
                    string md5 = splits[1];
                    //添加文件标签
                    fileTags.Add(name);
                    //已经下载的最新文件
                    if (_cacheFileList.ContainsKey(name) && _cacheFileList[name].Md5 == md5)
                    {                      
                        // Marking the entry valid keeps its file out of the deletion pass below.
                        _cacheFileList[name].Valid = true; 
                        Debug.Debug("发现最新缓存 跳过下载 {0}____{1}", name, md5);
                        continue;
                    }
                    //包内已经存在最新文件
                    if (_streamAssetsFileList.ContainsKey(name) && _streamAssetsFileList[name] == md5)
                    {
                        // The packaged copy is used instead; a cache entry under this name with
                        // another hash stays invalid and is deleted below.
                        Debug.Debug("包内有最新资源 跳过下载 {0}____{1}", name, md5);
                        continue;
                    }

                    int level;
                    // A level that fails to parse stays 0 and so counts as required; the size is
                    // parsed with the invariant culture, so 1.02319335937 reads the same in every
                    // locale.
                    int.TryParse(splits[2], out level);
                    float size;
                    float.TryParse(splits[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out size);
                    // With _level 3, a level-1 bundle is downloaded now and a level-5 bundle is
                    // deferred.
                    if (level <= _level)
                    {
                        Debug.Debug("立即下载 {0}____{1}", name, md5);
                        _currentDownloadFileList.Add(new BundleFileInfo
                        {
                            Name = name,
                            Md5 = md5,
                            Level = level,
                            Size = size
                        });
                    }
                    else
                    {
                        Debug.Debug("稍后下载 {0}____{1}", name, md5);
                        _lagDownloadFileList.Add(new BundleFileInfo
                        {
                            Name = name,
                            Md5 = md5,
                            Level = level,
                            Size = size
                        });
                    }
                }
            }
            //删除配置文件里没有的资源
            foreach (var cacheFile in _cacheFileList.Where((nv) => !nv.Value.Valid))
            {
                needReloadManifest = true;
                // The file is deleted from disk, but its entry stays in the dictionary.
                File.Delete(cacheFile.Value.Fullname);
            }

            return needReloadManifest;
        }

        /// <summary>
        /// Bundles still waiting in the running queue; it is the very list passed to
        /// DownloadAssetsBundleQueue, so removals and retries change the caller's list too.
        /// </summary>
        private List<BundleFileInfo> _waitDownloadBundleList;
        /// <summary>
        /// Set when a bundle fails its second attempt, and checked only once the queue has drained.
        /// </summary>
        private bool _downloadFailed;
        /// <summary>
        /// Starts at most one download per frame while fewer than MaxClients are in flight, and
        /// stops once nothing waits and nothing runs.
        /// </summary>
        private IEnumerator DownloadAssetsBundleQueue(List<BundleFileInfo> filelist)
        {
            int total = filelist.Count;
            // A new run throws away the in-flight bookkeeping of any earlier run.
            lock (_downloadingBundleList)
            {
                _downloadingBundleList.Clear();
                _waitDownloadBundleList = filelist;
                _downloadFailed = false;
                _downloadedBundle.Clear();
            }
            while (true)
            {
                if (_downloadingBundleList.Count >= MaxClients)
                {
                    if (LowSpeed)
                    {
                        yield return new WaitForSeconds(1);
                    }
                    else
                    {
                        yield return null;
                    }
                    // No download starts until a client slot is free.
                    continue;
                }
                // filelist and _waitDownloadBundleList are the same object, so FirstOrDefault also
                // sees retries that callbacks appended.
                var bundle = filelist.FirstOrDefault();
                if (bundle != null)
                {
                    _downloadingBundleList[bundle.Name] = bundle;
                    _waitDownloadBundleList.Remove(bundle);
                    DownloadAssetsBundle(bundle.Name, bundle.Md5, (file, md5, secc) =>
                    {
                        if (!secc)
                        {
                            // A first failure puts the bundle back at the end of the queue; a
                            // second marks the whole run failed, with no further retry.
                            _downloadingBundleList[file].FailedCount++;
                            if (_downloadingBundleList[file].FailedCount < 2)
                            {
                                _waitDownloadBundleList.Add(_downloadingBundleList[file]);
                            }
                            else
                            {
                                _downloadFailed = true;
                            }
                        }
                        else if (!_downloadedBundle.Contains(file))
                        {
                            _downloadedBundle.Add(file);
                        }
                        // Removing the entry frees a client slot for the loop.
                        _downloadingBundleList.Remove(file);
                        if (secc && !BackGroundDownLoad)
                        {
                            ProgressChanged.Invoke(_downloadedBundle.Count, total);
                        }
                    });
                }
                else if (_downloadingBundleList.Count == 0)
                {
                    // A background run ends silently, leaving _requiredDownloadCompletion
                    // unchanged and no callback fired.
                    if (BackGroundDownLoad)
                    {
                        yield break;
                    }
                    // Success is reported only if no bundle used up both attempts.
                    if (!_downloadFailed)
                    {
                        _requiredDownloadCompletion = true;
                        ProgressChanged.Invoke(_downloadedBundle.Count, total);
                        OnDownLoadFinish.Invoke(true);
                    }
                    else
                    {
                        OnFaild.Invoke(new Exception("Assets bundle download failed"));
                    }
                    yield break;
                }
                yield return null;
            }
        }

        /// <summary>
        /// Checks that a resolved path lies under a directory; the slash added to the root stops a
        /// sibling such as cache2 from matching cache.
        /// </summary>
        private static bool IsInsideDirectory(string path, string baseDirectory)
        {
            var root = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory).Replace("\\", "/").TrimEnd('/') + "/";
            var full = Path.GetFullPath(path).Replace("\\", "/");
            return full.StartsWith(root, StringComparison.Ordinal);
        }

        /// <summary>
        /// Creates any missing parents first, recursively, and then the directory itself.
        /// </summary>
        private static void CreateDirectory(DirectoryInfo di)
        {
            if (di.Parent != null && !di.Parent.Exists)
            {
                CreateDirectory(di.Parent);
            }
            if (!di.Exists)
            {
                di.Create();
            }
        }

        #region 下载逻辑
        /// <summary>
        /// Downloads one bundle, checks its MD5 and writes it to the cache, calling back with
        /// (file, md5, success).
        /// </summary>
        private static void DownloadAssetsBundle(string file, string md5, Action<string, string, bool> callback)
        {
            if (file == null || md5 == null)
            {
                callback.Invoke(file, md5, false);
                return;
            }
            Gateway.DownloadFile(file, (or, bytes) =>
            {
                // ErrorCode 400 counts as a failure even when Error is null.
                if (or.Error != null || or.ErrorCode == 400)
                {
                    callback.Invoke(file, md5, false);
                }
                else
                {
                    try
                    {
                        var downloadFinishMd5 = Assets.Farm.Scripts.Helper.MD5.Compute(bytes);
                        if (md5 == downloadFinishMd5)
                        {
                            // The stored name ends in ___ plus the hash, the form that GetCacheMd5
                            // parses back out.
                            var fullname = Path.Combine(Config.CacheDirectory, string.Format("{0}___{1}", file, downloadFinishMd5)).Replace("\\", "/");
                            // A name with .. segments could resolve outside the cache directory;
                            // such a path is reported as a failure and nothing is written.
                            if (!IsInsideDirectory(fullname, Config.CacheDirectory))
                            {
                                callback.Invoke(file, md5, false);
                                return;
                            }
                            var fi = new FileInfo(fullname);
                            var dir = fi.Directory;
                            if (dir != null && !dir.Exists)
                            {
                                CreateDirectory(dir);
                            }
                            //更新缓存集合
                            Instance._cacheFileList[file] = new CacheFile
                            {
                                Fullname = fullname,
                                Md5 = md5,
                                Valid = true,
                            };
                            // The cache entry is recorded before the write; if the write throws,
                            // the exception is logged and the download is reported as failed.
                            File.WriteAllBytes(fullname, bytes);
                            callback.Invoke(file, md5, true);
                        }
                        else
                        {
                            callback.Invoke(file, md5, false);
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.Error(e);
                        callback.Invoke(file, md5, false);
                    }
                }
            });
        }
        #endregion
    }
}
