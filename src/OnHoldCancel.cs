/*
 * Times a hold from pointer down. After _timer seconds (1 by default), if the pointer is still
 * down and Main's onHoldSend flag is on, the action fires once. Leaving the object cancels the
 * hold. Holded is static and shared by every instance.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;


/// <summary>
/// A one-second hold that clears the photo taken, only in the "QUABETRO" state.
/// </summary>
public class OnHoldCancel : MonoBehaviour, IPointerDownHandler, IPointerExitHandler {

    public static bool Holded = false;
	private float startTime;
	public static float _timer = 1f;
	private bool isPointerDown;


	void Start () {
		
	}

    public void OnPointerDown (PointerEventData eventData)
    {
        Holded = false;
        isPointerDown = true;
        // Real time is used, so the hold timing ignores Time.timeScale.
        startTime = Time.realtimeSinceStartup;
    }

    void Update () {
	
		if(Main.Instance.onHoldSend && isPointerDown) {
			// Setting Holded and clearing isPointerDown make the action fire once per press.
			if(Function.getTimerNormalized(startTime, _timer) >= 1f && !Holded) {
				Holded = true;
				isPointerDown = false;

				switch (Vars.state) {
					case "QUABETRO":
						QUABETROView.Instance.setPhotoTaken ("", false);
						break; 
				}



			}
		}
	}

	public void OnPointerExit (PointerEventData eventData)
	{
		isPointerDown = false;
	}


}
