/*
 * Base component giving subclasses a sprite renderer, an animator and a stored position.
 */
using UnityEngine;

public class SpriteAnimator : MonoBehaviour
{
	[SerializeField]
	protected SpriteRenderer render;

	[SerializeField]
	protected Animator anim;

	protected Vector2 pos;
}
