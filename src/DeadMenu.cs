using UnityEngine;

public class DeadMenu : MonoBehaviour
{
    [SerializeField] Animator anim;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Restarts the show clip from the beginning each time it is called.
    /// </summary>
    public void DeadFX()
    {
        anim.Play("deadMenuShow", 0, 0);
    }

    public void SignalDeadEnd()
    {
        
    }
}
