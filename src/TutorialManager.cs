using UnityEngine;
using TMPro;


/// <summary>
/// Manages the pages, their entrance animations and resuming the game afterwards.
/// </summary>
public class TutorialManager : MonoBehaviour
{
    // Animatediness
    private float anyDelay = 1f;

    public GameManager manager;
       
    // The tutorial pages, their texts and the rendered contents, mostly managed from Tutorial Page
    public TutorialPage page1;
    public TutorialPage page2;

    // The page number
    private int pageNumber;

    /// <summary>
    /// Whether we're currently showing the Tutorial page
    /// </summary>
    private bool isShowing;

    /// <summary>
    /// Whether the player can move on from the tutorial yet
    /// </summary>
    private bool canExit;

    [SerializeField] TextMeshPro txtPressAny;

    // Start is called before the first frame update
    void Start()
    {
        
    }


    public void Init()
    {
        page1.Init();
        page2.Init();

        txtPressAny.text = GameInfo.translation.GetText("misc", "pressAny");
        txtPressAny.font = GameInfo.translation.GetFontStandard();
    }

    // Update is called once per frame
    void Update()
    {

        // Always false here, so only a left mouse click moves the tutorial on.
        bool p1btnDown = false;
        if (isShowing)
        {
            if (anyDelay > 0f)
            {
                // Unscaled time, so the countdown runs while the game is paused for the tutorial.
                anyDelay -= Time.unscaledDeltaTime;
                if (anyDelay <= 0f)
                {
                    // After the first second the prompt blinks every 0.5 s and input is accepted
                    // from then on.
                    txtPressAny.enabled = !txtPressAny.enabled;
                    anyDelay = 0.5f;
                    canExit = true;
                }
            }

            if (canExit)
            {
                bool p1Mouse = Input.GetMouseButtonDown(0);

                if (p1btnDown || p1Mouse)
                {
                    if (pageNumber == 0)
                    {
                        pageNumber = 1;
                        page1.gameObject.SetActive(false);
                        page2.gameObject.SetActive(true);
                        page2.Show();

                        // The delay restarts, but canExit stays true, so page 2 can be skipped
                        // straight away.
                        anyDelay = 1f;
                        txtPressAny.enabled = false;
                    }
                    else if (pageNumber == 1)
                    {
                        manager.UnPauseTutorial();
                        page2.gameObject.SetActive(false);
                        gameObject.SetActive(false);

                    }
                }
            }
        }

    }


    public void StartTutorial()
    {
        isShowing = true;
        page1.gameObject.SetActive(true);
        page1.Show();
    }

}
