/*
 * Runs the survival-mode ship boss: InitBoss sets up the ship, and in the final fight LateUpdate
 * keeps an HP bar below it.
 */
using UnityEngine;

public class BossShipSurvival : BossBaseSurvival
{
    [SerializeField] SharkShip ship;
    bool hpBarActive;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {

    }
    private void LateUpdate()
    {
        if(isFinal && hpbar != null && hpBarActive)
        {

            // Moves the bar one unit below the ship and zeroes its rotation so it stays level.
            hpbar.transform.position = ship.transform.position + new Vector3(0, -1);
            hpbar.transform.eulerAngles = Vector3.zero;

            if (ship.hp <= 0)
            {
                hpBarActive = false;
                hpbar.HideObject();
            }
            else
            {
                // With hpMAX 200 and ship hp 50, the bar shows 0.25.
                hpbar.SetHPFactor(ship.hp / hpMAX);
            }
        }

        
    }

    public override void InitBoss(GameManager manager, LevelManager_Survival level, BossHUD hud, bool isFinal = false)
    {
        base.InitBoss(manager, level, hud, isFinal);
        this.isFinal = isFinal;
        ship.Init(manager, level, isFinal);
        ship.SetBig();
        ship.InsertShark(NumExtensions.Random(3));
        ship.PlayIntroSurvival(level);
        // Taken after the ship's Init, so the bar starts full.
        hpMAX = ship.hp;

        hpBarActive = true;
        if(hpbar != null)
        {
            hpbar.Init(manager);
        }



    }


}
