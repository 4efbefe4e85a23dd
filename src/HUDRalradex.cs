/*
 * Draws a charge meter as a line whose end runs from x -2 at charge 0 to x 2 at charge 1; for
 * example, a charge of 0.25 ends at -1. AddGeddyCharge clamps the charge to 0..1. At 1 it starts a
 * cooldown and turns the line red. During the cooldown the charge is the share of cooldown left,
 * so the line shrinks, and it turns white again at zero. Outside a cooldown, the charge drains by
 * deltatime/3 once the given delay has passed.
 */
using UnityEngine;


public class HUDRalradex : MonoBehaviour
{
    [SerializeField] GameManager manager;
    [SerializeField] Shapes.Line geddyLine;

    float geddyCharge;
    float geddyChargeDelay;
    float geddyCooldownMAX = 0.5f;
    float geddyCooldown;
    void Start()
    {



    }


    void Update()
    {
        if (geddyCooldown<=0)
        {
            geddyChargeDelay -= manager.deltatime;
            if (geddyChargeDelay <= 0)
            {
                geddyCharge.Step(manager.deltatime / 3f, 0);
            }
        }
        else
        {
            geddyCooldown.Step(manager.deltatime, 0);
            geddyCharge = geddyCooldown / geddyCooldownMAX;
            if (geddyCooldown <= 0)
            {
                geddyLine.Color = Color.white;
            }
        }

        
        float lineEndx = -2 + geddyCharge * 4;
        geddyLine.End = new Vector3(lineEndx, 0);
    }



    public bool CheckGeddyCharge()
    {
        return geddyCooldown <= 0;
    }


    public void AddGeddyCharge(float amount, float chargeDelay = 0)
    {
        geddyCharge += amount;
        geddyCharge = geddyCharge.Clamp(0, 1);
        geddyChargeDelay = chargeDelay;
        // A single large addition picks the short 0.5 cooldown; smaller ones pick 1.5.
        if (amount>0.5f)
        {
            geddyCooldownMAX = 0.5f;
        }
        else
        {
            geddyCooldownMAX = 1.5f;
        }
        if (geddyCharge>=1)
        {
            geddyCooldown = geddyCooldownMAX;
            geddyLine.Color = Color.red;
        }
    }
    
    
    
    
}
