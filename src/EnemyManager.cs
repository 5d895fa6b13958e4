/*
 * Spawns enemy prefabs at this object's position in waves. One of each kind comes 10 seconds after
 * start, and each UpdateTime call starts a wave for every entry of times that equals the
 * TimeManager's hour. Spawned enemies are parented here so other code can walk this transform's
 * children, and clearing spawningEnemies halts any running wave at its next step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemyManager : MonoBehaviour
{
    /// <summary>
    /// Index i pairs with enemies[i] and smolenemies[i], so both arrays need at least as many
    /// entries as this one.
    /// </summary>
    public int[] times;
    public int[] enemies;
    public int[] smolenemies;
    public TimeManager manager;

    public bool spawningEnemies = true;
    public GameObject enemy;
    public GameObject smolenemy;

    private void Start()
    {
        StartCoroutine(WaitForFirstWave());
    }

    public void UpdateTime() {
        var i = 0;
        foreach (var time in times) {
            if (time == manager.hour) {
                StartCoroutine(SpawnEnemies(enemies[i],1));
                StartCoroutine(SpawnEnemies(smolenemies[i],2));
            }
            i++;
        }
    }

    public IEnumerator SpawnEnemies(int amount, int type) {
        int loop = 0;
        // An amount of 4 gives four spawns 0.5 seconds apart, and an amount of 0 spawns nothing
        // because loop already equals it.
        while (loop != amount && spawningEnemies) {
            if (type == 1) {
                Instantiate(enemy,transform.position,Quaternion.identity).transform.SetParent(transform);
                yield return new WaitForSeconds(.5f);
                loop++;
            }
            else if (type == 2) {
                Instantiate(smolenemy,transform.position,Quaternion.identity).transform.SetParent(transform);
                yield return new WaitForSeconds(.5f);
                loop++;
            }
        }
    }
    private IEnumerator WaitForFirstWave()
    {
        yield return new WaitForSeconds(10f);
        StartCoroutine(SpawnEnemies(1,1));
        StartCoroutine(SpawnEnemies(1,2));
    }
}
