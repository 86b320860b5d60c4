/*
 * Dims the screen and shows a spinner while DownloadImage.Count is above zero. Update eases alpha
 * toward 0.15 or 0, and once alpha settles it switches raycast blocking and the spinner to match.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingView : MonoBehaviour {
    
	public static LoadingView Instance;

	float minAlpha = 0.15f;
	float targetAlpha;
	float alpha;
	float speed = 15;

	GameObject img_background;
	GameObject spinner;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
		img_background = transform.Find ("img_background").gameObject;
		spinner = img_background.transform.Find ("spinner").gameObject;
		hide ();
    }
	void Update()
	{

		if (DownloadImage.Count > 0) {
			show ();
		} else {
			hide ();
		}



		if (Mathf.Abs (targetAlpha - alpha) > 0.01f) {
			alpha = Mathf.Lerp (alpha, targetAlpha, Time.deltaTime * speed);
			img_background.GetComponent<Image> ().color = new Color (0, 0, 0, alpha);
			// Dividing by minAlpha maps the background's 0 to 0.15 onto the spinner's 0 to 1, so
			// alpha 0.075 gives 0.5.
			spinner.GetComponent<CanvasGroup> ().alpha = alpha * 1 / minAlpha;
		} else {
			// Input is blocked only while showing, and the spinner runs only while alpha stays
			// above 0.01.
			img_background.GetComponent<Image> ().raycastTarget = (targetAlpha == 0)?false:true;
			bool a = (alpha>0.01f)?true:false;
			spinner.GetComponent<Spinner> ().setEnabled (a);
			spinner.GetComponent<CanvasGroup> ().alpha = a ? 1 : 0;
		}


	}

	public void show()
	{
		if (targetAlpha != minAlpha) {
			targetAlpha = minAlpha;
		}
	}

	public void hide()
	{
		if (targetAlpha != 0) {
			targetAlpha = 0;
		}
	}
}
