/*
 * Holds one swipe's start position, start time and completion flag.
 */
using UnityEngine;

public class TouchInfo {
    public Vector2 touchPosition;
    public float timeSwipeStarted;
    public bool swipeComplete;
}
