/*
 * Runs the intro loading screen. Init caches the child objects on its first run, colors them,
 * shows the version, resets the Synchronization progress and starts its ping coroutine. Each
 * frame, Update widens a bar with WWWCall.w.progress, shows the Synchronization progress as a
 * percentage, and animates a square that stretches step by step around a loop while a fading copy
 * marks its last spot. Instance is set on every enable, so it always refers to the most recently
 * enabled copy.
 */
using UnityEngine;
using UnityEngine.UI;

public class IntroView : MonoBehaviour
{
	public static IntroView Instance;

	private bool first = true;
	private float startTimeIntro;
	private float newStartTimeIntro;
	private int maxSlide = 5;
	private float slideTime = 3;
	private float transitionTime = 0.33f;

	private float factor;
	private float newFactor;
	private Vector2 startOffset;
	private Vector2 endOffset;

	private int newSlideshowIndex = 1;
	private int slideshowIndex = 1;
	private Vector2 maxOffset = new Vector2(0.2f, 0.2f);
	private Vector2 minOffset = new Vector2(0.1f, 0.1f);
	private Vector2 newStartOffset = Vector2.zero;
	private Vector2 newEndOffset = Vector2.zero;
	private float startTimeTransition = 1;


	float alpha;
	float startSquareTime;
	int step;
	int slideStep;
	bool next;
	bool calculateAlpha;
	GameObject txt_time;
	GameObject txt_size;
	GameObject txt_percent;
	GameObject txt_count;
	GameObject img_loading;
	GameObject img_square;
	GameObject img_square_alpha;
	public Color color = Color.gray;
	public Color text_color = Color.black;
	GameObject btn_skip;
	GameObject txt_info;
	GameObject txt_version;

	float squareSize = 100;
	private float margin = 50;
	private float insideMargin = 5;
	private float squareTime = 0.5f;
	private Vector2 posStretch = Vector2.zero;
	private Vector2 posAlpha = Vector2.zero;
	private Vector2 p = Vector2.zero;
	private Vector2 newP = Vector2.zero;
	private Vector2 recover = Vector2.zero;

	void OnEnable()
	{
		Instance = this;
	}

	void Init()
	{

		// first limits the lookups to the first Init, and fields that are already set are kept.
		if (first)
		{

			if (!txt_count)
				txt_count = transform.Find ("txt_count").gameObject;
			if (!txt_percent)
				txt_percent = transform.Find ("txt_percent").gameObject;
			if (!img_loading)
				img_loading = transform.Find ("img_loading").gameObject;
			if (!img_square)
				img_square = transform.Find ("img_square").gameObject;
			if (!img_square_alpha)
				img_square_alpha = transform.Find ("img_square_alpha").gameObject;
			if (!btn_skip)
				btn_skip = transform.Find ("btn_skip").gameObject;
			if (!txt_info)
				txt_info = transform.Find ("txt_info").gameObject;
			if (!txt_time)
				txt_time = transform.Find ("txt_time").gameObject;
			if (!txt_size)
				txt_size = transform.Find ("txt_size").gameObject;
			
			first = false;
		}

		img_square.GetComponent<Image> ().color = color;
		img_square_alpha.GetComponent<Image> ().color = color;
		img_loading.GetComponent<Image> ().color = color;

		txt_version = transform.Find ("txt_version").gameObject;

		txt_version.GetComponent<Text> ().text = ("v" + Vars.version.ToString ("f2"));
		


		btn_skip.GetComponent<Button> ().interactable = true;
		Synchronization.Instance.progress = 0;

		txt_percent.GetComponent<Text> ().color = text_color;

		StartCoroutine (Synchronization.Instance.ping ());

	}


	void Update()
	{
		showLoading ();
		showSquare ();
	}

	void Reset()
	{
	}

	void showSquare()
	{
		// normTime comes from Function.getTimerNormalized with startSquareTime and squareTime; it
		// drives both the stretch and the fade of the current step.
		float normTime = Function.getTimerNormalized (startSquareTime, squareTime);

		float bMargin = margin;
		float tMargin = margin;
		float tfullsquare = squareSize;
		// With squareSize 100 and insideMargin 5, the small square is 45 units and one move is 55,
		// so a fully stretched square spans 45 + 55 = 100.
		float tsmallsquare = tfullsquare / 2 - insideMargin;
		float tMediumsquare = tfullsquare / 2 + insideMargin;
		// The starting positions are set once: the moving square at (50, 50) and the faded one a
		// move above, at (50, 105).
		if (posStretch == Vector2.zero && posAlpha == Vector2.zero) {
			posStretch = new Vector2 (bMargin, tMargin);
			posAlpha = new Vector2 (bMargin, tMargin + tMediumsquare);
		}

		// Steps 0 and 1 grow the square right and up from a fixed corner; steps 2 and 3 shift the
		// corner as they grow, so the square extends left and down instead.
		switch (step) {
		case 0:
			img_square.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (posStretch.x, posStretch.y);
			img_square.GetComponent<RectTransform> ().sizeDelta = new Vector2 (Mathf.Lerp (tsmallsquare, tfullsquare, normTime), tsmallsquare);
			break;
		case 1:
			img_square.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (posStretch.x, posStretch.y);
			img_square.GetComponent<RectTransform> ().sizeDelta = new Vector2 (tsmallsquare, Mathf.Lerp (tsmallsquare, tfullsquare, normTime));
			break;
		case 2:
			img_square.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (posStretch.x - Mathf.Lerp (tsmallsquare, tfullsquare, normTime) + tsmallsquare, posStretch.y);
			img_square.GetComponent<RectTransform> ().sizeDelta = new Vector2 (Mathf.Lerp (tsmallsquare, tfullsquare, normTime), tsmallsquare);
			break;
		case 3:
			img_square.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (posStretch.x, posStretch.y - Mathf.Lerp (tsmallsquare, tfullsquare, normTime) + tsmallsquare);
			img_square.GetComponent<RectTransform> ().sizeDelta = new Vector2 (tsmallsquare, Mathf.Lerp (tsmallsquare, tfullsquare, normTime));
			break;
		}
		img_square_alpha.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (posAlpha.x, posAlpha.y);
		img_square_alpha.GetComponent<RectTransform> ().sizeDelta = new Vector2 (tsmallsquare, tsmallsquare);
		// The faded copy at the previous spot goes from opaque to clear as normTime goes from 0 to
		// 1.
		img_square_alpha.GetComponent<Image> ().color = new Color (color.r, color.g, color.b,1.0f-normTime);


		// At the end of a step, the faded copy takes the old spot and the square moves 55 units in
		// that step's direction; the four steps (right, up, left, down) return it to the start,
		// then step wraps to 0.
		if (normTime >= 1) {
			posAlpha = posStretch;


			switch (step) {
			case 0:
				posStretch.x += tMediumsquare;
				break;
			case 1:
				posStretch.y += tMediumsquare;
				break;
			case 2:
				posStretch.x -= tMediumsquare;
				break;
			case 3:
				posStretch.y -= tMediumsquare;
				break;

			}
			startSquareTime = Time.realtimeSinceStartup;


			if (step == 3)
				step = 0;
			else
				step++;
		}
		if (txt_percent) {
			// Progress is read as a fraction, so 0.374 shows as 37.
			txt_percent.GetComponent<Text> ().text = Mathf.RoundToInt (Synchronization.Instance.progress*100).ToString ();
		}


	}

	public void showLoading()
	{

		if (WWWCall.w != null && WWWCall.w.progress != 0) {
			// Bar width is the screen width in canvas units times the request progress: 1080
			// pixels at scale 1.5 with progress 0.5 gives 360.
			img_loading.GetComponent<RectTransform> ().sizeDelta = new Vector2 (((Screen.width/Main.Instance.canvas.scaleFactor)) * WWWCall.w.progress, img_loading.GetComponent<RectTransform> ().sizeDelta.y);

		}
	}

	public void setError(string s)
	{
		txt_info.GetComponent<Text> ().text = s;	
	}

	public void setTexts()
	{
		Vars.setTexts (this.gameObject.name);
	}
}
