/*
 * Free fodder whose attack is started from outside through Attack, which enters Charge with a
 * 60-unit countdown. Update then layers the spin-and-dash logic of EnemyFodder on top of the base
 * and spawn updates. The dash can use a forced angle, and besides the 240-unit timeout it can end
 * as soon as the fodder passes the edge of the view in its direction of travel.
 */
using UnityEngine;

public class EnemyFodderFreeAttack : EnemyFodderFree
{
    public override void Update()
    {
        base.Update();
        // The spawn animation is driven here because the inherited Update only calls BaseUpdate.
        UpdateSpawn();
        if (isGrabbed)
        {
            return;
        }
        if (FState == EnemyFodder.FodderState.Charge)
        {
            attackdelay -= 1f * Manager.tStep;
            if (attackdelay <= 0f)
            {
                FState = EnemyFodder.FodderState.Attack;
                attackspeed = 0.03f;
                // -1 means no forced angle; any larger value is used as the dash angle instead of
                // aiming from P1.
                if (forceAttackAngle > -1f)
                {
                    attackangle = forceAttackAngle;
                }
                else
                {
                    attackangle = Geom.Direction(Manager.P1.transform.position, base.transform.position);
                }
                animspeed = 0.25f;
                destroydelay = 240f;
            }
        }
        if (FState == EnemyFodder.FodderState.Attack)
        {
            attackspeed = attackspeed.StepTowards(0.001f * Manager.tStep, -0.16f);
            Vector2 dashStep = Geom.ToVector(attackspeed * Manager.tStep, attackangle);
            pos += dashStep;
            animspeed = animspeed.StepTowards(0.01f * Manager.tStep, 2f);
            bool offScreenX = false;
            bool offScreenY = false;
            // The off-screen test only runs for attack angles of -0.08 or below; dashes at other
            // angles end on destroydelay alone.
            if (attackangle <= -0.08f)
            {
                Vector2 camPos = Manager.camPos;
                // A side counts only when the fodder is moving toward it: more than 14 units from
                // camPos horizontally or 8 vertically.
                offScreenX = (dashStep.x > 0f && pos.x > camPos.x + 14f) || (dashStep.x < 0f && pos.x < camPos.x - 14f);
                offScreenY = (dashStep.y > 0f && pos.y > camPos.y + 8f) || (dashStep.y < 0f && pos.y < camPos.y - 8f);
            }
            destroydelay -= 1f * Manager.tStep;
            if (destroydelay <= 0f || offScreenX || offScreenY)
            {
                NoPoints = true;
                FailClassicCombo();
                DestroyEnemy();
            }
        }
    }

    public override void Attack()
    {
        // A held fodder can't be told to attack.
        if (isGrabbed)
        {
            return;
        }
        FState = EnemyFodder.FodderState.Charge;
        SetShake(0.06f, 0.06f, 0.01f, true);
        flashDelay = 7f;
        anim.Play("fodder_spin");
        Manager.sfx.signalAttackSFX = true;
        attackdelay = 60f;
    }

    public void PlayAnim(string name)
    {
        anim.Play(name, 0, 0f);
    }

    public float forceAttackAngle = -1f;
}
