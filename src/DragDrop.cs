/*
 * Lets the user drag a UI element with the mouse and snaps it back to its start position on
 * release. If the release is inside the middle of the screen, the element's material and id go to
 * AssignMaterial. Start must run before Update, and setMaterial and setId supply the payload. A
 * static lock lets one instance drag at a time, and camera rotation is off while a drag is held.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class DragDrop : MonoBehaviour {

	private int id = -1;

	private Vector2 startPos = Vector2.zero;
	private Vector2 nextPos = Vector2.zero;

	private Vector2 offset = Vector2.zero;
	private Material material;
	private float margin = 0.3f;
	private float w, h;

	private Rect middle;

	private Image imageComponent;



	static bool _lock = false;
	static int _idMoving = -1;

	// Use this for initialization
	public void Start () {

		// The middle rectangle leaves a 30% margin on each side, in canvas units. For example, a
		// screen 1920 wide at scale 1 gives x from 576 to 1344.
		middle = new Rect (margin * Screen.width/Main.Instance.canvas.scaleFactor, margin*Screen.height/Main.Instance.canvas.scaleFactor, (1-2*margin) * Screen.width/Main.Instance.canvas.scaleFactor, (1-2*margin) * Screen.height/Main.Instance.canvas.scaleFactor);

		imageComponent = this.gameObject.GetComponent<Image> ();

		w = GetComponent<RectTransform> ().sizeDelta.x;
		h = GetComponent<RectTransform> ().sizeDelta.y;

		startPos = GetComponent<RectTransform> ().anchoredPosition;
	}
	
	// Update is called once per frame
	private void Update () {

		CameraRotation.Instance.rotationEnabled = !_lock;

		Vector2 pos = this.gameObject.GetComponent<RectTransform> ().anchoredPosition;
		// Y is negated so the element's position and the mouse position use the same y direction
		// in the hit test.
		Rect rectt = new Rect (pos.x, -pos.y, w, h);
		Vector2 mousePosition = Function.getNormalizedMousePosition () / Main.Instance.canvas.scaleFactor;

		if(Input.GetMouseButtonDown(0) && rectt.Contains(mousePosition)) {
			_lock = true;
			_idMoving = id;
			// The grab offset keeps the grabbed point under the cursor, so the element's corner
			// does not jump to the mouse.
			offset.x = pos.x - mousePosition.x;
			offset.y = -pos.y - mousePosition.y;
		}

		if (_lock && _idMoving == id) {

			if(Input.GetMouseButton(0)) {

				nextPos.x = mousePosition.x + offset.x;
				nextPos.y = -mousePosition.y - offset.y;

				this.gameObject.GetComponent<RectTransform> ().anchoredPosition = nextPos;

			}

			// On release the element always returns to startPos. Only a drop inside middle
			// triggers the assignment.
			if(Input.GetMouseButtonUp(0)) {

				_idMoving = -1;
				_lock = false;
				CameraRotation.Instance.bouttonGaucheSourisEnfonce = false;

				this.gameObject.GetComponent<RectTransform> ().anchoredPosition = startPos;

				if(middle.Contains(mousePosition))
					AssignMaterial.Instance.assignMaterial(material, id);
			
			}
		}
	}

	public void setMaterial(Material m) {
		material = m;
	}

	public void setId(int i) {
		id = i;
	}

	/// <summary>
	/// imageComponent is fetched only in Start, so Start must have run before this is called.
	/// </summary>
	public void setColor(Color c) {
		imageComponent.color = c;
	}
}
