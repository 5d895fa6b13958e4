/*
 * Runs the night clock: every 30 seconds hour goes up by one, and EnemyManager.UpdateTime spawns
 * any wave set for that hour. Reaching 18 sets the isWin animation float, which takes nine ticks,
 * or 270 seconds, from the starting 9.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TimeManager : MonoBehaviour
{
    public int hour = 9;
    public TMP_Text text;
    public EnemyManager manager;
    public Animator anim;
    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(UpdateHours());
    }

    void FixedUpdate()
    {
        // Hours 9 to 18 map to a 12-hour label, so 12 shows "12 AM" and 13 shows "1 AM". Any other
        // hour leaves the text unchanged.
        if (hour == 9) {
            text.text = "9 PM";
        }
        if (hour == 10) {
            text.text = "10 PM";
        }
        if (hour == 11) {
            text.text = "11 PM";
        }
        if (hour == 12) {
            text.text = "12 AM";
        }
        if (hour == 13) {
            text.text = "1 AM";
        }
        if (hour == 14) {
            text.text = "2 AM";
        }
        if (hour == 15) {
            text.text = "3 AM";
        }
        if (hour == 16) {
            text.text = "4 AM";
        }
        if (hour == 17) {
            text.text = "5 AM";
        }
        if (hour == 18) {
            text.text = "6 AM";
        }
    }

    private IEnumerator UpdateHours()
    {
        while (true)
        {
            yield return new WaitForSeconds(30f);
            hour++;
            manager.UpdateTime();
            if (hour == 18) {
                StartCoroutine(Win());
            }
        }
    }
    private IEnumerator Win() {
        anim.SetFloat("isWin",1f);
        yield return null;
    }
}
