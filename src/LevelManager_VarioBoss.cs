/*
 * Runs the Vario boss stage. Awake decides whether to skip the intro cutscene. Start marks the
 * checkpoint and boss state, plays or skips the intro, and starts the wind ambience.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class LevelManager_VarioBoss : LevelManagerBase
{
    public Cutscene cutscene;
    public AudioClip ostLevelPart1;
    public AudioClip ambienceWind;
    private float ambienceVol = 0;

    [HideInInspector]
    public bool skipIntro = false;
    private void Awake()
    {
        // Resuming from this boss's checkpoint skips the intro. Entering from stage select forces
        // the intro and clears that flag.
        skipIntro = GameInfo.checkpointID == CheckPointID.BossVario;

        AutosplitData.SetStageInfo(2,"Vario Fight");

        if (GameInfo.comingFromStageSelect)
        {
            skipIntro = false;
            GameInfo.comingFromStageSelect = false;
        }
    }
    public override void Start()
    {
        manager.SetCheckpoint(CheckPointID.BossVario, false);
        manager.IsBossFight = true;
        GameInfo.AddStageFlag("bossVario");
        base.Start();
        if (!skipIntro)
        {
            cutscene.IntroVarioBoss();
        }
        else
        {
            cutscene.SkipVarioBossIntro();
        }
        
        var music = GameInfo.gamemaster.music;
        // The wind restarts only if another clip is set or nothing is playing. It starts at
        // ambienceVol, which is initially 0.
        if (music.srcAmbience.clip != ambienceWind || !music.srcAmbience.isPlaying)
        {
            music.PlayAmbience(ambienceWind, true, ambienceVol);
        }
    }
    public override void Update()
    {
        base.Update();
        ambienceVol.Step(0.01f, 0.7f);
        master.music.AdjustAmbienceVolume(ambienceVol);

    }

    public void StartMusicPart1()
    {
        master.music.PlayMusicA(ostLevelPart1);
    }

   

}
