/*
 * Moves UI selection with Tab: plain Tab goes to the Selectable below the current one, left Shift
 * plus Tab to the one above, following each Selectable's navigation.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Tab : MonoBehaviour {

    private EventSystem system;

    void Start () {
        system = EventSystem.current;
    }
    
    public void Update () {
        if(Input.GetKeyDown(KeyCode.Tab) && !Input.GetKey(KeyCode.LeftShift)) {

            // Assumes an object is currently selected and carries a Selectable; when navigation
            // finds none, the selection stays where it is.
            Selectable next = system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();

            if(next != null) {

                InputField inputfield = next.GetComponent<InputField>();
                if(inputfield != null)
                    inputfield.OnPointerClick(new PointerEventData(system));  //if it's an input field, also set the text caret

                system.SetSelectedGameObject(next.gameObject, new BaseEventData(system));
            }

        }

        // Only the left Shift key counts; right Shift with Tab moves down as plain Tab does.
        if(Input.GetKeyDown(KeyCode.Tab) && Input.GetKey(KeyCode.LeftShift)) {

            Selectable next = system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnUp();

            if(next != null) {

                InputField inputfield = next.GetComponent<InputField>();
                if(inputfield != null)
                    inputfield.OnPointerClick(new PointerEventData(system));  //if it's an input field, also set the text caret

                system.SetSelectedGameObject(next.gameObject, new BaseEventData(system));

            }

        }

    }

}
