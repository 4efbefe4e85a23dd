/*
 * Loads the Menu scene on a left click over this object's collider.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class BtnQuit : MonoBehaviour
{
    private void Start()
    {
        
    }

    private void Update()
    {
        
    }

    private void OnMouseOver()
    {
        if(Input.GetMouseButtonDown(0))
        {
            SceneManager.LoadScene("Menu");
        }
    }
}
