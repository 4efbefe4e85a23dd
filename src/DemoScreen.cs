using UnityEngine;

public class DemoScreen : MonoBehaviour
{
    public ScoreTable scoreTable;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Brings up the score table in place of going straight back to the menu.
    /// </summary>
    void BackToMenu()
    {
        scoreTable.Appear();
    }
}
