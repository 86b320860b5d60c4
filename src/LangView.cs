/*
 * Lists every language in Vars.langs as a flag button each time the view is enabled, clearing the
 * previous buttons first. Clicking one saves its id under the lang preference, applies it, opens
 * the Family page, refreshes that view's language and hides this view.
 */
using UnityEngine;
using UnityEngine.UI;

public class LangView : MonoBehaviour
{


	GameObject parentLine;
	GameObject mainCam;
	GameObject langView_go;
	GameObject familyView_go;

	/// <summary>
	/// The references are taken in Awake so that OnEnable, which runs after it on activation, can
	/// use them.
	/// </summary>
	void Awake()
	{
		parentLine = transform.Find ("lang_parent_line").gameObject;

		mainCam = GameObject.Find ("Main Camera");
		familyView_go = GameObject.Find ("Family");
		langView_go = gameObject;
	}

	void OnEnable()
	{
		foreach (Transform child in parentLine.transform)
		{
			Destroy (child.gameObject);
		}

		foreach (Lang l in Vars.langs) {
			GameObject btn_lang = Instantiate ((Resources.Load ("prefabs/btn_lang") as GameObject), Vector3.zero, Quaternion.identity);
			btn_lang.transform.SetParent (parentLine.transform, false);

			Sprite sprite = Sprite.Create (l.getFlag (), new Rect (0, 0, l.getFlag ().width, l.getFlag ().height), new Vector2 (0.5f, 0.5f));
			btn_lang.GetComponent<Image> ().sprite = sprite;
			btn_lang.transform.Find ("Text").GetComponent<Text> ().text = l.getName ();


			btn_lang.GetComponent<Button> ().onClick.AddListener (delegate {
				
				PlayerPrefs.SetString("lang",l.getId().ToString());
				Vars.setLang(l);
				mainCam.GetComponent<Main>().goToPage("Family");
				familyView_go.GetComponent<FamilyView>().updateLang();
				langView_go.SetActive(false);
			});
		}
	}
}
