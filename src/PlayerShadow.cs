/*
 * Keeps a shadow at its starting height under the follower's x position, fading and narrowing it
 * as the follower rises away from it.
 */
using UnityEngine;

public class PlayerShadow : MonoBehaviour
{
    [SerializeField]
    GameObject follower;
    [SerializeField]
    SpriteRenderer render;
    Vector3 origPos;

    void Awake(){
        origPos = transform.position;
    }
    // Update is called once per frame
    void Update()
    {
        transform.position = new Vector3(follower.transform.position.x,origPos.y);

        // With the follower 0.71 above the shadow, factor is 0, giving full alpha and x scale 1.
        // At 2.71 above, factor is 0.7, giving alpha 0.3 and scale 0.65.
        float factor = (transform.position.y + 0.71f - follower.transform.position.y).Abs() * 0.35f;
        factor = factor.Clamp(0f,1f);
        render.color = new Color(1f,1f,1f,1f-factor);
        float scale = 0.5f + 0.5f*(1f-factor);
        transform.localScale = new Vector3(scale,1f,1f);
    }

    public void SetFollower(GameObject follower){
        this.follower = follower;
    }

    public void SetLayer(){
    }
}
