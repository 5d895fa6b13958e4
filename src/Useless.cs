/*
 * Public helpers that play the thud sound, load a scene by build index, or unlock the cursor.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Useless : MonoBehaviour
{
    public AudioSource thud;
    public void PlayThud() {
        thud.Play();
    }
    public void LoadScene(int a) {
        SceneManager.LoadScene(a);
    }
    public void SetCursorLoose() {
        Cursor.lockState = CursorLockMode.None;
    }
}
