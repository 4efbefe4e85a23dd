/*
 * Turns a sprite into a mouse button. Each frame it tests the cursor against its collider box and
 * eases scale and alpha toward the normal, hover or hold values. On a press it calls the action
 * set by InitClickable, and entering hover tells the menu to unselect its buttons.
 */
using System;
using Shapes;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class Clickable : MonoBehaviour
{
	private void Start()
	{
		this.fade = this.fadeNormal;
		this.render.color = new Color(1f, 1f, 1f, this.fadeNormal);
	}

	private void Update()
	{
		// Without a mouse the point stays far away, so nothing hovers.
		Vector2 mouseWorld = new Vector2(-1000f, -1000f);
		Vector3 position = base.transform.position;
		bool clicked = false;
		bool held = false;
		if (Mouse.current != null)
		{
			Vector2 mouseScreen = Mouse.current.position.ReadValue();
			mouseWorld = Camera.main.ScreenToWorldPoint(mouseScreen);
			clicked = Mouse.current.leftButton.wasPressedThisFrame;
			held = Mouse.current.leftButton.isPressed;
		}
		bool wasHovering = this.hover;
		// The hit box is the collider size times the current scale, centred on the transform, so
		// it grows and shrinks with the hover animation. scale starts at 0, so the box starts out
		// empty.
		this.hover = (Geom.Distance(mouseWorld.x, position.x) < this.collision.size.x * this.scale / 2f && Geom.Distance(mouseWorld.y, position.y) < this.collision.size.y * this.scale / 2f);
		if (this.hover)
		{
			if (!wasHovering)
			{
				this.menu.UnselectButtons();
			}
			if (held)
			{
				this.scale.Ease(0.1f, this.scaleHold);
			}
			else
			{
				this.scale.Ease(0.1f, this.scaleHover);
			}
			this.fade.Ease(0.1f, this.fadeHover);
			// Fires only on the frame the left button goes down while hovering, and clickAction
			// must be set before then.
			if (clicked)
			{
				this.clickAction();
			}
		}
		else
		{
			this.scale.Ease(0.1f, this.scaleNormal);
			this.fade.Ease(0.1f, this.fadeNormal);
		}
		base.transform.localScale = new Vector3(this.scale, this.scale, 1f);
		this.render.color = new Color(1f, 1f, 1f, this.fade);
	}

	public void InitClickable(Action action)
	{
		this.clickAction = action;
	}

	private bool hover;

	[SerializeField]
	private MenuManager menu;

	private Action clickAction;

	[SerializeField]
	private SpriteRenderer render;

	private float fade = 0.65f;

	[SerializeField]
	private float scaleNormal = 1f;

	[SerializeField]
	private float scaleHover = 1f;

	[SerializeField]
	private float scaleHold = 1f;

	[SerializeField]
	private float fadeNormal = 0.5f;

	[SerializeField]
	private float fadeHover = 1f;

	private float scale;

	[SerializeField]
	private BoxCollider2D collision;
}
