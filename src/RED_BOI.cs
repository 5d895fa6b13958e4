/*
 * Controls an enemy that chases a target through its AIPath and sets its kick animation when
 * within 2 units. KillPlayer ends the run: it kills the player, stops spawning and redirects every
 * EnemyManager child to WinePlace. Ragdoll is started by a punch or a thrown pickup. It frees the
 * rigidbodies, pushes them along a given transform's forward, and tags the hips pickupobj so the
 * player can carry the body.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

public class RED_BOI : MonoBehaviour
{
    public AIPath path;
    Transform player;
    public Rigidbody[] rbs;
    public Collider[] cols;
    public Collider maincol;
    public Animator anim;

    [Space]
    public Transform snapkill;
    public Transform snapkill2;

    public Transform hips;
    public AudioSource footstep;

    // Start is called before the first frame update
    void Start()
    {
        player = GameObject.Find("Player").transform;

    }

    void FixedUpdate()
    {
        if (path.enabled) {
            path.target = player;
        }
        if (Vector3.Distance(transform.position,player.position) <= 2) {
            anim.SetFloat("isKick",1f);
        }
        else {
            anim.SetFloat("isKick",0f);
        }
    }
    // Kills player when it hits the player
    public void KillPlayer() {
        player.GetComponent<PlayerMovement>().Kill();
        GameObject.Find("EnemyManager").GetComponent<EnemyManager>().spawningEnemies = false;
        foreach (Transform x in GameObject.Find("EnemyManager").transform) {
            // Every child of EnemyManager needs a RED_BOI component, or this assignment throws.
            x.GetComponent<RED_BOI>().player = GameObject.Find("WinePlace").transform;
        }
            
    }
    // when this is killed raggology
    public IEnumerator Ragdoll(Transform c, float t) {
        yield return new WaitForSeconds(t);
        maincol.enabled = false;
        anim.enabled = false;
        path.enabled = false;
        foreach (var rb in rbs) {
            rb.isKinematic = false;
            rb.AddForce(c.forward*20,ForceMode.Impulse);
        }
        foreach (var col in cols) {
            col.enabled = true;
        }
        hips.tag = "pickupobj";
        yield return new WaitForSeconds(2f);
    }
    
    public void PlayFootstep() {
        footstep.Play();
    }

    void OnCollisionEnter(Collision col) {
        if (col.transform.CompareTag("pickupobj") && col.transform.GetComponent<PickupObject>().thrown) {
            // Because the flag is cleared first, the pickup's own collision handler skips its
            // effect and destruction if it runs after this one.
            col.transform.GetComponent<PickupObject>().thrown = false;
            StartCoroutine(Ragdoll(player.transform.GetComponent<PlayerRaycasts>().cam.transform,0f));
        }
    }

}
