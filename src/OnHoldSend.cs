/*
 * Uses the same hold timing as OnHoldCancel. When a hold completes, it toggles the resource from
 * setResource in Vars.toSend, shows or hides img_send to match, and has QUABETROView refresh its
 * send button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;


public class OnHoldSend : MonoBehaviour, IPointerDownHandler, IPointerExitHandler {

    public static bool Holded = false;
    public GameObject img_send;
    private float startTime;
	public static float _timer = 1f;
	private bool isPointerDown;
	private Resource _r;

	void Start () {
	}

    public void OnPointerDown (PointerEventData eventData)
    {
        // Holded is static and read by OpenMedia. Clearing it on each press lets a later tap open
        // media again.
        Holded = false;
        isPointerDown = true;
        startTime = Time.realtimeSinceStartup;
    }

    void Update () {
	
		if(Main.Instance.onHoldSend && isPointerDown) {
			if(Function.getTimerNormalized(startTime, _timer) >= 1f && !Holded) {
				Holded = true;
				isPointerDown = false;

				Debug.Log("showComposer with " + _r.getFilename());
                // The temporary description is rebuilt on every completed hold, whether the
                // resource is being added or removed. Product "X" and description "Y" give "X -
                // Y".
                _r.setTempDescription(Vars.selectedProduct.getName() + " - " + _r.getDescription());

                if (!Vars.toSend.Contains(_r)) {
                    Vars.toSend.Add(_r);
                    img_send.SetActive(true);
                } else {
                    Vars.toSend.Remove(_r);
                    img_send.SetActive(false);
                }
                QUABETROView.Instance.setBtnSend();
			}
		}
	}

	public void OnPointerExit (PointerEventData eventData)
	{
		isPointerDown = false;
	}


	/// <summary>
	/// _r is used when a hold completes, so it must be set before then.
	/// </summary>
	public void setResource (Resource r) {
		_r = r;
	}


}
