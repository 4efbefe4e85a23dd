using TMPro;
using UnityEngine;

public class LeaderboardEntryPauseMenu : MonoBehaviour
{
    public TextMeshPro txtName;
    public TextMeshPro txtScore;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void SetScore(string name, string score)
    {
        txtName.text = name;
        // The builder is shared through GameInfo, so it is cleared first; whatever it held before
        // is discarded.
        GameInfo.stringBuilder.Clear();
        // The monospace tag gives every digit the same advance, so score columns line up across
        // rows.
        GameInfo.stringBuilder.Append("<mspace=0.375em>");
        GameInfo.stringBuilder.Append(score);
        GameInfo.stringBuilder.Append("</mspace>");
        txtScore.text = GameInfo.stringBuilder.ToString();
    }
}
