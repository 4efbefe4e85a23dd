/*
 * Shows a line of text either as a one-shot slide or as a centred pulsing message.
 * ShowMessageSlide resets fadeFactor, which Update advances with unscaled time over 1.25 seconds:
 * fade and slide in for the first tenth, drift for the middle, then fade and slide out.
 * ShowMessageCentered sets fadeFactor to 1, so Update pulses the alpha instead, using scaled delta
 * time.
 */
using TMPro;
using UnityEngine;

public class ConnectingPrompt : MonoBehaviour
{
	[SerializeField]
	private TextMeshPro txtText;
	private float connectingAlpha;
	private float fadeFactor;
	private Color color;

	// Start is called before the first frame update
	private void Start()
	{
	}

	// Update is called once per frame
	private void Update()
	{
		if (this.fadeFactor < 1f)
		{
			this.fadeFactor.Step(Time.unscaledDeltaTime / 1.25f, 1f);
			if (this.fadeFactor < 0.1f)
			{
				float fadeInFactor = this.fadeFactor.FindMidFactor(0f, 0.1f);
				this.txtText.color = new Color(this.color.r, this.color.g, this.color.b, fadeInFactor);
				// The phases join up: -0.5 + 0.4 = -0.1 where the drift starts, and -0.1 + 0.2 =
				// 0.1 where the fade-out starts.
				this.txtText.transform.localPosition = new Vector3(-0.5f + 0.4f * fadeInFactor.EaseOut(), 0f);
				return;
			}
			if (this.fadeFactor < 0.9f)
			{
				float driftFactor = this.fadeFactor.FindMidFactor(0.1f, 0.9f);
				this.txtText.transform.localPosition = new Vector3(-0.1f + 0.2f * driftFactor, 0f);
				return;
			}
			float fadeOutFactor = this.fadeFactor.FindMidFactor(0.9f, 1f);
			this.txtText.color = new Color(this.color.r, this.color.g, this.color.b, 1f - fadeOutFactor);
			this.txtText.transform.localPosition = new Vector3(0.1f + 0.9f * fadeOutFactor, 0f);
			return;
		}
		else
		{
			this.txtText.transform.localPosition = Vector3.zero;
			this.connectingAlpha += 0.035f * Time.deltaTime * 60f;
			// The alpha never drops below 0.25, so the message stays readable while it pulses.
			this.txtText.color = new Color(1f, 1f, 1f, 0.25f + 0.75f * this.connectingAlpha.EaseInOut());
			return;
		}
	}

	public void ShowMessageSlide(string txt, TMP_FontAsset font, Color color)
	{
		this.fadeFactor = 0f;
		this.txtText.SetText(txt, true);
		this.txtText.color = new Color(1f, 1f, 1f, 0f);
		this.txtText.transform.localPosition = new Vector3(-1f, 0f);
		this.txtText.font = font;
		this.color = color;
	}

	public void ShowMessageCentered(string txt, TMP_FontAsset font)
	{
		this.txtText.SetText(txt, true);
		this.fadeFactor = 1f;
		this.connectingAlpha = 0f;
		this.txtText.color = new Color(1f, 1f, 1f, 0.25f + 0.75f * this.connectingAlpha.EaseInOut());
		this.txtText.transform.localPosition = new Vector3(0f, 0f);
		this.txtText.font = font;
	}
}
