/*
 * Plays UI and game sounds through a single AudioSource. Each clip is loaded once from the Audios
 * asset bundle and cached by name. Awake allows only one instance, and the static methods reach it
 * through _instance, so an AudioManager must have awoken, and for playback started, before any of
 * them is called.
 */
using System;
using System.Collections.Generic;
using JallaRio.Framework.Manager;
using UnityEngine;

namespace Assets.Farm.Scripts
{
    [RequireComponent(typeof(AudioSource))]
    public class AudioManager : MonoBehaviour
    {
        private const string AudioAssetBundle = "Audios";
        private const string Click = "click";

        private static AudioManager _instance;

        private AudioSource _source;

        private Dictionary<string, AudioClip> _audioCache;

        private void Awake()
        {
            if (_instance != null)
            {
                // A second AudioManager throws instead of replacing the first.
                throw new TypeInitializationException(GetType().FullName,new Exception("AudioManager should have only one instance."));
            }
            _instance = this;
            _audioCache = new Dictionary<string, AudioClip>();
        }

        private static void CheckInstance()
        {
            if (_instance == null)
            {
                throw new Exception("Audio Manager need instance first.");
            }
        }
        private void Start()
        {
            // _source is only set here, so Mute, UnMute and playback rely on Start having run.
            _source = GetComponent<AudioSource>();
        }

        public static void Mute()
        {
            CheckInstance();
            _instance._source.mute = true;
        }
        public static void UnMute()
        {
            CheckInstance();
            _instance._source.mute = false;
        }

        public static void PreLoad(params string[] audios)
        {
            CheckInstance();
            for (int i = 0; i < audios.Length; i++)
            {
                // Assigning by key reloads a clip already cached under that name and replaces it.
                _instance._audioCache[audios[i]] = PrefabManager.AbInstantiate<AudioClip>(AudioAssetBundle, audios[i],
                    "Audios/" + audios[i]);
            }
        }

        public static void ButtonClick()
        {
            PlayOnShoot(Click, 1f);
        }


        public static void PlayOnShoot(string audio, float volume = 1f)
        {
			// Nothing plays and nothing loads while the player's Sound setting is off.
			if (!Data.GameDataManager.MyGameData.Sound)
			{
				return;
			}
            // A clip that was not preloaded is loaded on first play and kept for later calls.
            if (!_instance._audioCache.ContainsKey(audio))
            {
                _instance._audioCache[audio] = PrefabManager.AbInstantiate<AudioClip>(AudioAssetBundle, audio,
                    "Audios/" + audio);
            }
            _instance._source.PlayOneShot(_instance._audioCache[audio], volume);
            
        }
    }
}
