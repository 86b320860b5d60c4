/*
 * Each Update turns mouse and touch input into yaw, pitch and a wanted distance, eases the actual
 * distance toward it, and then place() puts the camera there, looking at the current container.
 * Other code steers it through the public methods. The preset views and
 * reinstateLastSavedCameraState set the angles and distance at once. saveCameraState keeps a
 * single snapshot. setContainer and resetContainer change what the camera orbits. Awake needs an
 * active object named container, and resetContainer later puts back the local transform it had
 * then.
 */
using UnityEngine;

/// <summary>
/// Orbits the main camera around its container: a drag turns it, a pinch or the wheel zooms, and
/// the distance eases toward the one wanted.
/// </summary>
public class CameraRotation : MonoBehaviour {
    /// <summary>
    /// Set in Awake; if several instances wake, the last one wins.
    /// </summary>
    public static CameraRotation Instance;

    public bool rotationEnabled = true;
    /// <summary>
    /// Set on a press only while rotation is enabled and fewer than two fingers are down. Cleared
    /// on release, or as soon as rotation is disabled.
    /// </summary>
    public bool bouttonGaucheSourisEnfonce = false;

    public float zoomDistance = 10;
    /// <summary>
    /// The distance wanted. zoomDistance eases toward it each frame, so input changes this one and
    /// never zoomDistance directly.
    /// </summary>
    public float nouveauZoomDistance = 10;
    public float defaultZoomDistance = 10;
    public float minZoomDistance = 2;
    public float maxZoomDistance = 30;
    public float zoomStep = 1;
    public float zoomSpeed = 5;

    // Degrees turned per pixel dragged.
    public float rotationSpeed = 0.3f;
    public float minPitch = -10;
    public float maxPitch = 80;
    public float perspectiveYaw = 45;
    public float perspectivePitch = 25;

    private GameObject container;
    private GameObject defaultContainer;
    private Vector3 startPosition;
    private Quaternion startRotation;
    private Vector3 startScale;

    private float yaw, pitch;
    private bool zoom = true;
    private bool inverse = false;
    private bool free = false;
    private Vector3 lastMouse;
    private float lastPinch;

    private float savedYaw, savedPitch, savedZoomDistance;

    void Awake() {
        Instance = this;
        defaultContainer = GameObject.Find("container");
        startPosition = defaultContainer.transform.localPosition;
        startRotation = defaultContainer.transform.localRotation;
        startScale = defaultContainer.transform.localScale;
        container = defaultContainer;
        yaw = perspectiveYaw;
        pitch = perspectivePitch;
    }

    void Update() {
        // The two-touch check keeps the start of a pinch from also starting a drag.
        if (rotationEnabled && Input.GetMouseButtonDown(0) && Input.touchCount < 2) {
            bouttonGaucheSourisEnfonce = true;
            lastMouse = Input.mousePosition;
        }
        if (Input.GetMouseButtonUp(0) || !rotationEnabled) {
            bouttonGaucheSourisEnfonce = false;
        }
        if (bouttonGaucheSourisEnfonce && Input.GetMouseButton(0)) {
            // Example: moving 100 px right at rotationSpeed 0.3 adds 30 degrees of yaw. With
            // inverse set, it takes 30 away.
            Vector3 delta = Input.mousePosition - lastMouse;
            lastMouse = Input.mousePosition;
            float sign = inverse ? -1 : 1;
            yaw += delta.x * rotationSpeed * sign;
            pitch -= delta.y * rotationSpeed * sign;
            clampPitch();
        }

        if (zoom) {
            if (Input.touchCount == 2) {
                float pinch = (Input.GetTouch(0).position - Input.GetTouch(1).position).magnitude;
                // The frame the second finger lands has a stale lastPinch, so only lastPinch is
                // updated. Example: fingers spreading from 200 to 300 px at zoomStep 1 lower the
                // wanted distance by 1.
                if (Input.GetTouch(1).phase != TouchPhase.Began) {
                    nouveauZoomDistance -= (pinch - lastPinch) * zoomStep / 100f;
                }
                lastPinch = pinch;
            }
            nouveauZoomDistance -= Input.mouseScrollDelta.y * zoomStep;
            // One wheel notch up (y = 1) brings the camera zoomStep closer. The clamp keeps the
            // result within 2..30 by default.
            nouveauZoomDistance = Mathf.Clamp(nouveauZoomDistance, minZoomDistance, maxZoomDistance);
        }

        // Example: at a 33 ms frame and zoomSpeed 5, t is about 0.165, so a distance of 10 heading
        // for 20 becomes about 11.65.
        zoomDistance = Mathf.Lerp(zoomDistance, nouveauZoomDistance, Time.deltaTime * zoomSpeed);
        place();
    }

    // The camera sits zoomDistance away from the container along the current angles, looking at it.
    void place() {
        Vector3 center = container.transform.position;
        // At pitch 0 and yaw 0, the camera sits zoomDistance units along -z from the container's
        // position.
        transform.position = center + Quaternion.Euler(pitch, yaw, 0) * new Vector3(0, 0, -zoomDistance);
        transform.LookAt(center);
    }

    void clampPitch() {
        if (!free) {
            // With free set, pitch is left unbounded. freeRotation(false) clamps it again right
            // away.
            pitch = Mathf.Clamp(pitch, minPitch, maxPitch);
        }
    }

    public void setZoom(bool b) {
        zoom = b;
    }

    public bool canZoom() {
        return zoom;
    }

    public void setZoomMinDistance() {
        nouveauZoomDistance = minZoomDistance;
    }

    public void zoomIn() {
        nouveauZoomDistance = Mathf.Max(minZoomDistance, nouveauZoomDistance - zoomStep);
    }

    public void setInverse(bool b) {
        inverse = b;
    }

    public void freeRotation(bool b) {
        free = b;
        clampPitch();
    }

    public void perspectiveViewNow() {
        yaw = perspectiveYaw;
        pitch = perspectivePitch;
        // Both distances are set, so the view jumps instead of easing.
        zoomDistance = nouveauZoomDistance = defaultZoomDistance;
        place();
    }

    public void rightView() {
        yaw = -90;
        pitch = 0;
        place();
    }

    public void saveCameraState() {
        savedYaw = yaw;
        savedPitch = pitch;
        // Keeps the wanted distance, not the eased one in use at this moment.
        savedZoomDistance = nouveauZoomDistance;
    }

    public void reinstateLastSavedCameraState() {
        yaw = savedYaw;
        pitch = savedPitch;
        zoomDistance = nouveauZoomDistance = savedZoomDistance;
        place();
    }

    public GameObject getContainer() {
        return container;
    }

    public void setContainer(GameObject go) {
        container = go;
    }

    public void resetContainer() {
        // Only the default container is restored. A container given to setContainer keeps its
        // transform.
        defaultContainer.transform.localPosition = startPosition;
        defaultContainer.transform.localRotation = startRotation;
        defaultContainer.transform.localScale = startScale;
        container = defaultContainer;
    }
}
