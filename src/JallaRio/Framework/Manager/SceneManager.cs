using System.Collections;
using JallaRio.AssetFrameWork;
using JallaRio.Framework.Controller;
using UnityEngine.EventSystems;

namespace JallaRio.Framework.Manager
{
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.SceneManagement;
    using UUNI.Utilities;
    using Debug = UUNI.Utilities.Debugger;

    /// <summary>
    /// Manager for scenes using Unity Scene mode. Unity built-in scene caching for next loading.
    /// </summary>
    public class SceneManager : MonoBehaviour
    {
        /// <summary>
        /// State for one queued or loading scene; IsDone turns true once async progress reaches
        /// 0.9, the point where Unity waits for allowSceneActivation.
        /// </summary>
        private class LoadSceneArgs
        {
            public string Name;
            public bool IsPopup;
            public bool IsDone;
            public bool AutoActivation;
            public AsyncOperation Async;
        }

        private Scene _maskScene;

        /// <summary>
        /// This collection contains all scenes those are loaded.
        /// </summary>
        private readonly Dictionary<string, BaseSceneController> _cachedScenes;

        /// <summary>
        /// This collection contains waiting-to-load scenes those still don't process even in the queue.
        /// </summary>
        private readonly Dictionary<string, LoadSceneArgs> _waitingLoadScene;

        /// <summary>
        /// This collection contains scenes those are activated.
        /// </summary>
        private readonly List<BaseSceneController> _activatedScenes;

        /// <summary>
        /// This collection contains scenes those are deactivated, but haven't been closed yet.
        /// </summary>
        private readonly List<BaseSceneController> _closingScenes;

        /// <summary>
        /// This collection contains params those sent via navigating or popup.
        /// </summary>
        public readonly Dictionary<string, Dictionary<string, object>> SceneParams;

        /// <summary>
        /// Current loading scene. There is only one scene at the same time.
        /// </summary>
        private LoadSceneArgs _loadingSceneArg;

        /// <summary>
        /// The loading queue assets bundle list.
        /// </summary>
        private readonly List<string> _preloading =new List<string>();

        /// <summary>
        /// The preload complete sense bundle.
        /// </summary>
        private readonly Dictionary<string, MyAssetBundle> _preloadSceneBundle =new Dictionary<string, MyAssetBundle>();

        /// <summary>
        /// Collections are built in the constructor, not in Awake, so they exist before the load
        /// coroutine starts.
        /// </summary>
        public SceneManager()
        {
            _cachedScenes = new Dictionary<string, BaseSceneController>();
            _waitingLoadScene = new Dictionary<string,  LoadSceneArgs>();

            _activatedScenes = new List<BaseSceneController>();
            _closingScenes = new List<BaseSceneController>();

            SceneParams = new Dictionary<string, Dictionary<string, object>>();
        }

        /// <summary>
        /// Determines whether this scene is activate with the specified sceneName.
        /// </summary>
        /// <returns><c>true</c> if this instance is activate the specified sceneName; otherwise, <c>false</c>.</returns>
        /// <param name="sceneName">Scene name.</param>
        public bool IsActivate(string sceneName)
        {
            // Compares by Name, so a scene that is cached but closed counts as inactive.
            return _activatedScenes.Any(scene => scene.Name == sceneName);
        }

        /// <summary>
        /// Gets the scene.
        /// </summary>
        /// <returns>Returns scene instance.</returns>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public T GetScene<T>() where T : BaseSceneController
        {
            // Returns the first cached controller assignable to T; dictionary order decides which
            // one when several match.
            return _cachedScenes.Select(scene => scene.Value).OfType<T>().FirstOrDefault();
        }

        public BaseSceneController GetScene(string sceneName)
        {
            return _cachedScenes.ContainsKey(sceneName) ? _cachedScenes[sceneName] : null;
        }

        public void NavigateTo(string sceneName, Dictionary<string, object> parameters)
        {
            NavigateTo(sceneName, false, parameters);
        }

        /// <summary>
        /// activate the non-popup scene with the specified sceneName and autoActivation.
        /// </summary>
        /// <param name="sceneName">Scene name.</param>
        /// <param name="autoActivation">If set to <c>true</c> auto activation.</param>
        public void NavigateTo(string sceneName, bool autoActivation = false, Dictionary<string, object> parameters = null)
        {
            // The request is only queued; the scene loads later on the LoadNextScene coroutine.
            ActivateScene(sceneName, false, autoActivation, parameters);
        }

        public void Popup(string sceneName, Dictionary<string, object> parameters)
        {
            Popup(sceneName, false, parameters);
        }

        /// <summary>
        /// activate the popup scene with the specified sceneName and autoActivation.
        /// </summary>
        /// <param name="sceneName">Scene name.</param>
        /// <param name="autoActivation">If set to <c>true</c> auto activation.</param>
        public void Popup(string sceneName, bool autoActivation = false, Dictionary<string, object> parameters = null)
        {
            ActivateScene(sceneName, true, autoActivation, parameters);
        }

        /// <summary>
        /// Close the specified closingScene and autoUnload.
        /// </summary>
        /// <param name="closingScene">Closing scene.</param>
        /// <param name="autoUnload">If set to <c>true</c> auto unload.</param>
        public void Close(BaseSceneController closingScene, bool autoUnload = false)
        {
            // Closing only moves the scene to the closing list; the coroutine later unloads it or
            // hides it, depending on AutoUnload.
            closingScene.AutoUnload = autoUnload;
            HandleDeactivatedScene(closingScene, autoUnload);
        }

        /// <summary>
        /// Close the specified sceneName and autoUnload.
        /// </summary>
        /// <param name="sceneName">Scene name.</param>
        /// <param name="autoUnload">If set to <c>true</c> auto unload.</param>
        public void Close(string sceneName, bool autoUnload = false)
        {
            var closingScene = GetScene(sceneName);
            if (closingScene != null)
            {
                Close(closingScene, autoUnload);
            }
        }

        /// <summary>
        /// Unloads all.
        /// </summary>
        public void UnloadAll()
        {
            // Preloaded bundles are left as they are; closing scenes are cached, so they are
            // unloaded below with the rest.
            _activatedScenes.Clear();
            _closingScenes.Clear();
            _waitingLoadScene.Clear();
            // A load in flight cannot be called off: it is let through and unloaded once it lands.
            if (_loadingSceneArg != null)
            {
                StartCoroutine(UnloadWhenLoaded(_loadingSceneArg));
            }
            _loadingSceneArg = null;

            foreach (var scene in _cachedScenes)
            {
                UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(scene.Key);
            }
            _cachedScenes.Clear();
        }

        private IEnumerator UnloadWhenLoaded(LoadSceneArgs loadingSceneArg)
        {
            // Async is set once the scene's bundle has loaded.
            while (loadingSceneArg.Async == null)
            {
                yield return null;
            }
            loadingSceneArg.Async.allowSceneActivation = true;
            yield return loadingSceneArg.Async;
            UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(loadingSceneArg.Name);
        }

        /// <summary>
        /// Unloads the scene.
        /// </summary>
        /// <returns><c>true</c>, if scene was unloaded, <c>false</c> otherwise.</returns>
        /// <param name="sceneName">Scene name. empty means unload all non-activated and not waiting scenes.</param>
        public bool UnloadScene(string sceneName = null)
        {
            if (!string.IsNullOrEmpty(sceneName))
            {
                // A scene that is active, closing or queued is never unloaded; the call returns
                // false.
                if (_activatedScenes.Any(s => s.Name == sceneName) || _closingScenes.Any(s=>s.Name==sceneName) || _waitingLoadScene.ContainsKey(sceneName))
                {
                    return false;
                }
                // UnloadSceneAsync is called even if the scene is not cached, and true is returned
                // either way.
                UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(sceneName);
                if (_cachedScenes.ContainsKey(sceneName))
                {
                    _cachedScenes.Remove(sceneName);
                    // Unused assets are only released when a cached scene was removed.
                    Resources.UnloadUnusedAssets();
                }
                return true;
            }

            // With no name, every cached scene that is not active and not queued is unloaded,
            // including ones still in the closing list, which they leave.
            var unactivatedScenes =
                _cachedScenes.Where(s => !_activatedScenes.Contains(s.Value) && !_waitingLoadScene.ContainsKey(s.Key)).ToArray();
            foreach (var unactivatedScene in unactivatedScenes)
            {
                UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(unactivatedScene.Key);
                _cachedScenes.Remove(unactivatedScene.Key);
                _closingScenes.Remove(unactivatedScene.Value);
                Debug.Debug("{0} scene unloaded.", unactivatedScene.Key);
            }
            Resources.UnloadUnusedAssets();
            return true;
        }

        /// <summary>
        /// Call loop <see cref="MonoBehaviour"/> interface.
        /// </summary>
        private void Awake()
        {
            StartCoroutine(LoadNextScene());
        }

        private void Update()
        {
            // Back key goes only to the top of the activated list, which is the last scene added.
            if(_activatedScenes.Count==0)return;
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                 _activatedScenes[_activatedScenes.Count - 1].OnBackKeyPressed();
            }
        }

        private void OnApplicationPause(bool pause)
        {
            if(_cachedScenes.Count== 0) return;
            // Walks from last to first; ElementAt on a dictionary costs O(n) per call, so the loop
            // is O(n²).
            for (var i = _cachedScenes.Count-1; i >=0 ; i--)
            {
                if (pause)
                {
                    _cachedScenes.ElementAt(i).Value.OnPause();
                }
                else
                {
                    _cachedScenes.ElementAt(i).Value.OnResume();
                }
            }
        }

        /// <summary>
        /// Raises the navigated event.
        /// </summary>
        private void OnNavigated()
        {
            // _loadingSceneArg is read here and cleared below; running this with no load in
            // progress throws NullReferenceException.
            var loadedScene = UnityEngine.SceneManagement.SceneManager.GetSceneByName(_loadingSceneArg.Name);
            if (!loadedScene.IsValid()) throw new System.Exception(string.Format("There are some exceptions when load {0}.", _loadingSceneArg.Name));

            var rootObjs = loadedScene.GetRootGameObjects();

            BaseSceneController sceneController = null;
            // The first root object that has a BaseSceneController in its children wins; the
            // scene's other controllers are ignored.
            foreach (var rootObj in rootObjs)
            {
                sceneController = rootObj.GetComponentInChildren<BaseSceneController>();
                if (sceneController != null) break;
            }
            if(sceneController==null)throw new System.Exception(
                string.Format("Your controller for {0} must extend from BaseSceneController.", _loadingSceneArg.Name));			
			
			sceneController.IsPopup = _loadingSceneArg.IsPopup;

            // Keyed by the controller's Name, not the requested scene name; if the two differ,
            // later lookups and unloads by scene name miss this entry.
            _cachedScenes[sceneController.Name] = sceneController;
            _loadingSceneArg = null;

            Debug.Debug("{0} loaded as {1}, {2} cached and {3} in SceneManager scenes.", sceneController.Name, 
                sceneController.IsPopup ? "Popup" : "NonPopup",_cachedScenes.Count, UnityEngine.SceneManagement.SceneManager.sceneCount);

            //copy the UICamera settings of the scene to the main camera
            var cameras = sceneController.GetComponentsInChildren<Camera>();
            foreach (var camera in cameras)
            {
                // EditorOnly cameras are turned off; the first UICamera has its settings copied to
                // the main camera and is then turned off, so only the main camera renders.
                if (camera.CompareTag("EditorOnly"))
                {
                    camera.gameObject.SetActive(false);
                }
                else if (camera.CompareTag("UICamera"))
                {
                    Game.Current.MainCamera.transform.position = camera.transform.position;
                    Game.Current.MainCamera.transform.rotation = camera.transform.rotation;
                    Game.Current.MainCamera.transform.localScale = camera.transform.localScale;
                    Game.Current.MainCamera.clearFlags = camera.clearFlags;
                    Game.Current.MainCamera.cullingMask = camera.cullingMask;
                    Game.Current.MainCamera.orthographic = camera.orthographic;
                    Game.Current.MainCamera.orthographicSize = camera.orthographicSize;
                    Game.Current.MainCamera.nearClipPlane = camera.nearClipPlane;
                    Game.Current.MainCamera.farClipPlane = camera.farClipPlane;
                    Game.Current.MainCamera.depth = camera.depth;
                    Game.Current.MainCamera.renderingPath = camera.renderingPath;
                    Game.Current.MainCamera.targetTexture = camera.targetTexture;
                    Game.Current.MainCamera.useOcclusionCulling = camera.useOcclusionCulling;
                    Game.Current.MainCamera.fieldOfView = camera.fieldOfView;
                    camera.gameObject.SetActive(false);
                    break;
                }
            }

            //disable the event systems of the loaded scene
            var eventSystems = sceneController.GetComponentsInChildren<EventSystem>();
            // Turned off so the loaded scene's EventSystem does not compete with the one already
            // running.
            foreach (var i in eventSystems)
            {
                i.gameObject.SetActive(false);
            }

            HandleActivatedScene(sceneController);
        }

        /// <summary>
        /// Activates the scene.
        /// </summary>
        /// <param name="sceneName">Scene name.</param>
        /// <param name="isPopup">If set to <c>true</c> is popup.</param>
        /// <param name="autoActivation">If set to <c>true</c> auto activation.</param>
        private void ActivateScene(string sceneName, bool isPopup, bool autoActivation, 
            Dictionary<string, object> parameters)
        {
            // A scene already loading or queued is ignored, and its new parameters are dropped.
            if ((_loadingSceneArg != null && _loadingSceneArg.Name == sceneName)
                || _waitingLoadScene.ContainsKey(sceneName))
            {
                return;
            }

            _waitingLoadScene[sceneName] = new LoadSceneArgs 
            {
                Name = sceneName, 
                IsPopup = isPopup, 
                AutoActivation = autoActivation
            };
            // Parameters are stored under the scene name and overwrite earlier ones; a null
            // parameters dictionary is stored as null.
            SceneParams[sceneName] = parameters;
        }

        /// <summary>
        /// Handles the activated scene.
        /// </summary>
        /// <param name="activatedScene">Activated scene.</param>
        private void HandleActivatedScene(BaseSceneController activatedScene)
        {
            // Moved last so it draws above earlier scenes that share the same parent.
            activatedScene.transform.SetAsLastSibling();
            activatedScene.gameObject.SetActive(true);

            //check popup flag, if it's not popup then deactivate all cached scenes.
			if (!activatedScene.IsPopup)
            {
                // ToArray is taken because Close may change _activatedScenes while this loop runs.
                foreach (var scene in _activatedScenes.ToArray())
                {
                    scene.Close();
                }
                _activatedScenes.Clear();
            }
            // A popup stacks on top of the current screens; a full screen becomes the only active
            // one.
            _activatedScenes.Add(activatedScene);
        }

        /// <summary>
        /// Handles the deactivated scene.
        /// </summary>
        /// <param name="deactivatedScene">Deactivated scene.</param>
        /// <param name="autoUnload">If set to <c>true</c> auto unload.</param>
        private void HandleDeactivatedScene(BaseSceneController deactivatedScene, bool autoUnload =false)
        {
            // autoUnload is not used here; the coroutine reads AutoUnload from the controller,
            // which Close has already set.
            _activatedScenes.Remove(deactivatedScene);
            _closingScenes.Add(deactivatedScene);
        }

        /// <summary>
        /// PreCache the specified sceneName.
        /// </summary>
        /// <param name="sceneName">Scene name.</param>
        /// <param name="callback">Callback:precache is compelete.</param>
        public void PreLoadScene(string sceneName, System.Action<bool> callback)
        {
            // Built-in scenes need no preload, so it reports success at once.
            if (Game.Current.ResourcesFile == Game.ResourcesFiles.Primary)
            {
                callback(true);
                return;
            }
            // Already cached, already preloading or already preloaded all report success at once;
            // in the preloading case the bundle may not be ready yet.
            if (_cachedScenes.ContainsKey(sceneName) || _preloading.Contains(sceneName)  || _preloadSceneBundle.ContainsKey(sceneName))
            {
                callback(true);
                return;
            }
            _preloading.Add(sceneName);
            AssetManager.Instance.LoadAssetBundleAsyn("scenes/" + sceneName, (ab) =>
            {
                _preloading.Remove(sceneName);
                // Add throws if the scene was preloaded again in the meantime.
                _preloadSceneBundle.Add(sceneName, ab);
                Debugger.Debug("Preload complete:{0}", sceneName);
                callback(true);
            });
        }

        /// <summary>
        /// Loads the next scene.
        /// </summary>
        /// <returns>null.</returns>
        private IEnumerator LoadNextScene()
        {
            while (true)
            {
                if (_loadingSceneArg == null)
                {
                    //if no scene is loading, check the queue for waiting-to-load scene
                    if (_waitingLoadScene.Count > 0)
                    {
                        // Dictionary order is not guaranteed to be insertion order, so requests
                        // are not strictly first in, first out.
                        var nv = _waitingLoadScene.ElementAt(0);
                        _waitingLoadScene.Remove(nv.Key);
                        // An already cached scene is shown again with no load, taking the popup
                        // flag from the new request; a close not handled yet is dropped.
                        if (_cachedScenes.ContainsKey(nv.Key))
                        {
                            _closingScenes.Remove(_cachedScenes[nv.Key]);
                            _cachedScenes[nv.Key].IsPopup = nv.Value.IsPopup;
                            HandleActivatedScene(_cachedScenes[nv.Key]);
                        }
                        else
                        {
                            _loadingSceneArg = nv.Value;
	                        switch (Game.Current.ResourcesFile)
	                        {
		                        case Game.ResourcesFiles.Primary:
			                        _loadingSceneArg.Async =
				                        UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(_loadingSceneArg.Name, LoadSceneMode.Additive);
			                        _loadingSceneArg.Async.allowSceneActivation = _loadingSceneArg.AutoActivation;
			                        break;
		                        case Game.ResourcesFiles.StreamingAsset:
		                        case Game.ResourcesFiles.RemoteAsset:
			                        // Primary scenes are assumed to be built into the player, so
			                        // no bundle is loaded for them.
			                        if (Config.PrimaryScene.Contains( _loadingSceneArg.Name))
			                        {
				                        _loadingSceneArg.Async =
					                        UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(_loadingSceneArg.Name, LoadSceneMode.Additive);
				                        _loadingSceneArg.Async.allowSceneActivation = _loadingSceneArg.AutoActivation;
			                        }
			                        else
			                        {
				                        if (_preloading.Contains(_loadingSceneArg.Name))
				                        {
					                        // Waits a single frame, not until the preload ends; if
					                        // it is still running, the bundle check below fails
					                        // and the bundle is requested again.
					                        yield return new WaitForEndOfFrame();
				                        }
				                        // scene assetbundle is preload completed and not unload.
				                        if (_preloadSceneBundle.ContainsKey(_loadingSceneArg.Name) &&
				                            _preloadSceneBundle[_loadingSceneArg.Name] != null)
				                        {
					                        _loadingSceneArg.Async =
						                        UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(_loadingSceneArg.Name, LoadSceneMode.Additive);
					                        _loadingSceneArg.Async.allowSceneActivation = _loadingSceneArg.AutoActivation;
				                        }
				                        else // scene assetbundle is not preload or unload
				                        {
					                        // Async stays null until the callback runs, so the
					                        // progress step is skipped and the loop just waits
					                        // each frame. The callback keeps to its own load, even
					                        // if UnloadAll has dropped it meanwhile.
					                        var loadingSceneArg = _loadingSceneArg;
					                        AssetManager.Instance.LoadAssetBundleAsyn(
						                        "scenes/" + loadingSceneArg.Name,
						                        (ab) =>
						                        {
							                        loadingSceneArg.Async =
								                        UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(loadingSceneArg.Name,
									                        LoadSceneMode.Additive);
							                        loadingSceneArg.Async.allowSceneActivation =
								                        loadingSceneArg.AutoActivation;
						                        });
				                        }
			                        }
			                        break;
	                        }
                        }

                    }
                    else if (_closingScenes.Count > 0)
                    {
                        // Closing scenes are handled one per frame, and only when no load is
                        // waiting or in progress.
                        var closedScene = _closingScenes[0];
                        _closingScenes.RemoveAt(0);
                        if (closedScene.AutoUnload)
                        {
                            UnloadScene(closedScene.Name);
                        }
                        else
                        {
                            closedScene.gameObject.SetActive(false);
                        }
                    }
                    yield return new WaitForEndOfFrame();
                    continue;
                }

                // While progress is under 0.9 the top scene gets updates and may allow activation
                // through the callback.
                if (!_loadingSceneArg.IsDone && _loadingSceneArg.Async != null)
                {
                    // With allowSceneActivation false, Unity holds progress at 0.9 until
                    // activation is allowed.
                    _loadingSceneArg.IsDone = _loadingSceneArg.Async.progress.GreaterThanOrEquals(0.9f);
                    // The top scene shows progress; with no activated scene the load is activated
                    // once done, as a scene does by default.
                    var topFocusScene = _activatedScenes.Count == 0 ? null : _activatedScenes[_activatedScenes.Count-1];
                    if (topFocusScene != null)
                    {
                        topFocusScene.OnProgressChanged(_loadingSceneArg.Name, _loadingSceneArg.IsDone,
							_loadingSceneArg.Async.progress,ProgressChangedCallback);
                    }
                    else
                    {
                        ProgressChangedCallback(_loadingSceneArg.IsDone);
                    }
                    yield return new WaitForEndOfFrame();
                    continue;
                }

                // isDone only becomes true after activation is allowed and the scene is fully
                // loaded.
                if (_loadingSceneArg.Async != null && _loadingSceneArg.Async.isDone)
                {
                    OnNavigated();
                }
                yield return new WaitForEndOfFrame();
            }
        }

        private void ProgressChangedCallback(bool allowActivation)
        {
            // Passing false leaves activation pending; the top scene may call this again on a
            // later frame with true.
            if (allowActivation == false) return;
            _loadingSceneArg.Async.allowSceneActivation = true;
        }

    }
}
