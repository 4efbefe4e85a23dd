/*
 * Holds an action label and its bound-input text, updating both and the inherited tooltip
 * together.
 */
using UnityEngine;
using TMPro;

public class RebindButton : MenuButton {
	public TextMeshPro txtAction, txtInput;
	public void UpadateBindingText(string actionText, string inputText, string tooltip)
	{
		txtAction.SetText(actionText);
		txtInput.SetText(inputText);

		this.tooltip = tooltip;
	}


}
