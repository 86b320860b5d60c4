/*
 * Works like OnOff but uses the btn_unit and btn_plural sprites. State true shows the unit image
 * and false shows the plural one. State defaults to false, flips on each pointer release, and
 * returns to false on reset.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;


public class PluralSingle : MonoBehaviour, IPointerUpHandler {
	private Sprite on,off;
	private Image icon;

	private bool state;

	public void reset() {
		state = false;
		setIcon ();
	}

	private void OnEnable() {

		// As in OnOff, an empty Vars.lang falls back to Vars.defaultLang.
		string language = Vars.lang == "" ? Vars.defaultLang : Vars.lang;
        on = Function.GetSprite(Resources.Load ("QUABETRO/btn_unit_"+language) as Texture2D);
        off = Function.GetSprite(Resources.Load ("QUABETRO/btn_plural_"+language) as Texture2D);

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
