using UnityEngine;

/// <summary>
/// Staggers the bias of the faces and pistons so they pulse in a wave. This setup matches
/// VarioFaceRing, but without any spin.
/// </summary>
public class VisualizationMaster : MonoBehaviour
{
    [SerializeField]
    AudioSyncScale[] variofaces;

    [SerializeField]
    SyncPiston[] pistons;

    [SerializeField]
    float biasStart;

    [SerializeField]
    float biasStep;
    
    // Start is called before the first frame update
    void Start()
    {
        for (int i = 0; i < variofaces.Length; i++)
        {
            variofaces[i].bias = biasStart + biasStep * i;
        }

        for (int i = 0; i < pistons.Length; i++)
        {
            pistons[i].bias = biasStart + biasStep * i;
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
