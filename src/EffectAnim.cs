/*
 * Plays a one-shot sprite animation effect at a random speed between speedMin and speedMax,
 * optionally scaled by the GameManager's time factor. When the clip's normalized time reaches 1,
 * Update destroys the object if AutoDestroy is set, otherwise deactivates it if it is pooled, and
 * otherwise leaves it. DoReset prepares a pooled instance for reuse, and DoDestroy applies the
 * same end rule on demand.
 */
using UnityEngine;

public class EffectAnim : MonoBehaviour
{
    Animator anim;
    [SerializeField] SpriteRenderer render;
    public string animName;
    public float speedMin, speedMax;
    public bool IsPooled;
    public bool ignoreTimeFactor;
    public GameManager manager;

    public bool AutoDestroy = true;
    int sortOrder;

    float animSpeed;
    private void Awake()
    {
        anim = GetComponent<Animator>();
        anim.Play(animName, 0, 0);

        animSpeed = Random.Range(speedMin, speedMax);
        anim.speed = animSpeed;

        if (render != null)
        {
            // The starting sorting order is kept so DoReset can restore it after SetOrder.
            sortOrder = render.sortingOrder;
        }
    }

    /// <summary>
    /// Must be called before the first Update unless ignoreTimeFactor is set, since Update reads
    /// manager.
    /// </summary>
    public void Init(GameManager manager)
    {
        this.manager = manager;
        anim.speed = animSpeed * manager.GetTimeFactor();
    }

    // Update is called once per frame
    void Update()
    {
        if (!ignoreTimeFactor)
        {
            anim.speed = animSpeed * manager.GetTimeFactor();
        }
        else
        {
            anim.speed = animSpeed;
        }

        if(AutoDestroy)
        {
            if (anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
            {
                Destroy(gameObject);
            }
        }
        else
        {
            if(IsPooled)
            {
                if(anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
                {
                    gameObject.SetActive(false);
                }
            }
        }
    }

    public void SetSpeed(float s = 1f)
    {
        animSpeed = s;
        anim.speed = animSpeed;
    }

    public void Flip(bool flip)
    {
        render.flipX = flip;
    }
    public void SetOrder(int order)
    {
        render.sortingOrder = order;
    }
    public void SetLayer(string name)
    {
        render.sortingLayerName = name;
    }
    public void SetScale(Vector3 scale)
    {
        transform.localScale = scale;
    }
    public void SetScale(float scale)
    {
        transform.localScale = new Vector3(scale, scale, 1f);
    }
    public void SetAngle(float angle)
    {
        transform.localEulerAngles = new Vector3(0, 0, angle);
    }

    public void DoReset()
    {
        if (render != null)
        {
            render.sortingOrder = sortOrder;
            render.color = Color.white;
        }
        anim.Play(animName, 0, 0);

        animSpeed = Random.Range(speedMin, speedMax);
        anim.speed = animSpeed;

        // Scale is zeroed, so the caller has to set a scale again before the effect is visible.
        transform.localScale = Vector3.zero;
        transform.localEulerAngles = Vector2.zero;

        // The layer is always reset to EnemyLayer, whatever it was at first.
        SetLayer("EnemyLayer");
    }

    public void Play(string animID, float startTime, float animSpeed = 1)
    {
        anim.Play(animID, 0, startTime);
        // Stored so Update keeps applying this speed rather than the random one.
        this.animSpeed = animSpeed;
        anim.speed = animSpeed;
    }

    public void DoDestroy()
    {
        if (AutoDestroy)
        {
            Destroy(gameObject);
        }
        else
        {
            if (IsPooled)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
