/*
 * Scrubs a legacy Animation clip with a slider. Start creates the slider under the view's "parent"
 * container. Each value change samples the clip named by anim at that normalized time and then
 * stops it, so the model holds that pose without playing. The last value is kept in the static
 * field value.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class Split : MonoBehaviour {

	public static float value;

	public string anim = "split";

	private GameObject model, slider;
	private Slider sliderComponent;

	void Start () {

		model = this.gameObject;

		slider = Instantiate (Resources.Load ("prefabs/slider_slider", typeof(GameObject)), Vector3.zero, Quaternion.identity) as GameObject; 
		slider.transform.SetParent (QUABETROView.Instance.transform.Find ("parent").transform, false);
		// The slider sits below the centre. At 1080 high and scale 1, y is -459.
		slider.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (0f, -(Screen.height/Main.Instance.canvas.scaleFactor)*0.85f/2);
		sliderComponent = slider.GetComponent<Slider> ();

		sliderComponent.onValueChanged.AddListener (delegate {

			if (model != null) {
				value = sliderComponent.value;
				Animation a = model.GetComponent<Animation> ();

				// Sample writes the pose at the set time straight away, and Stop keeps the clip
				// from advancing, so that pose stays on the model.
				a [this.anim].normalizedTime = value;
				a.Play (this.anim);
				a.Sample ();
				a.Stop ();
			}
		});
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
