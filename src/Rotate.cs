/*
 * Spins the object about its local y axis each frame by 0 to 10 degrees, scaled by Split.value.
 */
using UnityEngine;

public class Rotate : MonoBehaviour {
    float speed = 0;
    float maxSpeed = 10;
    float minSpeed = 0;
    // Update is called once per frame
    void Update () {


        speed = Mathf.Lerp(minSpeed, maxSpeed, Split.value);

        Vector3 angle = transform.localEulerAngles;
        angle.y += speed;
        transform.localEulerAngles = angle;
    }
}
