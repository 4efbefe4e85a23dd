/*
 * Runs the stage-clear screen. Show starts an animation and must come first, because it creates
 * the shake and string builder that Update uses. The private parameterless methods only set flags
 * or start effects that Update or the scene then acts on. In time attack, Update waits for the
 * Steam time upload and then requests the leaderboard. Once scores are filled and ShowTimeScores
 * has run, it writes the scores and slides the board in.
 */
using System;
using System.Text;
using TMPro;
using UnityEngine;

public class ClearScreen : MonoBehaviour
{
	public void Show(string animID, Action actionOnClear = null)
	{
		this.actionOnClear = actionOnClear;
		this.anim.Play(animID, 0, 0f);
		this.shake = new WildShake();
		this.stringBuilder = new StringBuilder();
	}

	private void ShakeSmall()
	{
		this.shake.SetShake(0.09f, 0.03f, 3);
	}

	private void ShakeBig()
	{
		this.shake.SetShake(0.18f, 0.03f, 3);
	}

	/// <summary>
	/// A world record shows only the shine and returns; a personal best shows the shine plus the
	/// NEW RECORD text.
	/// </summary>
	public void SetTimeText(string text, string textBest, bool isWorldRecord, bool isPersonal)
	{
		this.tClear.transform.localPosition = new Vector3(-0.5f, 0.6f, 0f);
		this.txtTime.text = text;
		this.txtTime.gameObject.SetActive(true);
		this.txtBestTime.SetText(textBest, true);
		if (GameInfo.gameplaymode == GamePlayMode.TimeAttack)
		{
			this.WaitForTimeUpload = true;
		}
		if (isWorldRecord || isPersonal)
		{
			if (isWorldRecord)
			{
				this.renderShine.gameObject.SetActive(true);
				return;
			}
			this.renderShine.gameObject.SetActive(true);
			this.txtRecord.gameObject.SetActive(true);
			this.txtRecord.SetText("NEW RECORD", true);
		}
	}

	public void InitMenuTexts()
	{
		this.clearMenu.InitMenuTexts();
	}

	private void Update()
	{
		this.shake.Update();
		base.transform.localPosition = this.shake.offset;
		// The backdrop fades toward 0.65 black at 0.05 per frame, about 20 frames, without any
		// time scaling.
		if (this.fadeBack)
		{
			this.fadeFactor.Step(0.05f, 1f);
			this.renderFade.color = new Color(0f, 0f, 0f, 0.65f * this.fadeFactor);
		}
		else if (this.fadeFactor > 0f)
		{
			this.fadeFactor.Step(0.05f, 0f);
			this.renderFade.color = new Color(0f, 0f, 0f, 0.65f * this.fadeFactor);
		}
		// The wait has two stages: the upload flag triggers the leaderboard request, and scores
		// are written only once they arrive and showTimeScores is set.
		if (this.WaitForTimeUpload)
		{
			SteamScript steamScript = GameInfo.gamemaster.steamScript;
			if (steamScript.timeUploaded)
			{
				this.WaitForTimeUpload = false;
				steamScript.GetLeaderTimeAttack(steamScript.currentTimeBoardID);
				this.WaitForTimeScores = true;
			}
		}
		if (this.WaitForTimeScores && GameInfo.gamemaster.steamScript.timeFilled && this.showTimeScores)
		{
			this.WaitForTimeScores = false;
			SteamScript steamScript = GameInfo.gamemaster.steamScript;
			this.showTimesFactor = 0f;
			this.leaderboardParent.SetActive(true);
			// Assumes entriesTime and tLeaderScores have at least as many entries as tLeaderNames.
			// Scores are wrapped in monospace tags so the digits line up.
			for (int i = 0; i < this.tLeaderNames.Length; i++)
			{
				this.tLeaderNames[i].SetText(steamScript.entriesTime[i].name, true);
				this.stringBuilder.Clear();
				this.stringBuilder.Append("<mspace=0.4em>");
				this.stringBuilder.Append(steamScript.entriesTime[i].score);
				this.stringBuilder.Append("</mspace>");
				this.tLeaderScores[i].SetText(this.stringBuilder.ToString(), true);
			}
		}
		// Resetting showTimesFactor to 0 starts the slide: x goes from 1.9 at 0 to -8.1 at 1, on
		// unscaled time so a slowed game does not slow it.
		if (this.showTimesFactor < 1f)
		{
			this.showTimesFactor.Step(0.05f * this.manager.deltastepUnscaled, 1f);
			float x = -8.1f + (10f - 10f * Tween.EaseOut(this.showTimesFactor));
			this.leaderboardParent.transform.localPosition = new Vector3(x, -5.4f, 0f);
		}
	}

	private void ShowTimeScores()
	{
		this.showTimeScores = true;
	}

	private void ShowScores()
	{
		this.scores.gameObject.SetActive(true);
		this.scores.Appear();
	}

	/// <summary>
	/// Runs the callback before hiding the screen.
	/// </summary>
	private void ActionOnClear()
	{
		if (this.actionOnClear != null)
		{
			this.actionOnClear();
		}
		base.gameObject.SetActive(false);
	}

	private void FadeBack()
	{
		this.fadeBack = true;
	}

	private void FadeInBack()
	{
		this.fadeBack = false;
	}

	private void ResetGameSpeed()
	{
		this.manager.SetTimeFactor(0.01f, 1f, 0.0335f, 0f);
	}

	private Action actionOnClear;

	[SerializeField]
	private GameManager manager;

	[SerializeField]
	private SpriteRenderer renderFade;

	[SerializeField]
	private SpriteRenderer renderShine;

	public TextMeshPro tClear;

	[SerializeField]
	private ScoreTable scores;

	[SerializeField]
	private Animator anim;

	[SerializeField]
	private GameObject leaderboardParent;

	[SerializeField]
	private TextMeshPro[] tLeaderNames;

	[SerializeField]
	private TextMeshPro[] tLeaderScores;

	private bool WaitForTimeUpload;

	private bool WaitForTimeScores;

	private bool showTimeScores;

	[SerializeField]
	private TextMeshPro txtTime;

	[SerializeField]
	private TextMeshPro txtRecord;

	[SerializeField]
	private TextMeshPro txtBestTime;

	[SerializeField]
	private TextMeshPro txtRecordBottom;

	[SerializeField]
	private TextMeshPro btnRetry;

	[SerializeField]
	private TextMeshPro btnQuit;

	private StringBuilder stringBuilder;

	private WildShake shake;

	[SerializeField]
	private TimeAttackClearMenu clearMenu;

	private bool fadeBack;

	private float fadeFactor;

	/// <summary>
	/// Starts at 1 so the board stays put until scores are shown.
	/// </summary>
	private float showTimesFactor = 1f;
}
