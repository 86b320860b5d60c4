/*
 * Fills the Dropdown_lang control with one option per language in Vars.langs, each with its name
 * and flag, and selects the current language. A new choice saves the language id under the lang
 * preference, applies it through Vars.setLang and rebuilds the Family view in that language.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LangDropdown : MonoBehaviour {

	GameObject menuDeroulant;

	List<Lang> langList = new List<Lang> ();
	Dropdown m_Dropdown;

	void OnEnable()
	{
		menuDeroulant = GameObject.Find("Dropdown_lang").gameObject;
		// The listener of the last enable goes first, so it neither fires during the refill nor
		// stays beside the new one.
		menuDeroulant.GetComponent<Dropdown> ().onValueChanged.RemoveAllListeners ();
		menuDeroulant.GetComponent<Dropdown> ().options.Clear ();
		langList.Clear ();
		foreach (Lang lang in Vars.langs) {
			Dropdown.OptionData option = new Dropdown.OptionData(lang.getName());

			Sprite sprite = Sprite.Create (lang.getFlag(), new Rect (0, 0, lang.getFlag ().width, lang.getFlag ().height), new Vector2 (0.5f, 0.5f));
			option.image = sprite;
			menuDeroulant.GetComponent<Dropdown> ().options.Add(option);
			// langList keeps the options in the same order, so the selected index maps back to a
			// Lang; right after the current language is added, its index is Count - 1.
			langList.Add (lang);
			if (Vars.currentLang == lang) {
				menuDeroulant.GetComponent<Dropdown> ().value = langList.Count -1;
			}
		}

		m_Dropdown = menuDeroulant.GetComponent<Dropdown> ();
		m_Dropdown.onValueChanged.AddListener(delegate {
			PlayerPrefs.SetString("lang",langList[m_Dropdown.value].getId().ToString());
			Vars.setLang(langList[m_Dropdown.value]);
			GameObject.Find("Family").GetComponent<FamilyView>().updateLang();
		});
	}

}
