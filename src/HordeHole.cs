/*
 * Animates a round hole that bobs on a small circle, spins its two gust groups and a ripple
 * sprite, and scales through a bounce helper. Appear and Vanish only set state. Update then grows
 * appearFactor to 1 or shrinks it to 0, and sets the gust sprites' alpha to 0.35 times that
 * factor. It deactivates the object when a vanish ends. Init must run before Update, since it
 * creates the shake and bounce helpers and stores the manager that Update reads.
 */
using UnityEngine;
using Shapes;

public class HordeHole : MonoBehaviour
{
    public GameManager manager;
    public SpriteRenderer renderRipple;
    [SerializeField] Disc discInner;
    [SerializeField] Disc discOuter;
    [SerializeField] Disc discFade;
    public Disc discFader { get { return discFade; } }
    float scaleFactor = 0.5f;
    float rippleRot;
    public Bounce bounce;
    public Shake shake;

    float flashFactor = 1;
    float rotateSpeedFactor = 1;

    Vector2 pos;

    Vector2 bobPos;
    float bobFactor;

    Color gustColor = Color.white;
    float appearFactor;
    bool vanish;

    float moveLength;
    float moveAngle;
    float moveDelay;
    float moveStep;
    public bool DisableMove;

    void Awake()
    {

    }

    public void Init(GameManager manager, LevelManagerBase level)
    {
        this.level = level;
        this.manager = manager;
        // pos is the base position to which Update adds the bob and shake offsets each frame, so
        // moves go through SetPos.
        pos = transform.localPosition;
        bounce = new Bounce();
        shake = new Shake();
    }

    public void SetPos(Vector2 p)
    {
        pos = p;
        transform.position = pos;
    }

    void Update()
    {
        manager.GetTimeFactor();
        float step = manager.tStep;

        shake.Update();
        bounce.Update();

        // The super gust group turns 5 and the normal group 7.5 degrees per step, both multiplied
        // by rotateSpeedFactor.
        superGustParent.transform.localEulerAngles += new Vector3(0, 0, step* 5f*rotateSpeedFactor);
        gustParent.transform.localEulerAngles += new Vector3(0, 0, step * 7.5f * rotateSpeedFactor);

        bobFactor += 0.005f*step;
        // The bob radius is 0.06 times appearFactor, so a hole at appearFactor 0 does not bob. The
        // angle moves 1.8 degrees per step, so a full turn takes 200 steps.
        bobPos = Geom.ToVector3Deg(0.06f * appearFactor, -bobFactor * 360, 0);
        transform.localPosition = pos + bobPos + shake.offset;

        if (flashFactor < 1)
        {
            flashFactor.Step(0.075f * step, 1);
            float factor = 0.75f - 0.75f * Tween.EaseOut(flashFactor);
            Color col = new Color(0, factor, 0, 1);
            discFade.ColorInner = col;
            discFade.ColorOuter = new Color(col.r,col.g,col.b,0);
        }

        if (vanish)
        {
            if (appearFactor > 0)
            {
                appearFactor.Step(0.035f * step, 0);
                // Spin speed rises from 1 toward 2 as the hole disappears.
                rotateSpeedFactor = 1 + 1f * (1-appearFactor);

                float alpha = 0.35f * appearFactor;
                gustColor.a = alpha;
                foreach (var item in gusts)
                {
                    item.color = gustColor;
                }
                gustSuper.color = gustColor;

                if (appearFactor <= 0)
                {
                    // An inactive object gets no Update, so appearFactor stays at 0 until Appear
                    // runs on an active object.
                    gameObject.SetActive(false);
                }
            }
        }
        else
        {
            if (appearFactor < 1)
            {
                // Growth uses manager.deltastepUnscaled, unlike the tStep used elsewhere. Because
                // rotation speed equals appearFactor, the gusts start still.
                appearFactor.Step(0.01f * manager.deltastepUnscaled, 1);
                rotateSpeedFactor = appearFactor;
                float alpha = 0.35f * appearFactor;
                gustColor.a = alpha;
                foreach (var item in gusts)
                {
                    item.color = gustColor;
                }
                gustSuper.color = gustColor;
            }
        }
        // The 0.15 base matches the scale Appear writes directly.
        float scalefactor = 0.15f+0.5f*Tween.EaseOut(appearFactor);
        transform.localScale = bounce.bouncescale * scalefactor;

        rippleRot -= 10f * step;
        renderRipple.transform.localEulerAngles = new Vector3(0, 0, rippleRot);
        transform.localEulerAngles += new Vector3(0, 0, -0.2f * step);
    }

    public void Appear()
    {
        appearFactor = 0;
        transform.localScale = new Vector3(0.15f,0.15f,1);
        vanish = false;
        // Alpha starts at zero on every gust so they fade in from invisible as appearFactor grows.
        gustColor.a = 0;
        foreach (var item in gusts)
        {
            item.color = gustColor;
        }
        gustSuper.color = gustColor;
    }

    public void Vanish()
    {
        // Only sets the flag; the fade and the deactivation happen in Update.
        vanish = true;
    }

    public void SetDepth(int d)
    {
        discInner.SortingOrder = d;
        discOuter.SortingOrder = d;
        // The fade disc sorts 200 above the other parts so it draws over them.
        discFade.SortingOrder = d+200;
        renderRipple.sortingOrder = d;
    }

    public void HideGusts()
    {
        superGustParent.SetActive(false);
        gustParent.SetActive(false);
    }

    public void Bounce(BounceType bounceType)
    {
        bounce.SetBounce(bounceType);
    }


    [SerializeField] GameObject gustParent;
    [SerializeField] GameObject superGustParent;
    [SerializeField] SpriteRenderer[] gusts;
    [SerializeField] SpriteRenderer gustSuper;

    LevelManagerBase level;
}
