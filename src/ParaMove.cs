/*
 * Positions a parallax layer from camera travel. Awake records the layer's spawn position and the
 * camera's position. The layer then moves by the camera's travel times (1 − scroll): scroll 0
 * keeps it fixed on screen, and scroll 1 keeps it fixed in the world. If Start finds a tagged
 * GameManager, the layer registers with it, and its own LateUpdate stops calling UpdatePosition.
 * MovePara, AddOffset, SetX and SetY change the base position that UpdatePosition works from.
 */
using UnityEngine;

public class ParaMove : MonoBehaviour
{
	public Camera cam;

	public float scrollX;

	public float scrollY;

	[HideInInspector]
	public float origX;

	[HideInInspector]
	public float origY;

	[HideInInspector]
	public float origCamX;

	[HideInInspector]
	public float origCamY;

	[HideInInspector]
	public float camX;

	[HideInInspector]
	public float camY;

	[HideInInspector]
	public float offsetX;

	[HideInInspector]
	public float offsetY;

	[HideInInspector]
	public SpriteRenderer render;

	[SerializeField]
	private bool ignoreSpawnCam;

	private GameManager gamemanager;

	private bool isRegistered;

	protected virtual void Awake()
	{
		origX = base.transform.position.x;
		origY = base.transform.position.y;
		if (cam == null)
		{
			cam = Camera.main;
		}
		// With ignoreSpawnCam set, origCamX and origCamY are left as they are, so travel is
		// measured from those values rather than from the camera's position at spawn.
		if (!ignoreSpawnCam)
		{
			origCamX = cam.transform.position.x;
			origCamY = cam.transform.position.y;
		}
	}

	private void Start()
	{
		GameObject[] managerObjects = GameObject.FindGameObjectsWithTag("GameManager");
		// Only the first object with the tag is checked. If it has no GameManager, the layer stays
		// unregistered and updates itself.
		if (managerObjects.Length != 0 && managerObjects[0].TryGetComponent<GameManager>(out var foundManager))
		{
			gamemanager = foundManager;
			gamemanager.RegisterParallax(this);
			isRegistered = true;
		}
	}

	protected virtual void LateUpdate()
	{
		if (!isRegistered)
		{
			UpdatePosition();
		}
	}

	public void UpdatePosition()
	{
		float camTravelX = cam.transform.position.x - origCamX;
		float camTravelY = cam.transform.position.y - origCamY;
		// Example: scrollX 0.25 and a camera travel of 8 move the layer 6, so on screen it lags 2
		// units behind the camera.
		float x = origX + camTravelX - camTravelX * scrollX;
		float y = origY + camTravelY - camTravelY * scrollY;
		base.transform.position = new Vector3(x + offsetX, y + offsetY, 0f);
	}

	public void MovePara(float speedx, float speedy)
	{
		// MovePara accumulates into the base, so calling it every frame gives a steady drift. SetX
		// and SetY overwrite the base instead.
		origX += speedx;
		origY += speedy;
	}

	public void AddOffset(Vector2 offset)
	{
		offsetX += offset.x;
		offsetY += offset.y;
	}

	public void SetX(float x)
	{
		origX = x;
	}

	public void SetY(float y)
	{
		origY = y;
	}
}
