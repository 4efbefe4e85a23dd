/*
 * Cycles three sky sprites and three aurora sprites by cross-fading them in turn, at a rate set by
 * the manager's time factor times Time.timeScale. The sky on top fades out over the next sky drawn
 * beneath it; once it is gone, the next sky moves on top and another from renderSkies is prepared
 * below. Auroras work in pairs, with one fading in while the other fades out.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using TMPro;

public class AuroraVario : MonoBehaviour
{
    private int auroraIndex = 1;
    private int skyIndex = 1;
    private float skyFactor = 1f;
    [SerializeField] private GameManager manager;
    [SerializeField] private SpriteRenderer[] renderSkies;
    [SerializeField] private SpriteRenderer[] renderAuroras;
    [SerializeField] SpriteRenderer renderAuroraOut;
    [SerializeField] SpriteRenderer renderAuroraIn;
    [SerializeField] SpriteRenderer renderSky;
    [SerializeField] SpriteRenderer renderSkyNext;
    private float auroraFactor = 0f;
    private bool doDeactivate = true;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

        // On its first Update the object turns itself off, so it only animates after being
        // activated again.
        if (doDeactivate)
        {
            doDeactivate = false;
            gameObject.SetActive(false);
        }

        float t = manager.GetTimeFactor() * Time.timeScale;
        // skyFactor starts at 1, so the first Update already swaps skies; at t = 1 each later sky
        // fade takes about 100 frames and each aurora fade about 286.
        skyFactor += 0.01f *t;
        if(skyFactor > 1f)
        {
            renderSky.enabled = false;
            skyFactor = 0f;
            skyIndex++;
            if(skyIndex > 2)
            {
                skyIndex = 0;
            }
            renderSky = renderSkyNext;
            renderSky.sortingOrder = 1;
            renderSkyNext = renderSkies[skyIndex];
            renderSkyNext.sortingOrder = 0;
            renderSkyNext.enabled = true;
            renderSkyNext.color = new Color(1, 1, 1, 1f);
        }
        else
        {
            renderSky.color = new Color(1, 1, 1, 1f-skyFactor);
        }

        auroraFactor += 0.0035f * t;
        renderAuroraIn.color = new Color(1, 1, 1, auroraFactor);
        renderAuroraOut.color = new Color(1, 1, 1, 1f - auroraFactor);

        if(auroraFactor >= 1f)
        {
            auroraFactor = 0f;
            auroraIndex++;
            if(auroraIndex > 2)
            {
                auroraIndex = 0;
            }
            renderAuroraOut.enabled = false;
            renderAuroraOut = renderAuroraIn;
            renderAuroraIn = renderAuroras[auroraIndex];
            renderAuroraIn.enabled = true;
            renderAuroraIn.color = new Color(1, 1, 1, 0f);
        }

    }
}
