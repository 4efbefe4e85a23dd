/*
 * Editor-created asset that stores a serialized array of audio clips.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CDInfo", menuName = "ScriptableObjects/SO_CDInfo", order = 1)]
public class SO_CDInfo : ScriptableObject
{
	public AudioClip[] cdList;
}
