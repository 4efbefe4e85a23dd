/*
 * Drives one row of a playlist menu: it shows a track's title, number, icon, repeat button and
 * grab handle, animates them each frame, and lets the row be dragged to a new position.
 * PlaylistMenu owns songlist, and drags or MoveSongUp/Down reorder that list in place before
 * asking the menu to refresh every row's order. The menu's hover calls set flags that Update reads
 * and then clears, so they have to be set again each frame. A row's height comes from orderIndex
 * times 0.7, eased into orderY, and UpdateScroll turns that plus the scroll offset into a local
 * position and a fade factor (menuAlpha) that scales most colours. Play hands either the clips or
 * the custom file path to the game's music player.
 */
using System.Collections.Generic;
using Shapes;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Song : MonoBehaviour
{
    /// <summary>
    /// Default slot of the row; ResetOrder returns orderIndex to it.
    /// </summary>
    public int index;
    /// <summary>
    /// Current slot in playlist.songlist; the drag and move methods keep it equal to the row's list
    /// position, and Update derives the row's target height from it.
    /// </summary>
    public int orderIndex;

    public bool unlocked;
    public bool isCustom;
    public bool isDummy;
    public string customPath;

    /// <summary>
    /// Unlock sources, checked by CheckUnlocked in this order: a bonus index of 0 or more wins,
    /// then a secret index of 0 or more, then the stage flag; -1 switches a source off.
    /// </summary>
    public string unlockCheckStage;
    public int unlockCheckBonus = -1;
    public int unlockCheckSecret = -1;

    [SerializeField]
    private SpriteRenderer renderIcon;
    [SerializeField]
    private SpriteRenderer renderRepeat;
    [SerializeField]
    private TextMeshPro tTitle;
    [SerializeField]
    private TextMeshPro tNum;
    [SerializeField]
    private Disc grabDisc;
    [SerializeField]
    private Rectangle grabRect;

    /// <summary>
    /// Toggled by ClickIcon; when false the title is struck through and dimmed.
    /// </summary>
    private bool songActive = true;
    /// <summary>
    /// Animation factors that run from 0 to 1 in steps of 0.1 per frame, so each effect lasts about
    /// ten frames; setting one to 0 restarts its effect.
    /// </summary>
    private float clickFactor = 1f;
    private float clickIconFactor = 1f;

    /// <summary>
    /// Handle alpha heads toward 1 while grabbed or the handle is hovered, 0.5 while only the row
    /// is hovered, and 0 otherwise.
    /// </summary>
    private float grabAlpha = 0f;
    private float repeatAlpha = 0f;

    private float hoverIconFactor = 0f;

    private bool isRepeating = false;
    private float repeatFXFactor = 0f;


    /// <summary>
    /// Starts at 0 and is set only by UpdateScroll, so colours set before the first UpdateScroll
    /// are transparent.
    /// </summary>
    private float menuAlpha = 0f;

    public bool CanHover
	{
        get
		{
            return menuAlpha > 0.15f;
		}
	}

    public bool WasOrdered = false;

    private bool moved = false;
    /// <summary>
    /// grabY and grabScrollY hold the reference height and scroll at the start of a drag or at the
    /// last swap; grabbedIndex is the slot at that moment.
    /// </summary>
    private float scrollY = 0f;
    private float orderY = 0f;
    private float orderYTarget = 0f;
    private float grabY = 0f;
    private float grabScrollY = 0f;
    private int grabbedIndex = 0;


    void Start()
    {
    }

    /// <summary>
    /// Marks the row custom without unlocking it; CheckUnlocked unlocks every custom row.
    /// </summary>
    public void InitCustomSong(string title, string path, int index, PlaylistMenu playlist)
	{
        this.title = title;
        this.customPath = path;
        this.playlist = playlist;
        this.index = index;
        isCustom = true;
        tTitle.SetText(title);
        tNum.SetText(index.ToString());
	}

    public void InitDummySong(string title, int index, PlaylistMenu playlist)
	{
        this.title = title;
        this.playlist = playlist;
        this.index = index;
        isDummy = true;
        unlocked = true;
        tTitle.SetText(title);
        tNum.SetText(index.ToString());
        tTitle.color = new Color(1f, 0f, 0f, 1f * menuAlpha);
        tNum.color = new Color(1f, 0f, 0f, 1f * menuAlpha);
    }

    // Update is called once per frame
    void Update()
    {
        if(clickFactor < 1f)
		{
            NumExtensions.Step(ref clickFactor, 0.1f, 1f);
            // Maps the eased factor onto 0.8–1, so the title squashes to 80% height and springs
            // back to full height.
            float factor = 0.8f + 0.2f * Tween.EaseOut(clickFactor);

            tTitle.transform.localScale = new Vector3(0.2f, 0.2f * factor, 1f);
            if(clickFactor >= 1f)
			{
                // Snaps to the exact resting scale once the animation ends.
                tTitle.transform.localScale = new(0.2f, 0.2f, 1f);
			}
		}

        if (repeatFXFactor < 1f)
        {
            NumExtensions.Step(ref repeatFXFactor, 0.1f, 1f);
            float factor = 0.8f + 0.2f * Tween.EaseOut(repeatFXFactor);

            renderRepeat.transform.localScale = new Vector3(factor, factor, 1f);
        }

        if(clickIconFactor < 1f)
		{
            NumExtensions.Step(ref clickIconFactor, 0.1f, 1f);
		}

        if (unlocked)
        {
            if (isRepeating)
            {
                renderRepeat.color = new Color(1f, 1f, 1f, 1f * menuAlpha);
            }
            else if (hoverRepeat)
            {
                if(repeatAlpha < 1f)
				{
                    NumExtensions.Step(ref repeatAlpha, 0.1f, 1f);
                    renderRepeat.color = new Color(1f, 1f, 1f, repeatAlpha);
                }
            }
            else if (isHovered)
            {
                // Equivalent to repeatAlpha != 0.5, so the alpha steps toward half opacity from
                // above or below.
                if (repeatAlpha < (0.5f) || repeatAlpha > (0.5f))
                {
                    NumExtensions.Step(ref repeatAlpha, 0.1f, 0.5f);
                    renderRepeat.color = new Color(1f, 1f, 1f, repeatAlpha);
                }
            }
            else
            {
                if (repeatAlpha > 0f)
                {
                    NumExtensions.Step(ref repeatAlpha, 0.1f, 0f);
                    renderRepeat.color = new Color(1f, 1f, 1f, repeatAlpha);
                }
            }

            if (hoverIcon)
            {
                // The icon is rescaled only while the hover factor is still moving or the click
                // pulse runs. Base scale is 0.45, rising to 0.54 at full hover; a fresh click
                // multiplies by 0.8, e.g. 0.54 × 0.8 = 0.432.
                if (NumExtensions.Step(ref hoverIconFactor, 0.1f, 1f) || clickIconFactor < 1f)
                {
                    float factor = 0.45f * (1f + 0.2f * Tween.EaseOut(hoverIconFactor));
                    if (clickIconFactor < 1f)
                    {
                        factor *= (0.8f + 0.2f * Tween.EaseOut(clickIconFactor));
                    }
                    renderIcon.transform.localScale = new Vector3(factor, factor, 1f);
                }
            }
            else
            {
                if (NumExtensions.Step(ref hoverIconFactor, 0.1f, 0f) || clickIconFactor < 1f)
                {
                    float factor = 0.45f * (1f + 0.2f * Tween.EaseOut(hoverIconFactor));
                    if (clickIconFactor < 1f)
                    {
                        factor *= (0.8f + 0.2f * Tween.EaseOut(clickIconFactor));
                    }
                    renderIcon.transform.localScale = new Vector3(factor, factor, 1f);
                }
            }

            if (songActive)
            {
                renderIcon.color = new Color(1f, 1f, 1f, 1f * menuAlpha);
            }
            else
            {
                renderIcon.color = new Color(0.35f, 0.35f, 0.35f, 1f * menuAlpha);
            }
        }

        if(isGrabbed || hoverGrab)
		{
            NumExtensions.Step(ref grabAlpha, 0.1f, 1f);
            grabDisc.Color = new Color(1f, 1f, 1f, grabAlpha);

            if (isGrabbed)
            {
                // Rows sit lower as their index grows, so a positive diffPos (pointer below the
                // reference) plus any scroll change, divided by 0.7 per row, gives the slot
                // offset. E.g. slot 2, a move of 1.5 down and no scroll gives (int)2.14 = 2, so
                // target 4; the cast truncates, so a full 0.7 is needed before any swap.
                float diffPos = (this.grabY - playlist.mousePos.y);
                float diffScroll = this.scrollY - this.grabScrollY;

                int targetIndex = grabbedIndex + (int)((diffPos + diffScroll) / 0.7f);

                if (targetIndex != this.grabbedIndex && targetIndex >= 0 && targetIndex < playlist.songlist.Count)
                {
                    // Rebases the reference so the next swap is measured from this point rather
                    // than from the original grab.
                    grabY = playlist.mousePos.y;
                    grabScrollY = scrollY;

                    // Removing before inserting keeps the list length unchanged, so the checked
                    // targetIndex is a valid insert slot.
                    playlist.songlist.Remove(this);

                    int oldIndex = this.grabbedIndex;
                    grabbedIndex = targetIndex;
                    orderIndex = grabbedIndex;

                    playlist.songlist.Insert(orderIndex, this);

                    // Moving toward the top calls PlaylistMoveDown from the slot after this row;
                    // moving toward the bottom calls PlaylistMoveUp at the new slot.
                    if (oldIndex > grabbedIndex)
                    {
                        playlist.PlaylistMoveDown(orderIndex + 1);
                    }
                    else
                    {
                        playlist.PlaylistMoveUp(orderIndex);
                    }

                    playlist.SignalScroll(this);

                    playlist.UpdateOrder();
                }
            }
        }
        else
        {
            if(isHovered)
			{
                NumExtensions.Step(ref grabAlpha, 0.1f, 0.5f);
                grabDisc.Color = new Color(1f, 1f, 1f, grabAlpha);
            }
			else
			{
                if(grabAlpha > 0f)
				{
                    NumExtensions.Step(ref grabAlpha, 0.1f, 0f);
                    grabDisc.Color = new Color(1f, 1f, 1f, grabAlpha);
                }
			}
		}

        // Recomputed every frame from orderIndex, so any orderYTarget set elsewhere is replaced
        // here.
        orderYTarget = orderIndex * 0.7f;
        if(Geom.Distance(orderY, orderYTarget) > 0.01f)
		{
            NumExtensions.Ease(ref orderY, 0.2f, orderYTarget);
            // Snaps once within 0.01 so the easing ends. Position is refreshed only while the row
            // is moving, using the last scroll value.
            if(Geom.Distance(orderY, orderYTarget) <= 0.01f)
			{
                orderY = orderYTarget;
			}
            UpdateScroll(scrollY);
		}

        // Cleared after use; the hover calls have to repeat every frame to keep these effects on.
        hoverGrab = false;
        hoverRepeat = false;
        hoverIcon = false;
    }

    public string title;

    public AudioClip song;
    public AudioClip songIntro;

    public void MoveSongDown()
    {
        // Moves the row one slot toward the end of the list, and does nothing if it is already
        // last.
        if (orderIndex < playlist.songlist.Count - 1)
        {
            orderIndex += 1;

            playlist.songlist.Remove(this);
            playlist.songlist.Insert(orderIndex, this);

            playlist.InitOrders();
        }
    }

    public void MoveSongUp()
    {
        if (orderIndex > 0)
        {
            orderIndex -= 1;

            playlist.songlist.Remove(this);
            playlist.songlist.Insert(orderIndex, this);

            playlist.InitOrders();
        }
    }

    private bool hoverGrab = false;
    private bool hoverRepeat = false;
    private bool hoverIcon = false;

    [HideInInspector]
    public bool isHovered = false;
    [HideInInspector]
    public bool isGrabbed = false;

    [SerializeField]
    private PlaylistMenu playlist;

    public void HoverGrab()
	{
        hoverGrab = true;
	}
    public void HoverIcon()
    {
        hoverIcon = true;
    }

    public void HoverRepeat()
    {
        hoverRepeat = true;
    }

    /// <summary>
    /// Starts a drag from the row's world height and current slot. It fills the handle disc and
    /// hides the repeat button until ReleaseGrab.
    /// </summary>
    public void Grab()
    {
        isGrabbed = true;
        grabY = transform.position.y;
        grabbedIndex = orderIndex;

        grabDisc.Type = DiscType.Disc;

        grabScrollY = scrollY;
        renderRepeat.enabled = false;
    }

    public void ReleaseGrab()
    {
        grabDisc.Type = DiscType.Ring;
        isGrabbed = false;
        renderRepeat.enabled = true;
	}

    public void Init()
	{
        UpdateScroll(scrollY);
    }

    public void UpdateScroll(float scroll)
    {
        scrollY = scroll;

        // Slot 0 sits at y 2.7 and each slot is 0.7 lower. E.g. a settled orderY of 2.1 (slot 3)
        // with scroll 0 gives y 0.6.
        float posFactor = 2.7f;

        float y = posFactor - orderY;

        transform.localPosition = new Vector3(0f, y + scrollY, 0f);

        Vector3 offsetPos = transform.localPosition;
        // Above 2.9, and below -2.7 by absolute value, menuAlpha is 1 minus FindMidFactor over the
        // bands 2.9–3.4 and 2.7–3.2. This fades rows that scroll past the visible area.
        if (offsetPos.y > 2.9f)
        {
            this.menuAlpha = 1 - offsetPos.y.FindMidFactor(2.9f, 3.4f);
        }
        else if (offsetPos.y < -2.7f)
        {
            this.menuAlpha = 1 - (Mathf.Abs(offsetPos.y)).FindMidFactor(2.7f, 3.2f);
        }
        else
        {
            this.menuAlpha = 1f;
        }

        if (unlocked)
        {
            if(isDummy)
			{
                tTitle.color = new Color(1f, 0.5f, 0.5f, 1f * menuAlpha);
                tNum.color = new Color(0.5f, 0.25f, 0.25f, 1f * menuAlpha);
            }
			else
			{
                if (!songActive)
                {
                    tTitle.color = new Color(1f, 1f, 1f, 0.35f * menuAlpha);
                }
                else
                {
                    if (isHovered)
                    {
                        tTitle.color = new Color(0.97f, 0.88f, 0f, 1f * menuAlpha);
                    }
                    else
                    {
                        tTitle.color = new Color(1f, 1f, 1f, 1f * menuAlpha);
                    }
                }
                tNum.color = new Color(1f, 1f, 1f, 1f * menuAlpha);
            }
        }
        else
        {
            if (isDummy)
            {
                tTitle.color = new Color(1f, 0.5f, 0.5f, 1f * menuAlpha);
                tNum.color = new Color(0.5f, 0.25f, 0.25f, 1f * menuAlpha);
            }
			else
			{
                tTitle.color = new Color(0.5f, 0.5f, 0.5f, 1f * menuAlpha);
                tNum.color = new Color(0.25f, 0.25f, 0.25f, 1f * menuAlpha);

                renderIcon.color = new Color(0.35f, 0.35f, 0.35f, 0.5f * menuAlpha);
            }
        }
    }

    /// <summary>
    /// forceUnlock or a custom row unlocks directly. Otherwise a secret needs all four pieces in
    /// its row of CDPieceListSecret. The colours, title and repeat visibility are then refreshed:
    /// locked rows show a placeholder title and no repeat button.
    /// </summary>
    public void CheckUnlocked(bool forceUnlock = false)
	{
        unlocked = forceUnlock;
        if(isCustom)
		{
            unlocked = true;

        }

        if(!unlocked)
		{
            if (unlockCheckBonus >= 0)
            {
                unlocked = GameInfo.CDUnlockList[unlockCheckBonus];
            }
			else if(unlockCheckSecret >= 0)
			{
                unlocked = true;
                for(int i = 0; i < 4; i++)
				{
                    if(!GameInfo.CDPieceListSecret[unlockCheckSecret, i])
					{
                        unlocked = false;
                        break;
					}
				}
			}
            else
            {
                unlocked = GameInfo.StageFlags.Contains(this.unlockCheckStage);
            }
        }

        if (unlocked || isDummy)
        {
            tTitle.color = new Color(1f, 1f, 1f, 1f * menuAlpha);
            if(isDummy)
			{
                tTitle.color = new Color(1f, 0f, 0f, 1f * menuAlpha);
            }
            tNum.color = new Color(1f, 1f, 1f, 1f * menuAlpha);

            renderIcon.color = new Color(1f, 1f, 1f, 1f * menuAlpha);

            // Keeps the repeat button hidden while the row is being dragged.
            renderRepeat.enabled = !isGrabbed;

            if (songActive)
            {
                tTitle.text = this.title;
            }
            else
            {
                // TextMeshPro rich-text strikethrough marks an inactive song.
                tTitle.text = "<s>" + this.title + "</s>";
            }
        }
        else
        {
            tTitle.text = "??????";
            tTitle.color = new Color(0.5f, 0.5f, 0.5f, 1f * menuAlpha);
            tNum.color = new Color(0.25f, 0.25f, 0.25f, 1f * menuAlpha);

            renderIcon.color = new Color(0.35f, 0.35f, 0.35f, 0.5f * menuAlpha);

            renderRepeat.enabled = false;
        }
    }

    public void SetIcon(Sprite sprite)
	{
        renderIcon.sprite = sprite;
    }

    public void Select()
	{
        if(isDummy)
		{
            tTitle.color = new Color(1f, 0f, 0f, 0.35f * menuAlpha);
        }
		else
		{
            if (songActive)
            {
                tTitle.color = new Color(0.97f, 0.88f, 0f, 1f * menuAlpha);
            }
            else
            {
                tTitle.color = new Color(1f, 1f, 1f, 0.35f * menuAlpha);
            }
        }
	}

    /// <summary>
    /// Locked rows are left unchanged, so they keep their grey title.
    /// </summary>
    public void Unselect()
    {
        if (unlocked)
        {
            if (songActive)
            {
                tTitle.color = new Color(1f, 1f, 1f, 1f * menuAlpha);
            }
            else
            {
                tTitle.color = new Color(1f, 1f, 1f, 0.35f * menuAlpha);
            }
        }
    }

    /// <summary>
    /// Toggles the song's active state, restarts the icon pulse, and re-renders the title for the
    /// new state and current hover.
    /// </summary>
    public void ClickIcon()
	{
        songActive = !songActive;

        clickIconFactor = 0f;

        if (songActive)
        {
            tTitle.text = this.title;
        }
        else
        {
            tTitle.text = "<s>" + this.title + "</s>";
        }

        if (!songActive)
        {
            tTitle.color = new Color(1f, 1f, 1f, 0.35f * menuAlpha);
        }
        else
        {
            if (isHovered)
            {
                tTitle.color = new Color(0.97f, 0.88f, 0f, 1f * menuAlpha);
            }
            else
            {
                tTitle.color = new Color(1f, 1f, 1f, 1f * menuAlpha);
            }
        }
    }

    /// <summary>
    /// Turning repeat on also forces the song active and restores the plain title; turning it off
    /// leaves songActive as it is. The repeat icon pulse restarts either way.
    /// </summary>
    public void ClickRepeatBtn()
	{
        isRepeating = !isRepeating;

        if(isRepeating)
		{
            renderRepeat.color = new Color(1f, 1f, 1f, 1f * menuAlpha);
            clickIconFactor = 0f;
            songActive = true;
            tTitle.text = this.title;
            if (isHovered)
            {
                tTitle.color = new Color(0.97f, 0.88f, 0f, 1f * menuAlpha);
            }
            else
            {
                tTitle.color = new Color(1f, 1f, 1f, 1f * menuAlpha);
            }
        }

        repeatFXFactor = 0f;
    }

    /// <summary>
    /// While hovered, the colour is left for Update to step toward 0.5; otherwise the button is
    /// hidden at once.
    /// </summary>
    public void ClearRepeat()
	{
        if(unlocked)
        {
            isRepeating = false;

            if (!isHovered)
            {
                this.renderRepeat.color = new Color(0f, 0f, 0f, 0f);
            }
        }
        
    }

    /// <summary>
    /// Starts the title squash; dummy rows also ask the playlist to remove them.
    /// </summary>
    public void ClickSong()
    {
        clickFactor = 0f;
        if(isDummy)
		{
            playlist.SignalRemoveDummy(this);
        }
    }

    /// <summary>
    /// The displayed number is 1-based: order 0 shows "1". With instant false, Update eases the row
    /// to its new height.
    /// </summary>
    public void SetOrder(int order, bool instant)
	{
        this.orderIndex = order;
        orderYTarget = 0.7f * order;
        if(instant)
		{
            orderY = orderYTarget;
        }
        SetNum(orderIndex + 1);
    }

    public void ResetOrder(bool instant = false)
    {
        this.orderIndex = this.index;
        orderYTarget = 0.7f * orderIndex;
        if (instant)
        {
            orderY = orderYTarget;
        }
        SetNum(orderIndex + 1);
    }

    public void SetNum(int num)
    {
        tNum.text = num.ToString();
    }

    /// <summary>
    /// Dummy rows never play. The current slot is stored in both GameInfo and the playlist; custom
    /// rows load from their path and pass this row along, and other rows pass their two clips.
    /// </summary>
    public void Play(bool repeat)
    {
        if(isDummy)
		{
            return;
        }
        GameInfo.songIndex = orderIndex;
        playlist.playingSongIndex = orderIndex;
        if (isCustom)
        {
            GameInfo.gamemaster.music.LoadCustomSong(customPath, this, repeat);
        }
        else
        {
            GameInfo.gamemaster.music.StartPlaylist(song, songIntro, repeat);
        }
    }
}
