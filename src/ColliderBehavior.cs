/*
 * Pushes the camera zoom outward while the object named "Main Camera" is inside this trigger.
 */
using UnityEngine;

public class ColliderBehavior : MonoBehaviour {

  // Use this for initialization
  void Start () {

  }

  // Update is called once per frame
  void Update () {
    if (isIn)
    {
      // This is recomputed each frame from zoomDistance, not accumulated.
      CameraRotation.Instance.nouveauZoomDistance = CameraRotation.Instance.zoomDistance + increment;
    }
  }

  /// <summary>
  /// Static, so every instance shares it, and one instance's exit clears it for all.
  /// </summary>
  private static bool isIn = false;
  private static float increment = 1;

  void OnTriggerEnter(Collider other)
  {
    if (other.gameObject.name == "Main Camera")
    {
      isIn = true;
    }
  }

  void OnTriggerStay(Collider other)
  {
    if (other.gameObject.name == "Main Camera")
    {
      isIn = true;
    }
  }

  void OnTriggerExit(Collider other)
  {
    if (other.gameObject.name == "Main Camera")
    {
      isIn = false;
    }
  }
}
