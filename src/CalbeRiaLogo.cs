/*
 * Shows the startup logo video while the Menu scene loads in the background, and lets that scene
 * activate only once the video has finished or been skipped and GameInfo.canContinueToMenu is set.
 * Start initialises GameInfo and launches the loading coroutine. Update keeps the audio volume in
 * step with the music setting and sets videoIsDone, which the coroutine checks every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;

public class CalbeRiaLogo : MonoBehaviour
{
    public UnityEngine.Video.VideoPlayer video;
    public AudioSource src;
    // Start is called before the first frame update
    void Start()
    {
        GameInfo.Init();
        StartCoroutine(LoadSceneAsync());
    }

    /// <summary>
    /// videoIsDone passes the result from Update to LoadSceneAsync, and skipped makes skipping
    /// happen at most once.
    /// </summary>
    bool playingNow = false, asyncIsDone = false, videoIsDone = false, skipped = false;
    // Update is called once per frame
    void Update()
    {
        src.volume = GameInfo.musicvolume;

        if (!skipped)
        {
            bool skip = false;
            Keyboard keyb = Keyboard.current;
            var input = GameInfo.gamemaster.input;
            if (keyb != null)
            {
                skip = keyb.spaceKey.wasPressedThisFrame || keyb.enterKey.wasPressedThisFrame || keyb.escapeKey.wasPressedThisFrame;
            }

            if(!skip)
            {
                skip = input.btnStart.press || input.btnPower.press || input.btnGrab.press || input.btnJump.press;
            }

            if (skip)
            {
                skipped = true;
                videoIsDone = true;
            }
        }

        if (video.isPlaying)
        {
            playingNow = true;
        }
        else
        {
            // playingNow must have been seen true first, because isPlaying is also false before
            // the video starts, and that would otherwise end the logo at once.
            if(playingNow && !video.isPlaying)
            {
                playingNow = false;
                videoIsDone = true;
            }
        }
    }


    private IEnumerator LoadSceneAsync()
    {
        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync("Menu");
        asyncLoad.allowSceneActivation = false;

        while (!asyncLoad.isDone)
        {
            // While activation is held, Unity stops progress at 0.9, so dividing by 0.9 maps that
            // to 1; a progress of 0.45 gives 0.5.
            float asyncProgress = Mathf.Clamp01(asyncLoad.progress / 0.9f);
            if(asyncProgress >= 1)
            {
                if(!asyncIsDone)
                {
                    asyncIsDone = true;
                    Debug.Log("Next scene is fully loaded");
                }

                if(videoIsDone && GameInfo.canContinueToMenu && !asyncLoad.allowSceneActivation)
                {
                    asyncLoad.allowSceneActivation = true;
                }
            }
            yield return null;
        }
    }
}
