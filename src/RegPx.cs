/*
 * A toggle like OnOff, but its on and off sprites are public fields assigned outside the code.
 * OnEnable only finds the child "Image" and applies no sprite, so the icon first changes on a
 * release or a reset.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;


public class RegPx : MonoBehaviour, IPointerUpHandler {
	public Sprite on, off;
	private Image icon;

	private bool state;

	public void reset() {
		state = false;
		setIcon ();
	}

	private void OnEnable() {

		if (transform.Find("Image"))
		{
			icon = transform.Find("Image").gameObject.GetComponent<Image>();
		}
	}

	public void OnPointerUp (PointerEventData eventData)
	{

		state = !state;
		setIcon ();
	}

	public void setIcon() {
		icon.sprite = state ? on : off;

	}

}
