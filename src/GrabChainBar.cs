/*
 * Readiness meter for the grab chain. Deplete empties and hides the bar and starts a one-second
 * wait; after that, Update refills it over five seconds of manager time and marks it ready with a
 * pulsing shine. Init must run before the first Update, because Update reads manager.deltatime.
 */
using UnityEngine;

public class GrabChainBar : MonoBehaviour
{
    GameManager manager;

    public bool isReady { get; private set; }
    float chainReadyFactor, chainReadyDelay, shineFactor;

    [SerializeField]
    private SpriteRenderer renderChain;

    public void Init(GameManager manager)
    {
        this.manager = manager;
        chainReadyFactor = 1;
        chainReadyDelay = 0;
        isReady = true;

        gameObject.SetActive(true);
    }

    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        chainReadyDelay -= manager.deltatime;

        if (chainReadyDelay <= 0 && chainReadyFactor < 1)
        {
            // Adding deltatime/5 per frame fills 0 to 1 in five seconds, and the width reaches 4.8
            // when full.
            chainReadyFactor.Step(manager.deltatime / 5f, 1);
            renderChain.enabled = true;
            renderChain.size = new Vector2(chainReadyFactor * 4.8f, 0.64f);
            if (chainReadyFactor >= 1)
            {
                isReady = true;
            }
        }

        if (isReady)
        {
            shineFactor += manager.deltatime * 2f;
            renderChain.material.SetFloat("_FlashAmount", Tween.EaseInOut(shineFactor) * 0.5f);
        }
    }

    public void Deplete()
    {
        isReady = false;

        chainReadyFactor = 0f;
        chainReadyDelay = 1;
        renderChain.enabled = false;
        renderChain.material.SetFloat("_FlashAmount", 0);
    }
}
