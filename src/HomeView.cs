/*
 * Shows the products of Vars.currentFamily. Init fills the page texts once, tints the header in
 * the family color, translates the title, loads the banner and rebuilds the product buttons.
 * productIsReady compares each product's resources with the files on disk. Clicking a ready
 * product opens the QUABETRO page; clicking an unready one starts its download when a connection
 * exists. Update fades the product row in and sends Escape back to the Family page.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HomeView : MonoBehaviour
{
	private float transition = 0.33f;
	private float alpha;
	private int depth;
	private float startHome = 1;
	private Rect langRect = new Rect (0, 0.5f, 0.8f, 0.25f);
	private string goTo = "";
	private bool lang;
	private bool first = true;
	private bool anim = true;
	float wFlag;
	bool destroyFlags;
	bool opacity;

	GameObject parentLine;
	GameObject btn_family;
	GameObject img_border;
	GameObject img_logo_color;
	GameObject img_banner;
	public GameObject loader;

	void Init()
	{
		System.GC.Collect ();
		Resources.UnloadUnusedAssets ();

		if (first) {
			// Entries whose key starts with this object's name, such as Home/txt_title for an
			// object named Home, are copied into the matching scene Text, with braces turned into
			// angle brackets so {b} becomes <b>.
			foreach (KeyValuePair<string, string> entry in Texts.GetDictionary()) {
				if (entry.Key.Split (new char[] { '/' }) [0] == gameObject.name) {
					if (GameObject.Find (entry.Key) != null) {
						GameObject.Find (entry.Key).GetComponent<Text> ().text = entry.Value.Replace("{","<").Replace("}",">");
					}
				}
			}
			first = false;
		}
	


		startHome = Time.realtimeSinceStartup;
		Vars.langs.FindAll(x => !x.isDisabled());

		parentLine = transform.Find ("img_parent_line1").gameObject;
		// The row starts fully transparent; setting opacity to true later lets Update fade it to
		// 1.
		parentLine.GetComponent<CanvasGroup> ().alpha = 0;

		btn_family = transform.Find ("btn_family").gameObject;
		img_border = transform.Find ("img_border").gameObject;
		img_logo_color = transform.Find ("img_logo_color").gameObject;
		img_banner = img_border.transform.Find ("img_mask/img_banner").gameObject;

		StartCoroutine (loadFamilySprite ());

		btn_family.GetComponent<Image> ().color = Vars.currentFamily.getColor();
		img_border.GetComponent<Image> ().color = Vars.currentFamily.getColor();
		img_logo_color.GetComponent<Image> ().color = Vars.currentFamily.getColor();

		string title = Vars.currentFamily.getName ();
		foreach (FamilyName fn in Vars.familiesNames) {
			if (fn.getLangId () == Vars.currentLang.getId () && fn.getFamilyId () == Vars.currentFamily.getId ()) {
				title = fn.getName ();
			}
		}
		btn_family.transform.Find ("txt_title").GetComponent<Text> ().text = title;

		anim = false;

		opacity = true;

		createProducts ();
	}

	public IEnumerator loadFamilySprite()
	{

		Texture2D t = null;

		Resource resource = Resource.GetResource(Vars.currentFamily.getBannerResourceId());
		string filePath = WWWCall.dataFolder + resource.getId() + "/" + resource.getFilename ();

		// Waits until IOData.LoadTexture hands the texture back through the callback into t before
		// building the sprite.
		yield return StartCoroutine (IOData.LoadTexture (filePath, (Texture2D value) => { t = value; }));

		img_banner.GetComponent<Image> ().sprite = Function.GetSprite (t);

		img_banner.GetComponent<RectTransform> ().anchoredPosition = Vector2.zero;

		float scaleF = Main.Instance.canvas.scaleFactor;

		Vector2 vector2 = new Vector2 (t.width, t.height);
		// Scales the banner to the screen height in canvas units: a 1000-pixel texture on a
		// 2000-pixel screen at scale factor 2 gives ratio 1 and a size of 1000 units, which covers
		// 2000 pixels.
		float ratio = (vector2.y / Screen.height) * Main.Instance.canvas.scaleFactor;
		img_banner.GetComponent<RectTransform> ().sizeDelta = vector2 / ratio;
	}



	public void createProducts()
	{

		foreach (Transform child in parentLine.transform)
		{
			Destroy (child.gameObject);
		}

		// Only enabled products of the current family get a button.
		foreach (Product p in Vars.products) {
			if (p.getFamilyId () == Vars.currentFamily.getId ()) {

				Debug.Log (p.getName() + " * " + p.isDisabled());

				if (p.isDisabled() == false) 
				{
					Product currentProduct = p;
					GameObject tmp;
					tmp = Instantiate (Resources.Load ("prefabs/btn_product"), Vector3.zero, Quaternion.identity) as GameObject;
					tmp.name = "product_" + p.getId ().ToString ();

					tmp.transform.Find ("img_border").GetComponent<Image> ().color = Vars.currentFamily.getColor();
					// Passes 0.5 instead of 1 to getColor only when the product is not ready and
					// there is no connection, which is also the only case where the button is not
					// interactable; a trailing * marks an unready product.
					tmp.transform.Find ("img_title").GetComponent<Image> ().color = Vars.currentFamily.getColor(productIsReady(p) || WWWCall.hasConnection?1:0.5f);
					tmp.transform.Find ("img_title/txt_title").GetComponent<Text> ().text = productIsReady(p)?p.getName():p.getName() + "*";

					if (p.getSprite () != null) {
						tmp.transform.Find ("img_border/img_product").GetComponent<Image> ().sprite = p.getSprite ();
					}

					tmp.GetComponent<Button> ().interactable = productIsReady(p) || WWWCall.hasConnection;

					tmp.transform.SetParent (parentLine.transform, false);

					tmp.GetComponent<Button> ().onClick.AddListener (delegate {
						// Readiness is checked again at click time, so a product downloaded after
						// the row was built opens directly.
						if (productIsReady (p)) {
							Main.Instance.goToPage ("QUABETRO");
							QUABETROView.Instance.openLoading ();
							QUABETROView.Instance.loadProductCo (currentProduct);
						}
						else if (WWWCall.hasConnection) {
							loader.SetActive (true);
							StartCoroutine (Synchronization.Instance.downloadRessourcesFilesFromProductId (p.getId (),loader));
						}
					});
				}
			}
		}
	}

	bool productIsReady(Product p)
	{
		// Starts as ready, so a product that lists no enabled resource counts as ready; any
		// listed, enabled resource whose file is missing or whose MD5 differs makes it unready.
		bool ready = true;


		List<int> resourceIds = p.getResourcesIds();
		foreach (Resource r in Vars.resources)
		{
			bool available = false;
			if (r.isDisabled () == false && resourceIds.Contains (r.getId ())) {
				available = true;
			}
			
			if (available)
			{
				string filePath = WWWCall.dataFolder + r.getId()+ "/" + r.getFilename();

				if(!IOData.Exists(filePath) || (IOData.Exists(filePath) && r.getMd5Hash() != IOData.getMd5(filePath))) // if the file have already been deleted or the hash is not the same
				{
					ready = false;
				}
			}
		}

		return ready;
	}

	public void createFakeItem(GameObject parent)
	{
		GameObject tmp;
		tmp = Instantiate (Resources.Load ("prefabs/btn_product"), Vector3.zero, Quaternion.identity) as GameObject;
		tmp.transform.SetParent (parent.transform, false);
		tmp.GetComponent<Image> ().color = new Color (1, 1, 1, 0);
		tmp.transform.Find ("img_banner/Text").GetComponent<Text> ().text = "";
		tmp.transform.Find ("img_product").GetComponent<Image> ().color = new Color (1, 1, 1, 0);
		tmp.transform.Find ("img_border").GetComponent<Image> ().color = new Color (1, 1, 1, 0);
		tmp.transform.Find ("img_banner").GetComponent<Image> ().color = new Color (1, 1, 1, 0);
	}

	void Update()
	{
		if (Input.GetKeyDown (KeyCode.Escape))
		{
			Main.Instance.goToPage ("Family");
		}
		if (opacity) {
			float a = parentLine.GetComponent<CanvasGroup> ().alpha;
			// Each frame covers a fraction of the remaining distance to 1, so the fade slows near
			// the end; it stops once alpha is within 0.01 of 1.
			parentLine.GetComponent<CanvasGroup> ().alpha = Mathf.Lerp (a, 1, (Time.deltaTime * Vars.transitionSpeed)/2);
			if (Mathf.Abs (a - 1) < 0.01f) {
				opacity = false;

			}
		}
	}

	void OnGUI()
	{
		GUI.skin = Main.Instance.skin;

	}

	void Reset()
	{
	}
}
