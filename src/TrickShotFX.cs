using UnityEngine;
using TMPro;

/// <summary>
/// Shows a floating trick-shot score that fades in and holds until a one-second delay runs out,
/// then fades out and destroys itself. Init must run before the first Update, because Update reads
/// the manager that Init stores.
/// </summary>
public class TrickShotFX : MonoBehaviour
{
    float fadeDelay = 1f;
    private GameManager manager;

    [SerializeField] TextMeshPro text;
    [SerializeField] SpriteRenderer shine;


    float showfactor;

    Vector2 pos;
    void Start()
    {
        
    }

    public void Init(GameManager manager, string points)
    {
        pos = transform.position;
        text.SetText("<size=80%>+" + points + "</size>\nTRICK SHOT", true);
        this.manager = manager;
    }

    // Update is called once per frame
    void Update()
    {
        fadeDelay -= manager.deltatime;

        if (fadeDelay > 0f)
        {
            showfactor.Step(0.05f * manager.tStep, 1f);
            text.color = new Color(1f, 1f, 1f, showfactor);
            // The text rises from 0.5 below its start position to the start as showfactor eases
            // toward 1.
            transform.position = pos + new Vector2(0f, -0.5f + 0.5f * Tween.EaseOut(showfactor));

            float alpha = Tween.EaseOut(showfactor * 2f);

            shine.color = new Color(1f, 1f, 1f, alpha);

            // The shine narrows from 15 units wide to 3 as showfactor goes from 0 to 1.
            float shineSize = 15f - 12f * Tween.EaseOut(showfactor);
            shine.transform.localScale = new Vector3(shineSize, 3, 1);
        }
        else
        {
            showfactor.Step(0.05f * manager.tStep, 0f);
            text.color = new Color(1f, 1f, 1f, showfactor);
            transform.position = pos + new Vector2(0f, 0.5f * (1f - Tween.EaseOut(showfactor)));
            if (showfactor <= 0f)
            {
                Destroy(gameObject);
            }

        }
    }
}
