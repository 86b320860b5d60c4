/*
 * Builds a Button's tint states from one base colour and turns the child "Image" and "Text"
 * graphics white. OnEnable does the work. setColor stores a new base colour and then reruns
 * OnEnable, so the change shows at once.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ButtonHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

	private Image icon;
	private Text text;
	private Color color = Color.black;
	private float hover = 0.9f;
	private float pressed = 0.8f;

	void OnEnable () {


		ColorBlock cb = GetComponent<Button>().colors;

		cb.normalColor = color;
		// Highlighted and pressed tints are the base colour times 0.9 and 0.8. Color
		// multiplication scales all four channels, so alpha drops to 0.9 and 0.8 as well.
		cb.highlightedColor = color * hover;
		cb.pressedColor = color * pressed;

		// ColorBlock is a struct, so the edited copy has no effect until it is written back to the
		// Button.
		GetComponent<Button>().colors = cb;


		if (transform.Find("Image"))
		{
			icon = transform.Find("Image").gameObject.GetComponent<Image>();
		}

		if (transform.Find("Text"))
		{
			text = transform.Find("Text").gameObject.GetComponent<Text>();
		}

		if (icon != null)
		{
			icon.color = Color.white;
		}
		if (text != null)
		{
			text.color = Color.white;
		}
	}

	/// <summary>
	/// Both pointer handlers set the same white as OnEnable. Any visible hover change therefore
	/// comes only from the Button's own tint.
	/// </summary>
	public void OnPointerEnter (PointerEventData eventData)
	{
		if (icon != null)
		{
			icon.color = Color.white;
		}
		if (text != null)
		{
			text.color = Color.white;
		}
	}

	public void OnPointerExit (PointerEventData eventData)
	{
		if (icon != null)
		{
			icon.color = Color.white;
		}
		if (text != null)
		{
			text.color = Color.white;
		}
	}


	public void setColor (Color c) {
		color = c;
		OnEnable ();
	}

}
