/*
 * Animates a set of spinning shine sprites that appear one after another, using the GameManager's
 * time factor and step so they follow the game's time scaling. Init must run before the first
 * Update, because it allocates shines and copies each sprite's starting scale.
 */
using UnityEngine;

public class DarkShine : MonoBehaviour
{
    [SerializeField] GameManager manager;
    [SerializeField] SpriteRenderer[] renderShines;
    Shine[] shines;

    public void Init(GameManager manager)
    {
        this.manager = manager;

        shines = new Shine[renderShines.Length];
        for(int i = 0; i < renderShines.Length; i++)
        {
            float spinSpeed = 3 + 7f.Random();
            // Even-indexed shines spin one way and odd ones the other.
            shines[i].rotspeed = i % 2 == 0 ? spinSpeed : -spinSpeed;
            shines[i].rot = 360f.Random();
            shines[i].alpha = 0;
            // Staggers the appearance by 0.35 time-scaled seconds per index, so shine 2 starts
            // fading in after 0.7.
            shines[i].showdelay = 0.35f * i;
            shines[i].scale = renderShines[i].transform.localScale;
            shines[i].alphaFactor = 0.25f + 0.75f.Random();
        }
    }

    struct Shine
    {
        public float rotspeed;
        public float rot;
        public float alpha;
        public float showdelay;
        public Vector2 scale;
        public float alphaFactor;
        public float scaleFactor;
    }

    // Update is called once per frame
    void Update()
    {
        float t = manager.GetTimeFactor();
        float step = manager.tStep;
        for (int i = 0; i < shines.Length; i++)
        {
            // Shine is a struct, so sh is a copy, and only the write back into shines keeps the
            // changes.
            Shine sh = shines[i];
            var render = renderShines[i];

            render.transform.localEulerAngles = new Vector3(0, 0, sh.rot);

            sh.rot += sh.rotspeed * step;
            sh.showdelay -= Time.deltaTime * t;
            if(sh.showdelay <= 0)
            {
                sh.alpha.Step(0.0035f * step, 1);
                sh.scaleFactor.Step(0.0025f * step, 10);
            }

            render.color = new Color(1, 1, 1, sh.alpha * sh.alphaFactor);
            render.transform.localScale = sh.scale * sh.scaleFactor;

            shines[i] = sh;
            renderShines[i] = render;
        }
    }
}
