/*
 * Acts as the single root object of the game. It stores itself in the static Current, owns the
 * SceneManager and a list of IManager objects kept in SortOrder, and forwards frame, pause and
 * quit callbacks to those managers. Awake applies saved or device-based display settings and
 * builds the SceneManager, so it exists when Start calls Restart. Restart tears down the global
 * objects and sends the game back to the loading scene. Delay runs callbacks after a number of
 * seconds or frames, using coroutines on this object.
 */
using JallaRio.Interface;
using JallaRio.Manager;
using JallaRio.ServiceClient;
using System;
using System.Collections;
using System.Collections.Generic;
using JallaRio.Framework.Manager;
using Assets.Farm.Scripts.Controller;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Helper;
using UnityEngine;
using UUNI.Utilities;

namespace JallaRio.Framework
{
    [RequireComponent(typeof(Camera))]
    public class Game : MonoBehaviour
    {
        public enum ResourcesFiles
        {
            Primary,
            StreamingAsset,
            RemoteAsset
        }

        #region Private Properites

        private ResourcesFiles resourcesFile = ResourcesFiles.RemoteAsset;
        #endregion

        #region Managers

        /// <summary>
        /// AttachManager keeps this list in ascending SortOrder, and Update, pause and quit walk it
        /// in that order.
        /// </summary>
        private List<IManager> _managers;

        #endregion

        #region Javascript Properties

        public Camera MainCamera { get; private set; }
        public bool Loaded { get; set; }
        public bool WaterEffectEnable { get; set; }

        public int QualityLevel { get; set; }

        public static bool UwpNew
        {
            get { return false; }
        }

        public bool DevelopmentBuild
        {
            get { return false; }
        }

        public ResourcesFiles ResourcesFile
        {
            get { return ResourcesFiles.RemoteAsset; }
        }
        #endregion

        public SceneManager SceneManager { get; private set; }

        //Manage Object Create

        /// <summary>
        ///     Game Create Patten
        /// </summary>
        public Game()
        {
            // Creating a second Game throws, so Current stays the first instance created.
            if (Current != null)
            {
                throw new TypeInitializationException(this.GetType().FullName, new Exception("Game class should have only one instance."));
            }
            Current = this;
            _managers = new List<IManager>();
        }

        public static Game Current { get; private set; }

        private float _mouseClickTime;

        private int _mouseClickCount;

        public void AttachManager(IManager manager)
        {
            // The new manager goes in before the first one with a higher SortOrder, so equal
            // orders keep their attach order. For example, with orders [1, 3], adding 2 gives [1,
            // 2, 3], while adding another 3 goes after the existing 3.
            for (int i = 0; i < _managers.Count; i++)
            {
                if (_managers[i].SortOrder > manager.SortOrder)
                {
                    _managers.Insert(i, manager);
                    // Initialize is called only after the manager is in the list.
                    manager.Initialize();
                    return;
                }
            }
            _managers.Add(manager);
            manager.Initialize();
        }

        public void DettachManager(IManager manager)
        {
            // Removing a manager does not call Deactivated, and an unknown manager is ignored.
            if (_managers.Contains(manager))
            {
                _managers.Remove(manager);
            }
        }

        public void Restart()
        {
            try
            {
                // The order is: disconnect the gateway, mark not loaded, unload all scenes,
                // destroy the global and IAP objects, reload language content, then open the
                // loading scene and clear the wharf goods lists.
                Gateway.Disconnect();
                Loaded = false;
                SceneManager.UnloadAll();
                var golbalObject = GameObject.Find("[Global]"); //there is only one global in the entire game
                var iapObject = GameObject.Find("[IAPManager]");

                // DestroyImmediate removes these objects in this frame, before the loading scene
                // is opened.
                if(golbalObject != null)
                    DestroyImmediate(golbalObject);

                if(iapObject != null)
                    DestroyImmediate(iapObject);

                Language.LanguageService.Instance.LoadContent();
                SceneManager.NavigateTo("LoadingSence", true, null);
                WharfOrderSceneController.ClearNeededGoodsLists();
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so a failure partway through skips the
                // remaining steps.
                Debugger.Error(ex);
            }
        }

        /// <summary>
        /// The same reset as Restart, except the gateway connection and the wharf goods lists are
        /// left as they are.
        /// </summary>
        public void FacebookLoginRestart()
        {
             Debugger.Debug("FacebookLoginRestart");
            try
            {
                Loaded = false;
                SceneManager.UnloadAll();
                var golbalObject = GameObject.Find("[Global]"); //there is only one global in the entire game
                var iapObject = GameObject.Find("[IAPManager]");

                if(golbalObject != null)
                    DestroyImmediate(golbalObject);

                if(iapObject != null)
                    DestroyImmediate(iapObject);

                Language.LanguageService.Instance.LoadContent();
                SceneManager.NavigateTo("LoadingSence", true, null); 
            }
            catch (Exception ex)
            {
                Debugger.Error(ex);
            }
        }

        public void Delay(Action action, float time)
        {
            StartCoroutine(DoDelayAction(action, time));
        }

        public void Delay(Action action, int count, bool frame)
        {
            // The frame count is passed as the float time, and the frame flag selects counting
            // frames instead of seconds.
            StartCoroutine(DoDelayAction(action, count, frame));
        }

        // Use this for initialization
        void Awake()
        {
            Application.runInBackground = true;
            // Caps the frame rate at 30 and keeps the game running while unfocused.
            Application.targetFrameRate = 30;

            Application.logMessageReceived += Application_logMessageReceived;

            // On first launch water effects are on only for desktop devices. The choice is saved,
            // and after that the saved value is used.
            if (!LocalStorage.Exists("WaterEffectEnable"))
            {
                WaterEffectEnable = SystemInfo.deviceType == DeviceType.Desktop;
                LocalStorage.SaveObject("WaterEffectEnable", WaterEffectEnable);
            }
            else
            {
                WaterEffectEnable = LocalStorage.LoadObject<bool>("WaterEffectEnable");
            }

            // The default quality index is 2 on desktop, 1 on iPhone and 0 elsewhere. It is saved
            // on first launch and reloaded afterwards.
            if (!LocalStorage.Exists("QualityLevel"))
            {
                if (SystemInfo.deviceType == DeviceType.Desktop)
                {
                    QualityLevel = 2;
                }
                else if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    QualityLevel = 1;
                }
                else
                {
                    QualityLevel = 0;
                }
                LocalStorage.SaveObject("QualityLevel", QualityLevel);
            }
            else
            {
                QualityLevel = LocalStorage.LoadObject<int>("QualityLevel");
            }
            QualitySettings.SetQualityLevel(QualityLevel);

            MainCamera = GetComponent<Camera>();
    
            // Runs in Awake so the SceneManager exists before Start calls Restart, which uses it.
            Initialize();

        }

        // Use this for initialization
        void Start()
        {
            // Applies to .NET web requests made through ServicePointManager.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(OnServerCertificateValidationCallback);
            try
            {
                // Failure to create the cache directory is logged, and startup continues.
                if (!System.IO.Directory.Exists(Config.CacheDirectory))
                {
                    System.IO.Directory.CreateDirectory(Config.CacheDirectory);
                }
            }
            catch (Exception exception)
            {
                Debugger.Error(exception);
            }

            // The Facebook SDK is initialized only if it is not already, and the callback just
            // logs success.
            if (!Facebook.Unity.FB.IsInitialized)
            {
                Facebook.Unity.FB.Init(OnInitComplete);
            }  

            // Startup ends by running the same reset path used for a later restart, which opens
            // the loading scene.
            Restart();
        }

        // Update is called once per frame
        void Update()
        {
            // Looping over a copy means a manager that attaches or detaches managers during its
            // Update does not change the current pass.
            var managerList = _managers.ToArray();
        
            for (int i = 0; i < managerList.Length; i++)
            {
                var manager = managerList[i];
                // Disabled managers skip Update but still receive pause, resume and quit calls.
                if (manager.Enabled)
                {
                    manager.Update();
                }
            }

            if (GameDataManager.LoginServerTimeSync)
            {
                // While sync is on, the stored server time moves forward by unscaled frame time,
                // so it keeps counting when Time.timeScale changes.
                GameDataManager.LoginServerTime = GameDataManager.LoginServerTime.AddSeconds(Time.unscaledDeltaTime);
            }

            if (DevelopmentBuild && Input.GetMouseButtonDown(0))
            {
                _mouseClickCount++;
                if (_mouseClickCount == 1)
                {
                    _mouseClickTime = Time.time;
                }
                if (((Time.time - _mouseClickTime) > 0.6f))
                {
                    _mouseClickCount = 0;
                }
                if (_mouseClickCount >= 4)
                {
                    SceneManager.Popup("SceneBrowser", false, null);
                }
            }

        }

        private void OnApplicationPause(bool pause)
        {
            var managerList = _managers.ToArray();

            for (int i = 0; i < managerList.Length; i++)
            {
                var manager = managerList[i];
                if(pause){
                    // Pausing passes false to Deactivated and quitting passes true, which lets a
                    // manager tell the two apart. Resuming calls Activated.
                    manager.Deactivated(false);
                }else{
                    manager.Activated();
                }
            }
        }

        private void OnApplicationQuit()
        {
            var managerList = _managers.ToArray();

            for (int i = 0; i < managerList.Length; i++)
            {
                var manager = managerList[i];
                manager.Deactivated(true);
            }
        }

        private void OnDestroy()
        {
            // The handler is removed because Application's log event is static and would otherwise
            // keep a reference to this object.
            Application.logMessageReceived -= Application_logMessageReceived;
        }

        private IEnumerator DoDelayAction(Action action, float time, bool frame = false)
        {
            if(frame){
                // In frame mode the time is truncated to whole frames and one end of frame is
                // waited per count. For example, 3 runs the action after the third end of frame,
                // while 0 or less runs it before StartCoroutine returns.
                int count = (int)time;
                while (count > 0)
                {
                    count--;
                    yield return new WaitForEndOfFrame();
                }
                action.Invoke();
            }else{
                yield return new WaitForSeconds(time);
                action.Invoke();
            }
        }

        private bool OnServerCertificateValidationCallback(System.Object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // A certificate passes when there are no policy errors. Otherwise it passes only if
            // both its subject and its hash string equal fixed values.
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None ||
                (certificate.Subject == "CN=*.game-service.example, OU=Domain Control Validated" &&
                certificate.GetCertHashString() == "5A7020E4D482A666FFA1A3E526BA8BCB2C686FB2");
        }

        private void Initialize()
        {
            // The SceneManager is cloned from a Resources prefab and kept across scene loads with
            // DontDestroyOnLoad.
            SceneManager = Instantiate<SceneManager>(Resources.Load<SceneManager>("Framework/SceneManager"));
            SceneManager.name = "[SceneManager]";
            DontDestroyOnLoad(SceneManager.gameObject);           

            Debugger.Setup(DevelopmentBuild);

            AdManager.Initailize();
        }

        void Application_logMessageReceived(string condition, string stackTrace, LogType type)
        {
            // Every Unity log message is saved together with the current estimated server time.
            LogManager.Save(type, condition, stackTrace, GameDataManager.LoginServerTime);
        }

        private void OnInitComplete(){
             Debugger.Debug("Facebook Init Success!");
        }
    }
}
