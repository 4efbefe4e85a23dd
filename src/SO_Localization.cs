/*
 * Editor-created asset bundling a locale identifier, its localization text asset and two
 * TextMeshPro fonts.
 */
using TMPro;
using UnityEngine;

[CreateAssetMenu(fileName = "LocalizationData", menuName = "ScriptableObjects/SO_Localization", order = 1)]
public class SO_Localization : ScriptableObject
{
	public string localeID;

	public TextAsset localization;

	public TMP_FontAsset fontPirata;

	public TMP_FontAsset fontStandard;
}
