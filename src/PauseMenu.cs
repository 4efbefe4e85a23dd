/*
 * Runs the in-game pause overlay. Start trims the button list to four entries depending on the
 * game mode. Init parents the menu to the main camera, initialises the CDs and fills the survival
 * leaderboard. OpenMenu resets the selection, fade and input delay on each pause. Update handles
 * mouse and navigation input and dispatches the selected button through ActivateButton. Entering
 * the playlist sets isPlaylist, which makes Update do nothing until ClosePlaylist or Resume clears
 * it. Parking the highlight at y −100 is how the selection is hidden.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class PauseMenu : MonoBehaviour
{
	[SerializeField]
	private PauseMenuButton[] buttons;

	[SerializeField]
	private SpriteRenderer renderHighlight;

	[SerializeField]
	private CDPause[] cds;

	[SerializeField]
	private bool isSurvival;

	[SerializeField]
	private TextMeshPro txtLeaderboardTitle;

	[SerializeField]
	private GameObject leaderboardAnchor;

	[SerializeField]
	private GameObject leaderboard;

	[SerializeField]
	private LeaderboardEntryPauseMenu[] entries;

	private float leaderboardShowFactor;

	[HideInInspector]
	public GameManager manager;

	private PauseMenuButton btnCurrent;

	private CDPause currentCD;

	[SerializeField]
	private TextMeshPro txtTitle;

	[SerializeField]
	private TextMeshPro txtPaused;

	private float pauseFade;

	private float inputDelay;

	private float quitHoldDelay;

	private int currentIndex;

	private bool usingMouse;

	[SerializeField]
	private GameObject menu;

	public PlaylistMenu playlistMenu;

	public bool isPlaylist;

	private void Start()
	{
		// The selection is made before the array is rebuilt; buttons[0] stays first in every
		// layout, so it remains valid.
		SelectButton(buttons[0]);
		// Hardcore removes the button at index 1 and parks it off-screen. The remaining four are
		// rebuilt in order, which requires five buttons to be assigned.
		if (GameInfo.gameplaymode == GamePlayMode.Hardcore)
		{
			buttons[1].gameObject.SetActive(value: false);
			buttons[1].transform.position = new Vector3(-100f, 0f, 0f);
			buttons = new PauseMenuButton[4]
			{
				buttons[0],
				buttons[2],
				buttons[3],
				buttons[4]
			};
		}
		if (GameInfo.gameplaymode != GamePlayMode.TimeAttack)
		{
			return;
		}
		// Time Attack covering all stages also removes index 1; single-stage Time Attack removes
		// index 3 instead.
		if (GameInfo.TimeAttackAll)
		{
			buttons[1].gameObject.SetActive(value: false);
			buttons[1].transform.position = new Vector3(-100f, 0f, 0f);
			buttons = new PauseMenuButton[4]
			{
				buttons[0],
				buttons[2],
				buttons[3],
				buttons[4]
			};
		}
		else
		{
			buttons[3].gameObject.SetActive(value: false);
			buttons[3].transform.position = new Vector3(-100f, 0f, 0f);
			buttons = new PauseMenuButton[4]
			{
				buttons[0],
				buttons[1],
				buttons[2],
				buttons[4]
			};
		}
	}

	public void Init(GameManager manager)
	{
		base.transform.parent = Camera.main.transform;
		this.manager = manager;
		// Local z 10 in front of the camera keeps the menu in view wherever the camera moves.
		base.transform.localPosition = new Vector3(0f, 0f, 10f);
		renderHighlight.transform.position = new Vector3(0f, -100f, 0f);
		CDPause[] array = cds;
		for (int i = 0; i < array.Length; i++)
		{
			array[i].Init();
		}
		if (isSurvival && GameInfo.EnableSteam)
		{
			leaderboardAnchor.SetActive(value: true);
			leaderboard.transform.localPosition = new Vector3(5.4f, 0f);
			txtLeaderboardTitle.text = GameInfo.leaderboardTitle;
			GameMaster gamemaster = GameInfo.gamemaster;
			if (GameInfo.survivalType == SurvivalType.Special)
			{
				// Ten leaderboard rows are filled. Entries with a null or empty name are skipped,
				// so those rows keep whatever they showed before.
				for (int j = 0; j < 10; j++)
				{
					LeaderboardEntry leaderboardEntry = gamemaster.steamScript.entriesSpecial[j];
					if (leaderboardEntry.name != null && leaderboardEntry.name.Length != 0)
					{
						entries[j].SetScore(leaderboardEntry.name, leaderboardEntry.score);
					}
				}
			}
			else
			{
				for (int k = 0; k < 10; k++)
				{
					LeaderboardEntry leaderboardEntry = gamemaster.steamScript.entriesTop[k];
					if (leaderboardEntry.name != null && leaderboardEntry.name.Length != 0)
					{
						entries[k].SetScore(leaderboardEntry.name, leaderboardEntry.score);
					}
				}
			}
		}
		playlistMenu.InitPlaylist(force: true);
	}

	private void Update()
	{
		if (isPlaylist)
		{
			return;
		}
		// The menu scales with the camera zoom against a base size of 5.4; for example, an
		// orthographic size of 8.1 gives a scale of 1.5.
		float menuScale = Camera.main.orthographicSize / 5.4f;
		base.transform.localScale = new Vector3(menuScale, menuScale, 1f);
		Mouse mouse = Mouse.current;
		bool clicked = false;
		if (mouse != null)
		{
			clicked = mouse.leftButton.wasPressedThisFrame;
		}
		// A click only acts after a hover has chosen the button through HoverButton, which sets
		// usingMouse.
		if (usingMouse && clicked && btnCurrent != null && !btnCurrent.isFrozen)
		{
			ActivateButton();
		}
		// The fade advances per frame, not with game time, so it still runs while the game is
		// paused.
		pauseFade += 0.01f;
		txtPaused.color = new Color(1f, 1f, 1f, Tween.EaseInOut(pauseFade) * 0.5f);
		if (isSurvival && GameInfo.EnableSteam)
		{
			// The leaderboard slides from x 5.4 to −2.6 and shrinks from 1.5 to 1 in about 13
			// frames at 60 fps.
			leaderboardShowFactor.Step(0.075f * UnityEngine.Time.unscaledDeltaTime * 60f, 1f);
			leaderboard.transform.localPosition = new Vector3(5.4f - 8f * Tween.EaseOut(leaderboardShowFactor), 0f);
			float leaderboardScale = 1.5f - 0.5f * Tween.EaseOut(leaderboardShowFactor);
			leaderboard.transform.localScale = new Vector3(leaderboardScale, leaderboardScale, 1f);
		}
		// OpenMenu sets a 0.1 s delay, so navigation and confirm are ignored for the first few
		// frames after the menu opens.
		inputDelay -= UnityEngine.Time.fixedUnscaledDeltaTime;
		if (!(inputDelay <= 0f))
		{
			return;
		}
		InputController input = GameInfo.gamemaster.input;
		bool navUpPress = input.navUpPress;
		bool navDownPress = input.navDownPress;
		bool press = input.btnConfirm.press;
		bool backPress = input.btnBack.press || input.btnStart.press;
		if (navUpPress)
		{
			usingMouse = false;
			// Up and down navigation wraps around the possibly trimmed buttons array.
			currentIndex--;
			if (currentIndex < 0)
			{
				currentIndex = buttons.Length - 1;
			}
			SelectButton(buttons[currentIndex]);
			manager.sfx.PlayHUDA(manager.sfx.sfxMenuUp);
		}
		if (navDownPress)
		{
			usingMouse = false;
			currentIndex++;
			if (currentIndex > buttons.Length - 1)
			{
				currentIndex = 0;
			}
			SelectButton(buttons[currentIndex]);
			manager.sfx.PlayHUDA(manager.sfx.sfxMenuDown);
		}
		if (press && btnCurrent != null && currentIndex != -1 && btnCurrent != null && !btnCurrent.isFrozen)
		{
			ActivateButton();
		}
		if (backPress)
		{
			Resume();
		}
	}

	private void ActivateButton()
	{
		// Button types not listed in this switch do nothing.
		switch (btnCurrent.buttonType)
		{
		case PauseMenuButtonType.Resume:
			Resume();
			break;
		case PauseMenuButtonType.Restart:
			manager.RestartGame();
			break;
		case PauseMenuButtonType.RetryStage:
			manager.RetryStage();
			break;
		case PauseMenuButtonType.Playlist:
			EnterPlaylist();
			break;
		case PauseMenuButtonType.Quit:
			manager.QuitGame();
			break;
		}
	}

	public void OpenMenu()
	{
		pauseFade = 0f;
		txtPaused.color = new Color(1f, 1f, 1f, Tween.EaseInOut(pauseFade) * 0.5f);
		inputDelay = 0.1f;
		quitHoldDelay = 2f;
		if (isSurvival)
		{
			leaderboardShowFactor = 0f;
			leaderboard.transform.localPosition = new Vector3(5.4f, 0f);
		}
		// Each time the menu opens, the selection returns to the first button.
		currentIndex = 0;
		SelectButton(buttons[0]);
		isPlaylist = false;
		PauseMenuButton[] array = buttons;
		foreach (PauseMenuButton button in array)
		{
			button.ActivateButton();
		}
		txtPaused.SetText(GameInfo.translation.GetText("pause", "pauseHeader"));
		txtPaused.font = GameInfo.translation.GetFontPirata();
		array = buttons;
		foreach (PauseMenuButton button in array)
		{
			button.InitTranslation();
		}
		// In a boss fight the Playlist button is frozen, so neither the click path nor the confirm
		// path activates it, and EnterPlaylist also refuses.
		if (manager.IsBossFight)
		{
			array = buttons;
			foreach (PauseMenuButton pauseMenuButton in array)
			{
				if (pauseMenuButton.buttonType == PauseMenuButtonType.Playlist)
				{
					pauseMenuButton.FreezeButton();
				}
			}
		}
		CDPause[] array2 = cds;
		foreach (CDPause cd in array2)
		{
			cd.Init();
		}
	}

	public void CloseMenu()
	{
		PauseMenuButton[] array = buttons;
		foreach (PauseMenuButton button in array)
		{
			button.Deselect();
		}
		btnCurrent = null;
		renderHighlight.transform.position = new Vector3(0f, -100f, 0f);
	}

	public void Resume()
	{
		isPlaylist = false;
		manager.sfx.PlayHUDA(manager.sfx.sfxQuit);
		CloseMenu();
		// If the playlist is still open, it is returned to the pause menu before the game
		// unpauses.
		if (playlistMenu.gameObject.activeSelf)
		{
			playlistMenu.ReturnToPauseMenu();
		}
		btnCurrent = null;
		renderHighlight.transform.position = new Vector3(0f, -100f, 0f);
		manager.UnPause();
		// The cursor is hidden again as gameplay resumes.
		Cursor.visible = false;
	}

	private void EnterPlaylist()
	{
		if (!manager.IsBossFight)
		{
			isPlaylist = true;
			btnCurrent = null;
			renderHighlight.transform.position = new Vector3(0f, -100f, 0f);
			menu.SetActive(value: false);
			if (isSurvival)
			{
				leaderboard.SetActive(value: false);
			}
			playlistMenu.gameObject.SetActive(value: true);
			playlistMenu.EnterPlaylist();
		}
	}

	public void ClosePlaylist()
	{
		isPlaylist = false;
		btnCurrent = null;
		renderHighlight.transform.position = new Vector3(0f, -100f, 0f);
		menu.SetActive(value: true);
		if (isSurvival && GameInfo.EnableSteam)
		{
			leaderboard.SetActive(value: true);
		}
		playlistMenu.gameObject.SetActive(value: false);
		// Progress is saved whenever the playlist closes.
		GameInfo.SaveProgress();
	}

	public void ClickCD(CDPause cd)
	{
		CDPause[] array = cds;
		for (int i = 0; i < array.Length; i++)
		{
			// Every CD is stopped first; the chosen one is then recorded only as GameInfo's
			// current index.
			array[i].StopPlaying();
		}
		GameInfo.CurrentCDIndex = cd.cdIndex;
	}

	public void HoverCD(CDPause cd)
	{
		CDPause[] array = cds;
		for (int i = 0; i < array.Length; i++)
		{
			array[i].hover = false;
		}
		cd.hover = true;
		// The title text is rewritten only when a different CD is hovered.
		if (cd != currentCD)
		{
			currentCD = cd;
			txtTitle.text = cd.cdTitle;
		}
	}

	/// <summary>
	/// Clears the old button's isSelected flag before setting the new one, so only one button is
	/// flagged at a time.
	/// </summary>
	private void SelectButton(PauseMenuButton btn, bool fullscale = false)
	{
		if (btnCurrent != null)
		{
			btnCurrent.isSelected = false;
		}
		btnCurrent = btn;
		btnCurrent.isSelected = true;
		renderHighlight.transform.position = btn.transform.position;
	}

	/// <summary>
	/// Mouse hover moves the highlight and sets currentIndex from btnIndex, so keyboard navigation
	/// continues from the hovered button.
	/// </summary>
	public void HoverButton(PauseMenuButton btn)
	{
		if (btnCurrent != btn)
		{
			usingMouse = true;
			currentIndex = btn.btnIndex;
			btnCurrent = btn;
			renderHighlight.transform.position = btn.transform.position;
		}
	}

	public void Unhover(PauseMenuButton btn)
	{
		// Leaving the current button clears the selection and hides the highlight, so a click
		// after that does nothing.
		if (btnCurrent == btn)
		{
			usingMouse = true;
			btnCurrent = null;
			renderHighlight.transform.position = new Vector3(0f, -100f, 0f);
		}
	}
}
