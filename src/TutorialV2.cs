/*
 * Drives the tutorial overlay: a header or positioned hint text, a quest line with a shine pulse,
 * a delayed side tip and a delayed video panel. Public Show and Hide calls only set flags, delays
 * and a progress factor reset to 0, and LateUpdate animates each element every frame. For each
 * element, a factor below 1 with its flag on plays the fade or slide in, and with the flag off
 * plays the reverse, deactivating the object when the factor reaches 1. The tip and video wait for
 * a countdown before their flag turns on.
 */
using UnityEngine;
using UnityEngine.Video;
using TMPro;

public class TutorialV2 : MonoBehaviour
{

    [SerializeField] TextMeshPro txtA;
    [SerializeField] TextMeshPro txtQuest;
    [SerializeField] TextMeshPro txtTip;
    [SerializeField] GameObject VideoParent;
    [SerializeField] VideoPlayer VideoPlayer;
    [SerializeField] AudioClip sfxQuestBlip;
    [SerializeField] AudioClip sfxQuestComplete;
    [SerializeField] GameManager manager;

    /// <summary>
    /// The video panel's offscreen start x and its resting x; the slide-in moves from margin to
    /// showPosX.
    /// </summary>
    const float margin = 8f;
    const float showPosX = -3.6f;

    /// <summary>
    /// Starting at 1 with the flags off means the quest and tip run no hide animation before they
    /// are first shown.
    /// </summary>
    float questFactor = 1f;
    float tipFactor = 1f;

    bool show = false;
    float showFactor = 0f;
    /// <summary>
    /// Seconds left before the text hides itself; zero or negative keeps it up until HideTutorial.
    /// </summary>
    float hideDelay;
    Vector2 pos;
    bool focusOnPosition;

    bool showQuest;
    Vector3 questPos;

    bool showTip;
    Vector3 tipPos;
    /// <summary>
    /// Countdown in scaled seconds; UpdateTip shows the tip only on the frame it crosses from
    /// positive to zero or below, so ShowTip needs a positive delay.
    /// </summary>
    float tipDelay;
    string tip;
    bool tipWorldPos;


    bool showVideo;
    float videoFactor;
    float videoDelay;

    [SerializeField] SpriteRenderer shine;
    float shineFactor;

    private void Awake()
    {
        // Rest position of the quest text; every quest animation offsets from it, so it is cached
        // before any of them moves the text.
        questPos = txtQuest.transform.localPosition;
    }

    #region Tutorial Text

    public void ShowTutorialHeader(string textID, float hideDelay)
    {
        txtA.gameObject.SetActive(true);
        txtA.Translate("tutorial", textID);
        txtA.fontSize = 12;
        txtA.color = new Color(1f, 1f, 1f, 0f);

        show = true;
        showFactor = 0f;
        this.hideDelay = hideDelay;
        // Header mode places the text at local (0, 3.2) under this object, and focusOnPosition
        // false makes UpdateText write localPosition.
        pos = new Vector2(0f, 3.2f);
        focusOnPosition = false;
    }

    public void ShowTutorialOnPosition(string textID, Vector2 position, float hideDelay = -1f, float fontSize = 12f)
    {
        txtA.gameObject.SetActive(true);
        txtA.Translate("tutorial", textID);
        txtA.fontSize = fontSize;
        txtA.color = new Color(1f, 1f, 1f, 0f);

        show = true;
        showFactor = 0f;
        this.hideDelay = hideDelay;
        pos = position;
        // Position mode makes UpdateText write world position instead.
        focusOnPosition = true;
    }

    public void ShowQuest(string textID)
    {
        txtQuest.gameObject.SetActive(true);
        // Starts 0.25 above rest; UpdateQuest eases it down while fading it in.
        txtQuest.transform.localPosition = questPos + new Vector3(0f, .25f);
        string text = GameInfo.translation.GetText("tutorial", textID);
        text = text.Replace("\r", string.Empty);
        // The counter suffix starts at zero; SetQuestText replaces the whole string, so later
        // updates must include the counter themselves.
        txtQuest.SetText(text + " 0 / 3");
        txtQuest.font = GameInfo.translation.GetFontPirata();
        txtQuest.color = new Color(1f, 1f, 1f, 0f);

        showQuest = true;
        questFactor = 0f;

    }

    public void ShowTip(string textID, Vector2 pos, float showDelay, bool worldPos)
    {
        // Only stored here; UpdateTip activates txtTip and applies the text once tipDelay runs
        // out.
        string text = GameInfo.translation.GetText("tutorial", textID);
        tip = text;
        txtTip.font = GameInfo.translation.GetFontPirata();
        tipPos = pos;
        tipDelay = showDelay;
        tipWorldPos = worldPos;
    }

    public void ShowVideo(VideoClip videoclip, float videoDelay)
    {
        // The panel is activated at once, but only a positive delay leads UpdateVideo to turn
        // showVideo on and start the slide-in.
        VideoParent.gameObject.SetActive(true);
        VideoPlayer.clip = videoclip;
        this.videoDelay = videoDelay;
    }

    public void HideTip()
    {
        // Clearing the delay cancels a tip still waiting to appear; one already shown fades out
        // instead.
        tipDelay = 0f;
        if (showTip)
        {
            showTip = false;
            tipFactor = 0f;
        }
    }
    public void HideVideo()
    {
        // A video still waiting has not slid in, so its panel is switched off directly rather than
        // animated.
        if (videoDelay > 0f)
        {
            videoDelay = 0f;
            if (!showVideo)
            {
                VideoParent.gameObject.SetActive(false);
            }
        }
        if (showVideo)
        {
            showVideo = false;
            videoFactor = 0f;
        }
    }

    public void SetQuestText(string text)
    {
        txtQuest.SetText(text);
    }

    public void HideQuest()
    {
        // ShineQuest plays the blip as well, so this starts the clip twice with different
        // arguments.
        ShineQuest();
        manager.sfx.PlayStrong(sfxQuestBlip, 1f, 1.35f, 0f, -1);
        showQuest = false;
        questFactor = 0f;
        // Hiding a quest also dismisses its tip and video.
        HideTip();
        HideVideo();
    }

    public void HideTutorial()
    {
        show = false;
        showFactor = 0f;
        HideTip();
        HideVideo();
    }

    #endregion


    /// <summary>
    /// Runs after every Update, so Show and Hide calls made this frame take effect in the same
    /// frame's animation.
    /// </summary>
    private void LateUpdate()
    {
        UpdateText();
        UpdateQuest();
        UpdateTip();
        UpdateVideo();
    }

    void UpdateText()
    {
        if (show)
        {
            if (showFactor < 1f)
            {
                showFactor.Step(0.01f, 1f);
                txtA.color = new Color(1f, 1f, 1f, showFactor);
                if (focusOnPosition)
                {
                    // Fades in while dropping 0.25 units: at showFactor 0.5, EaseOut gives about
                    // 0.707, so the text sits about 0.073 above pos.
                    txtA.transform.position = new Vector3(pos.x, pos.y + .25f - .25f * Tween.EaseOut(showFactor));
                }
                else
                {
                    txtA.transform.localPosition = new Vector3(pos.x, pos.y + .25f - .25f * Tween.EaseOut(showFactor));
                }
            }
            else
            {
                // Once fully shown, the text is pinned to pos each frame.
                if (focusOnPosition)
                {
                    txtA.transform.position = pos;
                }
                else
                {
                    txtA.transform.localPosition = pos;
                }
            }

            // On expiry the factor resets to 0, so the next frame starts the hide branch.
            if (hideDelay > 0)
            {
                hideDelay -= Time.deltaTime;
                if (hideDelay <= 0)
                {
                    show = false;
                    showFactor = 0f;
                    return;
                }
            }
        }
        else if (showFactor < 1f)
        {
            if (focusOnPosition)
            {
                // Positioned hints fade out with twice the step of headers, sinking up to 0.25
                // units below pos.
                showFactor.Step(2f * 0.01f, 1f);
                txtA.transform.position = new Vector3(pos.x, pos.y - .25f * Tween.EaseIn(showFactor));
            }
            else
            {
                showFactor.Step(0.01f, 1f);
                txtA.transform.localPosition = new Vector3(pos.x, pos.y - .25f * Tween.EaseIn(showFactor));
            }
            txtA.color = new Color(1f, 1f, 1f, 1f - showFactor);

            if (showFactor >= 1f)
            {
                txtA.gameObject.SetActive(false);
            }
        }
    }

    void UpdateQuest()
    {

        // The shine pulse runs regardless of showQuest: the shine widens from 0.5 to 1.5 and
        // flattens from height 2 to 0, while the quest text eases from a 0.5 by 1.5 squash back to
        // scale 1.
        if (shineFactor < 1f)
        {
            shineFactor.Step(0.075f * manager.deltastepUnscaled, 1f);
            float f = Tween.EaseOut(shineFactor);
            shine.transform.localScale = new Vector3(.5f + 1f * f, 2f - 2f * f);
            txtQuest.transform.localScale = new Vector3(.5f + 0.5f * f, 1.5f - 0.5f * f);

            if (shineFactor >= 1f)
            {
                shine.gameObject.SetActive(false);
            }
        }

        if (showQuest)
        {
            if (questFactor < 1f)
            {
                questFactor.Step(.02f * manager.deltastepUnscaled, 1f);
                txtQuest.color = new Color(1f, 1f, 1f, questFactor);
                txtQuest.transform.localPosition = questPos + new Vector3(0f, .25f - .25f * Tween.EaseOut(questFactor));
            }
        }
        else if (questFactor < 1f)
        {
            questFactor.Step(.02f * manager.deltastepUnscaled, 1f);
            txtQuest.color = new Color(1f, 1f, 1f, 1f - questFactor);
            // Hiding moves the text up to 0.25 above rest as it fades.
            txtQuest.transform.localPosition = questPos + new Vector3(0f, 0.25f * Tween.EaseIn(questFactor));
            if (questFactor >= 1f)
            {
                txtQuest.gameObject.SetActive(false);
            }
        }
    }

    void UpdateTip()
    {

        if (tipDelay > 0f)
        {
            tipDelay -= Time.deltaTime;
            if (tipDelay <= 0f)
            {
                // Reached only on the frame the countdown crosses zero.
                txtTip.gameObject.SetActive(true);
                if (!tipWorldPos)
                {
                    // Starts 0.25 left of tipPos; the show branch below eases it right onto tipPos
                    // while grey alpha rises to 0.75.
                    txtTip.transform.localPosition = tipPos + new Vector3(-0.25f, 0f);
                }
                else
                {
                    txtTip.transform.position = tipPos + new Vector3(-0.25f, 0f);
                }
                txtTip.color = new Color(1f, 1f, 1f, 0f);
                txtTip.SetText(tip);
                showTip = true;
                tipFactor = 0f;
            }
        }

        if (showTip)
        {
            if (tipFactor < 1f)
            {
                tipFactor.Step(.02f * manager.deltastepUnscaled, 1f);
                txtTip.color = new Color(.75f, .75f, .75f, .75f * tipFactor);
                if (!tipWorldPos)
                {
                    txtTip.transform.localPosition = tipPos + new Vector3(-0.25f + 0.25f * Tween.EaseOut(tipFactor), 0f);
                }
                else
                {
                    txtTip.transform.position = tipPos + new Vector3(-0.25f + 0.25f * Tween.EaseOut(tipFactor), 0f);
                }
            }
        }
        else if (tipFactor < 1f)
        {

            tipFactor.Step(.02f * manager.deltastepUnscaled, 1f);
            // Hiding continues the rightward slide by another 0.25 as alpha falls from 0.75 to 0.
            txtTip.color = new Color(.75f, .75f, .75f, .75f - .75f * tipFactor);
            if (!tipWorldPos)
            {
                txtTip.transform.localPosition = tipPos + new Vector3(0.25f * Tween.EaseIn(tipFactor), 0f);
            }
            else
            {
                txtTip.transform.position = tipPos + new Vector3(0.25f * Tween.EaseIn(tipFactor), 0f);
            }
            if (tipFactor >= 1f)
            {
                txtTip.gameObject.SetActive(false);
            }
        }
    }

    void UpdateVideo()
    {
        if (videoDelay > 0f)
        {
            videoDelay -= Time.deltaTime;
            if (videoDelay <= 0f)
            {
                showVideo = true;
                videoFactor = 0f;
            }
        }

        if (showVideo)
        {
            if (videoFactor < 1f)
            {
                videoFactor.Step(0.0425f * manager.deltastepUnscaled, 1f);

                // At videoFactor 0 the panel is 35% larger, width 0.8775 and height about 0.494,
                // at x 8; at 1 it is 0.65 by 0.3657 at x -3.6. Width and height go on the x and z
                // scale axes, and y stays fixed.
                float newW = 0.65f + .65f * .35f * (1f - Tween.EaseOut(videoFactor));
                float newH = 0.3657f + .3657f * .35f * (1f - Tween.EaseOut(videoFactor));

                float newX = margin + ((showPosX) - margin) * Tween.EaseOut(videoFactor);


                VideoParent.transform.localPosition = new Vector3(newX, 2.2f, -1f);
                VideoParent.transform.localScale = new Vector3(newW, 0.522508f, newH);
            }
        }
        else if (videoFactor < 1f)
        {
            videoFactor.Step(0.0425f * manager.deltastepUnscaled, 1f);

            // Hiding drops the panel from y 2.2 to -3 while shrinking to 65% of its size, ending
            // at width 0.4225.
            VideoParent.transform.localPosition = new Vector3(showPosX, 2.2f + (-3f - 2.2f) * Tween.EaseIn(videoFactor), -1f);

            float newW = 0.65f - .65f * .35f * Tween.EaseIn(videoFactor);
            float newH = 0.3657f - .3657f * .35f * Tween.EaseIn(videoFactor);

            VideoParent.transform.localScale = new Vector3(newW, 0.522508f, newH);
            if (videoFactor >= 1f)
            {
                VideoParent.gameObject.SetActive(false);
            }
        }
    }

    public void ShineQuest()
    {
        manager.sfx.PlayStrong(sfxQuestBlip, 1f, 1.25f, 0f, -1);
        // Resetting the factor restarts the pulse in UpdateQuest, even mid-animation.
        shineFactor = 0f;
        shine.gameObject.SetActive(true);
        shine.transform.localScale = new Vector3(0.5f, 1f);
        // Placed in world space just above and left of the quest text.
        shine.transform.position = txtQuest.transform.position + new Vector3(-.25f, .6f);
    }
}
