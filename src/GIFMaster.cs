/*
 * Bobs an animated sprite around its start position in step with its Animator: the offset on each
 * axis is driven by the current state's normalized time.
 */
using UnityEngine;

public class GIFMaster : MonoBehaviour
{
    [SerializeField]
    private Animator anim;

    [SerializeField]
    private string animID;

    [SerializeField]
    private float animOffset;

    [SerializeField]
    private Vector2 bob, bobFactor, bobOffset;

    [SerializeField]
    private Vector3 pos;

    // Start is called before the first frame update
    void Start()
    {
        pos = transform.position;
        if (animID != "")
        {
            anim.Play(animID, 0, animOffset);
        }
    }

    // Update is called once per frame
    void Update()
    {
        float normalizedTime = anim.GetCurrentAnimatorStateInfo(0).normalizedTime;

        // An ease value of 0 gives +bob.x, 0.5 gives 0 and 1 gives -bob.x.
        float offsetX = bob.x - (bob.x * 2f) * Tween.EaseInOut((normalizedTime * bobFactor.x) + bobOffset.x);
        float offsetY = bob.y - (bob.y * 2f) * Tween.EaseInOut((normalizedTime * bobFactor.y) + bobOffset.y);

        transform.position = pos + new Vector3(offsetX, offsetY, 0);
    }
}
