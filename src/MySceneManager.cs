/*
 * Unlocks the cursor on start and exposes scene loading by build index as a public instance
 * method.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MySceneManager : MonoBehaviour
{
    void Start()
    {
        Cursor.lockState = CursorLockMode.None;
    }

    public void LoadScene(int toLoad)
    {
        SceneManager.LoadScene(toLoad);
    }
}
