/*
 * Shows a text label above manager.P1 that fades in while rising, then fades out while drifting
 * further up, and finally destroys itself. Init must run before the first Update, because Update
 * reads manager every frame. fadeDelay counts down with manager.deltatime and decides which of the
 * two phases runs.
 */
using TMPro;
using UnityEngine;

public class LevelUpFX : MonoBehaviour
{
    private GameManager manager;
    private float fadeDelay = 0.5f;
    private float showfactor = 0f;

    [SerializeField]
    private TextMeshPro text;

    // Start is called before the first frame update
    void Start()
    {

    }

    public void Init(GameManager manager, string txt, Material material, Color colorBot, Color colorTop)
    {
        text.SetText(txt);
        text.color = new Color(1f, 1f, 1f, 0f);
        text.fontMaterial = material;
        text.colorGradient = new VertexGradient(colorTop, colorTop, colorBot, colorBot);
        this.manager = manager;
    }

    // Update is called once per frame
    void Update()
    {
        // During the first 0.5 units of manager time the label fades in, and its height moves from
        // 1.9 to 2.4 above P1 as the eased factor nears 1. The fade-out phase then starts from 2.4
        // and rises toward 2.9 as showfactor drops to 0.
        fadeDelay -= manager.deltatime;
        
        if(fadeDelay > 0)
        {
            showfactor.Step(0.2f, 1f);
            text.color = new Color(1f, 1f, 1f, showfactor);
            transform.position = manager.P1.transform.position + new Vector3(0, 1.9f + 0.5f * Tween.EaseOut(showfactor));
        }
        else
        {
            showfactor.Step(0.05f, 0f);
            text.color = new Color(1f, 1f, 1f, showfactor);
            transform.position = manager.P1.transform.position + new Vector3(0, 2.4f + 0.5f * (1f - Tween.EaseOut(showfactor)));

            if(showfactor <= 0f)
            {
                Destroy(gameObject);
            }
        }
    }
}
