/*
 * Drives an animator-played cutscene that introduces three characters and supplies the sounds and
 * effects it triggers. Init or StartScene chooses the animation, and the private parameterless
 * methods play clips, sparks, shakes and flashes; Unity animation events can call them by name at
 * set points in the clip. End hides the object. With isSurvival set, the camera zoom and spark
 * effects are skipped, while the sounds and the super effect still run.
 */
using UnityEngine;

public class LaserSharksIntro : MonoBehaviour
{
    [SerializeField]
    private LevelManagerBase level;
    [SerializeField]
    private Animator anim;
    [SerializeField]
    private float camZoom = 5.4f;
    [SerializeField]
    private SpriteRenderer flash;
    [SerializeField]
    private SpriteRenderer breaker;
    [SerializeField]
    private SpriteRenderer blitz;

    [SerializeField]
    private AudioClip sfxBlitzHi;
    [SerializeField]
    private AudioClip sfxBreakerHi;
    [SerializeField]
    private AudioClip sfxFlashHi;
    [SerializeField]
    private AudioClip sfxFlash;
    [SerializeField]
    private AudioClip sfxBlitz;
    [SerializeField]
    private AudioClip sfxBreaker;
    [SerializeField]
    private AudioClip sfxYeah;
    [SerializeField]
    private AudioClip sfxFadeBlitz;
    [SerializeField]
    private AudioClip sfxFadeBreaker;
    [SerializeField]
    private AudioClip sfxFadeFlash;
    [SerializeField]
    private AudioClip sfxSuper;
    [SerializeField]
    private EffectAnim PreSplode;
    [SerializeField]
    private bool isSurvival;

    /// <summary>
    /// Replaces any level set in the Inspector and starts the given animation from its first frame.
    /// </summary>
    public void Init(LevelManagerBase level, string animID)
    {
        this.level = level;
        anim.Play(animID, 0, 0f);
    }
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Reapplies the zoom every frame, so other camera-size changes are overridden while this
        // object is active.
        if (!isSurvival)
            level.manager.CamSize = camZoom;

    }
    public void StartScene()
    {
        anim.Play("lasersharksIntro", 0, 0f);
    }
    private void TeleportOutBlitz()
    {
        level.manager.sfx.PlayEnemyAttackA(sfxFadeBlitz, 1f);
    }
    private void TeleportOutBreaker()
    {
        level.manager.sfx.PlayOneShot(sfxFadeBreaker);
    }
    private void TeleportOutFlash()
    {
        level.manager.sfx.PlayOneShot(sfxFadeFlash);
    }
    private void FXYeah()
    {
        // Plays the three characters' main clips at once.
        level.manager.sfx.PlayOneShot(sfxFlash);
        level.manager.sfx.PlayOneShot(sfxBreaker);
        level.manager.sfx.PlayOneShot(sfxBlitz);

    }
    private void FXFlash()
    {

        // The Flash, Breaker and Blitz high clips go through enemy attack methods A, B and C
        // respectively, all with the same arguments.
        level.manager.sfx.PlayEnemyAttackA(sfxFlashHi, 1f, 1.5f, 0f);
        if (!isSurvival)
            level.manager.SparkFX(flash.transform.position);

    }
    private void FXBreaker()
    {
        
        level.manager.sfx.PlayEnemyAttackB(sfxBreakerHi, 1f, 1.5f, 0f);
        if (!isSurvival)
            level.manager.SparkFX(breaker.transform.position);
    }
    private void FXBlitz()
    {
        
        level.manager.sfx.PlayEnemyAttackC(sfxBlitzHi, 1f, 1.5f, 0f);
        if (!isSurvival)
            level.manager.SparkFX(blitz.transform.position);
    }
    private void SuperFX()
    {
        // The effect spawns at this object's position and receives the manager before it plays.
        EffectAnim effect = Instantiate(PreSplode, transform.position,
            Quaternion.identity);
        effect.Init(level.manager);
        effect.Play("hitsplodeMedium", 0f);
        level.manager.sfx.PlayOneShot(sfxSuper);
        level.manager.WildShake(0.24f, 0.01f, 1);
        level.manager.SetFlash(Color.white, 0.15f, 0.01f, 0f);
    }
    private void VOXBreaker()
    {
        // The VOX methods play the same clips as FXYeah, one at a time, through PlayStrong.
        level.manager.sfx.PlayStrong(sfxBreaker);

    }
    private void VOXBlitz()
    {
        level.manager.sfx.PlayStrong(sfxBlitz);

    }
    private void VOXFlash()
    {
        level.manager.sfx.PlayStrong(sfxFlash);

    }
    private void End()
    {
        // Deactivating also stops the per-frame zoom override in Update.
        gameObject.SetActive(false);
    }
}
