/*
 * Keeps a logical 2D position apart from the transform; UpdatePosition writes pos plus offset back
 * to the transform.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using TMPro;

public class Actor : MonoBehaviour
{
    public Vector2 pos;
    public Vector2 offset;
    public virtual void Awake()
    {
        pos = transform.position;
    }
    public void SetPos(Vector2 pos)
    {
        this.pos = pos; 
    }
    public virtual void UpdatePosition()
    {
        transform.position = pos+offset;
    }

}
