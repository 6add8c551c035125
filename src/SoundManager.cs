/*
 * Plays the game's sounds from one AudioSource per clip, created in Awake and indexed by
 * SoundIndex. The static bBgSound flag, set from the settings screen, blocks new plays but does
 * not stop sounds already playing. Stop works regardless of the flag.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    public const float defaultSoundVolume = 0.3f;

    /// <summary>
    /// These values index audioClips, so the inspector array must list clips in this order, and an
    /// index past the array's length throws.
    /// </summary>
    public enum SoundIndex
    {
        sndBackGround = 0,
        sndBetChange,
        sndReelScrollStart,
        sndReelScrollEnd,
        sndUITouch, 
        sndFreeSpins,
        sndCoinDrop,
        sndBonus,
        sndCoinCounter,
        sndRoulette,
        sndWin,
        sndBigWin
    }

    public static SoundManager Instance;
    public static bool bBgSound = true;
    public AudioClip[] audioClips;
    private AudioSource[] audioSources;

    private void Awake()
    {
        Instance = this;
        audioSources = new AudioSource[audioClips.Length];
        for (int i = 0; i < audioClips.Length; i++)
        {
            audioSources[i] = gameObject.AddComponent<AudioSource>();
            audioSources[i].clip = audioClips[i];
        }
    }

    /// <summary>
    /// Because each sound has a single source, playing a sound that is already playing restarts it
    /// from the beginning.
    /// </summary>
    public void PlaySound(SoundIndex soundNames, float volume = defaultSoundVolume)
    {
        if (!bBgSound)
        {
            return;
        }

        // Skips a slot whose AudioSource is missing or destroyed.
        if (!audioSources[(int)soundNames])
        {
            return;
        }

        AudioSource au = audioSources[(int)soundNames];
        if (au)
        {
            au.volume = volume;
            au.loop = false;
            au.Play();
        }
    }

    public void PlaySoundLoop(SoundIndex soundNames, float volume = defaultSoundVolume)
    {
        if (!bBgSound)
        {
            return;
        }

        if (!audioSources[(int)soundNames])
        {
            return;
        }

        AudioSource au = audioSources[(int)soundNames];
        if (au)
        {
            au.volume = volume;
            au.loop = true;
            au.Play();
        }
    }

    public void Stop(SoundIndex soundNames)
    {
        if (!audioSources[(int)soundNames])
        { 
            return;
        }

        AudioSource au = audioSources[(int)soundNames];
        au.Stop();
    }
}
