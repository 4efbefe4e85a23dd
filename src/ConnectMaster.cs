using UnityEngine;
using UnityEngine.InputSystem.UI;

/// <summary>
/// Has no behaviour of its own. Logic added here would run on every object that carries it.
/// </summary>
public class ConnectMaster : MonoBehaviour
{
	// Start is called before the first frame update
	private void Start()
	{
	}

	// Update is called once per frame
	private void Update()
	{
	}
}
