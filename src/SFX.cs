/*
 * Plays the game's sound effects through a fixed set of AudioSource channels that Awake creates on
 * this GameObject, with three of them routed to sfxStrongGroup and the rest to sfxGroup. Each Play
 * method sets clip, volume, pitch and pan on one channel and restarts it, so a new sound on a
 * channel cuts off the previous one; the OneShot methods layer clips instead. Other components
 * raise the public signal flags, and Update turns each raised flag into one sound, rotates the
 * enemy movement clip sets and counts down two timers. The strong channel honours a caller-given
 * priority, and the power channel scales volume by a factor that DuckPowerSFX drops to zero and
 * Update raises again.
 */
using System.Collections.Generic;
using Shapes;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Audio;


/// <summary>
/// Awake adds every channel as a component of this same GameObject. The mixer groups must be
/// assigned in the Inspector before Awake runs, because they are copied into each source there.
/// </summary>
public class SFX : MonoBehaviour
{

    //audio mixer group for SFX (set in editor)
    public AudioMixerGroup sfxGroup;

    //stronger mixer group for major sfx (set in editor)
    public AudioMixerGroup sfxStrongGroup;


    //audio sources
    AudioSource src, srcA, srcB, srcC, srcPlayer, srcShoot, srcShootOneShot,
    srcHUDA, srcHUDB, srcHUDC, srcHUDStrong,
    srcStrong, srcOneShot, srcOneShotStrong,
    srcEnemyA, srcEnemyB, srcEnemyC, srcImpactA, srcImpactB, srcDefeat,
    srcEnemyAttackA, srcEnemyAttackB, srcEnemyAttackC, srcPowerShot, srcSpecial,
    srcEnvironmentA, srcEnvironmentB;



    [Header("SFX PRELOADS")]
    public AudioClip[] sfxPreloads;


    //----------SFX PLAYER----------

    //player
    [Header("SFX PLAYER")]
    public AudioClip[] sfxRolls;
    public AudioClip[] sfxJumps, sfxJumpsDouble, sfxLandJump, sfxLandRoll;
    public AudioClip sfxShootCharge, sfxShootLoop, sfxShootOverlap, sfxShootRelease, sfxShootFizzle;
    public AudioClip sfxMegahit, sfxSupercharge, sfxSuperDowngrade, sfxBarrage, sfxChargeAir, sfxTrickshot, sfxFinalStab;
    public AudioClip sfxPowerUnlocked, sfxObtainSpell, sfxClusterBonus, sfxGlowUp;
    public AudioClip[] sfxPowershot;
    /// <summary>
    /// Position kept between PlayPowerShot calls; passed by ref to NumExtensions.StepIndex together
    /// with sfxPowershot.
    /// </summary>
    int powershotIndex;
    public AudioClip sfxUltrashot, sfxRainbowShot;
    public AudioClip[] sfxPlayerHurts;
    public AudioClip sfxPlayerDead;
    public AudioClip sfxHookshot, sfxPickup, sfxMetalClang;



    //enemy 
    [Header("SFX ENEMY")]
    public AudioClip[] sfxEnemySpawns;
    public AudioClip[] sfxEnemyMovesV1, sfxEnemyMovesV2, sfxEnemyMovesV3;
    public AudioClip[] sfxEnemyAttacks;
    public AudioClip[] sfxEnemyHitsGeneral, sfxEnemyHitsGold;
    public AudioClip[] sfxEnemyDefeatGeneral, sfxEnemyDefeatGold, sfxEnemyPowerHitsGeneral;
    public AudioClip[] sfxGhostHit;

    public AudioClip sfxBatAttack, sfxBatSpawn;
    public AudioClip[] sfxBatStep, sfxBatFlap;

    public AudioClip sfxGhostSpawn, sfxGhostLaugh;





    /// <summary>
    /// Each list has its own position, passed by ref to StepIndex: hitIndex for
    /// sfxEnemyHitsGeneral, defeatIndex for sfxEnemyDefeatGeneral, and powerHitIndex for
    /// sfxEnemyPowerHitsGeneral. Because of this, playing from one list does not move another
    /// list's order.
    /// </summary>
    int hitIndex = 0;
    int defeatIndex = 0;
    int powerHitIndex = 0;



    /// <summary>
    /// Holds the three movement variants. Update copies one at random into sfxEnemyMoveCurrent
    /// every few movement signals.
    /// </summary>
    List<AudioClip[]> enemyMovesList;
    AudioClip[] sfxEnemyMoveCurrent;
    public AudioClip[] sfxEnemyGuardMove;



    [Header("SFX Menu")]
    public AudioClip sfxMenuDown;
    public AudioClip sfxMenuUp, sfxQuit;

    /// <summary>
    /// Update resets this to -1 whenever srcDefeat has gone quiet.
    /// </summary>
    int deathPriority = -1;


    [Header("SFX MISC")]
    public AudioClip sfxTimeDown;
    public AudioClip sfxTimeUp, sfxSwoosh;
    public AudioClip sfxClearWorldRecord;



    /// <summary>
    /// Other components raise these public flags. Update clears each one on the next frame and
    /// plays a single sound for it, so raising a flag several times before that frame still gives
    /// one sound.
    /// </summary>
    [HideInInspector]
    public bool signalGuardSfx;

    /// <summary>
    /// Position within sfxEnemyGuardMove; wraps to 0 after the last clip.
    /// </summary>
    int guardMoveIndex;

    [HideInInspector]
    public bool signalMoveSfx;

    int sfxMoveIndex;
    /// <summary>
    /// Movement signals left before Update swaps to another variant; reloaded with 5 plus
    /// NumExtensions.Random(3).
    /// </summary>
    int moveSwichDelay;

    [HideInInspector]
    public bool signalAttackSFX;



    /// <summary>
    /// Every channel made in Awake. StopAll, PauseAll and ResumeAll use this list to act on all
    /// channels together.
    /// </summary>
    List<AudioSource> sources;

    /// <summary>
    /// Shared by every array passed to PlayEnemyDefeat, so switching to a different array continues
    /// from the current index rather than starting over.
    /// </summary>
    int deathIndex = 0;
    /// <summary>
    /// Multiplier applied by PlayPowerSFX and the two power-death methods. It starts at 0 as a
    /// field default, DuckPowerSFX sets it to 0, and Update raises it toward 1.
    /// </summary>
    float volfactorPower;
    /// <summary>
    /// Seconds until another power-death sound may play. Update lowers it every frame and it can
    /// sink far below zero, which only means the gate is open.
    /// </summary>
    float powerDeathDelay;


    /// <summary>
    /// Once true, PlayGhostLaugh does nothing; this class never sets it back to false.
    /// </summary>
    public bool ghostLaughPlayed;
    /// <summary>
    /// Set to 7.5 when the laugh plays and lowered by Time.deltaTime in Update; this class only
    /// writes it.
    /// </summary>
    public float ghostLaughDelay;



    void Awake()
    {

        // The list must exist before the AddSFXSource calls below, since each call appends to it.
        sources = new List<AudioSource>();

        // Creates all 27 channels: srcHUDStrong, srcStrong and srcOneShotStrong go to
        // sfxStrongGroup, and the other 24 go to sfxGroup. A new channel needs both a field and a
        // line here, otherwise its field stays null and its Play method throws.
        AddSFXSource(ref src);
        AddSFXSource(ref srcA);
        AddSFXSource(ref srcB);
        AddSFXSource(ref srcC);
        AddSFXSource(ref srcPlayer);
        AddSFXSource(ref srcShoot);
        AddSFXSource(ref srcShootOneShot);
        AddSFXSource(ref srcOneShot);
        AddSFXSource(ref srcHUDA);
        AddSFXSource(ref srcHUDB);
        AddSFXSource(ref srcHUDC);
        AddSFXSourceStrong(ref srcHUDStrong);
        AddSFXSource(ref srcEnemyA);
        AddSFXSource(ref srcEnemyB);
        AddSFXSource(ref srcEnemyC);
        AddSFXSource(ref srcImpactA);
        AddSFXSource(ref srcImpactB);
        AddSFXSource(ref srcDefeat);
        AddSFXSource(ref srcEnemyAttackA);
        AddSFXSource(ref srcEnemyAttackB);
        AddSFXSource(ref srcEnemyAttackC);
        AddSFXSource(ref srcPowerShot);
        AddSFXSource(ref srcSpecial);
        AddSFXSource(ref srcEnvironmentA);
        AddSFXSource(ref srcEnvironmentB);
        AddSFXSourceStrong(ref srcStrong);
        AddSFXSourceStrong(ref srcOneShotStrong);


        // Built from the arrays assigned in the Inspector. A starting variant and a switch count
        // are chosen right away, so the first movement signal already has clips to play.
        enemyMovesList = new List<AudioClip[]>();

        enemyMovesList.Add(sfxEnemyMovesV1);
        enemyMovesList.Add(sfxEnemyMovesV2);
        enemyMovesList.Add(sfxEnemyMovesV3);

        sfxEnemyMoveCurrent = enemyMovesList.RandomItem();
        moveSwichDelay = 5 + NumExtensions.Random(3);

    }



    void AddSFXSource(ref AudioSource s)
    {
        // ref lets this method assign straight into the caller's field, so each call fills the
        // field it names.
        s = gameObject.AddComponent<AudioSource>();
        s.outputAudioMixerGroup = sfxGroup;
        sources.Add(s);
    }

    void AddSFXSourceStrong(ref AudioSource s)
    {
        s = gameObject.AddComponent<AudioSource>();
        s.outputAudioMixerGroup = sfxStrongGroup;
        sources.Add(s);
    }





    void Update()
    {

        if (signalMoveSfx)
        {
            signalMoveSfx = false;

            // Plays at volume 0.25 on srcEnemyB, which cuts off any earlier movement step still
            // sounding there.
            PlayEnemyB(sfxEnemyMoveCurrent[sfxMoveIndex], 0.25f);

            sfxMoveIndex++;

            // Wraps after the last clip: with four clips, index 3 plays, becomes 4, and is set
            // back to 0.
            if (sfxMoveIndex > sfxEnemyMoveCurrent.Length - 1)
            {
                sfxMoveIndex = 0;
            }

            moveSwichDelay--;

            // RandomItem may pick the same variant again. sfxMoveIndex is not reset here, so the
            // new variant carries on from the current position.
            if (moveSwichDelay <= 0)
            {
                sfxEnemyMoveCurrent = enemyMovesList.RandomItem();
                moveSwichDelay = 5 + NumExtensions.Random(3);

            }

        }





        if (signalGuardSfx)
        {
            signalGuardSfx = false;

            // Guard steps use their own channel srcEnemyC and their own index, so they never cut
            // off ordinary movement steps on srcEnemyB.
            PlayEnemyC(sfxEnemyGuardMove[guardMoveIndex], 0.25f);

            guardMoveIndex++;

            if (guardMoveIndex > sfxEnemyGuardMove.Length - 1)
            {
                guardMoveIndex = 0;
            }

        }



        if (signalAttackSFX)
        {
            signalAttackSFX = false;

            // A random attack clip on srcEnemyAttackB, at default volume, pitch and pan.
            PlayEnemyAttackB(sfxEnemyAttacks.RandomItem());
        }






        if (!srcDefeat.isPlaying) deathPriority = -1;


        if (volfactorPower < 1)
        {
            // Only stepped while below 1, with Time.deltaTime as the amount and 1 as the limit. A
            // clip already playing keeps the volume it started with, because only the field
            // changes here.
            volfactorPower.Step(1 * Time.deltaTime, 1);
        }

        // Both timers use scaled Time.deltaTime, so they stop counting while Time.timeScale is 0.
        ghostLaughDelay -= Time.deltaTime;
        powerDeathDelay -= Time.deltaTime;

    }



    //allows for multiple sources to play simultaneously
    public void PlaySFXA(AudioClip sfx, float volume = 1f, float pitch = 1f, float pan = 0f)
    {

        // Setting the clip and calling Play restarts this source from the beginning even if it was
        // mid-clip. Only sounds sent to different letters overlap.
        srcA.clip = sfx;
        srcA.volume = volume;
        srcA.pitch = pitch;
        srcA.panStereo = pan;

        srcA.Play();
    }



    //allows for multiple sources to play simultaneously
    public void PlaySFXB(AudioClip sfx, float volume = 1f, float pitch = 1f, float pan = 0f)
    {

        srcB.clip = sfx;
        srcB.volume = volume;
        srcB.pitch = pitch;
        srcB.panStereo = pan;

        srcB.Play();
    }


    //allows for multiple sources to play simultaneously
    public void PlaySFXC(AudioClip sfx, float volume = 1f, float pitch = 1f, float pan = 0f)
    {
        srcC.clip = sfx;
        srcC.volume = volume;
        srcC.pitch = pitch;
        srcC.panStereo = pan;

        srcC.Play();
    }


    /// <summary>
    /// Changes the sound already playing on srcC in place; the clip keeps its playback position.
    /// </summary>
    public void AdjustSFXC(float volume, float pitch, float pan)
    {
        srcC.volume = volume;
        srcC.pitch = pitch;
        srcC.panStereo = pan;
    }


    /// <summary>
    /// Same in-place change as AdjustSFXC, on the third enemy attack channel.
    /// </summary>
    public void AdjustEnemyAttackC(float vol, float pitch, float pan)
    {
        srcEnemyAttackC.volume = vol;
        srcEnemyAttackC.pitch = pitch;
        srcEnemyAttackC.panStereo = pan;
    }




    public void StopSFXC()
    {
        srcC.Stop();
    }





    /// <summary>
    /// Pitch is left untouched, so the value AdjustShootPitch last set carries into the new clip.
    /// Loop defaults to true, so the clip repeats until StopShoot or CheckShoot stops it.
    /// </summary>
    public void PlaySFXShoot(AudioClip sfx, float volume = 1f, bool loop = true)
    {
        srcShoot.clip = sfx;
        srcShoot.volume = volume;
        srcShoot.loop = loop;

        srcShoot.Play();
    }


    //feedback to shoot pitch during changes
    public void AdjustShootPitch(float pitch)
    {
        srcShoot.pitch = pitch;
    }





    /// <summary>
    /// Uses its own channel, so AdjustShootPitch does not reach it and the loop on srcShoot is left
    /// as it is.
    /// </summary>
    public void PlaySFXShootOneShot(AudioClip sfx, float volume = 1f, float pitch = 1f, float pan = 0)
    {
        srcShootOneShot.Stop();

        srcShootOneShot.clip = sfx;
        srcShootOneShot.volume = volume;
        srcShootOneShot.pitch = pitch;
        srcShootOneShot.panStereo = pan;

        srcShootOneShot.Play();
    }




    public void PlaySFXPlayer(AudioClip sfx, float volume = 1f, float pitch = 1f, float pan = 0f)
    {
        srcPlayer.clip = sfx;
        srcPlayer.volume = volume;
        srcPlayer.pitch = pitch;
        srcPlayer.panStereo = pan;


        srcPlayer.Play();
    }





    /// <summary>
    /// The release sound plays only if the shoot loop was still running, so calling this while
    /// nothing is charging makes no sound.
    /// </summary>
    public void CheckShoot()
    {
        if (srcShoot.isPlaying)
        {
            srcShoot.Stop();
            PlaySFXShootOneShot(sfxShootRelease, GameInfo.shootVolume);
        }
    }



    public void StopShoot()
    {
        srcShoot.Stop();
    }






    /// <summary>
    /// Stops every channel in sources, which is all 27 created in Awake.
    /// </summary>
    public void StopAll()
    {

        foreach (AudioSource s in sources)
        {
            s.Stop();
        }
    }



    /// <summary>
    /// Pauses every channel, then lets srcHUDA, srcHUDB and srcHUDC run again so they can still be
    /// played while everything else is held; srcHUDStrong stays paused.
    /// </summary>
    public void PauseAll()
    {
        foreach (AudioSource s in sources)
        {
            s.Pause();
        }

        srcHUDA.UnPause();
        srcHUDB.UnPause();
        srcHUDC.UnPause();

    }


    /// <summary>
    /// Resumes all channels together, including those PauseAll left running.
    /// </summary>
    public void ResumeAll()
    {
        foreach (AudioSource s in sources)
        {
            s.UnPause();
        }
    }



    /// <summary>
    /// HUDA to HUDC are the channels PauseAll leaves running.
    /// </summary>
    public void PlayHUDA(AudioClip sfx, float volume = 1f, float pitch = 1f, float pan = 0)
    {
        srcHUDA.clip = sfx;
        srcHUDA.volume = volume;
        srcHUDA.panStereo = pan;
        srcHUDA.pitch = pitch;

        srcHUDA.Play();
    }


    public void PlayHUDB(AudioClip sfx, float volume = 1f, float pitch = 1f, float pan = 0)
    {
        srcHUDB.clip = sfx;
        srcHUDB.volume = volume;
        srcHUDB.panStereo = pan;
        srcHUDB.pitch = pitch;

        srcHUDB.Play();
    }


    public void PlayHUDC(AudioClip sfx, float volume = 1f, float pitch = 1f, float pan = 0)
    {
        srcHUDC.clip = sfx;
        srcHUDC.volume = volume;
        srcHUDC.panStereo = pan;
        srcHUDC.pitch = pitch;

        srcHUDC.Play();
    }


    /// <summary>
    /// Routed to sfxStrongGroup and, unlike the other HUD channels, kept paused by PauseAll.
    /// </summary>
    public void PlayHUDStrong(AudioClip sfx, float volume = 1f, float pitch = 1f, float pan = 0)
    {
        srcHUDStrong.clip = sfx;
        srcHUDStrong.volume = volume;
        srcHUDStrong.panStereo = pan;
        srcHUDStrong.pitch = pitch;

        srcHUDStrong.Play();
    }



    /// <summary>
    /// srcEnemyB also carries movement steps and srcEnemyC carries guard steps from Update, so
    /// sounds played on B or C and those steps cut each other off.
    /// </summary>
    public void PlayEnemyA(AudioClip sfx, float volume = 1f, float pitch = 1f, float pan = 0)
    {
        srcEnemyA.clip = sfx;
        srcEnemyA.volume = volume;
        srcEnemyA.panStereo = pan;
        srcEnemyA.pitch = pitch;

        srcEnemyA.Play();
    }


    public void PlayEnemyB(AudioClip sfx, float volume = 1f, float pitch = 1f, float pan = 0)
    {
        srcEnemyB.clip = sfx;
        srcEnemyB.volume = volume;
        srcEnemyB.panStereo = pan;
        srcEnemyB.pitch = pitch;

        srcEnemyB.Play();
    }


    public void PlayEnemyC(AudioClip sfx, float volume = 1f, float pitch = 1f, float pan = 0)
    {
        srcEnemyC.clip = sfx;
        srcEnemyC.volume = volume;
        srcEnemyC.panStereo = pan;
        srcEnemyC.pitch = pitch;

        srcEnemyC.Play();
    }

    public void StopEnemyA()
    {
        srcEnemyA.Stop();
    }

    public void StopEnemyB()
    {
        srcEnemyB.Stop();
    }


    public void StopEnemyC()
    {
        srcEnemyC.Stop();
    }



    /// <summary>
    /// Shares srcImpactA with PlayEnemyHit, so the two replace each other.
    /// </summary>
    public void PlayImpactA(AudioClip sfx, float volume = 1, float pitch = 1, float pan = 0)
    {
        srcImpactA.clip = sfx;
        srcImpactA.volume = volume;
        srcImpactA.panStereo = pan;
        srcImpactA.pitch = pitch;

        srcImpactA.Play();
    }


    public void PlayGhostLaugh()
    {
        // The first call plays the laugh on the layered strong one-shot channel and sets the
        // public flag; every later call is ignored until that flag is cleared.
        if (ghostLaughPlayed == false)
        {
            ghostLaughPlayed = true;

            ghostLaughDelay = 7.5f;

            PlayOneShotStrong(sfxGhostLaugh, 0.75f);
        }
    }


    public void PlayGhostSpawn(float pan)
    {
        // Priority -1 makes PlayStrong play at once, replacing anything on srcStrong. Pitch is
        // 1.25 plus NumExtensions.Random(0.1f), so repeated spawns vary slightly.
        PlayStrong(sfxGhostSpawn, 0.75f, 1.25f + NumExtensions.Random(0.1f), pan, -1); ;
    }




    public void PlayImpactB(AudioClip sfx, float volume = 1, float pitch = 1, float pan = 0)
    {
        srcImpactB.clip = sfx;
        srcImpactB.volume = volume;
        srcImpactB.panStereo = pan;
        srcImpactB.pitch = pitch;

        srcImpactB.Play();
    }




    //GENERIC ENEMY HIT NO PUFF
    public void PlayEnemyHit(float volume = 1, float pitch = 1, float pan = 0)
    {

        // The clip comes from StepIndex with hitIndex passed by ref, so the position kept in the
        // field carries over between calls.
        srcImpactA.clip = sfxEnemyHitsGeneral.StepIndex(ref hitIndex);
        srcImpactA.volume = volume;
        srcImpactA.pitch = pitch;
        srcImpactA.panStereo = pan;

        srcImpactA.Play();
    }



















    /// <summary>
    /// Volume is multiplied by volfactorPower: a volume of 0.8 gives 0 right after DuckPowerSFX,
    /// and 0.8 once the factor is back at 1.
    /// </summary>
    public void PlayPowerSFX(AudioClip sfx, float volume = 1f, float pitch = 1f, float pan = 0)
    {
        srcPowerShot.clip = sfx;
        srcPowerShot.volume = volume * volfactorPower;
        srcPowerShot.panStereo = pan;
        srcPowerShot.pitch = pitch;

        srcPowerShot.Play();
    }


    public void PlaySpecialSFX(AudioClip sfx, float volume = 1f, float pitch = 1f, float pan = 0)
    {
        srcSpecial.clip = sfx;
        srcSpecial.volume = volume;
        srcSpecial.panStereo = pan;
        srcSpecial.pitch = pitch;

        srcSpecial.Play();
    }


    /// <summary>
    /// Silences the current power clip at once by zeroing its volume rather than stopping it. It
    /// also zeroes the factor, so later power sounds start quiet until Update raises it.
    /// </summary>
    public void DuckPowerSFX()
    {
        volfactorPower = 0;
        srcPowerShot.volume = volfactorPower;
    }


    public void PlayPowerDeath(AudioClip sfx, float volume = 1f, float pitch = 1f, float pan = 0)
    {
        // Calls within 0.5 seconds of an accepted one are dropped. If a call is accepted at t=0,
        // the delay is set to 0.5; a call at t=0.3 sees 0.2 and is ignored, and a call at t=0.6
        // sees about -0.1 and plays.
        if (powerDeathDelay <= 0)
        {
            powerDeathDelay = 0.5f;

            // Stopping srcDefeat keeps an ordinary defeat sound from playing over the power death.
            // The clip then takes srcPowerShot, replacing any power shot playing there.
            srcDefeat.Stop();

            srcPowerShot.clip = sfx;
            srcPowerShot.volume = volume * volfactorPower;
            srcPowerShot.panStereo = pan;
            srcPowerShot.pitch = pitch;

            srcPowerShot.Play();
        }

    }



    public void PlayPowerDeathGeneral(float volume = 1f, float pitch = 1f, float pan = 0)
    {
        if (powerDeathDelay <= 0)
        {
            powerDeathDelay = 0.5f;

            srcDefeat.Stop();

            // Reached only when the shared 0.5-second gate is open, so powerHitIndex moves only
            // for sounds that actually play.
            AudioClip sfx = sfxEnemyPowerHitsGeneral.StepIndex(ref powerHitIndex);

            srcPowerShot.clip = sfx;
            srcPowerShot.volume = volume * volfactorPower;
            srcPowerShot.panStereo = pan;
            srcPowerShot.pitch = pitch;

            srcPowerShot.Play();
        }

    }





    public void StopPowerSFX()
    {
        srcPowerShot.Stop();
    }



    /// <summary>
    /// Not scaled by volfactorPower, so this plays at full volume even right after DuckPowerSFX.
    /// </summary>
    public void PlayPowerShot(float volume = 1f, float pitch = 1f, float pan = 0f)
    {
        AudioClip sfx = NumExtensions.StepIndex(ref powershotIndex, sfxPowershot);

        srcPowerShot.clip = sfx;
        srcPowerShot.volume = volume;
        srcPowerShot.panStereo = pan;
        srcPowerShot.pitch = pitch;

        srcPowerShot.Play();
    }



    /// <summary>
    /// Plays directly on srcStrong, bypassing PlayStrong's priority check and leaving
    /// strongPriority unchanged.
    /// </summary>
    public void PlayUltraShot(float volume = 1f, float pitch = 1f, float pan = 0f)
    {

        srcStrong.clip = sfxUltrashot;
        srcStrong.volume = volume;
        srcStrong.panStereo = pan;
        srcStrong.pitch = pitch;

        srcStrong.Play();
    }



    /// <summary>
    /// Every defeat method uses srcDefeat, so a new defeat restarts the channel, and PlayPowerDeath
    /// and PlayPowerDeathGeneral stop it.
    /// </summary>
    public void PlayEnemyDefeat(AudioClip[] sfxDefeats, float volume = 1f, float pitch = 1f, float pan = 0)
    {

        AudioClip sfx = NumExtensions.StepIndex(ref deathIndex, sfxDefeats);

        srcDefeat.clip = sfx;
        srcDefeat.volume = volume;
        srcDefeat.panStereo = pan;
        srcDefeat.pitch = pitch;

        srcDefeat.Play();
    }




    public void PlayEnemyDefeatRandom(AudioClip[] sfxDefeats, float volume = 1f, float pitch = 1f, float pan = 0)
    {

        // Picks with RandomItem instead of an index, so deathIndex is not touched.
        AudioClip sfx = sfxDefeats.RandomItem();

        srcDefeat.clip = sfx;
        srcDefeat.volume = volume;
        srcDefeat.panStereo = pan;
        srcDefeat.pitch = pitch;

        srcDefeat.Play();
    }






    public void PlayEnemyDefeatSingle(AudioClip sfxDefeat, float volume = 1f, float pitch = 1f, float pan = 0)
    {
        srcDefeat.clip = sfxDefeat;
        srcDefeat.volume = volume;
        srcDefeat.panStereo = pan;
        srcDefeat.pitch = pitch;

        srcDefeat.Play();
    }



    public void PlayEnemyDefeatGeneral(float volume = 1f, float pitch = 1f, float pan = 0)
    {

        srcDefeat.clip = sfxEnemyDefeatGeneral.StepIndex(ref defeatIndex);
        srcDefeat.volume = volume;
        srcDefeat.panStereo = pan;
        srcDefeat.pitch = pitch;

        srcDefeat.Play();

    }




    public void PlayEnemyAttackA(AudioClip sfx, float volume = 1f, float pitch = 1f, float pan = 0f)
    {
        srcEnemyAttackA.clip = sfx;
        srcEnemyAttackA.volume = volume;
        srcEnemyAttackA.panStereo = pan;
        srcEnemyAttackA.pitch = pitch;

        srcEnemyAttackA.Play();
    }


    public void PlayEnemyAttackB(AudioClip sfx, float volume = 1f, float pitch = 1f, float pan = 0f)
    {
        srcEnemyAttackB.clip = sfx;
        srcEnemyAttackB.volume = volume;
        srcEnemyAttackB.panStereo = pan;
        srcEnemyAttackB.pitch = pitch;

        srcEnemyAttackB.Play();
    }


    public void PlayEnemyAttackC(AudioClip sfx, float volume = 1f, float pitch = 1f, float pan = 0f)
    {
        srcEnemyAttackC.clip = sfx;
        srcEnemyAttackC.volume = volume;
        srcEnemyAttackC.panStereo = pan;
        srcEnemyAttackC.pitch = pitch;

        srcEnemyAttackC.Play();
    }


    public void StopEnemyAttackA()
    {
        srcEnemyAttackA.Stop();
    }

    public void StopEnemyAttackB()
    {
        srcEnemyAttackB.Stop();
    }

    public void StopEnemyAttackC()
    {
        srcEnemyAttackC.Stop();
    }


    public void PlayEnvironmentA(AudioClip sfx, float volume = 1, float pitch = 1, float pan = 0)
    {
        srcEnvironmentA.clip = sfx;
        srcEnvironmentA.volume = volume;
        srcEnvironmentA.panStereo = pan;
        srcEnvironmentA.pitch = pitch;

        srcEnvironmentA.Play();
    }

    /// <summary>
    /// PlayOneShot layers the clip over whatever srcEnvironmentA is playing. Unity multiplies the
    /// volume argument by the source's own volume and uses the source's current pitch and pan,
    /// which are the ones left by the last PlayEnvironmentA; the pitch and pan parameters here are
    /// not applied.
    /// </summary>
    public void PlayEnvironmentAOneShot(AudioClip sfx, float volume = 1, float pitch = 1, float pan = 0)
    {
        srcEnvironmentA.PlayOneShot(sfx, volume);
    }



    public void PlayOneShot(AudioClip sfx, float volume = 1)
    {
        // srcOneShot's own volume is never changed in this class, so the argument is the effective
        // scale, and overlapping calls stack rather than cut each other off.
        srcOneShot.PlayOneShot(sfx, volume);
    }


    public void PlayOneShotStrong(AudioClip sfx, float volume = 1)
    {
        srcOneShotStrong.PlayOneShot(sfx, volume);
    }


    public void PlayEnvironmentB(AudioClip sfx, float volume = 1, float pitch = 1, float pan = 0)
    {
        srcEnvironmentB.clip = sfx;
        srcEnvironmentB.volume = volume;
        srcEnvironmentB.panStereo = pan;
        srcEnvironmentB.pitch = pitch;

        srcEnvironmentB.Play();
    }



    //store the spawner priority so that it does not get interrupted by other spawners that have lower priority
    int strongPriority;

    /// <summary>
    /// A priority below 0 always plays and leaves strongPriority unchanged. With priority 0 or
    /// more, a busy channel is taken only when the new priority is at least the stored one, while
    /// an idle channel is always taken. Example: a priority-2 clip is playing; a call with 1 is
    /// dropped and a call with 2 replaces it. The stored value outlasts a later negative-priority
    /// clip, so while that clip plays, a priority-1 call is still dropped if 2 is stored.
    /// </summary>
    public void PlayStrong(AudioClip sfx, float volume = 1, float pitch = 1, float pan = 0, int priority = -1)
    {
        //can just play it without consequence...
        if (priority < 0)
        {
            srcStrong.clip = sfx;
            srcStrong.volume = volume;
            srcStrong.panStereo = pan;
            srcStrong.pitch = pitch;

            srcStrong.Play();
            return;
        }

        else
        {
            //some sfx has priority...
            if (srcStrong.isPlaying)
            {
                //this sfx has higher priority...
                if (priority >= strongPriority)
                {
                    srcStrong.clip = sfx;
                    srcStrong.volume = volume;
                    srcStrong.panStereo = pan;
                    srcStrong.pitch = pitch;

                    srcStrong.Play();
                }
                else return;
            }
            //nothing is playing, so just play...
            else
            {
                srcStrong.clip = sfx;
                srcStrong.volume = volume;
                srcStrong.panStereo = pan;
                srcStrong.pitch = pitch;

                srcStrong.Play();
            }
        }


        // This is recorded only after a call with priority 0 or more that played.
        strongPriority = priority;

    }




    /// <summary>
    /// Stops only srcEnemyAttackA, exactly like StopEnemyAttackA; the B and C attack channels keep
    /// playing.
    /// </summary>
    public void StopEnemyAttack()
    {
        srcEnemyAttackA.Stop();
    }


    public void SetMusicVolume()
    {

    }

}
