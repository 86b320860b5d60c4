/*
 * A virtual thumbstick. Pressing inside the base rectangle grabs it, and dragging moves insideKnob
 * relative to the press point, clamped to a circle whose radius is half the width. Release
 * recentres the knob. A static lock shared by all joysticks lets one move at a time and turns
 * camera rotation off while one is held.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


public class Joystick : MonoBehaviour {

	public GameObject insideKnob;

	/// <summary>
	/// Every instance starts with id 1, so setId must give each joystick a different id. Joysticks
	/// assigns 0 and 1.
	/// </summary>
	private int id = 1;

	private Vector2 startPos = Vector2.zero;
	private Vector2 nextPos = Vector2.zero;

	private Vector2 offset = Vector2.zero;

	static bool _lock = false;
	static int _idMoving = -1;

	private float w,h;

	// Use this for initialization
	public void Start () {

		w = GetComponent<RectTransform> ().sizeDelta.x;
		h = GetComponent<RectTransform> ().sizeDelta.y;

	}
	
	// Update is called once per frame
	private void Update () {

		// Every joystick writes rotationEnabled each frame from the shared lock.
		CameraRotation.Instance.rotationEnabled = !_lock;

		Vector2 pos = this.gameObject.GetComponent<RectTransform> ().anchoredPosition;
		Rect rectt = new Rect (pos.x, -pos.y, w, h);
		Vector2 mousePosition = Function.getNormalizedMousePosition () / Main.Instance.canvas.scaleFactor;


		if(Input.GetMouseButtonDown(0) && rectt.Contains(mousePosition)) {

			// _lock position of the movement
			_lock = true;
			_idMoving = id;

			// The press point becomes the origin, so the knob offset is measured from where the
			// press started, not from the centre of the base.
			offset.x = mousePosition.x;
			offset.y = -mousePosition.y;

		}

		if (_lock && _idMoving == id) {

			if(Input.GetMouseButton(0)) {

				nextPos.x = mousePosition.x - offset.x;
				nextPos.y = -mousePosition.y - offset.y;

				// get the vector magnitude and clamp 
				nextPos = Vector2.ClampMagnitude(nextPos, w/2);

				// The knob is clamped before it is placed. For example, with w = 200 a drag of
				// (150, 0) becomes (100, 0).
				insideKnob.gameObject.GetComponent<RectTransform> ().anchoredPosition = nextPos;

			}

			if(Input.GetMouseButtonUp(0)) {

				_idMoving = -1;
				_lock = false;
				CameraRotation.Instance.bouttonGaucheSourisEnfonce = false;

				insideKnob.gameObject.GetComponent<RectTransform> ().anchoredPosition = Vector2.zero;

			}
		}
	}

	public void setId(int i) {
		id = i;
	}

	// get axis values in the range [ -1.0, 1.0 ]
	public Vector2 getAxis() {
		// Both axes are divided by half the width. A knob at (100, -50) with w = 200 gives (1,
		// -0.5).
		float x = insideKnob.gameObject.GetComponent<RectTransform> ().anchoredPosition.x / (w/2);
		float y = insideKnob.gameObject.GetComponent<RectTransform> ().anchoredPosition.y / (w/2);

		return new Vector2 (x, y);
	}
}
