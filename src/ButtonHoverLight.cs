/*
 * Sets the child "Image" and "Text" colours to a dark blue at rest and a lighter blue while the
 * pointer is over the object. OnEnable finds the children and applies the resting colour, and the
 * two pointer handlers switch between the colours.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ButtonHoverLight : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
	private Image icon;
	private Text text;

	/// <summary>
	/// Each component is a 0–255 value divided by 255 to fit Unity's 0–1 colour range.
	/// </summary>
	private Color blue = new Color(29f/255f, 78f/255f, 124f/255f);
	private Color blueLight = new Color(134f/255f, 158f/255f, 183f/255f);

	void OnEnable ()
	{
		if (transform.Find("Image"))
		{
			icon = transform.Find("Image").gameObject.GetComponent<Image>();
		}

		if (transform.Find("Text"))
		{
			text = transform.Find("Text").gameObject.GetComponent<Text>();
		}

		// A child that was never found leaves its field null, and every colour change skips that
		// field.
		if (icon != null)
		{
			icon.color = blue;
		}
		if (text != null)
		{
			text.color = blue;
		}
	}

	public void OnPointerEnter (PointerEventData eventData)
	{
		if (icon != null)
		{
			icon.color = blueLight;
		}
		if (text != null)
		{
			text.color = blueLight;
		}
	}

	public void OnPointerExit (PointerEventData eventData)
	{
		if (icon != null)
		{
			icon.color = blue;
		}
		if (text != null)
		{
			text.color = blue;
		}
	}
}
