/*
 * Plays sound effects through an inspector-assigned AudioSource and background music through the
 * AudioSource on its own object, which survives scene loads. Both are gated by the isSoundOn
 * PlayerPrefs value, and a missing key counts as 0. Music plays only when that value is non-zero,
 * and effects only when it equals 1. Fades move the music source between zero and the level set by
 * AdjustVolume.
 */
using UnityEngine;
using System.Collections;

public class SoundManager : SingeltonBase<SoundManager>
{
  public enum SoundState
  {
    Play,
    Select,
    Shuffle,
    PlayerTurn,
    Click,
    PlayerJoined
  }

  public enum Fade
  {
    In,
    Out
  }

  public enum BackGroundState
  {
    bgTrack01, bgTrack02, bgTrack03
  
  }

  public AudioSource EffectAudioSource;

  [Header("SFX")]
  public AudioClip CardPlaySound;
  public AudioClip CardSelectSound;
  public AudioClip CardShufflingSound;

  public AudioClip PlayerTurnSound;
  public AudioClip ButtonClickedSound;
  public AudioClip PlayerJoined;
  public AudioClip TimerSound;

  [Header("Background Music")]
  public AudioClip BackgroundTrack01;

  private SoundState stateSFX;
  private AudioSource BgAudioSource;
  /// <summary>
  /// Target level for fades; changing it does not alter what is playing.
  /// </summary>
  private float Volume = 1f;
  private bool stopFading;

  void Awake()
  {
    DontDestroyOnLoad(gameObject);
    BgAudioSource = GetComponent<AudioSource>();
    
  }

  public void PlayBgMusic(bool pPlay, BackGroundState state)
  {
    if (PlayerPrefs.GetInt("isSoundOn", 0) == 0)
    {
      BgAudioSource.Pause();
      return;
    }
    if (pPlay)
    {
      if (BgAudioSource != null)
      {
        switch (state)
        {
          // Only this track assigns a clip; the other values keep the clip already loaded.
          case BackGroundState.bgTrack01:
            BgAudioSource.clip = BackgroundTrack01;
            break;
         
        }
        // 0.03 during a game and 0.3 otherwise, checked on each call.
        if (CentralVariables.IS_GAME_STARTED)
          BgAudioSource.volume = 0.03f;
        else
          BgAudioSource.volume = 0.3f;

        // Skipping Play while already playing keeps repeated calls from restarting the track.
        if (!BgAudioSource.isPlaying)
        {
          BgAudioSource.Play();
        }
      }
    }
    else
    {
      BgAudioSource.Pause();
    }
  }

  public void PlayOneShot(SoundState state,float _volume = 1)
  {
    if (PlayerPrefs.GetInt("isSoundOn", 0) == 1)
    {
      if (EffectAudioSource != null)
      {
        // Set before every one-shot, so a call that omits the volume plays at 1.
        EffectAudioSource.volume = _volume;
        switch (state)
        {
          case SoundState.Play:
            EffectAudioSource.PlayOneShot(CardPlaySound);
            break;
          case SoundState.Select:
            EffectAudioSource.PlayOneShot(CardSelectSound);
            break;
          case SoundState.Shuffle:
            EffectAudioSource.PlayOneShot(CardShufflingSound);
            break;
          case SoundState.PlayerTurn:
            EffectAudioSource.PlayOneShot(PlayerTurnSound);
            break;
          case SoundState.Click:
            EffectAudioSource.PlayOneShot(ButtonClickedSound);
            break;
          case SoundState.PlayerJoined:
            EffectAudioSource.PlayOneShot(PlayerJoined);
            break;
          
        }
      }
    }
  }
  public void AdjustVolume(float _volume)
	{
    Volume = _volume;
	}
  private IEnumerator FadeAudio(float timer, Fade fadeType)
  {
    // vol is the 0-to-1 lerp factor, not a volume. With timer 2 it gains 0.5 per second, so a fade
    // lasts about two seconds, and Mathf.Lerp's clamp lands the last frame on the end value.
    float start = fadeType == Fade.In ? 0f : Volume;
    float end = fadeType == Fade.In ? Volume : 0f;
    float vol = 0f;
    float step = 1f / timer;

    while (vol <= 1.0)
    {
      vol += step * Time.deltaTime;
      gameObject.GetComponent<AudioSource>().volume = Mathf.Lerp(start, end, vol);
      yield return null;
    }
  }

  /// <summary>
  /// Each call starts its own coroutine, so overlapping fades all write the volume every frame.
  /// </summary>
  public void musicFader(float fadeTime, Fade pFade)
  {
    StartCoroutine(FadeAudio(fadeTime, pFade));
  }
}
