using UnityEngine;

public class DangerSplode : MonoBehaviour
{
    [SerializeField] Animator anim;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    /// <summary>
    /// Scales the blast uniformly in X and Y and restarts the clip from its first frame, so calling
    /// this again replays it from the start.
    /// </summary>
    public void Splode(float scale)
    {
        transform.localScale = new Vector3(scale, scale, 1);
        anim.Play("dangersplode", 0, 0);
    }
    // Update is called once per frame
    void Update()
    {
        // Normalized time reaches 1 when the first loop ends, so the object removes itself after
        // one full playthrough.
        if (anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
        {
            Destroy(gameObject);
        }
    }
}
