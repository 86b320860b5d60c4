/*
 * Drives the product viewer end to end through World.Viewer. It covers culture-independent number
 * parsing, model placement, media buttons and colours, and the cut, second-product and transparent
 * toggles. It also covers the split slider, hotspot taps and their popups, dragging a popup, and
 * the help and s3d popups. The rest check the image gallery and start-ups with Home off or with a
 * product whose only document is a form. Popups are the img_popup children of the QUABETRO canvas.
 * Parts added through the build callback give the placeholder model named meshes for the toggles
 * to show or hide.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J8 the product viewer, J9 popups and hotspots, J10 the gallery.</summary>
public class ViewerTests
{
    static GameObject model() => QUABETROView.Instance.getModel();
    /// <summary>
    /// Counts only direct children of the QUABETRO canvas whose names start with img_popup, in
    /// sibling order.
    /// </summary>
    static GameObject[] popups() => World.Find("Canvas/QUABETRO").transform.Cast<Transform>()
        .Select(t => t.gameObject).Where(g => g.name.StartsWith("img_popup")).ToArray();

    /// <summary>
    /// Adds an empty child with a MeshRenderer, so the viewer has a renderer to switch on or off
    /// under that name.
    /// </summary>
    static void part(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.AddComponent<MeshRenderer>();
    }

    [Fact]
    public void DecimalsReadTheSameWhateverTheCulture()
    {
        var before = CultureInfo.CurrentCulture;
        // French culture writes decimals with a comma, so parsing by the current culture would
        // misread values such as 1.5. The previous culture is restored in finally so later tests
        // are unaffected.
        CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
        try
        {
            using var w = new World().Viewer();

            Assert.Equal(Vector3.one * 1.5f, model().transform.localScale);
            Assert.Equal(90.5f, model().transform.localEulerAngles.y, 2);
            Assert.Equal(new Vector3(1.5f, 0.25f, -2.75f), model().transform.Find("InterestPoint_1").localPosition);
            w.Do("click btn_feature", "tap InterestPoint_1");
            w.Until(() => popups().Length == 1);
            Assert.Equal(new Vector2(16, 12), popups()[0].GetComponent<RectTransform>().sizeDelta);
        }
        finally { CultureInfo.CurrentCulture = before; }
    }

    [Fact]
    public void ProductOpensWithItsModelHotspotsTitleMediaAndColours()
    {
        using var w = new World().Viewer();

        Assert.Equal(CameraRotation.Instance.getContainer().transform, model().transform.parent);
        Assert.Equal("loader(Clone)", model().name);
        Assert.Equal(new[] { 30, 32, 300 }, model().GetComponentsInChildren<Feature>().Select(f => f.resourceId));
        Assert.Equal(new Vector3(0, 1.5f, 0), model().transform.Find("InterestPoint_2").localPosition);
        Assert.Equal("Loader X", World.Get<Text>("QUABETRO/img_title/txt_title").text);
        var media = World.Find("media_parent").transform.Cast<Transform>().ToList();
        // Media buttons appear in this order, each named by kind and resource id, with btn_link_1
        // pointing at another product.
        Assert.Equal(new[] { "btn_video_40", "btn_video_41", "btn_pdf_43", "btn_pdf_44", "btn_pdf_48", "btn_link_1", "btn_image_46" }, media.Select(t => t.name));
        Assert.Equal(new[] { "Presentation video", "Démonstration", "Brochure", "Specifications", "Contact form", "Mixer Y", "Gallery" },
            media.Select(t => t.Find("Text").GetComponent<Text>().text));
        Assert.Equal(new[] { 24, 24, 20 }, new[] { "btn_video_40", "btn_pdf_43", "btn_image_46" }.Select(b => World.Get<Image>(b).sprite.texture.width));
        Assert.Same(Vars.selectedProduct.imagesThumbnail[0].getSprite(), World.Get<Image>("btn_image_46").sprite);
        Assert.NotNull(World.Find("btn_info"));
        Color blue = Function.HexToColor("1E90FFFF");
        Assert.Equal(blue, World.Get<Image>("QUABETRO/img_title").color);
        Assert.All(World.Find("features").GetComponentsInChildren<Button>(), b => Assert.Equal(blue, b.colors.normalColor));
        Assert.True(World.Find("slider_split").activeSelf);

        w.Do("click btn_link_1");
        // Opening the linked product replaces both the title and the model, so the wait checks
        // both.
        w.Until(() => World.Get<Text>("QUABETRO/img_title/txt_title").text == "Mixer Y" && model()?.name == "mixer(Clone)");
        Assert.Null(World.Find("btn_info"));
        Assert.Equal(Function.HexToColor("1E90FFFF"), World.Get<Image>("QUABETRO/img_title").color);
    }

    [Fact]
    public void CutAndProduct2ShowTheirPartsAndTheSplitSliderPosesTheClip()
    {
        using var w = new World().Viewer(1, m =>
        {
            foreach (string n in new[] { "shell_coupe", "shell_plein", "implant2a_coupe", "implant2b_plein" }) part(m, n);
            // A 2-second split clip lets the slider's value be checked against clip time.
            m.AddComponent<Animation>().AddClip(new AnimationClip { length = 2 }, "split");
        });
        // Reads a part's renderer on the current model, so it follows a model swap.
        bool shown(string n) => model().transform.Find(n).GetComponent<MeshRenderer>().enabled;

        QUABETROView.Instance.toggleCut();
        Assert.True(shown("shell_coupe") && shown("implant2a_coupe"));
        Assert.False(shown("shell_plein") || shown("implant2b_plein"));
        QUABETROView.Instance.toggleCut();
        Assert.False(shown("shell_coupe"));
        Assert.True(shown("shell_plein"));
        QUABETROView.Instance.toggleProduct2();
        Assert.True(shown("shell_plein"));
        Assert.False(shown("implant2b_plein"));
        QUABETROView.Instance.toggleProduct2();
        Assert.True(shown("implant2b_plein"));

        World.Get<Slider>("slider_split").value = 0.25f;
        // A slider value of 0.25 on a 2-second clip gives time 0.5, and the clip is posed without
        // playing.
        Assert.Equal(0.5f, model().GetComponent<Animation>()["split"].time, 3);
        Assert.False(model().GetComponent<Animation>().isPlaying);
    }

    [Fact]
    public void TransparentPutsTheMaterialOnThenReloadsWithTheSameView()
    {
        using var w = new World().Viewer(1, m => part(m, "glass_transparent"));
        // The side view's camera position is kept so the reload after the second toggle can be
        // checked against it within 0.01.
        w.Do("click btn_side");
        Vector3 side = CameraRotation.Instance.transform.position;
        GameObject first = model();

        QUABETROView.Instance.toggleTransparent();
        Assert.Equal("Transparent", first.transform.Find("glass_transparent").GetComponent<MeshRenderer>().materials[0].name);

        QUABETROView.Instance.toggleTransparent();
        // The second toggle reloads the model instead of swapping the material back, so the wait
        // is for a new non-null instance.
        w.Until(() => model() != first && model() != null);
        w.Frame();
        Assert.NotEqual("Transparent", model().transform.Find("glass_transparent").GetComponent<MeshRenderer>().materials[0].name);
        Assert.True((CameraRotation.Instance.transform.position - side).magnitude < 0.01f);
    }

    [Fact]
    public void HotspotsShowWithTheToggleAndATapOpensOneImage()
    {
        using var w = new World().Viewer();
        var hotspot = model().transform.Find("InterestPoint_1").gameObject;
        w.Frame();
        // Hotspot renderers stay hidden until the feature toggle is clicked.
        Assert.False(hotspot.GetComponent<MeshRenderer>().enabled);

        w.Do("click btn_feature", "tap InterestPoint_1");
        Assert.True(hotspot.GetComponent<MeshRenderer>().enabled);
        w.Until(() => popups().Length == 1);
        Assert.Equal("img_popup_30", popups()[0].name);
        // Tapping the same hotspot again must not open a second popup, even after half a second.
        w.Do("tap InterestPoint_1");
        w.Run(0.5f);
        Assert.Single(popups());

        w.Do("click " + popups()[0].name + "/btn_close");
        w.Until(() => popups().Length == 0);

        w.Do("tap InterestPoint_2#2");
        w.Until(() => popups().Length == 1);
        Assert.Equal("img_popup_300", popups()[0].name);
        // With popup 300 still open, tapping InterestPoint_1 adds a second popup instead of
        // replacing it.
        w.Do("touch 1000 5 move", "tap InterestPoint_1");
        w.Until(() => popups().Length == 2);
    }

    [Fact]
    public void TwoImagesLoadingAtOnceEachGetTheirOwn()
    {
        using var w = new World().Viewer();
        Texture2D hotspot = null, thumbnail = null;
        // Both loads run at once; each callback must get its own texture, which the different
        // widths, 40 and 20, show.
        QUABETROView.Instance.StartCoroutine(IOData.LoadTexture("data/30/hotspot_30.png", t => hotspot = t));
        QUABETROView.Instance.StartCoroutine(IOData.LoadTexture("data/53/thumb_gallery.png", t => thumbnail = t));
        w.Until(() => hotspot != null && thumbnail != null);

        Assert.Equal((40, 20), (hotspot.width, thumbnail.width));
    }

    [Fact]
    public void MovablePopupFollowsADrag()
    {
        using var w = new World().Viewer();
        w.Do("click btn_feature", "tap InterestPoint_1");
        w.Until(() => popups().Length == 1);
        var popup = popups()[0];
        w.Run(1);
        Vector2 at = popup.GetComponent<RectTransform>().anchoredPosition;
        EventSystem().SetSelectedGameObject(popup);

        // Screen y is taken as 768 + at.y, putting the touch 4 units right of and below the
        // popup's anchored point.
        w.Do($"touch {at.x + 4} {768 + at.y - 4} down");
        // Ten moves of +10 in x and -5 in screen y add up to 100 and -50, which the popup's
        // anchored position must follow.
        for (int i = 1; i <= 10; i++) w.Do($"touch {at.x + 4 + 10 * i} {768 + at.y - 4 - 5 * i} move");

        Vector2 moved = popup.GetComponent<RectTransform>().anchoredPosition;
        Assert.Equal(at.x + 100, moved.x, 1);
        Assert.Equal(at.y - 50, moved.y, 1);
        w.Do($"touch {at.x + 104} {768 + at.y - 54} up");
        // Releasing the drag leaves the popup open.
        Assert.Single(popups());
    }

    static UnityEngine.EventSystems.EventSystem EventSystem() => UnityEngine.EventSystems.EventSystem.current;

    [Fact]
    public void HelpAndS3dPopupsAreLargeAndCloseOnAnyClick()
    {
        using var w = new World().Viewer();

        w.Do("click btn_help");
        w.Until(() => popups().Length == 1);
        var help = popups()[0];
        Assert.Equal("img_popup_51", help.name);
        // The help popup is 85 percent of the 768-high screen, about 652.8.
        Assert.Equal(768 * 0.85f, help.GetComponent<RectTransform>().sizeDelta.y, 1);
        // A touch anywhere, not on a close button, closes this popup.
        w.Do("touch 10 10 down", "touch 10 10 up");
        w.Until(() => popups().Length == 0);

        w.Do("click btn_s3d");
        w.Until(() => popups().Length == 1);
        Assert.Equal("img_popup_52", popups()[0].name);
        Assert.Equal(new Vector2(60, 60), popups()[0].GetComponent<RectTransform>().sizeDelta);

        w.Do("click btn_info");
        w.Until(() => popups().Any(p => p.name == "img_popup_45"));
    }

    [Fact]
    public void GalleryBuildsAPageAnImageAndClosingEmptiesIt()
    {
        using var w = new World().Viewer();

        w.Do("click btn_image_46");
        w.Until(() => World.Find("Scroller") != null);
        var content = World.Find("Scroller/content").transform;
        Assert.Equal(new[] { "img_item_0", "img_item_1" }, content.Cast<Transform>().Select(t => t.name));
        Assert.Equal(new Vector2(1024, 576), content.GetChild(0).Find("Image").GetComponent<RectTransform>().sizeDelta);
        // pageCount is read only after one more frame.
        w.Frame();
        Assert.Equal(2, World.Get<UnityEngine.UI.Extensions.HorizontalScrollSnap>("Scroller").pageCount);

        w.Do("click img_raycast");
        Assert.Null(World.Find("Scroller"));
        // The content transform outlives the Scroller, so its child count shows the items were
        // removed.
        Assert.Equal(0, content.childCount);
    }

    [Fact]
    public void WithHomeOffTheFirstProductOpensInItsFamilysColour()
    {
        using var w = new World().Viewer();
        // A restart on the same data folder with Home also off, so start-up goes straight to a
        // product.
        w.Restart(inspector: m => { m.security = false; m.home = false; });

        w.Until(() => Vars.state == "QUABETRO" && World.Loaded());

        Assert.Equal("QUABETRO", Vars.state);
        Assert.Equal(1, Vars.selectedProduct.getId());
        Assert.Equal(Function.HexToColor("1E90FFFF"), World.Get<Image>("QUABETRO/img_title").color);
        // Debug.errors collects logged errors; none may occur on this path.
        Assert.Empty(Debug.errors);
    }

    [Fact]
    public void AProductWithAFormAndNoPdfShowsTheFormWhichOpensItsScreen()
    {
        using var w = new World().Viewer(2);

        // Product 2 shows the form button btn_pdf_48 but none of product 1's other PDF buttons.
        Assert.Equal(new[] { "btn_video_40", "btn_pdf_48" }, World.Find("media_parent").transform.Cast<Transform>().Select(t => t.name));
        w.Do("click btn_pdf_48");
        // The form button leaves the viewer for the Family state.
        Assert.Equal("Family", Vars.state);
    }
}
