/*
 * A pooled flame projectile. InitFlame stores the owner and the pool, and Launch places, restarts
 * and aims the flame. Each Update then moves it by speed, eases speed toward zero and scale toward
 * two, and runs the base bullet logic. Destroy returns it to the pool and deactivates it.
 */
using UnityEngine;

public class FlameAlphonse : BulletBase {

    [SerializeField] private Animator anim;
    float scale = 1f;
    private Alphonse alphonse;
    private MonoPool <FlameAlphonse> flamepool;
    Vector2 pos;
    float speed;
    float direction;

    public override void Init(GameManager manager) {
        base.Init(manager);
    }

    public void InitFlame(Alphonse alphonse, MonoPool<FlameAlphonse> flamepool) {
        this.alphonse = alphonse;
        this.flamepool = flamepool;
    }

    public void Launch(Vector2 pos, float speed, float direction) {
        this.pos = pos;
        transform.position = pos;
        anim.Play("alphonseFlame", 0, 0f);
        this.speed = speed;
        this.direction = direction;
        // Rotating by direction minus 90 turns the sprite's local up axis toward the travel angle.
        transform.localEulerAngles = new Vector3(0, 0, direction - 90);
        // Scale is reset here because a pooled instance keeps the grown scale from its last
        // flight.
        scale = 1;
        transform.localScale = new Vector3(scale, scale);
    }

    protected override void Update() {
        pos += Geom.ToVectorDeg(speed, direction);
        transform.position = pos;
        speed.Ease(0.15f * manager.tStep, 0);
        scale.Ease(0.15f * manager.tStep, 2);
        transform.localScale = new Vector3(scale, scale);
        base.Update();
    }

    public override void Destroy() {
        flamepool.IntoPool(this);
        gameObject.SetActive(false);
    }

}
