/*
 * Marks an object as thrown. When it then hits anything not tagged Player, it spawns VFX and
 * destroys itself 0.1 seconds later, and any such hit clears the flag after 0.05 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PickupObject : MonoBehaviour
{
    public Vector3 holdingPosition;
    public Quaternion holdingRotation;
    public GameObject VFX;
    public bool thrown;
    public Collider[] cols;

    public void Thrown() {
        thrown = true;
    }

    void OnCollisionEnter(Collision col) {
        if (col.transform.tag != "Player") {
            if (thrown) {
                Instantiate(VFX,transform.position,Quaternion.identity);
                StartCoroutine(WaitToDestroy());
            }
            StartCoroutine(WaitToStopThrow());
        }
    }

    private IEnumerator WaitToStopThrow() {
        yield return new WaitForSeconds(0.05f);
        thrown = false;
    }

    private IEnumerator WaitToDestroy() {
        yield return new WaitForSeconds(0.1f);
        Destroy(gameObject);
        // Destroy takes effect at the end of the frame, so the name can still be read. A destroyed
        // ragdoll hips also removes the model that PlayerRaycasts stored.
        if (transform.name == "mixamorig:Hips") {
            Destroy(GameObject.Find("Player").GetComponent<PlayerRaycasts>().playerModel);
        }
    }
}
