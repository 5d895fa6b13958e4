/*
 * Handles interaction through a 4-unit ray cast from the camera each frame: toggling doors,
 * punching enemies tagged redboi, and picking up objects tagged pickupobj, with an on-screen
 * prompt for doors and pickups. A held object is parented to holdingPlace, made kinematic and
 * moved to the arms layer, and Space throws it through Throw. The left arm Animator's isHold and
 * isThrow floats gate the sequence: pickup needs isThrow 0, a throw needs isHold 1 and isThrow 0,
 * and isThrow returns to 0 about a second after a throw.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerRaycasts : MonoBehaviour
{
    public Camera cam;
    public Animator anim;
    public Animator leftarm;

    public AudioSource punch;

    private bool wasPunch;
    public GameObject holding;
    public Transform holdingPlace;
    public GameObject playerModel;

    int LayerArms;
    int LayerDefault;

    void Start() {
        LayerArms = LayerMask.NameToLayer("arms");
        LayerDefault = LayerMask.NameToLayer("Default");
    }
    void Update()
    {
        if (Physics.Raycast(cam.transform.position,cam.transform.forward, out RaycastHit hit,4)) {
            // The prompt is hidden first on every hit and shown again only for doors and pickups.
            GameObject.Find("f interact").transform.GetChild(0).gameObject.SetActive(false);
            if (hit.transform.CompareTag("door")) {
                GameObject.Find("f interact").transform.GetChild(0).gameObject.SetActive(true);
                if (Input.GetKeyDown(KeyCode.F)) {
                    hit.transform.parent.GetComponent<AudioSource>().Play();
                    // The door's parent holds two alternative children, 0 and 1. F swaps which one
                    // is active and plays the parent's AudioSource.
                    if (hit.transform.parent.GetChild(0).gameObject.activeSelf) {
                        hit.transform.parent.GetChild(0).gameObject.SetActive(false);
                        hit.transform.parent.GetChild(1).gameObject.SetActive(true);
                    }
                    else {
                        hit.transform.parent.GetChild(0).gameObject.SetActive(true);
                        hit.transform.parent.GetChild(1).gameObject.SetActive(false);
                    }
                }
            }
            if (hit.transform.CompareTag("redboi")) {
                if (Input.GetMouseButtonDown(0) && !wasPunch) {
                    punch.Play();
                    // The player snaps to whichever snap point is nearer, and a tie picks
                    // snapkill.
                    if (Vector3.Distance(transform.position,hit.transform.GetComponent<RED_BOI>().snapkill.position) <= Vector3.Distance(transform.position,hit.transform.GetComponent<RED_BOI>().snapkill2.position)) {
                        transform.position = hit.transform.GetComponent<RED_BOI>().snapkill.position;
                        transform.localRotation = hit.transform.GetComponent<RED_BOI>().snapkill.rotation;
                    }
                    else {
                        transform.position = hit.transform.GetComponent<RED_BOI>().snapkill2.position;
                        transform.localRotation = hit.transform.GetComponent<RED_BOI>().snapkill2.rotation;
                    }
                    // Keeps only the yaw so the player stays upright after copying the snap
                    // point's rotation.
                    transform.rotation =  Quaternion.Euler(0,transform.localEulerAngles.y,0);
                    // The ragdoll coroutine runs on this component and starts 0.2 seconds later.
                    // The freeze starts 0.23 seconds later and lasts 0.05 real seconds.
                    StartCoroutine(hit.transform.GetComponent<RED_BOI>().Ragdoll(cam.transform,.2f));
                    StartCoroutine(Freeze(0.05f,.23f));
                }
            }
            if (hit.transform.CompareTag("pickupobj")) {
                GameObject.Find("f interact").transform.GetChild(0).gameObject.SetActive(true);
                if (Input.GetKeyDown(KeyCode.F) && holding == null && leftarm.GetFloat("isThrow") == 0) {
                    holding = hit.transform.gameObject;
                    if (holding.transform.name == "mixamorig:Hips") {
                        // For a grabbed ragdoll hips, the first child of its parent is stored as
                        // the model, so its layer can follow the held state.
                        playerModel = hit.transform.parent.GetChild(0).gameObject;
                    }
                    holding.GetComponent<Rigidbody>().isKinematic = true;
                    holding.GetComponent<Collider>().enabled = false;
                    leftarm.SetFloat("isHold",1f);
                    holding.transform.SetParent(holdingPlace);
                    holding.transform.localPosition = holding.GetComponent<PickupObject>().holdingPosition;
                    holding.transform.localRotation = holding.GetComponent<PickupObject>().holdingRotation;
                    holding.layer = LayerArms;
                    if (holding.transform.name == "mixamorig:Hips") {
                        // The body's limb colliders are switched off while it is carried.
                        foreach (var col in holding.GetComponent<PickupObject>().cols) {
                            col.GetComponent<Collider>().enabled = false;
                        }
                        playerModel.layer = LayerArms;
                    }
                    
                }
            }
        }
        else {
            GameObject.Find("f interact").transform.GetChild(0).gameObject.SetActive(false);
        }
        // Mirrors the arms' punch state, set by PlayerMovement, for the next frame's punch check.
        if (anim.GetFloat("isPunch") == 1f) {
            wasPunch = true;
        }
        else {
            wasPunch = false;
        }
        if (holding != null) {
            if (holding.transform.name == "Ducky" && Input.GetKeyDown(KeyCode.E)) {
                holding.GetComponent<AudioSource>().Play();
            }
        }
        if (Input.GetKeyDown(KeyCode.Space) && holding != null && leftarm.GetFloat("isHold") == 1 && leftarm.GetFloat("isThrow") == 0) {
            leftarm.SetFloat("isThrow",1);
            leftarm.SetFloat("isHold",0);
            StartCoroutine(Throw());
        }
    }
    private IEnumerator Freeze(float t, float toffset) {
        yield return new WaitForSeconds(toffset);
        Time.timeScale = 0f;
        // The wait must be in real time: with timeScale at 0, a scaled WaitForSeconds would never
        // finish and the game would stay frozen.
        yield return new WaitForSecondsRealtime(t);
        Time.timeScale = 1f;
    }
    private IEnumerator Throw() {
        yield return new WaitForSeconds(.1f);
        holding.transform.SetParent(null);
        holding.GetComponent<Rigidbody>().isKinematic = false;
        holding.GetComponent<Collider>().enabled = true;
        holding.layer = LayerDefault;

        holding.GetComponent<PickupObject>().Thrown();

        // An impulse of 20 changes a 1 kg body's speed by 20 units per second. The hips get 200
        // more, 220 in total.
        holding.GetComponent<Rigidbody>().AddForce(cam.transform.forward*20,ForceMode.Impulse);
        if (holding.transform.name == "mixamorig:Hips") {
            holding.GetComponent<Rigidbody>().AddForce(cam.transform.forward*200,ForceMode.Impulse);
            playerModel.layer = LayerDefault;
        }
        // holding is cleared before the final wait, but isThrow stays 1 for 0.9 more seconds,
        // which still blocks a pickup and another throw.
        holding = null;
        yield return new WaitForSeconds(.9f);
        leftarm.SetFloat("isThrow",0);
    }
}
