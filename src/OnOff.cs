/*
 * A two-state toggle button. OnEnable loads the sprites for the current language and finds the
 * child "Image". Each pointer release flips state and swaps the sprite, and reset sets state back
 * to false.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;


public class OnOff : MonoBehaviour, IPointerUpHandler {
	private Sprite on,off;
	private Image icon;

	private bool state;

	public void reset() {
		state = false;
		setIcon ();
	}

	private void OnEnable() {
		
		// An empty Vars.lang falls back to Vars.defaultLang. For example, lang "en" loads
		// QUABETRO/btn_coupe_off_en.
		string language = Vars.lang == "" ? Vars.defaultLang : Vars.lang;
        Debug.Log("TEST ULTIM " + language);

        // The field named on holds the btn_coupe_off texture and off holds the btn_coupe_on one,
        // so state true shows the btn_coupe_off image.
        on = Function.GetSprite(Resources.Load ("QUABETRO/btn_coupe_off_"+language) as Texture2D);
        off = Function.GetSprite(Resources.Load ("QUABETRO/btn_coupe_on_"+language) as Texture2D);

		if (transform.Find("Image"))
		{
			icon = transform.Find("Image").gameObject.GetComponent<Image>();
		}

		setIcon ();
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
