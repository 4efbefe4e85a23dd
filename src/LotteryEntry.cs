using UnityEngine;

/// <summary>
/// No behaviour yet; both callbacks are empty.
/// </summary>
public class LotteryEntry : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
