using TMPro;
using UnityEngine;

public class LotteryManager : MonoBehaviour
{
    /// <summary>
    /// preName is serialized so it can be assigned in the Inspector before Start clones it.
    /// </summary>
    [SerializeField]
    TextMeshPro preName;
    [SerializeField]
    string[] names;
    [SerializeField]
    string[] scores;
    TextMeshPro[] nameList;

    // Start is called before the first frame update
    void Start()
    {
        nameList = new TextMeshPro[names.Length];
        for(int i = 0; i < names.Length; i++)
        {
            // Each name is placed 75 units further up; the scores array is not read.
            var name = Instantiate(preName, transform.localPosition + new Vector3(0f, 75 * i), Quaternion.identity);
            name.SetText(names[i]);

            nameList[i] = name;
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
