using UnityEngine;

public class LaserChargeFX : MonoBehaviour
{
    [SerializeField]
    private Animator anim;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
    /// <summary>
    /// Restarts the charge animation from its first frame on layer 0, even if it is already
    /// playing.
    /// </summary>
    public void PlayFX ()
    {
        anim.Play("laserchargeFX", 0, 0f);
    }
    public void SetSpeed(float speed)
    {
        anim.speed = speed;
    }
    public void TurnOff ()
    {
        gameObject.SetActive(false);
    }
}
