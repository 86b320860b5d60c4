/*
 * Turns first-touch drags inside a GUI rectangle into a per-frame scroll delta with inertia;
 * manageScroll must be called every frame, and the caller applies deltaScrollPosition itself.
 * After release, the delta decays to zero over inertiaDuration seconds.
 */
using UnityEngine;

public class ScrollMobile{
		
    
	
    public bool demandeMouvement;
    public float currentScrollPosition;
    public float deltaScrollPosition;
    public float lastDeltaScrollPosition;
    float timeTouchPhaseEnded;
    float timeTouchPhaseBegan;
    float inertiaDuration = 10f;

    public ScrollMobile() {
        this.demandeMouvement = false;
        this.currentScrollPosition = 0;
        this.deltaScrollPosition = 0;
        this.lastDeltaScrollPosition = 0;
    }

    public void manageScroll(Rect controlBounds) {
        if (Input.touchCount >= 1) {
            Touch touch = Input.GetTouch (0);
            if (touch.phase == TouchPhase.Began) {
                // Touch y is flipped to match the top-left origin of controlBounds; a touch that
                // starts outside the rectangle leaves the old delta in place.
                if (controlBounds.Contains (new Vector2 (touch.position.x, Screen.height - touch.position.y))) {
                    this.deltaScrollPosition = 0;
                    this.lastDeltaScrollPosition = 0;
                    this.timeTouchPhaseBegan = Time.realtimeSinceStartup;
                }
            } else if (touch.phase == TouchPhase.Moved) {
                if (controlBounds.Contains (new Vector2 (touch.position.x, Screen.height - touch.position.y))) {
                    this.deltaScrollPosition = touch.deltaPosition.y;
                }
            } else if (touch.phase == TouchPhase.Ended) {
                this.timeTouchPhaseEnded = Time.realtimeSinceStartup;
            }			
        } else if (this.deltaScrollPosition != 0) {
            float t = (Time.realtimeSinceStartup - this.timeTouchPhaseEnded) / this.inertiaDuration;
            // Lerp keeps (1 - t) of the delta: 1 s after release t is 0.1, so each frame keeps
            // 90%, and that share shrinks until t reaches 1 at ten seconds.
            this.deltaScrollPosition = Mathf.Lerp (this.deltaScrollPosition, 0, t);
            if (t >= this.inertiaDuration) {
                this.deltaScrollPosition = 0;
            }
        }
    }
}	
