using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// This class handles the transparency button implementation
/// </summary>
public class Transparent : MonoBehaviour, IPointerUpHandler
{
    public Sprite on;
    public Sprite off;
    Image icon;
    bool state;

    /// <summary>
    /// Resets transparency icon rendering
    /// </summary>
    public void reset()
    {
        // Forces off whatever the current state.
        state = false;
        setIcon();
    }

    /// <summary>
    /// Looks up the icon image of the button.
    /// </summary>
    void OnEnable()
    {
        // Only a direct child named "Image" supplies the icon; without it, icon stays unset and
        // setIcon cannot work.
        if (transform.Find("Image"))
        {
            icon = transform.Find("Image").gameObject.GetComponent<Image>();
        }

    }

    /// <summary>
    /// This function is called when a pointer click/release event is detected.
    /// </summary>
    /// <param name="eventData">Event data.</param>
    public void OnPointerUp(PointerEventData eventData)
    {
        // Flips on pointer release, so each press-and-release toggles once.
        state = !state;

        //Switches transparency icon
        setIcon();
    }

    /// <summary>
    /// Sets the icon according to the current state.
    /// </summary>
    public void setIcon()
    {
        icon.sprite = state ? on : off;
    }
}
