/*
 * Plays an intro video, optionally with a separate audio clip through the music system, and then
 * moves to the scene named by nextScene. Start prepares the video and audio and, when AsyncLoad is
 * set, begins loading the next scene in the background. Update waits until the media are ready and
 * starts them together, then ignores input and end checks for the first second. Playback ends
 * either by a skip, which fades in a black sprite over about 1.7 seconds, or by reaching the end
 * of the video (or endCut seconds before it). With AsyncLoad, Update only raises videoIsDone and
 * the coroutine activates the preloaded scene; otherwise Update loads the scene directly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
public class IntroPlayer : MonoBehaviour
{
    [SerializeField]
    private VideoPlayer video;
    [SerializeField]
    private bool skippable;
    [SerializeField]
    private string nextScene;
    [SerializeField]
    private SpriteRenderer fade;
    [SerializeField]

    private AudioClip audioClip;
    /// <summary>
    /// Set once by a skip input; from then on the fade branch runs every frame instead of input
    /// polling.
    /// </summary>
    private bool skipped;
    /// <summary>
    /// Fade progress from 0 (clear) to 1 (black), also used as the inverse of the video's audio
    /// volume.
    /// </summary>
    private float skipFactor;
    /// <summary>
    /// Seconds after Start before any skip input or end-of-video check is considered; it keeps
    /// counting below zero and only its sign matters.
    /// </summary>
    private float skipDelay = 1f;
    /// <summary>
    /// Stops the synchronous path from calling SceneManager.LoadScene again on later frames once a
    /// load has been requested.
    /// </summary>
    private bool sceneLoading;
    [SerializeField]
    private bool AsyncLoad;
    [SerializeField]
    private float endCut = -1f;

    /// <summary>
    /// Only gates the one-time log message in LoadSceneAsync.
    /// </summary>
    private bool asyncIsDone = false;
    /// <summary>
    /// Handoff flag from Update to the loading coroutine: activation of the preloaded scene waits
    /// for it.
    /// </summary>
    private bool videoIsDone = false;

    /// <summary>
    /// Stays true until the video (and clip, if any) has started, so the not-playing end check
    /// cannot fire before playback begins.
    /// </summary>
    private bool waitingForPlay = true;
    // Use this for initialization
    void Start()
    {
        Cursor.visible = false;
        video.Prepare();
        if (audioClip != null)
            audioClip.LoadAudioData();
        // Starting the load here lets scene loading overlap the whole intro.
        if (AsyncLoad)
        {
            LoadNextScene();
        }
    }
    void LoadNextScene()
    {

        StartCoroutine(LoadSceneAsync());
    }

    // Update is called once per frame
    void Update()
    {
        if (waitingForPlay)
        {
            if (audioClip != null)
            {
                // Both must be ready so the cutscene audio starts in the same frame as the
                // picture.
                if (video.isPrepared && audioClip.loadState == AudioDataLoadState.Loaded)
                {
                    waitingForPlay = false;
                    video.Play();
                    GameInfo.gamemaster.music.PlayCutscene(audioClip, false);
                }
            }
            else
            {
                if (video.isPrepared)
                {
                    waitingForPlay = false;
                    video.Play();
                }
            }
        }

        skipDelay -= Time.deltaTime;
        if (skipDelay <= 0f)
        {
            if (!skipped)
            {
                InputController input = GameInfo.gamemaster.input;
                bool touchBegan = false;
                bool skipKeyPressed = false;
                bool menuButtonIsPressed = false;
                if (Keyboard.current != null)
                {
                    // Space, Enter or Escape skip the intro.
                    skipKeyPressed = (Keyboard.current.spaceKey.wasPressedThisFrame ||
                        Keyboard.current.enterKey.wasPressedThisFrame ||
                        Keyboard.current.escapeKey.wasPressedThisFrame);
                }
                menuButtonIsPressed = (input.btnStart.press || input.btnPower.press ||
                    input.btnGrab.press || input.btnJump.press);
                if (Touchscreen.current != null)
                {
                    // Only the first touch is checked, and only on the frame it begins, so a held
                    // finger does not trigger again.
                    if (Touchscreen.current.touches.Count > 0)
                        touchBegan = Touchscreen.current.touches[0].phase.ReadValue() ==
                        UnityEngine.InputSystem.TouchPhase.Began;
                }


                // When skippable is false the inputs are still read but ignored, and the video can
                // only end by itself.
                if (skippable && (touchBegan || skipKeyPressed || menuButtonIsPressed))
                {
                    skipped = true;
                    GameInfo.gamemaster.music.StopCutscene();
                }
            }
            else
            {
                // Scaled to a 60 fps baseline: 0.01 per 1/60 s, so alpha goes from 0 to 1 in about
                // 1.67 s at any frame rate.
                skipFactor += 0.01f * Time.deltaTime * 60f;
                fade.color = new Color(0f, 0f, 0f, skipFactor);
                // Audio track 0 fades out in step with the black overlay.
                video.SetDirectAudioVolume(0, 1f - skipFactor);
                if (skipFactor >= 1f)
                {
                    if (AsyncLoad == true)
                    {
                        videoIsDone = true;
                    }
                    else
                    {
                        sceneLoading = true;
                        SceneManager.LoadScene(nextScene);
                    }

                }
            }
            // End checks run even during a skip fade, so reaching the end while fading also
            // finishes the intro.
            if (!sceneLoading)
            {
                if (endCut > 0f)
                {
                    // Example: with length 30 s and endCut 2, the intro finishes once video.time
                    // reaches 28 s.
                    if (video.time >= video.length - endCut)
                    {
                        if (AsyncLoad == true)
                        {
                            videoIsDone = true;
                        }
                        else
                        {
                            sceneLoading = true;
                            SceneManager.LoadScene(nextScene);
                        }
                    }
                }
                else
                {
                    // The waitingForPlay check keeps a not-yet-started video from being treated as
                    // finished.
                    if (!waitingForPlay && !video.isPlaying)
                    {
                        if (AsyncLoad == true)
                        {
                            videoIsDone = true;
                        }
                        else
                        {
                            sceneLoading = true;
                            SceneManager.LoadScene(nextScene);
                        }
                    }
                }
            }

        }

    }

    IEnumerator LoadSceneAsync()
    {
        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(nextScene);
        // With activation off, Unity holds progress at 0.9 and does not switch scenes until
        // activation is allowed.
        asyncLoad.allowSceneActivation = false;

        while (!asyncLoad.isDone)
        {
            // Rescales so that 0.9 reads as 1; the clamp keeps the value in 0..1.
            float progress = Mathf.Clamp01(asyncLoad.progress / 0.9f);

            if (progress >= 1f)
            {
                if (!asyncIsDone)
                {
                    asyncIsDone = true;
                    Debug.Log("Next scene is fully loaded");
                }
                // Activation is allowed once, after the video has finished or been skipped; isDone
                // becomes true after the switch and the loop ends.
                if (IsVideoFinishedPlaying() && !asyncLoad.allowSceneActivation)
                {
                    asyncLoad.allowSceneActivation = true;

                }
            }
            // Polls once per frame.
            yield return null;


        }
    }

    bool IsVideoFinishedPlaying()
    {

        return videoIsDone;
    }
}
