/*
 * Slides an arc down the screen after a delay and signals the level once, at the midpoint.
 * StartTransition resets the factor and the delay, and Update moves the arc until the factor
 * reaches 1, then deactivates the object.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The transition between level instances.
/// </summary>
public class TransitionArc : MonoBehaviour
{

    /// <summary>
    /// Starts at 1, so nothing moves until StartTransition sets it to 0.
    /// </summary>
    private float transitionFactor = 1f;

    private float delay;
  
    [SerializeField] LevelManagerBase level;

    [SerializeField] SpriteRenderer ArcTop;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        delay -= level.manager.deltatime;


        if (transitionFactor < 1f && delay <= 0)
        {
            float oldValue = transitionFactor;
            transitionFactor.Step(0.025f * level.manager.tStep, 1f);

            if (transitionFactor >= 0.5f && oldValue < 0.5f)
                level.SignalTransition();

            Vector2 pos1 = new Vector2(0, 13 + 14);
            Vector2 pos2 = new Vector2(0, -5 - 12);

            // The arc's y runs from 27 to -17; at factor 0.5 it sits at 27 - 44 * 0.5 = 5.
            transform.position = pos1 + (pos2 - pos1) * transitionFactor;


            if (transitionFactor >= 1f)
                gameObject.SetActive(false);
        }

    }

    public void StartTransition(float delay = 0f)
    {
        transitionFactor = 0f;
        this.delay = delay;
    }

    public void NormalTransition()
    {
        ArcTop.gameObject.SetActive(true);
    }

    public void TransitionToDarkness()
    {
        ArcTop.gameObject.SetActive(false);
    }
}
