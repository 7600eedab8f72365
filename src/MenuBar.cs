/*
 * Menu button handlers: StartGame loads scene index 1, and Exit quits the application.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MenuBar : MonoBehaviour
{

    public GameObject setting;

    public void StartGame()
    {
        SceneManager.LoadScene(1);
    }
    public void Exit()
    {
        Application.Quit();
    }
}
