/*
 * Orbits the main camera around this object, with yaw from E/Q or R1/L1, pitch clamped, and
 * distance set by the Energy component's total. UpdateCamera is public and this class never calls
 * it, so its caller decides when the camera moves. Start must run first to find or create the main
 * camera and fetch Energy. A linecast on the "World" layer pulls the camera in when geometry lies
 * between the target point and the camera.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraController : MonoBehaviour
{   
    private bool isFollow = false;
    private bool bCRFollow = false;

    public float targetHeight = 3.5f;
    public float targetOffset = 0.5f;
    public float distance = 6.0f;
    public float xSpeed = 100.0f;
    public float ySpeed = 100.0f;
    public float yMinLimit = -15f;
    public float yMaxLimit = 40f;
    
    public float distanceMin = 3f;
    public float distanceMax = 6f;

    
    float x = 0.0f;
    float y = 0.0f;

    GameObject MainCamera;
    Camera mainCamera;
    Transform cameraTransform;

    Energy energy;

    void Start()
    {
        if (Camera.main == null){
            // When no camera is tagged MainCamera, one is created, tagged and given a near clip of
            // 0.15.
            MainCamera = new GameObject("Main Camera");  MainCamera.AddComponent<Camera>();  MainCamera.tag = "MainCamera";
            MainCamera.GetComponent<Camera>().nearClipPlane = 0.15f;
        } else
            MainCamera = Camera.main.gameObject;
        cameraTransform = MainCamera.transform;
        Vector3 angles = cameraTransform.eulerAngles;
        // Yaw and pitch start from the camera's current Euler angles.
        x = angles.y;
        y = angles.x;
        energy = GetComponent<Energy>();   
    }

    
    public void UpdateCamera()
    {
        if (Input.GetKey(KeyCode.E) || (Input.GetButton("R1"))) {x += xSpeed * Time.deltaTime;}
        if (Input.GetKey(KeyCode.Q) || (Input.GetButton("L1"))) {x -= xSpeed * Time.deltaTime;}
        // The energy total interpolates distance: 0.5 gives 3 + 3 × 0.5 = 4.5 units, and the clamp
        // keeps other totals within 3..6.
        distance = distanceMin + (distanceMax - distanceMin) * energy.GetEnergyTotal();
        distance = Mathf.Clamp(distance, distanceMin, distanceMax);
        // The offset also scales with energy and shifts the camera along this object's forward
        // direction.
        float offset = targetOffset * energy.GetEnergyTotal();
        y = ClampAngle(y, yMinLimit, yMaxLimit);

        Quaternion rotation = Quaternion.Euler(y, x, 0);

        cameraTransform.rotation = rotation;

        // Check for walls between the target point and the desired camera position
        Vector3 position = Vector3.zero;
        RaycastHit hit = new RaycastHit();
        Vector3 target = transform.position + new Vector3(0, targetHeight, 0);
        // The linecast runs from the point targetHeight above this object to the wanted camera
        // position, on the World layer only.
        if (Physics.Linecast(target, transform.position + ( rotation * -Vector3.forward * distance + new Vector3(0, targetHeight,0) + transform.forward * offset), out hit, LayerMask.GetMask("World"))){
            float hitDist = Vector3.Distance(target, hit.point);
            // At least 1 unit is kept, so the camera never sits on the target point.
            hitDist = Mathf.Clamp(hitDist, 1, distanceMax);

            // The forward offset shrinks in proportion to the shortened distance: offset 0.5 with
            // hitDist 3 of distance 6 becomes 0.25.
            float hypotenuseOffset = (offset * hitDist) / distance;
            position = transform.position + ( rotation * -Vector3.forward * hitDist + new Vector3(0, targetHeight,0) + transform.forward * hypotenuseOffset ); 
        }
        else {
            position = transform.position + ( rotation * -Vector3.forward * distance + new Vector3(0, targetHeight,0) + transform.forward * offset ); 
        }

        // Finally Set the position
        cameraTransform.position = Vector3.Slerp(cameraTransform.position, position, 100.0f * Time.deltaTime);
    }

    void FixedUpdate() {
        
    }

    //Turns on following after a delay.
    IEnumerator Follow() {
        bCRFollow = true;
        yield return new WaitForSeconds(5);
        isFollow = true;
        bCRFollow = false;
    }

    public static float ClampAngle(float angle, float min, float max) 
     {
        // Wraps by at most one full turn and then clamps to the limits.
        if (angle < -360)
            angle += 360;
        if (angle > 360)
            angle -= 360;
        return Mathf.Clamp(angle, min, max);
     }
}
