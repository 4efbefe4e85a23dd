/*
 * Copies the serialized animSpeed into the Animator's speed every frame, so a runtime change
 * retimes the animation at once.
 */
using UnityEngine;

public class SavantDance : MonoBehaviour
{

    [SerializeField] private float animSpeed = 1f;
    [SerializeField] private Animator anim;

    void Start()
    {
        
    }

    void Update()
    {
        anim.speed = animSpeed;
    }
}
