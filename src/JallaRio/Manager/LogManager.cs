/*
 * Records Unity errors to disk and uploads them later. Save skips Log and Warning entries and
 * strips a timestamp header from Error messages. It hashes the entry with the app and OS versions
 * into a key, so repeats of the same error share one file that tracks a count and first and last
 * times. StartUpload loads every saved file into the cache and creates a LogManager object, whose
 * Start runs the upload coroutine. That coroutine sends one entry per callback, deletes the file
 * on success, and stops at 100%, on three failures or after the timeout, calling the progress
 * delegate with 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BarnStory.ProtoData;
using BarnStory.ProtoData.Serializers;
using JallaRio.ServiceClient;
using UnityEngine;
using UUNI.Utilities;
using Debug = UUNI.Utilities.Debugger;

namespace JallaRio.Manager
{
    /// <summary>
    /// Unity日志，时间跨度可能多天，最小单位为Unity里update的时间精度
    /// 数据包Proto：BarnStory.ProtoData.LogData
    /// 默认存储目录：___logs
    /// </summary>
    public class LogManager : MonoBehaviour
    {
        /// <summary>
        /// Matches a leading "####" marker with a bracketed word, date and time to five fractional
        /// digits; removing it keeps a repeated error from getting a new key each time it occurs.
        /// </summary>
        private static readonly Regex Reg = new Regex(@"(####\s*\[[A-Za-z]+ \d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}\.\d{5}\]\s*)");

        /// <summary>
        /// Only the object created by StartUpload is expected to carry this component, so uploading
        /// starts as soon as it exists.
        /// </summary>
        private void Start()
        {
            StartCoroutine(UploadCoroutine());
        }

        private const string DirectoryName = "___logs"; // 存储路径
        private const float Timeout = 5F; // 超时时间

        private static string _uploadingLog; // 正在上传的一条日志
        private static Serializer _ser; // 序列化器
        /// <summary>
        /// Keyed by the MD5 key, which is also the file name in the log directory.
        /// </summary>
        private static Dictionary<string, LogData> _cache; // 日志缓存，内存
        private static Type _logDataType; // LogData类型
        private static string _directoryPath; // 保存路径
        private static LogManager _instance; // 唯一实例
        private static bool _initialized; // 是否已经完成初始化

        private static int _failedCount; // 失败次数
        private static int _handledCount; // 已处理的日志数量
        private static int _totalCount; // 日志总数
        private static float _startUploadTime; // 开始上传的时间
        private static float _timeout; // 与开始时间的间隔
        private static float _progress; // 进度
        private static Action<float> _uploadProgress; // 进度委托

        /// <summary>
        /// 保存日志
        /// 1. 处理相同数据
        /// 2. 序列化
        /// </summary>
        public static void Save(LogType type, string message, string stackTrace, DateTime timestamp)
        {
            // Only Error messages are stripped; other types such as Exception and Assert are saved
            // with their message unchanged.
            switch (type)
            {
                case LogType.Log:
                case LogType.Warning:
                    // 不处理的日志类型
                    return;
                case LogType.Error:
                    // 处理只有Error类型的message
                    message = Reg.Replace(message, string.Empty);
                    break;
            }
            // Needed before the path and cache are used, since Save may be the first call.
            InitializeSerializer();
            var appVersion = PackageManager.GetAppVersion();
            var osVersion = PackageManager.GetOSVersion();
            // The key covers type, message, stack trace and both versions, so the same error on a
            // new app version starts a separate record.
            var key = Cryptography.Md5($"{type}|{message}|{stackTrace}|{appVersion}|{osVersion}");
            var storedPath = Path.Combine(_directoryPath, key);
            // An entry saved by an earlier run is loaded so its count keeps growing instead of
            // restarting at 1.
            if (!_cache.ContainsKey(key) && File.Exists(storedPath))
            {
                using (var fs = File.OpenRead(storedPath))
                {
                    _cache[key] = (LogData) _ser.Deserialize(fs, null, _logDataType);
                }
            }
            if (!_cache.ContainsKey(key))
            {
                _cache[key] = new LogData
                {
                    AppVersion = appVersion,
                    Message = message,
                    OSVersion = osVersion,
                    StackTrace = stackTrace,
                    Platform = PackageManager.GetPlatform(),
                    Type = type.ToString(),
                    FirstTime = timestamp
                };
            }
            // The file is rewritten on every occurrence, so the record on disk always holds the
            // latest count and time.
            _cache[key].LastTime = timestamp;
            _cache[key].Count++;
            using (var fs = File.Create(Path.Combine(_directoryPath, key)))
            {
                _ser.Serialize(fs, _cache[key]);
            }
        }

        /// <summary>
        /// 初始化序列器
        /// </summary>
        private static void InitializeSerializer()
        {
            // Runs once per process; later calls reuse the directory, serializer and cache.
            if (_initialized) return;
            _directoryPath = Path.Combine(Application.persistentDataPath, DirectoryName);
            Directory.CreateDirectory(_directoryPath);
            _ser = new Serializer();
            _cache = new Dictionary<string, LogData>();
            _logDataType = typeof(LogData);
            _initialized = true;
        }

        /// <summary>
        /// 开始上传
        /// </summary>
        /// <param name="progessAction"></param>
        public static void StartUpload(Action<float> progessAction)
        {
            // The delegate is stored before any early return because EndUpload reports 1 through
            // it.
            _uploadProgress = progessAction;
            InitializeSerializer();
            var directoryInfo = Directory.CreateDirectory(_directoryPath);
            var files = directoryInfo.GetFiles();
            // When uploads are not allowed or there is nothing saved, the caller still gets
            // completion at once.
            if (!Gateway.CanUploadLog() || files.Length == 0)
            {
                EndUpload();
                return;
            }
            foreach (var file in files)
            {
                using (var fs = file.OpenRead())
                {
                    _cache[file.Name] = (LogData) _ser.Deserialize(fs, null, _logDataType);
                }
            }
            // Counters and the timer are reset for this upload run, and the cache size becomes the
            // total for progress.
            _totalCount = _cache.Count;
            _handledCount = 0;
            _failedCount = 0;
            _progress = 0;
            _timeout = 0;
            _startUploadTime = Time.realtimeSinceStartup;
            // Creating the object starts the coroutine through Start.
            if (_instance == null)
            {
                var gameObject = new GameObject("[LogManager]");
                _instance = gameObject.AddComponent<LogManager>();
            }
        }

        /// <summary>
        /// 结束上传
        /// </summary>
        private static void EndUpload()
        {
            // Reports completion, then destroys the uploader object so a later StartUpload builds
            // a new one.
            _uploadProgress(1F);
            if (_instance != null)
            {
                Destroy(_instance.gameObject);
                _instance = null;
            }
        }

        /// <summary>
        /// 上传协程
        /// </summary>
        /// <returns></returns>
        private IEnumerator UploadCoroutine()
        {
            while (true)
            {
                // Stops after three failed uploads, or once more than 5 seconds have passed since
                // the start, so an upload that never answers does not hold up loading.
                _timeout = Time.realtimeSinceStartup - _startUploadTime;
                if (_failedCount >= 3 || _timeout.GreaterThan(Timeout)) // 超过最大重试次数或超时则结束
                {
                    EndUpload();
                    yield break;
                }
                // Handled count over total; entries that failed count as handled, so progress
                // still reaches 1.
                var progress = _handledCount * 1F / _totalCount;
                if (progress.ApproximateEquals(1)) // 100%则结束
                {
                    EndUpload();
                    yield break;
                }
                // The delegate is called only when progress changes.
                if (!progress.ApproximateEquals(_progress))
                {
                    _progress = progress;
                    _uploadProgress(_progress);
                }
                // A new entry is sent only after the previous callback has cleared _uploadingLog,
                // so at most one request is in flight.
                if (string.IsNullOrEmpty(_uploadingLog))
                {
                    _uploadingLog = _cache.ElementAt(0).Key;
                    Gateway.UploadLog(_cache[_uploadingLog], (exception, data, httpStatusCode) =>
                    {
                        // The entry leaves the cache whatever the result, so a failed log is not
                        // retried in this run.
                        if (_cache.ContainsKey(_uploadingLog))
                        {
                            _cache.Remove(_uploadingLog);
                        }
                        _handledCount++;
                        // The file is deleted only on an OK status; failed entries stay on disk
                        // for a later upload.
                        if (httpStatusCode == System.Net.HttpStatusCode.OK)
                        {
                            var tempPath = Path.Combine(_directoryPath, _uploadingLog);
                            if (File.Exists(tempPath))
                            {
                                File.Delete(tempPath);
                            }
                        }
                        else
                        {
                            _failedCount++;
                        }
                        _uploadingLog = null;
                    });
                }
                yield return null;
            }
        }
    }
}
