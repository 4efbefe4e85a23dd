/*
 * Runs one flame burst. Burst records the position, angle, owner and manager, restarts the
 * animation, shows the object, spawns a hit effect and clears nearby threats at once. The blast
 * center lies 1.35 units from burstPos, opposite burstAngle. LateUpdate pins the transform every
 * frame so the visual stays at that point.
 */
using UnityEngine;

public class FlameBurstAlphonse : MonoBehaviour {

    [SerializeField] private GameObject center;
    [SerializeField] private Animator anim;
    private Alphonse alphonse;
    private GameManager manager;
    Vector2 burstPos;
    float burstAngle;

    void Start() {
    }

    void Update() {
    }

    public void Burst(Alphonse alphonse, GameManager manager, Vector2 burstPos, float burstAngle)
    {
        this.burstPos = burstPos;
        this.burstAngle = burstAngle;
        this.alphonse = alphonse;
        this.manager = manager;
        anim.Play("flameburst", 0, 0f);
        gameObject.SetActive(true);
        manager.HitSplodeFX(burstPos + Geom.ToVectorDeg(1.35f, 180 + burstAngle), "hitsplodeMedium");
        SplodeEnemies();
    }

    private void SplodeEnemies() {
        // The hit pause, screen shake and white flash all fire before any enemy is handled.
        manager.SetHurtTime(0.0001f, 0.25f);
        manager.WildShake(0.32f, 0.03f, 3);
        manager.SetFlash(Color.white, 0.25f, 0.01f, 0f, "FlashLayer", 0);

        manager.spellFadeDelay = 0.5f;
        manager.timeFreezeAlpha = 0.749f;

        // Only tagged enemies within 3.5 units of the blast center are hit. The component checks
        // run in order and the first match decides the handling, so an object with none of them is
        // left alone.
        foreach (GameObject g in GameObject.FindGameObjectsWithTag("Enemy")) {
            if (Vector2.Distance(burstPos + Geom.ToVectorDeg(1.35f, burstAngle + 180), g.transform.position) < 3.5f) {
                EnemyBase enemyB = g.GetComponent<EnemyBase>();
                if (enemyB != null) {
                    // The hit source passed here is Alphonse's position, not the blast center.
                    enemyB.HitBySplode(alphonse.transform.position, true);
                }
                else {
                    EnemyVarioBlock vario = g.GetComponent<EnemyVarioBlock>();
                    if (vario != null) {
                        vario.Defeat(true);
                    }
                    else {
                        SamuraiOmniBody omnibody = g.GetComponent<SamuraiOmniBody>();
                        if (omnibody != null) {
                            omnibody.Vanish();
                        }
                        else {
                            SamuraiBomb bomb = g.GetComponent<SamuraiBomb>();
                            if (bomb != null) {
                                // NoPoints is set before Defeat so it is already in place when the
                                // bomb is defeated.
                                bomb.NoPoints = true;
                                bomb.Defeat(true);
                            }
                            else {
                                ValchemistBlock block = g.GetComponent<ValchemistBlock>();
                                if (block != null) {
                                    block.Defeat();
                                }
                            }
                        }
                    }
                }
                
            }
        }
        // Every active DangerBullet-tagged object that has the component has its sound stopped and
        // is then deactivated, whatever its distance.
        foreach (GameObject g in GameObject.FindGameObjectsWithTag("DangerBullet")) {
            DangerBullet d = g.GetComponent<DangerBullet>();
            if (d != null) {
                d.StopSound();
                g.SetActive(false);
            }
        }
    }

    public void Hide() {
        gameObject.SetActive(false);
    }

    private void LateUpdate() {
        transform.position = burstPos;
        transform.eulerAngles = new Vector3(0, 0, burstAngle);
        // With burstAngle 0, this child sits 1.35 units along world -x from burstPos, the same
        // distance used for the blast center.
        center.transform.localPosition = new Vector3(-1.35f, 0);
    }
}
