/*
 * Plays game music on two sources: B can play an intro once while A starts its loop after a delay
 * equal to the intro's length. Separate sources handle ambience and cutscenes. Update applies
 * volume changes made through SetVolume, lets the mixer's musicCutoff filter recover toward 22000
 * after a short hold, and fires delayed plays. The playlistActive flag is set only by
 * StartPlaylist and cleared by the other music play calls; CheckSongEnd reports when a
 * non-repeating playlist track has finished. Custom songs are loaded as MP3 by a coroutine and
 * then started as a playlist.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Networking;

/// <summary>
/// Describes a custom song entry by list index, display title and file path.
/// </summary>
public struct CustomSong
{
    public int index;
    public string title;
    public string path;

    public CustomSong(int index, string title, string path)
    {
        this.index = index;
        this.title = title;
        this.path = path;
    }
}

public class MusicManager : MonoBehaviour
{
    public AudioMixerGroup masterMix;
    
    [SerializeField] AudioMixer audioMixer;
    public AudioSource srcA, srcB, srcAmbience, srcCutscene;

    /// <summary>
    /// Update rewrites source volumes only when volume differs from volumePrev, so SetVolume takes
    /// effect on the next frame.
    /// </summary>
    float volume = 1f;
    float volumePrev = 1f;
    /// <summary>
    /// Applied by UpdateMusicVolume rather than by Update; each path sets the source volume from
    /// its own factor, so whichever runs last decides it.
    /// </summary>
    float muteFactor = 1f;
    float nextDelayA, nextDelayB;
    /// <summary>
    /// 22000 counts as fully open; any lower value is eased back up by Update once musicCutoffDelay
    /// has run out.
    /// </summary>
    float musicCutoff = 5000f;
    float musicCutoffDelay;

    public List<CustomSong> customSongs;
    public bool playlistActive = false;
    private IEnumerator loadFunction;
    private Song currentCustomSong;
    private bool isLoadingCustomSong = false;

    private void Awake()
    {
    }

    public void Init()
    {
        // The customSongs list is created here, so it is null until Init runs.
        customSongs = new List<CustomSong>();

        srcA.volume = GameInfo.musicvolume;
        srcB.volume = GameInfo.musicvolume;
    }

    public void AdjustVolume()
    {
        srcA.volume = GameInfo.musicvolume;
        srcB.volume = GameInfo.musicvolume;
    }

    private void Update()
    {
        if(volume != volumePrev)
        {
            volumePrev = volume;
            srcA.volume = GameInfo.musicvolume * volume;
            srcB.volume = GameInfo.musicvolume * volume;
        }

        if (musicCutoff < 22000)
        {
            // Cutoff recovery uses unscaled time, so it still runs while the game's time scale is
            // zero.
            musicCutoffDelay -= Time.unscaledDeltaTime;

            if (musicCutoffDelay <= 0)
            {
                // Each frame closes 5% of the remaining gap; from 5000 the next value is 5000 +
                // 0.05 * 17000 = 5850. This approaches 22000 without reaching it, hence the snap
                // at 21995.
                musicCutoff.Ease(0.05f, 22000f);
                if (musicCutoff >= 21995)
                {
                    musicCutoff = 22000f;
                }
                audioMixer.SetFloat("musicCutoff", musicCutoff);
            }
        }

        if (!GameInfo.IsPaused)
        {
            // Each delay is counted down with unscaled time only while unpaused. The source plays
            // once, on the frame the delay crosses zero, because the delay then stays at or below
            // zero.
            if(nextDelayA > 0)
            {
                nextDelayA -= Time.unscaledDeltaTime;

                if (nextDelayA <= 0)
                {
                    srcA.Play();
                }
            }

            if(nextDelayB > 0)
            {
                nextDelayB -= Time.unscaledDeltaTime;

                if (nextDelayB <= 0)
                {
                    srcB.Play();
                }
            }
        }
    }

    public void SetMusicCutoff(float cutoff)
    {
        // Jumps the filter at once and holds it for 0.1 seconds before Update starts easing it
        // back open.
        musicCutoffDelay = 0.1f;
        musicCutoff = cutoff;
        audioMixer.SetFloat("musicCutoff", musicCutoff);
    }

    public void AdjustMusicCutoff(float cutoff)
    {
        // Moves only 5% of the way to cutoff per call and restarts the hold, so calling it every
        // frame keeps the filter pulled toward cutoff.
        musicCutoffDelay = 0.1f;
        musicCutoff.Ease(0.05f, cutoff);
        audioMixer.SetFloat("musicCutoff", musicCutoff);
    }

    public void PlayOSTWithIntro(AudioClip loop, AudioClip intro)
    {
        playlistActive = false;

        // A is scheduled to start when B's intro ends, since PlayDelayed takes seconds and
        // intro.length is the intro's duration.
        srcA.Stop();
        srcA.clip = loop;
        srcA.PlayDelayed(intro.length);
        srcB.Stop();
        srcB.clip = intro;
        srcB.Play();

        srcA.loop = true;
        srcB.loop = false;
    }

    public void UpdateMusicVolume()
    {
        // Overwrites any factor applied through SetVolume until the next SetVolume change.
        srcA.volume = GameInfo.musicvolume * muteFactor;
        srcB.volume = GameInfo.musicvolume * muteFactor;
    }

    public void PlayAmbience(AudioClip ambience, bool loop, float vol)
    {
        srcAmbience.clip = ambience;
        srcAmbience.loop = loop;
        srcAmbience.volume = vol * GameInfo.mastervolume;
        srcAmbience.Play();
    }

    public void AdjustAmbienceVolume(float vol)
    {
        srcAmbience.volume = vol * GameInfo.mastervolume;
    }

    public void AdjustAmbiencePitch(float pitch)
    {
        srcAmbience.pitch = pitch;
    }

    public void StopAmbience()
    {
        srcAmbience.Stop();
    }

    public void PlayMusicA(AudioClip clip, float delay = 0f, bool loop = true)
    {
        playlistActive = false;

        srcA.Stop();
        srcA.clip = clip;
        if(delay > 0)
        {
            srcA.PlayDelayed(delay);
        }
        else
        {
            srcA.Play();
        }
        srcA.loop = loop;
    }

    public void PlayMusicB(AudioClip clip, float delay, bool loop)
    {
        playlistActive = false;

        srcB.Stop();
        srcB.clip = clip;
        if (delay > 0)
        {
            srcB.PlayDelayed(delay);
        }
        else
        {
            srcB.Play();
        }
        srcB.loop = loop;
    }

    public void PlayCutscene(AudioClip clip, bool loop = true , float volume = 1f)
    {
        playlistActive = false;

        srcCutscene.Stop();
        srcCutscene.clip = clip;
        srcCutscene.volume = volume * GameInfo.musicvolume;
        srcCutscene.Play();
        srcCutscene.loop = loop;
    }
    public void StopCutscene()
    {
        srcCutscene.Stop();
    }

    public float SetTimeA(float t) {
        // Returns t as passed, the value of the assignment, not a fresh read of the source's time.
        return srcA.time = t;
    }

    public float GetTimeA()
    {
        return srcA.time;
    }
    public float GetTimeB()
    {
        return srcB.time;
    }

    public void StopMusicA() {
        srcA.Stop();
    }

    public void StopMusicB()
    {
        srcB.Stop();
    }

    /// <summary>
    /// With stopPlaylist false, the sources keep playing while a playlist is active. With true, the
    /// flag is cleared first, so both sources stop.
    /// </summary>
    public void StopMusic(bool stopPlaylist = true) {
        if(stopPlaylist)
            playlistActive = false;

        if (!playlistActive) {
            StopMusicA();
            StopMusicB();
        }
    }

    public void Mute()
    {
        muteFactor = 0f;
        UpdateMusicVolume();
    }

    public void Unmute()
    {
        muteFactor = 1f;
        UpdateMusicVolume();
    }

    public void PauseMusicA() {
        srcA.Pause();
    }

    public void PauseMusicB() {
        srcB.Pause();
    }

    public void PauseMusic() {
        PauseMusicA();
        PauseMusicB();
    }

    public void ResumeMusicA() {
        srcA.UnPause();
    }

    public void ResumeMusicB() {
        srcB.UnPause();
    }

    public void ResumeMusic() {
        ResumeMusicA();
        ResumeMusicB();
    }

    public void SetPitchA(float pitch) {
        srcA.pitch = pitch;
    }

    public void SetPitchB(float pitch) {
        srcB.pitch = pitch;
    }

    public void SetVolume(float vol) {
        volume = vol;
    }

    public void StartPlaylist(AudioClip loop, AudioClip intro, bool repeat)
    {
        playlistActive = true;

        // With an intro the layout matches PlayOSTWithIntro; without one, B is silenced and A
        // plays at once. repeat sets only A's loop flag.
        if(intro != null)
        {
            srcA.Stop();
            srcA.clip = loop;
            srcA.PlayDelayed(intro.length);
            srcA.loop = repeat;
            srcB.Stop();
            srcB.clip = intro;
            srcB.Play();
            srcB.loop = false;
        }
        else
        {
            srcB.Stop();
            srcA.Stop();
            srcA.clip = loop;
            srcA.Play();
            srcA.loop = repeat;
        }
    }

    public bool CheckSongEnd()
    {
        // Looping A never stops, so only non-repeating tracks can end here; the check also returns
        // false while the application lacks focus.
        if(srcA.loop == false && !srcB.isPlaying && !srcA.isPlaying && Application.isFocused)
        {
            return true;
        }

        return false;
    }

    public void LoadCustomSong(string fileName, Song song, bool repeat)
    {
        // Stops a load still in flight so that only the latest request starts a playlist.
        if (isLoadingCustomSong)
        {
            StopCoroutine(loadFunction);
        }

        isLoadingCustomSong = true;

        currentCustomSong = song;
        
        loadFunction = GetCustomClip(fileName, repeat);

        StartCoroutine(loadFunction);
    }
    private IEnumerator GetCustomClip(string fileName, bool repeat)
    {
        // Reads the file from an MP3 folder beside the application's data folder, decoded as MPEG
        // audio.
        UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(Application.dataPath + "/../MP3/" + fileName, AudioType.MPEG);
        yield return www.SendWebRequest();

        // On a connection error the load logs the error and ends without starting music.
        if (www.result == UnityWebRequest.Result.ConnectionError)
        {
            Debug.Log(www.error);
            yield break;
        }
        else
        {
            ((DownloadHandlerAudioClip)www.downloadHandler).streamAudio = true;

            AudioClip loadedClip = DownloadHandlerAudioClip.GetContent(www);
            loadedClip.name = fileName;
            Debug.Log(loadedClip.name + " was loaded");
            
            isLoadingCustomSong = false;
            currentCustomSong.song = loadedClip;

            // Starts the clip as a playlist with no intro, so CheckSongEnd can report its end when
            // repeat is false.
            GameInfo.gamemaster.music.StartPlaylist(loadedClip,null,repeat);
        }
    }
    
}
