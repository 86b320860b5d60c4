/*
 * Holds the global application state: the database handle, the lists loaded from its tables, and
 * the language, media and screen-state strings. Once dbb is set, setTables loads every table,
 * checks the saved language against the lang table and calls setLang. setLang refills the Texts
 * dictionary and rebuilds each product's resource, linked-product and interest-point lists for
 * that language. setTexts then pushes translations for one page into UI Text components found by
 * name.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine.UI;
using Paroxe.PdfRenderer;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.Rendering;

public static class Vars{
	public static float version = 3;
	public static Database dbb;
	public static List<Resource> toSend;
	public static List<Resource> resources;
	public static List<Product> products;
	public static List<Lang> langs;
	public static List<Texts> texts;
	public static List<ProductResource> productResources;
	public static List<InterestPoint> interestPoints;
	public static List<InterestPointResource> interestPointResources;
	public static List<Family> families;
	public static List<FamilyName> familiesNames;
	public static List<ProductAssetBundle> productAssetBundles;
	/// <summary>
	/// Read once at class initialization; empty when no language was ever saved.
	/// </summary>
	public static string lang = PlayerPrefs.GetString ("lang");
	public static string media = "1";
	public static string defaultLang = "1";
	public static string defaultMedia = "1";
	public static bool debug = false;
	public static bool testPrompt = false;
	public static bool _lock = false;
	public static float timeStep = .02f;
	public static float targetWidth = 1024f;
	public static int nbCarousel = 1;
	public static float transitionSpeed = 15f;
	public static bool hasConnection = false;
	public static bool loggedIn = false;
	public static bool errorLogin = false;
	public static bool errorPassword = false;
	public static bool sound = true;
	public static Product selectedProduct;
	public static string path = "";
	public static GameObject gallery;
	public static GameObject coverFlow;
	public static string pathPictureToSend = "";
	public static Rect rectZero = new Rect(0,0,0,0);
	/// <summary>
	/// Uses the screen size at class initialization; setTables recomputes it.
	/// </summary>
	public static Rect fullScreen = new Rect(0,0,Screen.width,Screen.height);
	public static void setResources(){
                resources = dbb.getTable("resource").getOccurrences<Resource>();
                toSend = new List<Resource>();
	}
	public static void setTexts(string pageName){
        Debug.Log("Setting texts for " + pageName);
        if(Texts.GetDictionary() != null){
			foreach(KeyValuePair<string, string> kv in Texts.GetDictionary()) {
				// Keys look like "Page/Object": the first segment picks the page, and the whole
				// key is passed to GameObject.Find, where the slash makes it a hierarchy path, so
				// "Home/Title" targets Title under a root named Home.
				if((kv.Key.Split("/" [0])[0] == pageName)
					&& GameObject.Find(kv.Key) != null) {
					GameObject.Find (kv.Key).GetComponent<Text> ().text = Function.returnHtml (kv.Value);
				}
			}
		}
	}
	public static Lang currentLang = null;
	public static Family currentFamily = null;
	public static string previousState = "Intro";
	public static string state = "Intro";
	public static string nextState = "";
	public static EventSystem eventSystem = null;
	public static void setTables(){
		langs = dbb.getTable ("lang").getOccurrences<Lang>();
		bool ok = false;
		// If no lang row's id matches the saved value, defaultLang is used and written back to
		// PlayerPrefs, so a stale saved id is replaced.
		foreach(Lang l in Vars.langs){
			if(l.getId().ToString() == lang){
				defaultLang = lang;
				ok = true;
			}
		}
		if (!ok) {
			PlayerPrefs.SetString ("lang", defaultLang);
			lang = defaultLang;
		}
		texts = dbb.getTable ("text").getOccurrences<Texts> ();
		products = dbb.getTable ("product").getOccurrences<Product>();
		interestPoints = dbb.getTable ("interestPoint").getOccurrences<InterestPoint>();
		interestPointResources = dbb.getTable ("interestPointResource").getOccurrences<InterestPointResource>();
		productResources = dbb.getTable ("productResource").getOccurrences<ProductResource>();
		families= dbb.getTable ("family").getOccurrences<Family>();
		productAssetBundles = dbb.getTable ("productAssetBundle").getOccurrences<ProductAssetBundle>();
		familiesNames= dbb.getTable ("familyName").getOccurrences<FamilyName>();

		if (media == "") {
			media = defaultMedia;
		}
		// Int32.Parse throws if lang is not numeric.
		currentLang = Lang.GetLang (Int32.Parse (lang));
		setLang (currentLang);
		fullScreen = new Rect(0,0,Screen.width,Screen.height);
    }
	public static void setPath(){
		path = Application.persistentDataPath + "/";
	}
	public static void setLang(Lang l){
		currentLang = l;
		Texts.Reset ();
		foreach(Texts t in texts){
			// Takes rows for the chosen language plus rows with language id 0, which are shared by
			// all languages.
			if (t.getLangId() == l.getId() || t.getLangId() == 0) {
				Texts.Add (t.getKey(), t.getValue());
			}

		}
		foreach(Product p in Vars.products){
			p.resetList ();
			foreach (ProductResource pr in productResources) {
				if (pr.getProductId() == p.getId()) {
					if (pr.getResourceId() > 0) {
						Resource r = Resource.GetResource (pr.getResourceId());
						Resource rt = null;
						// A zero thumbnail id leaves rt null, but rt is still added so each
						// thumbnail list stays index-aligned with its image, PDF or video list.
						if(pr.getThumbnailResourceId() != 0)
						{
							rt = Resource.GetResource (pr.getThumbnailResourceId());
						}
						// Skips resources that are missing or belong to another language; id 0
						// again means all languages.
						if(r == null || ((r.getLangId() != 0 && r.getLangId() != l.getId()))){
							continue;
						}
						// The resource type id picks the target list; types not listed are
						// ignored.
						switch (r.getResourceTypeId ()) {
						case 8:
							p.info.Add (r);
							break;
						case 1:
							p.images.Add (r);
							p.imagesThumbnail.Add (rt);
							break;
						case 2:
							p.pdfs.Add (r);
							p.pdfsThumbnail.Add (rt);
							break;
						case 3:
							p.videos.Add (r);
							p.videosThumbnail.Add (rt);
							break;
						case 13:
							p.forms.Add (r);
							break;
						default:
							break;
						}

					} else if (pr.getLinkProductId() > 0) {
						// Rows without a resource id but with a link product id add the linked
						// product.
						p.products.Add (Product.GetProduct (pr.getLinkProductId()));
					}
				}
			}
			foreach (InterestPoint ip in interestPoints) {
				if (ip.getProductId() == p.getId()) {
					foreach (InterestPointResource ipr in interestPointResources) {
						if (ipr.getInterestPointId() == ip.getId()) {
							if (ipr.getLangId() == 0 || ipr.getLangId() == l.getId()) {
								// One entry per matching resource row, each with its own resource id.
								InterestPoint entry = ip.Instantiate<InterestPoint>(ip.getFields());
								entry.setResourceId(ipr.getResourceId());
								p.interestPoints.Add (entry);
							}
						}
					}
				}
			}
		}
	}


	public static string returnHtml(string s){
		return  s.Replace("{", "<").Replace("}", ">");
	}
	public static object[] addObjectToArray(object[] array, UnityEngine.Object obj){
		// Every element of array must be a UnityEngine.Object, because the copy's runtime type is
		// UnityEngine.Object[] and array covariance throws ArrayTypeMismatchException otherwise;
		// the input array is not changed.
		object[] tmpArray = new UnityEngine.Object[array.Length + 1];
		for (int i = 0; i < array.Length; i++) {
			tmpArray [i] = array [i];
		}
		tmpArray [array.Length] = obj;
		array = new UnityEngine.Object[tmpArray.Length];
		for (int j = 0; j < array.Length; j++) {
			array [j] = tmpArray [j];
		}
		return array;
	}
	public static object[] removeObjectFromArray(object[] array, int index){
		object[] tmpArray = new UnityEngine.Object[array.Length];
		for (int i = 0; i < array.Length; i++) {
			tmpArray [i] = array [i];
		}
		// Shifts everything after index one place left, then copies all but the last slot, so [a,
		// b, c] with index 1 gives [a, c]; an empty array makes the shorter allocation throw.
		for (int i = index; i < array.Length-1; i++) {
			tmpArray [i] = tmpArray [i + 1];
		}
		array = new UnityEngine.Object[tmpArray.Length-1];
		for (int j = 0; j < array.Length; j++) {
			array [j] = tmpArray [j];
		}
		return array;
	}
}
