/*
 * Drives the product viewing screen. It loads a product's 3D model from a per-platform asset
 * bundle and places interest points on it. It also fills the side menu with media buttons, opens
 * image popups and a swipeable image gallery, and composes an email listing queued resources. Init
 * caches scene objects on its first run and refreshes colours, buttons and popups on every run.
 * The loadProduct coroutine then replaces the model, waits for setPictures to load sprites, and
 * only then builds the media list. The cut, tx and transparent flags, together with the model and
 * bundle fields, are shared by the visual toggles, the split slider and the reload path.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Paroxe.PdfRenderer;

public class QUABETROView : MonoBehaviour {
    /// <summary>
    /// Set in Awake to the most recently awakened view. The media-button lambdas and other scripts
    /// reach this screen through it.
    /// </summary>
    public static QUABETROView Instance;

    /// <summary>
    /// The views grid is cached by Init. The features grid is only looked up lazily in setCellSize;
    /// both are sized there by their active child counts.
    /// </summary>
    GameObject views;
    GameObject features;
    bool displayMedia;

    GameObject btn_info, btn_s3d, btn_help, btn_feature, btn_cut, btn_transparent, btn_switch, btn_plural, btn_home, btn_photo, btn_send;
    GameObject txt_title, slider_split, light_front;

    /// <summary>
    /// Guards the one-time lookups and listener registration in Init, so listeners are not added
    /// twice on later runs.
    /// </summary>
    private bool first = true;
    /// <summary>
    /// Set by toggleTransparent just before it reloads the product. Read and cleared at the end of
    /// loadProduct to restore the saved camera.
    /// </summary>
    private bool setLastCameraState;
    /// <summary>
    /// cut and tx decide which mesh parts updateVisual shows. transparent is flipped by
    /// toggleTransparent and cleared by loadProduct. gallery is only written by setGallery.
    /// </summary>
    bool gallery, transparent, tx, cut;
    float maxAlpha = 0.5f;
    float timeStep = 0.1f;

    /// <summary>
    /// Compared in loadProduct: textures of the current selection are flushed only when a different
    /// product is loaded.
    /// </summary>
    Product lastProduct;

    bool loading = false;

    /// <summary>
    /// Holder reused for each button created in setListener.
    /// </summary>
    private Button b;

    private GameObject model;

    private GameObject img_raycast;
    private GameObject scroller;
    private GameObject img_spinner;
    HorizontalScrollSnap snapper;

    float startTimeStep, angle;

    /// <summary>
    /// The loaded model's BoxCollider. toggleInterestPoint switches it when zoom mode changes.
    /// </summary>
    private UnityEngine.Collider cameraCollider;
    /// <summary>
    /// The asset bundle of the current model. It is unloaded with true before each new load, which
    /// also destroys every object loaded from it.
    /// </summary>
    private AssetBundle bundle;
    /// <summary>
    /// Prefab taken from the bundle; the scene model is an instance of it.
    /// </summary>
    private GameObject go;

    /// <summary>
    /// Handed to OpenMedia whenever a PDF button in the media list is clicked.
    /// </summary>
    public GameObject pdfViewerGo;
    public PDFViewer pdfViewer;

    private void Awake()
    {
        Instance = this;
    }

    private void Init()
    {
        // Decides whether loadProduct builds the media button list or hides the scrollbar.
        displayMedia = Vars.media == "1";

        // Frees memory left by a previous screen before new UI and textures are set up.
        System.GC.Collect();
        Resources.UnloadUnusedAssets();

        if (first)
        {

            //replace texts
            foreach (KeyValuePair<string, string> entry in Texts.GetDictionary())
            {
                // A text entry applies only when the first segment of its key equals this object's
                // name and the full key resolves to an active object. For example, key "X/a/b" is
                // used only when this object is named "X".
                if(entry.Key.Split('/')[0] == this.gameObject.name && GameObject.Find(entry.Key) != null)
                {
                    // Braces in stored texts become angle brackets so Unity rich text tags can be
                    // kept in the data. For example, "{b}Hi{/b}" becomes "<b>Hi</b>".
                    GameObject.Find(entry.Key).GetComponent<Text>().text = entry.Value.Replace("{", "<").Replace("}", ">");
                }
            }

            // The scroller is cached before being deactivated, because GameObject.Find cannot find
            // inactive objects. setupGalleryCo and closeGallery depend on this cached reference.
            if (scroller == null)
            {
                scroller = GameObject.Find("Scroller");
            }
            snapper = scroller.GetComponent<HorizontalScrollSnap>();
            scroller.SetActive(false);

            // Each toolbar button is shown only when the matching Main flag is on. A button hidden
            // here can no longer be found by name with GameObject.Find.
            GameObject.Find("btn_perspective").SetActive(Main.Instance.perspective);
            GameObject.Find("btn_top").SetActive(Main.Instance.top);
            GameObject.Find("btn_side").SetActive(Main.Instance.side);
            GameObject.Find("btn_front").SetActive(Main.Instance.front);
            GameObject.Find("btn_photo").SetActive(Main.Instance.promptForPicture);

            views = GameObject.Find("views");

            btn_send = GameObject.Find("btn_send");

            btn_feature = GameObject.Find("btn_feature");
            btn_feature.SetActive(Main.Instance.feature);

            btn_home = GameObject.Find("btn_home");
            btn_s3d = GameObject.Find("btn_s3d");
            btn_info = GameObject.Find("btn_info");

            btn_help = GameObject.Find("btn_help");
            // When promptForPicture is false this lookup returns null, because the button was
            // deactivated a few lines above.
            btn_photo = GameObject.Find("btn_photo");

            img_raycast = GameObject.Find("img_raycast");
            img_spinner = GameObject.Find("img_spinner");

            btn_cut = GameObject.Find("btn_cut");
            btn_transparent = GameObject.Find("btn_transparent");
            btn_switch = GameObject.Find("btn_switch");
            btn_plural = GameObject.Find("btn_plural");

            // transform.Find searches relative to this object and also reaches inactive children.
            txt_title = transform.Find("img_title/txt_title").gameObject;

            btn_home.SetActive(Main.Instance.home);
            views.SetActive(Main.Instance.views);
            btn_send.SetActive(Main.Instance.onHoldSend);

            slider_split = GameObject.Find("slider_split");
            slider_split.GetComponent<Slider>().value = 0;

            // The black raycast image stays hidden until setupGalleryCo opens the gallery.
            img_raycast.GetComponent<Image>().color = Color.black;
            img_raycast.SetActive(false);

            light_front = GameObject.Find("light_front");

            bool find = false;
            // Adds one help listener for each resource of type 9 whose language id is 0 or the
            // current language. The button stays visible only if at least one resource matched.
            foreach (Resource r in Vars.resources)
            {
                if(r.getResourceTypeId() == 9)
                {
                    if (r.getLangId() == 0 || r.getLangId() == Vars.currentLang.getId())
                    {
                        int resourceId = r.getId();
                        btn_help.GetComponent<Button>().onClick.AddListener(() => { createPopup(resourceId); });

                        find = true;
                    }
                }
            }
            btn_help.SetActive(find);

            find = false;
            // The same scan for type 12 resources feeds the s3d button. Showing that button also
            // requires Main.Instance.info.
            foreach (Resource r in Vars.resources)
            {
                if (r.getResourceTypeId() == 12)
                {
                    if (r.getLangId() == 0 || r.getLangId() == Vars.currentLang.getId())
                    {
                        int resourceId = r.getId();
                        btn_s3d.GetComponent<Button>().onClick.AddListener(() => { createPopupS3d(resourceId); });
                        find = true;
                    }
                }
            }
            btn_s3d.SetActive(find && Main.Instance.info);

            setBtnSend();

            first = false;
        }

        // Runs on every Init so the colours follow the current family even after the first setup.
        setColors();

        if (Vars.selectedProduct != null)
        {
            btn_info.SetActive(Vars.selectedProduct.info.Count > 0);
        }
        else
        {
            btn_info.SetActive(false);
        }

        //generals
        setPhotoTaken("", true);

        closePopups();

        // Puts the split slider back to its start position on every Init.
        slider_split.GetComponent<Slider>().value = 0;
    }

    private void setColors()
    {
        // Passing true also returns ButtonHover components on inactive children, so hidden buttons
        // get the colour too.
        ButtonHover[] colorBtns = GetComponentsInChildren<ButtonHover>(true);

        // Colour index 1 of the current family is used for both the title background and every
        // hover button.
        txt_title.transform.parent.GetComponent<Image>().color = Vars.currentFamily.getColor(1);

        foreach (ButtonHover bh in colorBtns)
        {
            bh.setColor(Vars.currentFamily.getColor(1));
        }
    }


    void Reset()
    {
    }

    /// <summary>
    /// Scrubs the model's "split" clip to the slider value: it sets normalizedTime, plays, samples
    /// the pose and stops, so the model freezes at that point. The value is used directly as
    /// normalized time, so 0 is the clip start and 1 its end. Any model with an Animation must have
    /// a clip named "split".
    /// </summary>
    public void onSliderChange()
    {
        if(model != null && model.GetComponent<Animation>() != null)
        {
            Animation ani = model.GetComponent<Animation>();
            if (ani != null)
            {
                float valueChanged = slider_split.GetComponent<Slider>().value;

                if (Vars.selectedProduct.getId() == 7) //BEND TAPERS
                {
                    GameObject bend_taper = model.transform.Find("AxIn BEND_taper").gameObject;
                }

                string animation_name = "split";

                ani[animation_name].normalizedTime = valueChanged;
                ani.Play(animation_name);
                ani.Sample();
                ani.Stop();
            }
        }
    }

    /// <summary>
    /// The send button is enabled when resources are queued or a picture path is stored. When
    /// disabled it is drawn grey at half alpha. It is found by name each time, so it must be
    /// active.
    /// </summary>
    public void setBtnSend()
    {
        if (Main.Instance.onHoldSend)
        {
            bool find = Vars.toSend.Count > 0 || Vars.pathPictureToSend != "";
            GameObject.Find("btn_send").GetComponent<Button>().interactable = find;
            GameObject.Find("btn_send/Image").GetComponent<Image>().color = find ? new Color(1, 1, 1) : new Color(.5f, .5f, .5f, .5f);
        }
    }

    /// <summary>
    /// With setup false, the given path is stored and "" clears it. While a path is stored, the
    /// photo button is disabled and greyed and its taken mark is opaque. Clearing the path reverses
    /// both. The send button is refreshed last because a stored picture counts as something to
    /// send.
    /// </summary>
    public void setPhotoTaken(string path, bool setup = false)
    {
        if (Main.Instance.promptForPicture)
        {
            if (!setup)
                Vars.pathPictureToSend = path;

            bool find = Vars.pathPictureToSend != "";
            GameObject.Find("btn_photo").GetComponent<Button>().interactable = !find;
            if(GameObject.Find("btn_photo/Image") != null)
                GameObject.Find("btn_photo/Image").GetComponent<Image>().color = !find ? new Color(1, 1, 1) : new Color(.5f, .5f, .5f, .5f);
            if(GameObject.Find("btn_photo/img_taken") != null)
                GameObject.Find("btn_photo/img_taken").GetComponent<Image>().color = find ? new Color(1, 1, 1) : new Color(1, 1, 1, 0);

            setBtnSend();
        }
    }

    /// <summary>
    /// Shares the menu height, in canvas units, among all active children of views and features,
    /// with 5-unit gaps. For example, a 1080 px screen at scale factor 1 with 4 active children
    /// gives cells 100 wide and (1080 - 15) / 4 = 266.25 high.
    /// </summary>
    public void setCellSize()
    {
        if(views == null)
        {
            views = GameObject.Find("views");
        }
        if (features == null)
        {
            features = GameObject.Find("features");
        }

        float count = childActiveCount(views) + childActiveCount(features);

        float height_menu = Screen.height / Main.Instance.canvas.scaleFactor;

        Vector2 cellSize = new Vector2(100, (height_menu - (5 * (count - 1))) / count);

        views.GetComponent<GridLayoutGroup>().cellSize = cellSize;
        features.GetComponent<GridLayoutGroup>().cellSize = cellSize;
    }

    /// <summary>
    /// Opens the first info resource without a close button, after closing every other popup.
    /// </summary>
    public void createPopupWithFirstImageOfSelectedProduct()
    {
        this.closePopups(); // close all popup

        Resource r = Vars.selectedProduct.info.FirstOrDefault();
        if (!Popup.IsOpen(r))
        {
            StartCoroutine(createPopupCo(r, false));
        }
    }

    /// <summary>
    /// Always takes the single-product path of updateVisual, whatever tx holds.
    /// </summary>
    public void toggleCut()
    {
        cut = !cut;

        updateVisual(false);
    }

    /// <summary>
    /// Children whose names contain "coupe" are shown while cut is on, and those containing "plein"
    /// while it is off. In product-2 mode, implant2a parts (and Vis-Black parts for product id 4)
    /// are shown only when tx is on, and implant2b parts only when tx is off. For example, cut and
    /// tx both on shows 2a coupe, hides 2a plein and hides all of 2b.
    /// </summary>
    public void updateVisual(bool isProduct2)
    {
        if (model != null)
        {
            if (isProduct2)
            {
                // For implant2a parts both direct children and grandchildren are checked. For
                // implant2b parts, further down, only direct children are checked. Children
                // matching neither are left untouched.
                foreach(Transform t in model.transform)
                {
                    if (t.name.Contains("implant2a") || (Vars.selectedProduct.getId() == 4 && t.name.Contains("Vis-Black")))
                    {
                        if (t.name.Contains("coupe"))
                        {
                            setAllChildRenderer(t, cut && tx);
                        }

                        if (t.name.Contains("plein"))
                        {
                            setAllChildRenderer(t, !cut && tx);
                        }

                        foreach (Transform t2 in t)
                        {
                            if (t2.name.Contains("coupe"))
                            {
                                setAllChildRenderer(t2, cut && tx);
                            }

                            if (t2.name.Contains("plein"))
                            {
                                setAllChildRenderer(t2, !cut && tx);
                            }
                        }
                    }
                }

                foreach (Transform t in model.transform)
                {
                    if (t.name.Contains("implant2b"))
                    {
                        if (t.name.Contains("coupe"))
                        {
                            setAllChildRenderer(t, cut && !tx);
                        }

                        if (t.name.Contains("plein"))
                        {
                            setAllChildRenderer(t, !cut && !tx);
                        }
                    }
                }
            }
            else
            {
                foreach (Transform t in model.transform)
                {
                    if (t.name.Contains("coupe"))
                    {
                        setAllChildRenderer(t, cut);
                    }

                    if (t.name.Contains("plein"))
                    {
                        setAllChildRenderer(t, !cut);
                    }
                }
            }

            // Re-applies the current split pose after renderers change.
            onSliderChange();
        }
    }

    /// <summary>
    /// Recursively sets MeshRenderer.enabled, but skips any transform named with "Dummy" together
    /// with its whole subtree. This keeps dummies hidden after deactivateDummies.
    /// </summary>
    public void setAllChildRenderer(Transform t, bool b)
    {
        if (!t.name.Contains("Dummy"))
        {
            if (t.GetComponent<MeshRenderer>() != null)
            {
                t.GetComponent<MeshRenderer>().enabled = b;
            }

            foreach (Transform tChild in t)
            {
                setAllChildRenderer(tChild, b);
            }
        }
    }

    public void toggleProduct2()
    {
        // Flips which implant variant is visible and reapplies the product-2 visibility rules.
        tx = !tx;
        updateVisual(true);
    }

    /// <summary>
    /// Turning transparency on swaps in the Transparent material. Turning it off does not swap the
    /// materials back. Instead it saves the camera and reloads the product from its bundle, and
    /// setLastCameraState makes loadProduct restore the camera once the reload ends.
    /// </summary>
    public void toggleTransparent()
    {
        transparent = !transparent;

        if(transparent)
        {
            Material m = Resources.Load("prefabs/product/Mats/Transparent") as Material;

            if (model != null)
            {
                changeMaterialRecusively(model.transform, m);
            }
        }
        else 
        {
            CameraRotation.Instance.saveCameraState();
            setLastCameraState = true;
            loadProductCo(Vars.selectedProduct);
        }
    }

    /// <summary>
    /// Walks every descendant depth first, but not the root itself. Any child whose name contains
    /// "transparent" gets m in every material slot. The array is assigned back because
    /// Renderer.materials returns a copy.
    /// </summary>
    public void changeMaterialRecusively(Transform parent, Material m)
    {
        if (parent.transform.childCount > 0)
        {
            foreach (Transform child in parent.transform)
            {
                if (child.name.Contains("transparent"))
                {
                    Material[] materials = child.gameObject.GetComponent<MeshRenderer>().materials;
                    for (int i = 0; i < materials.Length; i++)
                    {
                        materials[i] = m;
                    }
                    child.gameObject.GetComponent<MeshRenderer>().materials = materials;
                }

                if (child.childCount > 0)
                {
                    changeMaterialRecusively(child, m);
                }
            }
        }
    }

    /// <summary>
    /// The popup is parented to the object named "QUABETRO" with worldPositionStays false, so it
    /// uses parent-relative layout. All setters run before Popup.Init. The clone's name contains
    /// "img_popup", which is what closePopups matches.
    /// </summary>
    public void createPopup(Sprite t, bool isMovable = true, bool isStable = true, Resource r=null, bool showClose = true, bool isS3d = false)
    {
        GameObject popup = Instantiate(Resources.Load("prefabs/img_popup"), Vector3.zero, Quaternion.identity) as GameObject;
        popup.transform.SetParent(GameObject.Find("QUABETRO").transform, false);
        popup.GetComponent<Popup>().setSprite(t);
        popup.GetComponent<Popup>().setIsMovable(isMovable);
        popup.GetComponent<Popup>().setIsStable(isStable);
        popup.GetComponent<Popup>().setIsS3d(isS3d);
        popup.GetComponent<Popup>().setResource(r);
        popup.GetComponent<Popup>().setShowClose(showClose);
        popup.GetComponent<Popup>().setLastClicked();
        popup.GetComponent<Popup>().Init();
    }

    /// <summary>
    /// Closes every popup first; the IsOpen check then prevents opening the same resource twice.
    /// </summary>
    public void createPopup(int resourceId)
    {
        this.closePopups(); // close all popup

        Resource r = Resource.GetResource(resourceId);
        if (!Popup.IsOpen(r))
        {
            StartCoroutine(createPopupCo(r));
        }
    }

    public IEnumerator createPopupCo(Resource r, bool showClose = true)
    {
        string url = "file://" + IOData.path + WWWCall.dataFolder + r.getId().ToString() + "/" + r.getFilename();
        WWW www = new WWW(url);
        yield return www;
        {
            Sprite s = Function.GetSprite(www.texture);
            yield return new WaitForSeconds(0.0f);
            createPopup(s, false, false, r, showClose);
        }
    }

    public void createPopupS3d(int resourceId)
    {
        this.closePopups(); // close all popup

        Resource r = Resource.GetResource(resourceId);
        if (!Popup.IsOpen(r))
        {
            StartCoroutine(createPopupS3dCo(r));
        }
    }

    /// <summary>
    /// Same loading as createPopupCo, but the popup has no close button and is flagged as s3d.
    /// </summary>
    public IEnumerator createPopupS3dCo(Resource r)
    {
        string url = "file://" + IOData.path + WWWCall.dataFolder + r.getId().ToString() + "/" + r.getFilename();
        WWW www = new WWW(url);
        yield return www;
        {
            Sprite s = Function.GetSprite(www.texture);
            yield return new WaitForSeconds(0.0f);
            createPopup(s, false, false, r, false, true);
        }
    }

    public void openLoading()
    {
        LoadingView.Instance.show();
    }

    public void closeLoading()
    {
        LoadingView.Instance.hide();
    }

    public void loadLastProduct()
    {
        loadProductCo(Vars.selectedProduct);
    }

    /// <summary>
    /// Despite its name this is a plain method: it starts the loadProduct coroutine on this view.
    /// </summary>
    public void loadProductCo(Product p)
    {
        StartCoroutine(loadProduct(p));
    }

    public void unload()
    {
        bundle.Unload(true);
    }

    /// <summary>
    /// reloadModel is always true here, so the container is cleared and a new model is loaded on
    /// every call. Destroy is deferred to the end of the frame, but model is cleared at once and
    /// only set again after the bundle has loaded.
    /// </summary>
    public IEnumerator loadProduct(Product p)
    {
        bool reloadModel = true;

        CameraRotation.Instance.setInverse(false);
        // The split slider is shown only for products marked as split.
        slider_split.SetActive(p.isSplit());

        closePopups();

        // Reloading the same product, as toggleTransparent does, keeps its loaded textures.
        // Switching products releases the old ones.
        if (Vars.selectedProduct != null && p != lastProduct)
        {
            flushGallery(Vars.selectedProduct);
        }


        // The toggles still shown go back to off before the buttons are hidden.
        if (btn_plural.activeSelf)
            btn_plural.GetComponent<PluralSingle>().reset();

        if (btn_cut.activeSelf)
            btn_cut.GetComponent<OnOff>().reset();

        if (btn_transparent.activeSelf)
            btn_transparent.GetComponent<Transparent>().reset();

        if (btn_switch.activeSelf)
            btn_switch.GetComponent<RegPx>().reset();

        this.btn_switch.SetActive(false);
        this.btn_plural.SetActive(false);
        this.btn_transparent.SetActive(false);
        this.btn_cut.SetActive(false);

        // tx is not reset, so the implant variant choice carries over to the next product.
        transparent = false;
        cut = false;

        // Leaves zoom mode for the new product.
        Feature.zoom = false;

        Vars.selectedProduct = p;
        txt_title.GetComponent<Text>().text = p.getName();


        CameraRotation.Instance.resetContainer();
        GameObject container = CameraRotation.Instance.getContainer();
        if (reloadModel)
        {

            foreach (Transform child in container.transform)
            {
                Destroy(child.gameObject);
            }
        }

        // Clears everything under the child named "parent" as well as the camera container.
        foreach (Transform child in transform.Find("parent").transform)
        {
            Destroy(child.gameObject);
        }

        model = null;

        if (reloadModel)
        {
            if (this.bundle != null)
            {
                this.bundle.Unload(true);
            }

            // Maps the runtime to the platform id used to look up bundles: Windows player 1,
            // Android 2, iOS 3. The Windows editor takes the value set on Main, and any other
            // platform uses 0.
            int platform = 0;
            if (Application.platform == RuntimePlatform.WindowsPlayer)
            {
                platform = 1;
            }
            else if (Application.platform == RuntimePlatform.WindowsEditor)
            {
                platform = Camera.main.GetComponent<Main>().platform;
            }
            else if (Application.platform == RuntimePlatform.Android)
            {
                platform = 2;
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                platform = 3;
            }

            ProductAssetBundle pab = ProductAssetBundle.GetProductAssetBundle(p.getId(), platform);
            Resource r = Resource.GetResource(pab.getResourceId());

            string path_bundle = IOData.path + WWWCall.dataFolder + "/" +pab.getResourceId().ToString() + "/" + r.getFilename();
            Debug.Log(path_bundle);
            // LoadFromCacheOrDownload keys its cache by URL and version. A bundle already cached
            // under this path and version 1 is reused without rereading the file.
            int version = 1;

            WWW bundleW = WWW.LoadFromCacheOrDownload("file://" + path_bundle, version);
            yield return bundleW;

            this.bundle = bundleW.assetBundle;

            // The prefab is looked up as the product's model name plus ".prefab", then
            // instantiated under the container at uniform scale.
            go = this.bundle.LoadAsset(p.getModelName() + ".prefab") as GameObject;
            model = Instantiate(go, Vector3.zero, Quaternion.identity);
            model.transform.SetParent(container.transform, false);
            model.transform.localScale = Vector3.one * p.getScale();

            // Rotation is stored as "x/y/z" in degrees, with a dot as decimal mark whatever the
            // culture. It must have three parts that parse, or loading stops here.
            string[] rot_array = p.getRotation().Split('/');
            System.Globalization.CultureInfo c = System.Globalization.CultureInfo.InvariantCulture;
            // For example, "0/90.5/180" gives local angles (0, 90.5, 180).
            model.transform.localEulerAngles = new Vector3(float.Parse(rot_array[0], c), float.Parse(rot_array[1], c), float.Parse(rot_array[2], c));

            // Every top-level Dummy child must have a MeshRenderer, or this throws.
            deactivateDummies();

            Feature.closestId = -1;

            // Only interest points baked into the prefab get a size correction here. Those added
            // from data below do not.
            foreach (Transform child in model.transform)
            {
                if (child.name.Contains("InterestPoint"))
                {
                    child.gameObject.GetComponent<Feature>().setSizeCorrection(model);
                }
            }
        }

        // i advances for every interest point, including skipped ones with resource id -1, so each
        // Feature index matches its position in p.interestPoints.
        int i = 0; 
        foreach (InterestPoint ip in p.interestPoints)
        {
            if (ip.getResourceId() != -1)
            {
                GameObject go1 = Instantiate(Resources.Load("prefabs/InterestPoint") as GameObject, Vector3.zero, Quaternion.identity);
                go1.transform.SetParent(model.transform, false);
                go1.transform.localPosition = ip.getPosition();
                go1.GetComponent<Feature>().setResourceId(ip.getResourceId());
                go1.GetComponent<Feature>().setIndex(i);
                go1.name = "InterestPoint_" + ip.getId().ToString();
            }
            i++;
        }

        // Stops at the first match, so this is an existence check covering both baked and
        // data-driven points.
        int interestPointCount = 0;
        foreach (Transform child in model.transform)
        {
            if (child.name.Contains("InterestPoint"))
            {
                interestPointCount++;
                break;
            }
        }
        btn_feature.SetActive(interestPointCount > 0 && Main.Instance.feature);

        btn_info.SetActive(Vars.selectedProduct.info.Count > 0);

        //set pictures for everyone
        yield return StartCoroutine(setPictures(p)); //for the image gallery



        if (displayMedia)
        {
            setListener(p);
        }
        else
        {
            // Finding by path only works while the scrollbar is still active.
            if (GameObject.Find("QUABETRO/scrollbar"))
            {
                GameObject.Find("QUABETRO/scrollbar").SetActive(false);
            }
        }

        setColors();

        //set for gonext and go prev
        lastProduct = p;

        CameraRotation.Instance.perspectiveViewNow();

        // Recomputed after the button visibility changes above, because cell sizes depend on how
        // many children of views and features are active.
        setCellSize();

        staticBatch(model, 0);

        cameraCollider = model.GetComponent<BoxCollider>();

        QUABETROView.Instance.closeLoading();

        // Applies the slider's current value to the new model. loadProduct does not reset the
        // slider value.
        onSliderChange();

        if(setLastCameraState)
        {
            setLastCameraState = false;
            CameraRotation.Instance.reinstateLastSavedCameraState();
        }
    }

    /// <summary>
    /// Only in test mode does this store a path, the fixed "456" through setPhotoTaken; otherwise
    /// it just logs.
    /// </summary>
    public void promptForPicture()
    {
        Debug.Log("Shit's only dev for iOS for now");
        if (Vars.testPrompt)
        {
            setPhotoTaken("456");
        }
    }

    /// <summary>
    /// Checks direct children of the model only; deeper dummies are handled by the skip in
    /// setAllChildRenderer.
    /// </summary>
    void deactivateDummies()
    {
        foreach (Transform t in model.transform)
        {
            if (t.name.Contains("Dummy"))
            {
                t.GetComponent<MeshRenderer>().enabled = false;
            }
        }
    }

    public void promptCancelled()
    {
        Debug.Log("Prompt has been cancelled by user !");
    }

    public void imagePickerCancelled()
    {
        Debug.Log("Imagepicker has been cancelled by user !");
    }

    /// <summary>
    /// Storing the chosen path disables the photo button and can enable the send button.
    /// </summary>
    public void imagePickerChoseImage(string picture)
    {
        Debug.Log("Image have been chosed by user! " + picture);
        setPhotoTaken(picture);
    }

    /// <summary>
    /// Builds an HTML body: the text before the list, one link per queued resource, then the text
    /// after. Subject and body are percent-encoded with Uri.EscapeDataString before being put into
    /// the mailto URL.
    /// </summary>
    public void prepareEmailWithListOfResources()
    {
        string destination = Texts._("mail_contact_form_send_file");
        string subject = Texts._("mail_subject_form_send_file");

        string emailBody = "";

        emailBody += Vars.returnHtml(Texts._("mail_body_form_send_file_before"));

        emailBody += "<br><br>";

        foreach (Resource r in Vars.toSend)
        {
            // Links point at the remote base URL with the same id/filename layout used for local
            // files. Type 2 (PDF) is given application/pdf and type 3 (video) video/mp4, and any
            // other type leaves the type attribute empty.
            string filenameAPart = WWWCall.baseUrl + WWWCall.dataFolder + "" +  r.getId() + "/" + r.getFilename();
            string mime_type = "";

            switch(r.getResourceTypeId())
            {
                case 2: mime_type = "application/pdf"; break;
                case 3: mime_type = "video/mp4"; break;
            }

            emailBody += "- <a href='" + filenameAPart + "' title='" + r.getTempDescription() + " 'target='_blank' type='" + mime_type + "'>" + r.getTempDescription() + "</a>";
            emailBody += "<br><br>";
        }

        emailBody += Vars.returnHtml(Texts._("mail_body_form_send_file_after"));

        // Hands the mail to the device's mail program.
        Application.OpenURL("mailto:" + destination + "?subject=" + System.Uri.EscapeDataString(subject) + "&body=" + System.Uri.EscapeDataString(emailBody));
    }

    /// <summary>
    /// Whatever result is passed, the send queue is emptied, the send marks on the media buttons
    /// are hidden and the stored picture path is cleared. setPhotoTaken calls setBtnSend again, so
    /// the send button ends up disabled.
    /// </summary>
    public void mailComposerFinished(string result)
    {
        Debug.Log("mailComposerFinished " + result);

        Vars.toSend.Clear();

        foreach(Transform t in GameObject.Find("media_parent").transform)
        {
            if(t.Find("img_send") != null)
            {
                t.Find("img_send").gameObject.SetActive(false);
            }
        }

        setBtnSend();
        setPhotoTaken("");
    }

    /// <summary>
    /// Turns the second camera on when any object tagged "Second" exists, and off otherwise.
    /// </summary>
    public void setSecondCamera()
    {
        GameObject[] lights = GameObject.FindGameObjectsWithTag("Second");

        Main.Instance.setSecondCamera(lights.Length != 0);
    }

    /// <summary>
    /// Descends until it reaches a static object, then hands that whole subtree to
    /// StaticBatchingUtility.Combine instead of looking further down.
    /// </summary>
    public void staticBatch(GameObject go, int level)
    {
        foreach(Transform t in go.transform)
        {
            if(t.gameObject.isStatic)
            {
                StaticBatchingUtility.Combine(t.gameObject);
            }
            else
            {
                staticBatch(t.gameObject, level + 1);
            }
        }
    }

    /// <summary>
    /// Rebuilds the media list in this order: videos, PDFs, forms, related products, then one
    /// gallery button. Videos and PDFs are kept only if their language id is 0 or the current
    /// language. Forms and product links are not filtered by language.
    /// </summary>
    public void setListener(Product p) //for the image gallery
    {
        GameObject go = null;
        GameObject media_parent = null;

        int counter = 0;
        int count = 0;

        media_parent = GameObject.Find("media_parent");
        GridLayoutGroup mp_glg = media_parent.GetComponent<GridLayoutGroup>();

        // The mask shows five cells and four gaps. For example, cells 100 high with 10 spacing
        // give a height of 540.
        GameObject.Find("img_mask").GetComponent<RectTransform>().sizeDelta = new Vector2(mp_glg.cellSize.x, ((mp_glg.cellSize.y * 5) + (mp_glg.spacing.y * 4)));
        if (GameObject.Find("scrollbar") != null)
        {
            GameObject.Find("scrollbar").GetComponent<RectTransform>().sizeDelta = new Vector2(10, ((mp_glg.cellSize.y * 5) + (mp_glg.spacing.y * 4)));
        }
        GameObject big_parent = GameObject.Find("big_parent");

        // Every child except btn_form is destroyed. btn_form is kept but not counted in count.
        foreach (Transform child in media_parent.transform)
        {
            if (child.gameObject.name != "btn_form")
            {
                GameObject.Destroy(child.gameObject);
            }
        }

        foreach (Resource r in p.videos)
        {
            Debug.Log(r.getLangId());

            if(Vars.currentLang.getId() == r.getLangId() || r.getLangId() == 0)
            {
                Debug.Log(r.getLangId() + "   ---   " + Vars.currentLang.getId());
                int resourceId = r.getId();

                go = Instantiate(Resources.Load("prefabs/btn_video", typeof(GameObject)), Vector3.zero, Quaternion.identity) as GameObject;
                go.transform.SetParent(media_parent.transform, false);
                string name = "btn_video_" + r.getId().ToString();
                string file = r.getId().ToString() + "/" + r.getFilename();

                Resource rClos = r;

                go.transform.Find("Text").GetComponent<Text>().text = r.getDescription();

                //thumbnails

                go.transform.Find("img_send").gameObject.SetActive(Main.Instance.onHoldSend ? Vars.toSend.Contains(rClos) : false);
                go.GetComponent<OnHoldSend>().setResource(rClos);

                go.name = name;

                // The thumbnail is taken at the counter's position, and the counter advances only
                // for buttons that were added.
                if (p.videosThumbnail[counter] != null)
                {
                    go.GetComponent<Image>().sprite = p.videosThumbnail[counter].getSprite();
                }

                b = go.GetComponent<Button>();
                b.onClick.AddListener(() => { OpenMedia.Instance.playVideo(resourceId); });
                counter++;
                count++;
            }
        }

        counter = 0;
        foreach (Resource r in p.pdfs)
        {
            if(Vars.currentLang.getId() == r.getLangId() || r.getLangId() == 0)
            {
                Debug.Log(r.getLangId() + "   ---   " + Vars.currentLang.getId());
                go = Instantiate(Resources.Load("prefabs/btn_pdf", typeof(GameObject)), Vector3.zero, Quaternion.identity) as GameObject;
                go.transform.SetParent(media_parent.transform, false);
                string name = "btn_pdf_" + r.getId().ToString();
                string file = r.getId().ToString() + "/" + r.getFilename();
                go.name = name;

                Resource rClos = r;

                go.transform.Find("Text").GetComponent<Text>().text = r.getDescription();

                go.transform.Find("img_send").gameObject.SetActive(Main.Instance.onHoldSend ? Vars.toSend.Contains(rClos) : false);
                if(go.GetComponent<OnHoldSend>() != null)
                    go.GetComponent<OnHoldSend>().setResource(rClos);

                if (p.pdfsThumbnail[counter] != null)
                {
                    go.GetComponent<Image>().sprite = p.pdfsThumbnail[counter].getSprite();
                }

                b = go.GetComponent<Button>();
                // file is captured as "id/filename" and resolved later by OpenMedia.
                b.onClick.AddListener(() => { OpenMedia.Instance.openPDFCoroutine(file, this.pdfViewerGo, this.pdfViewer); });
                counter++;
                count++;
            }
        }

        foreach (Resource r in p.forms)
        {
            go = Instantiate(Resources.Load("prefabs/btn_pdf", typeof(GameObject)), Vector3.zero, Quaternion.identity) as GameObject;
            go.transform.SetParent(media_parent.transform, false);
            string name = "btn_pdf_" + r.getId().ToString();
            string file = r.getId().ToString() + "/" + r.getFilename();
            go.name = name;

            Resource rClos = r;

            go.transform.Find("Text").GetComponent<Text>().text = r.getDescription();

            go.transform.Find("img_send").gameObject.SetActive(Main.Instance.onHoldSend ? Vars.toSend.Contains(rClos) : false);
            if (go.GetComponent<OnHoldSend>() != null)
                go.GetComponent<OnHoldSend>().setResource(rClos);

            b = go.GetComponent<Button>();
            // Form buttons navigate to the form's target page instead of opening a file.
            b.onClick.AddListener(() => { Main.Instance.goToPage(r.getGoTo()); });
            counter++;
            count++;
        }

        foreach (Product product in p.products)
        {
            go = Instantiate(Resources.Load("prefabs/btn_link", typeof(GameObject)), Vector3.zero, Quaternion.identity) as GameObject;
            go.transform.SetParent(media_parent.transform, false);
            string name = "btn_link_" + p.getId().ToString();
            go.name = name;

            go.transform.Find("Text").GetComponent<Text>().text = product.getName();

            b = go.GetComponent<Button>();
            // A related product opens on the QUABETRO page with the loading overlay shown until
            // loadProduct closes it.
            b.onClick.AddListener(() => { Main.Instance.goToPage("QUABETRO"); QUABETROView.Instance.openLoading(); QUABETROView.Instance.loadProductCo(product); });
            counter++;
            count++;
        }

        counter = 0;
        // A single button stands for all images; it shows the first image's description and opens
        // the full list.
        if (p.images.Count > 0)
        {
            Resource r = p.images.FirstOrDefault();
            go = Instantiate(Resources.Load("prefabs/btn_gallery", typeof(GameObject)), Vector3.zero, Quaternion.identity) as GameObject;
            go.transform.SetParent(media_parent.transform, false);
            string name = "btn_image_" + r.getId().ToString();
            string file = r.getId().ToString() + "/" + r.getFilename();
            go.transform.Find("Text").GetComponent<Text>().text = p.images.FirstOrDefault().getDescription();
            go.name = name;

            if (p.imagesThumbnail[counter] != null)
            {
                go.GetComponent<Image>().sprite = p.imagesThumbnail[counter].getSprite();
            }

            b = go.GetComponent<Button>();
            b.onClick.AddListener(() => { setupGallery(p.images); });
            counter++;
            count++;
        }

        // For example, 3 buttons with cells 100 high and spacing 10 give 3 * 100 + 2 * 10 = 320.
        big_parent.GetComponent<RectTransform>().sizeDelta = new Vector2(mp_glg.cellSize.x, (count * mp_glg.cellSize.y) + ((count - 1) * mp_glg.spacing.y));
    }

    /// <summary>
    /// Frees memory and shows the loading overlay before images start loading; setupGalleryCo hides
    /// the overlay at the end.
    /// </summary>
    public void setupGallery(List<Resource> list) //when clicking on image open that list
    {
        System.GC.Collect();
        Resources.UnloadUnusedAssets();

        openLoading();
        StartCoroutine(setupGalleryCo(list));
    }

    //has a yield
    public IEnumerator setupGalleryCo(List<Resource> list) //when clicking on image open that list
    {
        GameObject parent = scroller.transform.Find("content").gameObject;
        parent.GetComponent<GridLayoutGroup>().cellSize = new Vector2(Screen.width, Screen.height);

        foreach (Transform child in parent.transform)
        {
            GameObject.Destroy(child.gameObject);
        }

        int i = 0;

        foreach (Resource r in list)
        {
            Texture2D t = null;
            string url = WWWCall.dataFolder + r.getId().ToString() + "/" + r.getFilename();
            
            yield return StartCoroutine(IOData.LoadTexture(url, value => { t = value; }));

            GameObject go = (Instantiate(Resources.Load("prefabs/img_item") as GameObject,
                Vector3.zero, Quaternion.identity) as GameObject);
            go.transform.SetParent(parent.transform, true);
            go.name = "img_item_" + i.ToString();

            if (t != null)
            {
                float width = 0;
                float height = 0;

                float ratio = 1;
                // Square images take the screen height on both sides. Other images take the screen
                // width, and their height follows the aspect ratio. For example, 2000x1000 on a
                // 1920-wide screen gives ratio 2 and a 1920x960 image, while 1000x2000 gives
                // 1920x3840.
                if (t.width == t.height)
                {
                    width = Screen.height;
                    height = Screen.height;
                }
                else
                {
                    ratio = (float)(t.width + 0) / t.height;
                    width = Screen.width;
                    height = width / ratio;
                }

                GameObject image = go.transform.Find("Image").gameObject;
                image.GetComponent<Image>().sprite = Function.GetSprite(t);
                image.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
            }

            i += 1;
        }

        // The black raycast image goes behind the gallery. HorizontalScrollSnap's Start is run
        // again on the new content before the scroller is shown.
        img_raycast.SetActive(true);

        StartCoroutine(snapper.Start());
        scroller.SetActive(true);

        closeLoading();
    }

    //do not need to destroy parent so fine
    public void closeGallery()
    {
        // Leaves the raycast image and scroller hidden, the state Init also sets.
        scroller.SetActive(false);
        img_raycast.SetActive(false);

        foreach (Transform child in scroller.transform.Find("content").gameObject.transform)
        {
            GameObject.Destroy(child.gameObject);
        }

        System.GC.Collect();
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Loads the background texture, every info sprite, and every thumbnail sprite, one after
    /// another. Full gallery images are not loaded here; setupGalleryCo loads them when the gallery
    /// opens.
    /// </summary>
    public IEnumerator setPictures(Product p)
    {
        Texture2D t = null;

        if (p.getBackgroundResource() != null)
        {
            string url = WWWCall.dataFolder + p.getBackgroundResource().getId().ToString() + "/" + p.getBackgroundResource().getFilename();
            yield return StartCoroutine(IOData.LoadTexture(url, value => { t = value; }));

            // The texture is stored even when loading returned null.
            p.getBackgroundResource().setTexture(t);
        }

        foreach (Resource r in p.info)
        {
            // t is cleared so a failed load yields a null texture, not the previous one.
            t = null;
            string url = WWWCall.dataFolder + r.getId().ToString() + "/" + r.getFilename();
            yield return StartCoroutine(IOData.LoadTexture(url, value => { t = value; }));

            r.setSprite(Function.GetSprite(t));
        }

        // The media buttons' thumbnails; a media without one has a null entry.
        foreach (List<Resource> thumbnails in new[] { p.videosThumbnail, p.pdfsThumbnail, p.imagesThumbnail })
        {
            foreach (Resource r in thumbnails)
            {
                if (r == null)
                    continue;
                yield return StartCoroutine(r.loadTexture());
                r.setSprite(Function.GetSprite(r.getTexture()));
            }
        }

        foreach (Resource r in p.images)
        {
        }
    }

    /// <summary>
    /// Only direct children of this object whose names contain "img_popup" are closed.
    /// </summary>
    public void closePopups()
    {
        foreach (Transform child in transform)
        {
            if (child.gameObject.name.Contains("img_popup"))
                child.gameObject.GetComponent<Popup>().close();
        }
    }

    /// <summary>
    /// Releases the textures that setPictures loaded, plus the gallery images, skipping null
    /// thumbnail entries. It then collects garbage and unloads unused assets so the released
    /// textures can be freed.
    /// </summary>
    public void flushGallery(Product p)
    {
        if (p.getBackgroundResource() != null)
        {
            p.getBackgroundResource().releaseTextures();
        }

        foreach (Resource r in p.info)
        {
            r.releaseTextures();
        }

        foreach (Resource r in p.images)
        {
            r.releaseTextures();
        }

        foreach (Resource r in p.imagesThumbnail)
        {
            if(r != null)
                r.releaseTextures();
        }

        foreach (Resource r in p.pdfsThumbnail)
        {
            if(r != null)
                r.releaseTextures();
        }

        foreach (Resource r in p.videosThumbnail)
        {
            if(r != null)
                r.releaseTextures();
        }

        System.GC.Collect();
        Resources.UnloadUnusedAssets();
    }

    public GameObject getModel()
    {
        return model;
    }

    public void toggleInterestPoint()
    {
        // The collider is set from the old zoom value before the flip. Entering zoom (false to
        // true) disables it, and leaving zoom enables it again and closes popups.
        if(cameraCollider != null)
        {
            cameraCollider.enabled = Feature.zoom;
        }

        Feature.zoom = !Feature.zoom;

        if (!Feature.zoom)
        {
            closePopups();
        }
    }

    /// <summary>
    /// Uses activeSelf, so a child whose own flag is on counts even when a parent is inactive.
    /// </summary>
    public int childActiveCount(GameObject go)
    {
        int count = 0;
        foreach(Transform child in go.transform)
        {
            if (child.gameObject.activeSelf)
            {
                count++;
            }
        }

        return count;
    }

    public void setGallery(bool b)
    {
        gallery = b;
    }
}
