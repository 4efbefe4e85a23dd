/*
 * Floats a text label up or down. It starts at 0.16 units per frame and slows by 0.01 each frame
 * until it stops after 16 frames. It then loses 0.03 alpha every third frame and destroys itself
 * once alpha reaches zero, about 100 frames later.
 */
using UnityEngine;
using TMPro;

public class MultiplyerFX : MonoBehaviour
{
    [SerializeField] TextMeshPro text;
    [SerializeField] Color color;
    
    float vspeed = 0.16f;
    float alpha = 1f;
    int ticks;
    bool fade;

    private void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // All timing counts frames, not seconds, so the effect runs faster at higher frame rates.
        if(vspeed.Abs() > 0)
        {
            vspeed.Step(0.01f, 0f);
        }
        else
        {
            ticks++;
            if(ticks % 3 == 0)
            {
                alpha -= 0.03f;
                if(alpha <= 0f)
                {
                    Destroy(gameObject);
                    return;
                }
                else
                {
                    Color col = color;
                    col.a = alpha;
                    text.color = col;
                }
            }
        }

        transform.position += new Vector3(0f, vspeed, 0f);
    }

    /// <summary>
    /// Only picks the direction; the starting speed is 0.16 either way.
    /// </summary>
    public void Init(bool goingUp)
    {
        if (goingUp)
        {
            vspeed = 0.16f;
        }
        else
        {
            vspeed = -0.16f;
        }
    }

    public void SetText(string t)
    {
        text.text = t;
    }
}
