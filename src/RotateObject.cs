/*
 * While enabled, puts CameraRotation into inverse, free-rotation mode and moves any direct child
 * whose name contains "Sky" under the QUABETROView transform. Start yields once and then switches
 * to the right view. Disabling turns free rotation off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RotateObject : MonoBehaviour
{

    GameObject sky;

    void OnEnable()
    {
        CameraRotation.Instance.setInverse(true);
        CameraRotation.Instance.freeRotation(true);

        foreach (Transform t in this.transform)
        {
            if (t.gameObject.name.Contains("Sky"))
            {

                sky = t.gameObject;
                // Reparenting takes the sky out of this object's hierarchy, so later moves of this
                // object leave the sky in place.
                sky.transform.parent = QUABETROView.Instance.transform;
            }
        }

    }

    IEnumerator Start()
    {
        yield return new WaitForSeconds(0);
        CameraRotation.Instance.rightView();
    }

    void Update()
    {

    }

    void OnDisable()
    {
        CameraRotation.Instance.freeRotation(false);
    }
}
