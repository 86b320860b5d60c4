/*
 * Scene controller reached through the static Instance set in Awake. Start keeps the screen awake,
 * clears the cache, sets the data path, collects the canvas screens and opens the Intro or
 * Security page. goToPage and setState switch screens by name: the page held in Vars.state gets
 * Reset and is hidden, the new one is shown and gets Init, and entering QUABETRO outside home mode
 * loads the first product. downloadImage hands a resource's URL to a spawned downloader.
 */
using Paroxe.PdfRenderer;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Main : MonoBehaviour {
    public static Main Instance;

    public Canvas canvas;
    public GUISkin skin;

    public bool views;
    public bool perspective;
    public bool top;
    public bool side;
    public bool front;
    public bool feature;
    public bool info;
    public bool home;
    public bool security;

    public bool onHoldSend;

    public bool promptForPicture;

    [Range(1, 3)]
    public int platform = 1;
    public static bool rotationOnFeature = true;

    private float speedLoading = 0.2f;

    private GameObject btn_video;

    private GameObject cameraObject;
    private Camera cameraComponent;
    private Camera secondCameraComponent;

    private float startLoading;
    private int loadingIndex;

    public List<GameObject> screens;

    void Awake() {
        Instance = this;

    }

    // Use this for initialization
    void Start () {
        Screen.sleepTimeout = (int)SleepTimeout.NeverSleep;
        Caching.ClearCache();
        IOData.setPath();

        // Screens must be collected before goToPage, since setState searches this list.
        setupScreens();

        if (!security) {
            goToPage ("Intro");
        } else {
            goToPage ("Security");
        }

        cameraComponent = GetComponent<Camera>();
        Vars.eventSystem = GameObject.Find("EventSystem").GetComponent<UnityEngine.EventSystems.EventSystem>();
    }

    // Update is called once per frame
    void Update () {

        switch (Vars.state) {
            case "Intro":
                break;
            case "Home":
                break;
            case "QUABETRO":
                break;
        }
    }

    public void setupScreens () {
        screens = new List<GameObject> ();

        canvas = GameObject.Find ("Canvas").GetComponent<Canvas> ();

        foreach(Transform t in canvas.transform) {
            screens.Add(t.gameObject);
        }

        foreach (GameObject screen in screens) {
            // Overlay, Background and Loading keep their state; every other direct child of the
            // Canvas starts hidden until goToPage shows it.
            if (screen.name != "Overlay" && screen.name != "Background" && screen.name != "Loading") {
                screen.SetActive (false);
            }
        }
    }

    public void setLang(string langId) {
        Vars.lang = langId;
        // langId must hold an integer or int.Parse throws FormatException; Vars.lang keeps the raw
        // string.
        Vars.currentLang = Lang.GetLang(int.Parse(langId));
        Vars.setLang(Vars.currentLang);
        goToPage (Instance.home ? "Home" : "QUABETRO");
    }

    public void goToPage (string s) {
        switch (Vars.state) {
            case "Intro":
                break;
            case "Home":
                break;
            case "QUABETRO":
                break;
        }

        // The old page is hidden before the new one is shown, so going to the current page sends
        // it Reset and then Init.
        Vars.previousState = Vars.state;

        setState ( Vars.previousState, false);

        Vars.state = s;

        setState ( Vars.state, true);

        switch (s) {
            case "Intro":
                break;
            case "Home":
                break;
            case "QUABETRO":
                // Only when products exist and home mode is off does entering QUABETRO open the
                // loading view and load the first product.
                if (Vars.products.Count > 0 && !Instance.home) {
                    QUABETROView.Instance.openLoading ();
                    QUABETROView.Instance.loadProductCo (Vars.products.FirstOrDefault());
                }
                break;
        }
    }

    public void quit () {
        Application.Quit ();
    }

    public void setSecondCamera (bool b) {
    }

    public void setState (string s, bool b) {
        // An empty name is skipped; any other name must match a screen gathered by setupScreens,
        // or go is null and the next access throws.
        if (s!="") {
            GameObject go = screens.Find (x => x.name == s);

            if (b) {
                // The activeSelf checks make repeated calls harmless: Init only goes to a hidden
                // screen and Reset only to a shown one.
                if (!go.activeSelf) {
                    go.SetActive (b);
                    // SendMessage by default logs an error when no component has the method.
                    go.SendMessage ("Init");
                }
            } else {
                if (go.activeSelf) {
                    go.SendMessage ("Reset");
                    go.SetActive (b);
                }
            }
        }
    }

    public void downloadImage (int resourceId, Image image) {
        Resource r = Resource.GetResource (resourceId);
        downloadImage (r, image);
    }

    public void downloadImage (Resource r, Image image) {
        // Each download spawns its own prefab instance, which receives the resource URL and the
        // Image to fill.
        GameObject go = Instantiate (Resources.Load ("prefabs/download_image") as GameObject);
        go.GetComponent<DownloadImage> ().startDownload (r.getUrl(), image);
    }
}
