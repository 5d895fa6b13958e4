using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Index 1 is the game scene; the cursor is freed so menu buttons can be clicked.
/// </summary>
public class MainMenu : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        Cursor.lockState = CursorLockMode.None;
    }

    public void Quit() {
        Application.Quit();
    }

    public void Play() {
        SceneManager.LoadScene(1);
    }
}
