/*
 * Base type whose PostUpdate hook receives the GameManager and does nothing unless overridden.
 */
using UnityEngine;

public class PostCamObject : MonoBehaviour
{
    public virtual void PostUpdate(GameManager manager)
    {

    }
}
