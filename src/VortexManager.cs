/*
 * Creates 100 debris pieces off-screen and keeps them inactive in a MonoPool. Each spawn places
 * one on a 12-unit circle at a random angle around this object. Debris reads PullStrength,
 * RotateStrength and manager.tStep from here, so Init must set the manager first.
 */
using UnityEngine;

public class VortexManager : MonoBehaviour
{
    public float PullStrength;
    public float RotateStrength;

    [SerializeField]
    VortexDebris preDebris;

    MonoPool<VortexDebris> pool;

    public GameManager manager;

    float debrisDelay = 0.1f;
    public float debrisInterval = 0.035f;

    private void Awake()
    {
        pool = new MonoPool<VortexDebris>();

        for (int i = 0; i < 100; i++)
        {
            var d = Instantiate(preDebris, new Vector3(0f, -100f), Quaternion.identity);
            d.gameObject.SetActive(false);
            d.Init(this);
            pool.Add(d);
        }
    }

    public void Init(GameManager manager)
    {
        this.manager = manager;
    }

    // Update is called once per frame
    void Update()
    {
        pool.Update();

        debrisDelay -= Time.deltaTime;
        if(debrisDelay <= 0f)
        {
            // Resets to the interval instead of adding it, so at most one piece spawns per frame.
            // For example, at 60 fps a 0.035 s interval spawns every third frame.
            debrisDelay = debrisInterval;

            Spawn();
        }

    }

    public void Spawn()
    {
        var debris = pool.Get();

        // When all 100 pieces are in use, Get returns nothing and the spawn is skipped.
        if (debris != null)
        {
            float dSpawnLength = 12f;
            float direction = 360f.Random();

            var pos = transform.position.XY() + Geom.ToVectorDeg(dSpawnLength, direction);

            debris.gameObject.SetActive(true);
            debris.Spawn(pos);
        }
    }

    public void StopSpawn()
    {
        // Pushes the next timed spawn out to 100000 s. Direct calls to Spawn still work.
        debrisDelay = 100000f;
    }
}
