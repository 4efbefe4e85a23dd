/*
 * Runs the trophy screen: it loads translations and progress, initializes the trophies, CDs and
 * done button, and shows the high score. Trophies and CDs call back on hover to fill the shared
 * title and description texts. A CD click stores that CD's index as the current one. The done
 * button and its highlight depend on MouseOver being called every frame, since Update clears the
 * flag at its end.
 */
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;
using System.Xml.Serialization;
using UnityEngine.UI;

public class TrophyManager : MonoBehaviour
{
    // Statically instntiated texts
    public TextMeshPro txtTitle;
    public TextMeshPro txtDescription;
    public TextMeshPro txtCDsComplete;
    public TextMeshPro txtHiscore;

    [SerializeField] SpriteRenderer HiscoreTitle;
    [SerializeField] SpriteRenderer HiscoreSparkle;

    bool fadeSparkle;
    float sparkleAlpha;

    // Our array of trophies. We'll do the hover over display/fading in the Trophy scripts themselves
    public Trophy[] trophies;
    Trophy currentTrophy;

    // 'Equipping cards' array
    public CDTrophy[] cds;
    CDTrophy currentCD;

    [HideInInspector] // Public so that our trophies can access translations
    public TranslationMaster translation;

    // Optional buttons
    

    bool mouseOverDone;
    public TrophyButton btnDone;

    public SpriteRenderer renderHighlight;

    void Awake()
    {
        // Translation must be initialized before the trophies, CDs and done button below read
        // their texts from it.
        translation = GameInfo.translation;
        translation.Init(false);

        // Done button setup
        btnDone.SetAction(ReturnToMenu);

        GameInfo.LoadProgress();

        foreach (Trophy t in trophies)
        {
            t.InitTrophy();
        }

        foreach (CDTrophy c in cds)
        {
            c.Init();
        }

        btnDone.Init();

        txtCDsComplete.text = translation.GetText("optionsAch", "cdsComplete");
        txtCDsComplete.font = translation.GetFontStandard();

        if (GameInfo.hiscore > 0)
        {
            // N0 with en-US groups digits with commas, and the commas then become dots, so 1234567
            // becomes 1.234.567.
            System.Globalization.CultureInfo customCulture = new System.Globalization.CultureInfo("en-US");
            string hiscore = GameInfo.hiscore.ToString("N0", customCulture);
            hiscore = hiscore.Replace(",", ".");
            txtHiscore.text = hiscore;
        }
        else
        {
            // With no score above 0, the high-score text, title and sparkle are hidden.
            HiscoreSparkle.enabled = false;
            HiscoreTitle.gameObject.SetActive(false);
            txtHiscore.enabled = false;
        }

    }

    private void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        renderHighlight.enabled = mouseOverDone;

        if (mouseOverDone && Input.GetMouseButtonDown(0))
        {
            btnDone.CallAction();
        }

        // The sparkle fades in by 0.05 per frame until alpha reaches 1, then out by 0.1 per frame
        // until alpha drops to 0 or below. It then moves to an offset near the high-score text.
        // The colour halves alpha, so the sparkle peaks at 0.5.
        if (fadeSparkle)
        {
            sparkleAlpha -= 0.1f;
            fadeSparkle = sparkleAlpha > 0;
            if (!fadeSparkle)
            {
                float randX = NumExtensions.Slingr(0.5f);
                float randY = NumExtensions.Slingr(0.2f);
                HiscoreSparkle.transform.position = txtHiscore.transform.position + new Vector3(randX, randY);
            }
        }
        else
        {
            sparkleAlpha += 0.05f;
            fadeSparkle = sparkleAlpha >= 1f;
        }
        HiscoreSparkle.color = new Color(1f, 1f, 1f, sparkleAlpha * 0.5f);

        mouseOverDone = false;
    }

    public void MouseOver(TrophyButton button)
    {
        mouseOverDone = true;
        renderHighlight.enabled = true;

    }

    public void HoverTrophy(Trophy trophy)
    {

        // The texts change only when a different trophy is hovered.
        if (trophy != currentTrophy)
        {
            txtTitle.text = trophy.title;
            txtDescription.text = trophy.description;

            currentTrophy = trophy;
        }

    }

    public void HoverCD(CDTrophy cd)
    {
        // Every CD's hover is cleared before the hovered one is set, so only one CD is marked.
        foreach (CDTrophy c in cds)
        {
            c.hover = false;
        }
        cd.hover = true;

        if (cd != currentCD)
        {
            currentCD = cd;
            txtTitle.text = cd.cdTitle;
            txtDescription.text = cd.cdAbility;
        }

    }

    public void ClickCD(CDTrophy cd)
    {
        // All CDs stop playing before the clicked CD's index is stored.
        foreach (CDTrophy c in cds)
        {
            c.StopPlaying();
        }
        GameInfo.CurrentCDIndex = cd.cdIndex;
    }


    public void ReturnToMenu()
    {
        SceneManager.LoadScene("Menu");
    }
}
