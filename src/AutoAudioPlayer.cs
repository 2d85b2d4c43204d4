/*
 * Plays a random clip from Audio at random whole-second intervals, while the AnimalAIManager on
 * the same object has at least one animal. It also offers a one-shot click sound using the first
 * clip; both respect the game's sound setting.
 */
using UnityEngine;
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Controller;
using Assets.Farm.Scripts.Data;


public class AutoAudioPlayer : MonoBehaviour
{
    public AudioSource AudioSource;
    public AudioClip[] Audio;
    public int MinIntervalTime;
    public int MaxIntervalTime;

    private float intervalTime;
    private AnimalAIManager _animalAiManager;

    private void Start()
    {
        _animalAiManager = GetComponent<AnimalAIManager>();
        // Integer Random.Range excludes the maximum, so Min 5 and Max 10 give 5 to 9 seconds.
        intervalTime = UnityEngine.Random.Range(MinIntervalTime, MaxIntervalTime);
        if (Audio.Length == 0)
        {
            // Removes only this component, not its GameObject, when no clips are set.
            Destroy(this);
        }
    }

    public void PlayClickAudio()
    {
        if (GameDataManager.MyGameData.Sound)
        {
            AudioSource.PlayOneShot(Audio[0]);
        }
    }

    // Update is called once per frame
    private void Update()
    {
        // The countdown pauses while there is no manager or no animals.
        if (_animalAiManager == null || _animalAiManager.AnimalList.Count < 1)
        {
            return;
        }

        intervalTime -= Time.deltaTime;
        if (intervalTime <= 0)
        {
            if (GameDataManager.MyGameData.Sound)
            {
                AudioSource.PlayOneShot(Audio[UnityEngine.Random.Range(0, Audio.Length)]);
            }
            // A new interval is drawn after each expiry, even when sound is off.
            intervalTime = UnityEngine.Random.Range(MinIntervalTime, MaxIntervalTime);
        }
    }
}
