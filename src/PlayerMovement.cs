/*
 * Drives first-person control each frame: axis input sets the rigidbody's horizontal velocity, the
 * mouse yaws the body and pitches the camera, and a left click starts a timed punch. A looping
 * coroutine plays footsteps while movement keys are held. Kill ends control by disabling this
 * component and PlayerRaycasts, switching to the body Animator's death state, and stopping this
 * component's and the TimeManager's coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
public class PlayerMovement : MonoBehaviour
{
    Vector3 PlayerMovementInput;
    Vector2 PlayerMouseInput;
    float xRot;
    float yRot;

    public Transform camera;
    public Rigidbody rb;
    [Space]
    public float speed;
    public float sens;
    [Space]
    public Animator anim;

    private bool isPunching;

    [Header("Audio")]
    public AudioSource footstep;
    public AudioSource swing;


    // Start is called before the first frame update
    void Start()
    {
        Cursor.lockState = CursorLockMode.Locked;
        StartCoroutine(CheckFootstep());
    }

    // Update is called once per frame
    void Update()
    {
        PlayerMovementInput = new Vector3(Input.GetAxis("Horizontal"), 0f, Input.GetAxis("Vertical"));
        PlayerMouseInput = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
        MovePlayer();
        MovePlayerCamera();

        if (Input.GetMouseButtonDown(0) && !isPunching) {
            swing.Play();
            StartCoroutine(Punch());
        }
    }

    public void Kill() {
        Cursor.lockState = CursorLockMode.None;
        GetComponent<PlayerMovement>().enabled = false;
        GetComponent<PlayerRaycasts>().enabled = false;
        GetComponent<PlayerRaycasts>().leftarm.SetFloat("isHold",0f);
        GetComponent<PlayerRaycasts>().leftarm.SetFloat("isThrow",0f);
        GameObject.Find("f interact").transform.GetChild(0).gameObject.SetActive(false);
        GetComponent<Animator>().enabled = true;
        GetComponent<Animator>().SetFloat("isDie",1f);
        anim.SetFloat("isPunch",0f);

        // Disabling a component does not stop its coroutines, so the footstep loop and punch timer
        // are stopped here. Stopping the TimeManager's coroutines halts the hour count before a
        // win can fire.
        StopAllCoroutines();
        GameObject.Find("TimeManager").GetComponent<TimeManager>().StopAllCoroutines();
    }

    private void MovePlayer() {
        Vector3 movevec = transform.TransformDirection(PlayerMovementInput)*speed;
        // Input (1,0,0) at speed 5 becomes 5 units per second along local right. The y velocity is
        // kept so gravity still acts.
        rb.velocity = new Vector3(movevec.x,rb.velocity.y,movevec.z);
    }

    private void MovePlayerCamera() {
        // Pitch builds up over frames and is clamped to ±90 degrees. Yaw is a per-frame delta
        // because Rotate turns the body relative to its current rotation.
        xRot -= PlayerMouseInput.y * sens;
        yRot = PlayerMouseInput.x * sens;

        xRot = Mathf.Clamp(xRot, -90f, 90f);

        transform.Rotate(0f,yRot,0f);
        camera.transform.localRotation = Quaternion.Euler(xRot,0,0);
    }

    private IEnumerator Punch() {
        isPunching = true;
        anim.SetFloat("isPunch",1f);
        yield return new WaitForSeconds(.9f);
        isPunching = false;
        anim.SetFloat("isPunch",0f);
    }

    private IEnumerator CheckFootstep() {
        if (Input.GetAxis("Horizontal") != 0f || Input.GetAxis("Vertical") != 0f) {
            footstep.Play();
        }

        yield return new WaitForSeconds(.4f);
        StartCoroutine(CheckFootstep());
    }


}
