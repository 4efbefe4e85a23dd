/*
 * An empty MonoBehaviour: Start and Update do nothing, so attaching it adds no behaviour.
 */
using UnityEngine;

public class SamuraiWallCut : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
