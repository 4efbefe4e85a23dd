/*
 * Runs one segment of a wyrm enemy. Each frame it places itself at its local pos plus shake and
 * flashes in set colours for a few frames. While on screen, it turns overlapping bolts, super
 * bolts and special shots into hits passed to its EnemyWyrm with itself as the segment hit. Hide
 * and Show toggle its renderers and isHidden together.
 */
using UnityEngine;

public class WyrmPiece : MonoBehaviour {

	public EnemyWyrm wyrm;
	public Shake shake;
	[HideInInspector] public Vector2 pos;
	
	public SpriteRenderer render;
	public SpriteRenderer renderBack;
	private int flashDelay;
	[SerializeField] private Sprite[] debrisFrames;
    [HideInInspector] public bool isHidden;
    public bool isHead;

	public Animator animFront;
	public Animator animBack;

	private void Awake() {
		shake = new Shake();
		// Start colour only; FlashHurt and FlashAttack overwrite it.
		render.material.SetColor("_FlashColor", new Color(1f, 0.15f, 0f));
	}

	
	public void Hide() {
		isHidden = true;
		render.enabled = false;
		if (renderBack != null)
        {
			renderBack.enabled = false;
		}
    }

	
	public void Show() {
		isHidden = false;
		render.enabled = true;
		if (renderBack != null) {
			renderBack.enabled = true;
		}
	}

	
	void Update() {
		// Position takes the shake offset before it is updated, so it lags by one frame.
		transform.localPosition = pos + shake.offset;
		shake.Update();
		if(flashDelay > 0) {
			flashDelay--;
			if(flashDelay <= 0) {
				render.material.SetFloat("_FlashAmount", 0f);
			}
		}
	}

	public void DestroyFX(int amount) {
		for(int i = 0; i < amount; i++) {
			wyrm.Manager.CreateDebris(transform.position, debrisFrames.RandomItem(), true, true);
		}
		wyrm.Manager.SplodeFXBig(transform.position, 0.6f, 0.8f);
	}
	
	private void OnTriggerStay2D(Collider2D collision) {
		Vector3 camPos = wyrm.Manager.Camera.transform.position;
		Vector2 pos = transform.position.XY();
		float diffx = Mathf.Abs(camPos.x - pos.x);
		float diffy = Mathf.Abs(camPos.y - pos.y);

		// Hits count only within 10 units horizontally and 6 vertically of the camera.
		if (diffx < 10 && diffy < 6) {
			if (collision.TryGetComponent(out Bolt bolt)) {
				// Stay fires every physics step while overlapping, so HasHit stops one bolt from
				// hitting repeatedly; the head takes 5 damage instead of 1.
				if (!bolt.HasHit) {
					int damage = 1;
					if (isHead) { damage = 5; }
					bolt.HasHit = true;
					FlashHurt();
					// Needs TailPos to hold at least 13 points; the hit effect sits 0.24 towards
					// that tail point with 0.06 of random jitter.
					float angle = Geom.DegAngle(pos, bolt.TailPos[12]);
					wyrm.Manager.HitFX(pos + Geom.ToVectorDeg(0.24f, angle) + Geom.ToVectorDeg(0.06f, 360f.Random()));
					wyrm.Hit(bolt, this, damage);
				}
				// Bolts return here, so they never reach the special-shot check.
				return;
			}
            else if (collision.TryGetComponent(out BoltSuper boltsuper)) {
				wyrm.HitBySuperBolt(boltsuper, this);
            }
            if (collision.TryGetComponent(out SpecialShot rocket)) {
                
                    wyrm.BulletHit(rocket, (int)rocket.GetDamage(), this);
                
                
            }
        }
    }

    public void FlashHurt() {
		flashDelay = 7;
		render.material.SetColor("_FlashColor", Color.red);
		render.material.SetFloat("_FlashAmount", 0.5f);
	}

	public void FlashAttack() {
		flashDelay = 3;
		render.material.SetColor("_FlashColor", Color.blue);
		render.material.SetFloat("_FlashAmount", 0.35f);
	}

	public void MoveFX() {
		shake.SetShake(0.04f, 0.04f);
		if (animFront != null) 
		{
			// Restarts from time 0 so back-to-back moves replay the animation.
			animFront.Play("wyrmPieceFrontMove", 0, 0f);
		}
		if (animBack != null) 
		{
			animBack.Play("wyrmPieceBackMove", 0, 0f);
		}
	}
}
