/*
 * An empty component: its Start and Update methods do nothing.
 */
using UnityEngine;
using Shapes;

public class HUD : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
