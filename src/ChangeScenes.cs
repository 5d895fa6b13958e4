/*
 * Locks the cursor on start, then waits 30 seconds of scaled time and loads the scene at build
 * index 2.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ChangeScenes : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        Cursor.lockState = CursorLockMode.Locked;
        StartCoroutine(WaitForNextScene());
    }
    private IEnumerator WaitForNextScene()
    {
        yield return new WaitForSeconds(30f);
        SceneManager.LoadScene(2);
    }
    
}
