// The engine's part: builds in code the scene and prefabs that src/ looks up (shared/scene.md), with their
// inspector values and persistent listeners, and registers the prefabs and the blank art for Resources.Load.
using System;
using System.Linq;
using Paroxe.PdfRenderer;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityEngine.Video;

/// <summary>A persistent listener: a click, a drag start or end; on a prefab, a click sends method to
/// target, which an instance points at its own copy.</summary>
public class Listener : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IEndDragHandler
{
    /// <summary>
    /// Plain delegates filled in by Scene. Any left null does nothing, because each is called with
    /// ?.Invoke.
    /// </summary>
    public Action click, beginDrag, endDrag;
    public Component target;
    public string method;
    public void OnPointerClick(PointerEventData e)
    {
        click?.Invoke();
        // Runs after the click delegate, so one listener can have both a click action and a
        // message.
        if (target != null) target.SendMessage(method);
    }
    public void OnBeginDrag(PointerEventData e) => beginDrag?.Invoke();
    public void OnEndDrag(PointerEventData e) => endDrag?.Invoke();
}

public static class Scene
{
    /// <summary>Builds the scene for a content server at serverUrl, with the app's files under dataFolder.
    /// With imguiLogin, Login (the IMGUI form) takes SecurityView's place on the Security screen.</summary>
    public static void Build(string serverUrl, string dataFolder, bool imguiLogin = false)
    {
        // The data folder is set and created before PlayerPrefs.reload and before anything is
        // built, so later reads and writes under persistentDataPath have a folder.
        Application.persistentDataPath = dataFolder;
        System.IO.Directory.CreateDirectory(dataFolder);
        PlayerPrefs.reload();
        WWWCall.baseUrl = serverUrl.TrimEnd('/') + "/";
        // Prefabs and art are registered before any scene object exists, so they are in place when
        // the roots are activated at the end of Build.
        registerPrefabs();

        // Each root starts inactive and is switched on only at the end, once its whole hierarchy
        // and every field it is wired with are set.
        var events = root("EventSystem", typeof(EventSystem));
        var container = root("container");
        var canvas = root("Canvas", typeof(Canvas));
        var cam = root("Main Camera", typeof(Camera), typeof(Main), typeof(CameraRotation), typeof(Synchronization),
            typeof(OpenMedia), typeof(AndroidNativeFunctions), typeof(AudioSource), typeof(Sound));
        // Tagged so Camera.main resolves to this object.
        cam.tag = "MainCamera";
        var main = cam.GetComponent<Main>();
        // Every screen and feature flag on Main is switched on.
        main.security = main.home = main.views = main.perspective = main.top = main.side = main.front = true;
        main.feature = main.info = main.onHoldSend = main.promptForPicture = true;
        main.platform = 1;
        main.skin = new GUISkin();
        // Kept for the view buttons wired in buildViewer.
        var rotation = cam.GetComponent<CameraRotation>();

        // Host.Show skips these two by name when it lists the open screens.
        foreach (string s in new[] { "Overlay", "Background" }) child(canvas, s, typeof(Image));

        var loading = child(canvas, "Loading", typeof(LoadingView));
        var background = child(loading, "img_background", typeof(Image));
        // Black with zero alpha, so the background draws nothing visible.
        background.GetComponent<Image>().color = new Color(0, 0, 0, 0);
        var spinner = child(background, "spinner", typeof(Spinner), typeof(CanvasGroup));
        child(spinner, "circle", typeof(Image));

        var downloading = child(canvas, "Downloading", typeof(DownloadingView));
        // The view's fields point at its own children: loader is the panel, and slider and message
        // sit under the panel. The Downloading object itself is also handed to Family and Home as
        // their loader.
        var dv = downloading.GetComponent<DownloadingView>();
        dv.loader = child(downloading, "panel", typeof(Image));
        dv.slider = child(dv.loader, "slider", typeof(Slider));
        dv.message = child(dv.loader, "message", typeof(Text)).GetComponent<Text>();

        var security = child(canvas, "Security", typeof(Tab));
        // Only one of Login and SecurityView goes on the Security screen. Only the SecurityView
        // branch builds the uGUI children.
        if (imguiLogin)
        {
            var login = security.AddComponent<Login>();
            login._baseUrl = serverUrl.TrimEnd('/');
            // Every style field gets its own empty GUIStyle rather than null.
            login.input = new GUIStyle(); login.label = new GUIStyle(); login.error = new GUIStyle(); login.enter = new GUIStyle();
            login.popupTitle = new GUIStyle(); login.popupContent = new GUIStyle(); login.rememberMe = new GUIStyle();
        }
        else
        {
            var sv = security.AddComponent<SecurityView>();
            sv._baseUrl = serverUrl.TrimEnd('/');
            sv.input = new GUIStyle(); sv.label = new GUIStyle(); sv.error = new GUIStyle(); sv.enter = new GUIStyle();
            sv.popupTitle = new GUIStyle(); sv.popupContent = new GUIStyle(); sv.rememberMe = new GUIStyle();
            var login = child(security, "login");
            child(login, "input_email", typeof(InputField));
            child(login, "input_password", typeof(InputField));
            child(login, "toggle_remember", typeof(Toggle));
            button(login, "btn_login", () => sv.prepareLogin());
            // The state names passed to setState, "signup" and "login", match the names of the two
            // panels built here.
            button(login, "btn_signup", () => sv.setState("signup"));
            var signup = child(security, "signup");
            // One field per name, so "firstName" becomes input_firstName.
            foreach (string f in new[] { "firstName", "lastName", "company", "job", "website", "email", "phone", "password" })
                child(signup, "input_" + f, typeof(InputField));
            button(signup, "btn_signup", () => sv.prepareSignup());
            button(signup, "btn_back", () => sv.setState("login"));
            child(security, "txt_info", typeof(Text));
            // Its two Text children reuse the panel names login and signup.
            var popup = child(security, "popup", typeof(CanvasGroup));
            child(popup, "login", typeof(Text));
            child(popup, "signup", typeof(Text));
            button(popup, "btn_yes", () => sv.popup_yes());
            button(popup, "btn_no", () => sv.popup_no());
        }

        var intro = child(canvas, "Intro", typeof(IntroView));
        foreach (string t in new[] { "txt_count", "txt_percent", "txt_info", "txt_time", "txt_size", "txt_version" }) child(intro, t, typeof(Text));
        foreach (string i in new[] { "img_loading", "img_square", "img_square_alpha" }) child(intro, i, typeof(Image));
        child(intro, "btn_skip", typeof(Button), typeof(Image));

        // Family and Lang read the content when they are enabled, so the scene holds them hidden.
        var family = child(canvas, "Family", typeof(FamilyView));
        family.SetActive(false);
        // Family and Home share the same Downloading screen as loader.
        family.GetComponent<FamilyView>().loader = downloading;
        child(family, "img_parent_line1");
        child(family, "txt_version", typeof(Text));
        var lang = child(canvas, "Lang", typeof(LangView));
        lang.SetActive(false);
        child(lang, "lang_parent_line");
        // The only wiring that makes Lang visible. It lives on Family's button, so Lang can be
        // opened only while Family is shown.
        button(family, "btn_lang_setting", () => lang.SetActive(true));
        child(family, "Dropdown_lang", typeof(Dropdown), typeof(LangDropdown));

        var home = child(canvas, "Home", typeof(HomeView));
        home.GetComponent<HomeView>().loader = downloading;
        child(home, "img_parent_line1", typeof(CanvasGroup));
        child(child(home, "btn_family", typeof(Image)), "txt_title", typeof(Text));
        // Nested three deep, reached as Home/img_border/img_mask/img_banner by the paths Host
        // commands take.
        child(child(child(home, "img_border", typeof(Image)), "img_mask"), "img_banner", typeof(Image));
        child(home, "img_logo_color", typeof(Image));

        buildViewer(canvas, main, rotation);

        // The container must be active before the camera. CameraRotation.Awake looks it up with
        // GameObject.Find, which finds only active objects, and would get null otherwise.
        foreach (var r in new[] { events, container, canvas, cam }) r.SetActive(true);
    }

    static void buildViewer(GameObject canvas, Main main, CameraRotation rotation)
    {
        var q = child(canvas, "QUABETRO", typeof(QUABETROView));
        var view = q.GetComponent<QUABETROView>();
        var pdf = child(q, "pdf_viewer", typeof(PDFViewer));
        // Built hidden. The view receives both the object and its PDFViewer component.
        pdf.SetActive(false);
        view.pdfViewerGo = pdf;
        view.pdfViewer = pdf.GetComponent<PDFViewer>();
        child(child(q, "img_title", typeof(Image)), "txt_title", typeof(Text));
        child(child(q, "Scroller", typeof(HorizontalScrollSnap)), "content", typeof(GridLayoutGroup));
        var views = child(q, "views", typeof(GridLayoutGroup));
        // A null action, as on btn_top and btn_front, adds no click listener; those buttons act
        // only through their components.
        button(views, "btn_perspective", () => rotation.perspectiveViewNow(), typeof(ButtonHover));
        button(views, "btn_top", null, typeof(ButtonHover));
        button(views, "btn_side", () => rotation.rightView(), typeof(ButtonHover));
        button(views, "btn_front", null, typeof(ButtonHover));
        var features = child(q, "features", typeof(GridLayoutGroup));
        button(features, "btn_feature", () => view.toggleInterestPoint(), typeof(ButtonHover));
        button(features, "btn_info", () => view.createPopupWithFirstImageOfSelectedProduct(), typeof(ButtonHover));
        button(features, "btn_help", null, typeof(ButtonHover));
        button(features, "btn_s3d", null, typeof(ButtonHover));
        // The extra types ride on the params list, so btn_cut ends up with Button, Image,
        // ButtonHover and OnOff.
        button(features, "btn_cut", () => view.toggleCut(), typeof(ButtonHover), typeof(OnOff));
        button(features, "btn_transparent", () => view.toggleTransparent(), typeof(ButtonHover), typeof(Transparent));
        button(features, "btn_switch", () => view.toggleProduct2(), typeof(ButtonHover), typeof(RegPx));
        button(features, "btn_plural", null, typeof(ButtonHover), typeof(PluralSingle));
        button(q, "btn_home", () => main.goToPage("Home"));
        var photo = button(q, "btn_photo", () => view.promptForPicture(), typeof(OnHoldCancel));
        child(photo, "img_taken", typeof(Image));
        button(q, "btn_send", () => view.prepareEmailWithListOfResources());
        // An Image with a Listener. Host's click command reaches it through IPointerClickHandler,
        // and that click closes the gallery.
        child(q, "img_raycast", typeof(Image), typeof(Listener)).GetComponent<Listener>().click = () => view.closeGallery();
        child(q, "img_spinner", typeof(Image));
        var split = child(q, "slider_split", typeof(Slider));
        // The new value is dropped. onSliderChange is called with no argument on every change,
        // including the one Host's slide command makes by setting Slider.value.
        split.GetComponent<Slider>().onValueChanged.AddListener(v => view.onSliderChange());
        child(q, "light_front");
        child(q, "parent");
        child(q, "img_mask");
        child(q, "scrollbar");
        child(child(q, "big_parent"), "media_parent", typeof(GridLayoutGroup));
        var video = child(q, "video");
        var videoImage = child(video, "Image", typeof(Image));
        // Carries both a Slider and a Listener. Host's slide command then runs beginDrag, the
        // value change that calls setFrameBySlider, and endDrag, in that order.
        var seek = child(videoImage, "slider_slider", typeof(Slider), typeof(Listener));
        child(video, "videoPlayer", typeof(VideoPlayer));
        foreach (string b in new[] { "btn_play", "btn_pause", "btn_stop" }) button(videoImage, b, null);
        // Added only after the video's children exist.
        var vv = video.AddComponent<VideoView>();
        seek.GetComponent<Slider>().onValueChanged.AddListener(v => vv.setFrameBySlider());
        // Method groups bound to this VideoView instance.
        seek.GetComponent<Listener>().beginDrag = vv.beginDrag;
        seek.GetComponent<Listener>().endDrag = vv.endDrag;
    }

    static void registerPrefabs()
    {
        // The asset is named after the last path segment, "download_image", and registered under
        // the full path "prefabs/download_image".
        prefab("prefabs/download_image", typeof(DownloadImage));
        var popup = prefab("prefabs/img_popup", typeof(Image), typeof(Popup));
        // The close button is wired two ways. It is the Popup's btn_close field, and its Listener
        // sends "close" to that Popup when clicked.
        var close = child(popup, "btn_close", typeof(Button), typeof(Image), typeof(Listener));
        popup.GetComponent<Popup>().btn_close = close;
        close.GetComponent<Listener>().target = popup.GetComponent<Popup>();
        close.GetComponent<Listener>().method = "close";
        prefab("prefabs/InterestPoint", typeof(Feature), typeof(MeshRenderer), typeof(BoxCollider));
        foreach (string p in new[] { "prefabs/btn_video", "prefabs/btn_pdf" })
        {
            // The video and pdf buttons share one shape: Button, Image and OnHoldSend, with
            // img_send wired as that component's field.
            var b = prefab(p, typeof(Button), typeof(Image), typeof(OnHoldSend));
            child(b, "Text", typeof(Text));
            b.GetComponent<OnHoldSend>().img_send = child(b, "img_send", typeof(Image));
        }
        foreach (string p in new[] { "prefabs/btn_link", "prefabs/btn_gallery" }) child(prefab(p, typeof(Button), typeof(Image)), "Text", typeof(Text));
        child(prefab("prefabs/img_item"), "Image", typeof(Image));
        var product = prefab("prefabs/btn_product", typeof(Button), typeof(Image));
        child(child(product, "img_border", typeof(Image)), "img_product", typeof(Image));
        child(child(product, "img_title", typeof(Image)), "txt_title", typeof(Text));
        child(child(prefab("prefabs/btn_family_parent"), "btn_family", typeof(Button), typeof(Image)), "txt_title", typeof(Text));
        child(prefab("prefabs/btn_lang", typeof(Button), typeof(Image)), "Text", typeof(Text));
        var knob = prefab("prefabs/img_knob", typeof(Image));
        var inside = child(knob, "knob", typeof(Image));
        // Joystick is added only after its inner knob child exists, and it is pointed at that
        // child.
        knob.AddComponent<Joystick>().insideKnob = inside;
        child(prefab("prefabs/img_material", typeof(DragDrop), typeof(Image)), "Text", typeof(Text));
        prefab("prefabs/btn_back", typeof(Button), typeof(Image));
        prefab("prefabs/slider_slider", typeof(Slider));
        Engine.Register("prefabs/product/Mats/Transparent", new Material { name = "Transparent" });
        // Nine blank 8×8 textures, registered under names such as "loginTextures/logo".
        foreach (string t in new[] { "white", "black", "rememberMe_check", "rememberMe_uncheck", "logo", "spinner", "input", "login", "loginHover" })
            Engine.Register("loginTextures/" + t, new Texture2D(8, 8));
        Engine.Register("QUABETRO/pi_carre", new Texture2D(8, 8));
        // 2 × 4 = 8 textures. The outer loop is the number, so all the _1 names come first, from
        // "QUABETRO/btn_coupe_on_1" to "QUABETRO/btn_plural_2".
        foreach (int n in new[] { 1, 2 })
            foreach (string t in new[] { "btn_coupe_on_", "btn_coupe_off_", "btn_unit_", "btn_plural_" })
                Engine.Register("QUABETRO/" + t + n, new Texture2D(8, 8));
    }

    static GameObject root(string name, params Type[] components)
    {
        var go = new GameObject(name);
        // Deactivated before any component is added. Under Unity's rules, the components' Awake
        // and OnEnable then wait until Build activates the root.
        go.SetActive(false);
        foreach (var t in components) go.AddComponent(t);
        return go;
    }

    static GameObject prefab(string path, params Type[] components)
    {
        // Example: "prefabs/btn_pdf" asks Engine.Asset for "btn_pdf".
        var go = Engine.Asset(path.Substring(path.LastIndexOf('/') + 1));
        foreach (var t in components) go.AddComponent(t);
        Engine.Register(path, go);
        return go;
    }

    static GameObject child(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name);
        // Passing false keeps local values, so each new child sits at its parent's origin.
        // Children are never deactivated themselves; they stay hidden only while an ancestor is
        // inactive.
        go.transform.SetParent(parent.transform, false);
        foreach (var t in components) go.AddComponent(t);
        return go;
    }

    /// <summary>A [Button, Image] with an "Image" child [Image] and a persistent listener.</summary>
    static GameObject button(GameObject parent, string name, Action onClick, params Type[] more)
    {
        // Button and Image always come first, then the extra types in the order given.
        var go = child(parent, name, new[] { typeof(Button), typeof(Image) }.Concat(more).ToArray());
        child(go, "Image", typeof(Image));
        // Wrapped in a lambda because Button.onClick takes a UnityAction, not an Action. A null
        // action adds no listener.
        if (onClick != null) go.GetComponent<Button>().onClick.AddListener(() => onClick());
        return go;
    }
}
