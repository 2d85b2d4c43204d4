/*
 * Base for scene root controllers. Each one takes its Name from the Unity scene it belongs to and
 * uses the global Game and its SceneManager for scene parameters, navigation, popups and closing.
 * Enabling the object runs OnActivated one fixed update later, and disabling runs OnDeactivated.
 * Together they record focus time and an activation count and send scene analytics, though open
 * and close events are skipped for five core scenes. Subclasses override the virtual hooks.
 */
using Assets.Farm.Scripts.Data;
using JallaRio.Framework;
using JallaRio.Framework.Manager;
using JallaRio.Manager;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UUNI.Utilities;

namespace JallaRio.Framework.Controller
{
    public abstract class BaseSceneController : MonoBehaviour
    {
        [HideInInspector]
        public string Name;
        [HideInInspector]
        public bool IsPopup;
        [HideInInspector]
        public bool AutoUnload;

        /// <summary>
        /// Game time at the latest activation, used by OnDeactivated to work out how long the scene
        /// had focus.
        /// </summary>
        [HideInInspector]
        public double LastFocusTime;
        /// <summary>
        /// Counts activations over the object's lifetime. The code shown never resets it.
        /// </summary>
        [HideInInspector]
        public int FocusCounter;

        private static Action<BaseSceneController> ud;
        /// <summary>
        /// Starts as a no-op delegate, so OnDestroy can raise it without a null check.
        /// </summary>
        public event Action<BaseSceneController> OnSceneDestroy = (a) => { };

        [HideInInspector]
        public Game Game
        {
            get { return Game.Current; }
        }

        [HideInInspector]
        public bool Activated
        {
            get { return gameObject.activeSelf; }
        }

        public T GetParam<T>(string key, T defaultValue = default(T))
        {
            // Parameters are stored by scene Name and then by key. If any level is missing,
            // defaultValue is returned instead of throwing.
            if (Game==null || Game.SceneManager==null || Game.SceneManager.SceneParams == null || !Game.SceneManager.SceneParams.ContainsKey(Name) || Game.SceneManager.SceneParams[Name] == null ||
                !Game.SceneManager.SceneParams[Name].ContainsKey(key))
            {
                return defaultValue;
            }

            // The stored object is cast directly, so a different type throws InvalidCastException,
            // for example a boxed int read as long.
            return (T)Game.SceneManager.SceneParams[Name][key];
        }

        
        public void ClearParam()
        {
            if (Game.SceneManager.SceneParams == null || !Game.SceneManager.SceneParams.ContainsKey(Name)|| Game.SceneManager.SceneParams[Name] == null)
            {
                return;
            }
            // The scene's dictionary is emptied in place, so its entry stays for later parameters.
            Game.SceneManager.SceneParams[Name].Clear();
        }

        public T GetScene<T>() where T : BaseSceneController
        {
            return Game.SceneManager.GetScene<T>();
        }

        public void Delay(Action action, float time)
        {
            Game.Delay(action,time);
        }

        public void Delay(Action action, int count, bool frame)
        {
            Game.Delay(action,count,frame);
        }

        public void NavigateTo(string sceneName, Dictionary<string, object> parameters = null)
        {
            Game.SceneManager.NavigateTo(sceneName, parameters);
        }

        public void PreLoadScene(string sceneName,Action<bool> callback)
        {
            Debugger.Debug("PreLoadScene:"+sceneName);
            Game.SceneManager.PreLoadScene(sceneName,callback);
        }

        public void Popup(string sceneName,Dictionary<string,object> parameters=null)
        {
            Game.SceneManager.Popup(sceneName,parameters);
        }

        public void Close(bool autoUnload=false)
        {
            // The close analytics event goes out before the scene manager closes the scene, and is
            // skipped for the same five scenes as the open event.
            if (Name != "PlayScene" && Name != "DebugScene" && Name != "GuideScene" &&
                Name != "ChatScene" && Name != "FriendScene")
            {
                AnalyticsManager.SceneEvent(false, Name);
            }
            Game.SceneManager.Close(this, autoUnload);
        }

        public virtual void OnBackKeyPressed()
        {
        }
        protected virtual void OnEnable()
        {
            // OnActivated is deferred to a coroutine rather than called directly from OnEnable.
            StartCoroutine(MakeOnEnableAfterStart());
        }

        protected virtual void OnDisable()
        {
            OnDeactivated();
        }

        IEnumerator MakeOnEnableAfterStart()
        {
            // Waiting for the next fixed update means that, on first enable, OnActivated runs
            // after Start.
            yield return new WaitForFixedUpdate();
            OnActivated();
        }

        protected virtual void OnActivated()
        {
            if (GameDataManager.Initialized)
            {
                LastFocusTime = GameDataManager.GameData.GameTime;
            }
            // FocusCounter goes up even before game data is initialized, when LastFocusTime is not
            // updated.
            FocusCounter++; 
            if (Name != "PlayScene" && Name != "DebugScene" && Name != "GuideScene" &&
                Name != "ChatScene" && Name != "FriendScene")
            {
                AnalyticsManager.SceneEvent(true, Name);
            }
        }

        protected virtual void OnDeactivated()
        {
            if (GameDataManager.Initialized && TrackingManager.Init!=null)
            {
                // Reports the time since the last activation. For example, LastFocusTime 100 and
                // GameTime 130 sends 30, along with the activation count.
                TrackingManager.Init.SceneLostFocus(Name, (float) (GameDataManager.GameData.GameTime-LastFocusTime),FocusCounter);
            }
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnProgressChanged(string sceneName,bool isDone, float progress,Action<bool> allowActivation)
        {
            // By default the loaded scene is allowed to activate only once loading reports done.
            allowActivation(isDone);
        }

        protected virtual void Awake()
        {
            // Name is set here so it is ready before any parameter lookup, close or analytics
            // call.
            Name = gameObject.scene.name;
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDestroy()
        {
            OnSceneDestroy(this);
        }
    }
}
