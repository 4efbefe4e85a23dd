/*
 * Keeps a shade object 0.06 units below this object every frame.
 */
using UnityEngine;

public class ClearChain : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
		this.shade.transform.position = base.transform.position + new Vector3(0f, -0.06f, 0f);
	}

	[SerializeField]
	private GameObject shade;
}
