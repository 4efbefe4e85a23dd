/*
 * Forwards the player's landing, dodging and leaving on this spot to its elevator, if one is set;
 * only a landing plays the elevator's land effect.
 */
using UnityEngine;

public class DodgeSpot : MonoBehaviour
{
    public Elevator elevator;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void OnLand(bool isHeavy = false)
    {
        if(elevator != null)
        {
            elevator.LandFX();
            elevator.SetPlayerOnTop(true, isHeavy);
            // A single | evaluates both operands; the shake and metal clang happen when the player
            // is spindashing or the landing is heavy.
            if(elevator.Manager.Level.PlayerSavant.spindashFactor > 0 | isHeavy)
            {
                elevator.shake.SetShake(0.04f, 0.04f, false, 0.01f, 0.01f);
                elevator.Manager.sfx.PlayEnvironmentA(elevator.Manager.sfx.sfxMetalClang, 0.6f, 1.5f, 0);
            }
        }
    }
    public void OnDodge(bool isHeavy = false)
    {
        if(elevator != null)
        {
            elevator.SetPlayerOnTop(true, isHeavy);
        }
    }
    public void OnDisembark()
    {
        if (elevator != null)
        {
            elevator.SetPlayerOnTop(false, false);
        }
    }
}
