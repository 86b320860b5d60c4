/*
 * Spins about z by one degree per frame, zeroing x and y rotation.
 */
using UnityEngine;

public class Wheel : MonoBehaviour {

    private static float speed = 1.0f;

    void Start() {

    }

    void Update() {
        Vector3 rot = transform.localEulerAngles;
        transform.localEulerAngles = new Vector3(0.0f, 0.0f, rot.z + speed);
    }
}
