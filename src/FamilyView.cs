/*
 * Builds the family selection screen as a row of colored buttons, one per entry of Vars.families,
 * each titled in the current language. Clicking a button stores that family in Vars.currentFamily
 * and opens the Home page. When WWWCall reports a connection and needSynch finds a missing or
 * changed resource, a gray extra button shows the loader and starts a full resource download.
 * parentLine is assigned only in Init, so Init must run before updateLang or createFamilies
 * rebuild the row.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class FamilyView : MonoBehaviour
{


	private GameObject parentLine;
	private GameObject txt_version;
	private GameObject btnLangSetting;
	public GameObject loader;


	/// <summary>
	/// Finds parentLine before createFamilies needs it; the version text shows Vars.version with
	/// two decimals, so 1.5 becomes v1.50.
	/// </summary>
	void Init()
	{
		parentLine = transform.Find ("img_parent_line1").gameObject;
		txt_version = transform.Find ("txt_version").gameObject;

		txt_version.GetComponent<Text> ().text = ("v" + Vars.version.ToString ("f2"));




		createFamilies ();
		updateLang ();
	}

	public void updateLang()
	{
		// The button is looked up again on each call, and its sprite is rebuilt from the current
		// language's flag texture with a centered pivot.
		btnLangSetting = transform.Find ("btn_lang_setting").gameObject;



		Sprite sprite = Sprite.Create (Vars.currentLang.getFlag (), new Rect (0, 0, Vars.currentLang.getFlag ().width, Vars.currentLang.getFlag ().height), new Vector2 (0.5f, 0.5f));
		btnLangSetting.GetComponent<Image> ().sprite = sprite;

		createFamilies ();
	}

	public void createFamilies()
	{

		// Clears earlier buttons so repeated calls do not stack duplicates; Destroy only takes
		// effect at the end of the frame.
		foreach (Transform child in parentLine.transform)
		{
			Destroy (child.gameObject);
		}
		int i = 0;
		foreach (Family f in Vars.families) {
			GameObject tmpFamilvyViewRef;
			tmpFamilvyViewRef = Instantiate (Resources.Load ("prefabs/btn_family_parent"), Vector3.zero, Quaternion.identity) as GameObject;
			tmpFamilvyViewRef.name = "famiily_"+f.getId ().ToString ();
			tmpFamilvyViewRef.transform.Find ("btn_family").GetComponent<Image> ().color = f.getColor ();
			string title = f.getName ();

			// The stored name is the fallback; a FamilyName matching both the current language and
			// this family replaces it, and if several match, the last one wins.
			foreach (FamilyName fn in Vars.familiesNames) {
				if (fn.getLangId () == Vars.currentLang.getId () && fn.getFamilyId () == f.getId ()) {
					title = fn.getName ();
				}
			}

			tmpFamilvyViewRef.transform.Find ("btn_family/txt_title").GetComponent<Text> ().text = title;

			tmpFamilvyViewRef.transform.Find ("btn_family").GetComponent<Button> ().interactable = true;
			tmpFamilvyViewRef.transform.SetParent (parentLine.transform, false);

			// Each button shifts 31 units further left per index, so the third family (i = 2) sits
			// at x = -62.
			tmpFamilvyViewRef.transform.Find ("btn_family").GetComponent<RectTransform> ().anchoredPosition = new Vector2 ((-31) * i, tmpFamilvyViewRef.GetComponent<RectTransform> ().anchoredPosition.y);

			// foreach gives each iteration its own f, so each button's handler keeps its own
			// family.
			tmpFamilvyViewRef.transform.Find ("btn_family").GetComponent<Button> ().onClick.AddListener (delegate
			{
				Vars.currentFamily = f;
				Main.Instance.goToPage ("Home");
			});
			i++;
		}

		Debug.Log (WWWCall.hasConnection);
		if (WWWCall.hasConnection && needSynch()) {
			GameObject tmpFamilvyViewRef;
			tmpFamilvyViewRef = Instantiate (Resources.Load ("prefabs/btn_family_parent"), Vector3.zero, Quaternion.identity) as GameObject;
			tmpFamilvyViewRef.name = "DlAllRessources";
			tmpFamilvyViewRef.transform.Find ("btn_family").GetComponent<Image> ().color = Color.gray;
			string title = ((Vars.currentLang.getId () == 1 ? "Synchroniser les \nressources" : "Synchronize \nresources")).ToUpper ();

			tmpFamilvyViewRef.transform.Find ("btn_family/txt_title").GetComponent<Text> ().text = title;

			tmpFamilvyViewRef.transform.Find ("btn_family").GetComponent<Button> ().interactable = true;
			tmpFamilvyViewRef.transform.SetParent (parentLine.transform, false);

			// Placed two slots beyond the next family position, so with three families it sits at
			// x = -31 * 5 = -155.
			tmpFamilvyViewRef.transform.Find ("btn_family").GetComponent<RectTransform> ().anchoredPosition = new Vector2 ((-31) * (i + 2), tmpFamilvyViewRef.GetComponent<RectTransform> ().anchoredPosition.y);


			tmpFamilvyViewRef.transform.Find ("btn_family").GetComponent<Button> ().onClick.AddListener (delegate {
				loader.SetActive (true);
				// Passes -1 as the product id together with the loader that was just shown.
				StartCoroutine (Synchronization.Instance.downloadRessourcesFilesFromProductId (-1,loader));
			});
		}

	}

	/// <summary>
	/// Returns true as soon as any enabled resource that applies to this platform is missing or fails its
	/// MD5 check; an empty resource list yields false.
	/// </summary>
	bool needSynch()
	{
		bool needSynch = false;
	
			foreach (Resource r in Vars.resources)
			{
                string filePath = WWWCall.dataFolder + r.getId() + "/" + r.getFilename();
                bool available = false;
                // Resources whose type is not 15 are always checked; type 15 ones are checked only
                // where their platform value matches the running platform.
                if (r.getResourceTypeId() != 15)
                {
                    available = true;
                }
                else
                {
                    // Platform 0 applies everywhere; 1, 2 and 3 match Windows player, Android and
                    // iPhone, and the Windows editor checks every type 15 resource.
                    if (r.getPlatform() == 0)
                    {
                        available = true;
                    }
                    else if (r.getPlatform() == 1 && Application.platform == RuntimePlatform.WindowsPlayer)
                    {
                        available = true;
                    }
                    else if (Application.platform == RuntimePlatform.WindowsEditor)
                    {
                        available = true;
                    }
                    else if (r.getPlatform() == 2 && Application.platform == RuntimePlatform.Android)
                    {
                        available = true;
                    }
                    else if (r.getPlatform() == 3 && Application.platform == RuntimePlatform.IPhonePlayer)
                    {
                        available = true;
                    }
                }
            

                // The loop keeps going after a mismatch, so every applicable file is hashed on
                // each call.
                if (available && !r.isDisabled())
				{					
					if(!IOData.Exists(filePath) || (IOData.Exists(filePath) && r.getMd5Hash() != IOData.getMd5(filePath))) // if the file have already been deleted or the hash is not the same
					{
						needSynch = true;
					}
				}


			}
		

		return needSynch;
	}

	void Reset()
	{
	}
}
