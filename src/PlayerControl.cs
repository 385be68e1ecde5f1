/*
 * Drives the player's CharacterController from camera-relative input, with smoothing, gravity and
 * jumping, and feeds matching blend values to the Animator. It turns the player toward right-stick
 * or mouse input, then calls the CameraController's UpdateCamera. When PlayerHealth reports death,
 * it zeroes the movement blend values and calls GameManager.SetGameOver. While the game is paused
 * or over, movement, rotation and camera updates are skipped.
 */
using UnityEngine;
using System.Collections;

public class PlayerControl : MonoBehaviour
{
    public float moveSpeed = 6.0f;
    public float turnSpeed = 0.25f;
    public float jumpAmount = 0.55f;
    public float deadZone = 0.1f;
    public Rigidbody projectile;
    private float gravity = 0.0f;
    Vector3 moveVector = Vector3.zero;
    CharacterController playerController;
    PlayerHealth playerHealth;
    Animator animator;

    bool jump;

    void Awake()
    {
        // In the editor only, vsync is turned off and the frame rate is capped at 144.
        if (Application.isEditor) {
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = 144;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        playerController = gameObject.GetComponent<CharacterController>();
        playerHealth = gameObject.GetComponent<PlayerHealth>();
        animator = GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update()
    {
        

        // Checking isGameOver first makes SetGameOver run only once; later frames fall into the
        // else branch and return.
        if (GameManager.instance.isGameOver == false && playerHealth.isDead)
        {
            animator.SetFloat("moveSpeedX", 0, 0, Time.deltaTime);
            animator.SetFloat("moveSpeedY", 0, 0, Time.deltaTime);
            GameManager.instance.SetGameOver();
        }
        else 
        {
            if (GameManager.instance.isGameOver || GameManager.instance.isPaused)
                return;

            playerController.Move(CalcPlayerMoveVector());

            animator.speed = 1f;

            // Right-stick input takes priority over the mouse; either is rotated by the camera's
            // yaw so the direction is camera-relative.
            if (Input.GetAxis("Horizontal2") != 0 || Input.GetAxis("Vertical2") != 0)
            {
                playerController.transform.localRotation = RotatePlayerToMovement(Quaternion.Euler(0, Camera.main.transform.eulerAngles.y, 0) * new Vector3(Input.GetAxis("Horizontal2"), 0, Input.GetAxis("Vertical2")));
            }
            else if (Input.GetAxis("Mouse X") != 0 || Input.GetAxis("Mouse Y") != 0)
            {
                playerController.transform.localRotation = RotatePlayerToMovement(Quaternion.Euler(0, Camera.main.transform.eulerAngles.y, 0) * new Vector3(Input.GetAxis("Mouse X"), 0, Input.GetAxis("Mouse Y")));
            }

            // Calling the camera update here means it stops whenever the early return above is
            // taken.
            gameObject.GetComponent<CameraController>().UpdateCamera();

            animator.speed = 1f;
        }
    }

    void FixedUpdate()
    {
    }

    Vector3 CalcPlayerMoveVector()
    {
        Vector3 prevMove = moveVector;
        moveVector = Vector3.zero;
        // Axis values inside ±deadZone are ignored; with deadZone 0.1, an input of 0.05 adds
        // nothing.
        if (Input.GetAxis("Horizontal") > deadZone || Input.GetAxis("Horizontal") < -deadZone)
        {
            moveVector.x += Input.GetAxis("Horizontal");            
        }
        if (Input.GetAxis("Vertical") > deadZone || Input.GetAxis("Vertical") < -deadZone)
        {
            moveVector.z += Input.GetAxis("Vertical");
        }

        // Converts camera-space input to world space, then drops the vertical part so looking down
        // does not slow movement.
        moveVector = Camera.main.transform.TransformDirection(moveVector);
        moveVector.y = 0;
        
        // calculate which leg is behind, so as to leave that leg trailing in the animation

        Vector3 animationOffset = transform.InverseTransformDirection(moveVector);
        // Forward motion in the player's own space feeds moveSpeedX and sideways motion feeds
        // moveSpeedY, each damped over 0.25 seconds.
        animator.SetFloat("moveSpeedX", animationOffset.z, 0.25f, Time.deltaTime);
        animator.SetFloat("moveSpeedY", animationOffset.x, 0.25f, Time.deltaTime);

        // Normalizing keeps diagonal input from moving faster; zero input stays zero.
        moveVector = moveVector.normalized * moveSpeed * Time.deltaTime;

        // This lerps between frames smoothing out the movements 
        moveVector = Vector3.Lerp(new Vector3(prevMove.x, 0, prevMove.z), moveVector, 4f * Time.deltaTime);

        if (!playerController.isGrounded) 
        {
            // Falling speed grows by a fifth of gravity per second; at -9.81 that is about -1.96
            // per second, applied as a per-frame displacement.
            gravity += Physics.gravity.y/5 * Time.deltaTime; 
        }
        else
        {
            animator.SetBool("isJump", false);
            gravity = 0.0f; // reset ground check
            // The jump flag blocks a new jump until ResetJump clears it one second later, even
            // after landing.
            if (!jump && Input.GetButton("Jump"))
            {
                animator.SetBool("isJump", true);
                // jumpAmount becomes the upward per-frame displacement, which the branch above
                // then reduces while airborne.
                gravity = jumpAmount;
                jump = true;
                StartCoroutine(ResetJump());
            }
        }

        // Vertical motion is added after the lerp, so gravity and jumps are not smoothed.
        moveVector.y += gravity;
        return moveVector;
    }

    IEnumerator ResetJump()
    {
        yield return new WaitForSeconds(1);
        jump = false;
    }

    Quaternion RotatePlayerToMovement(Vector3 look)
    {
        // A zero vector has no facing direction, so the current rotation is kept.
        if (look != Vector3.zero)
        {
            return Quaternion.Slerp(playerController.transform.localRotation, Quaternion.LookRotation(look, Vector3.up), turnSpeed * Time.deltaTime);
        }
        else
            return playerController.transform.localRotation;
    }
}
