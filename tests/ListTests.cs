/*
 * Drives the family list, the language choices, the product list on the home screen and the
 * loading overlay through the World harness. Each test clicks or selects UI objects by scene path
 * and then asserts on the resulting UI, on shared statics such as Vars and Main.Instance, on
 * PlayerPrefs and on files under IOData.path. Every test starts a new World on the family screen
 * and disposes it at the end through using. Asynchronous work such as downloads is awaited with
 * Until, which polls a condition, while Frame advances a single frame.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J5 families, J6 language, J7 products of a family, J13 the loading overlay.</summary>
public class ListTests
{
    /// <summary>
    /// Returns the text of the Text component found at the given scene path; the tests use it for
    /// button titles and messages.
    /// </summary>
    static string title(string path) => World.Get<Text>(path).text;

    [Fact]
    public void FamiliesShowInTheirColourAndNameAndOpenHome()
    {
        // AtFamily leaves the app on the family screen, so the famiily_N buttons used below
        // already exist.
        using var w = new World().AtFamily();

        // The family object names keep the spelling famiily, so paths must match it exactly or the
        // lookup finds nothing.
        Assert.Equal(Function.HexToColor("1E90FFFF"), World.Get<Image>("famiily_1/btn_family").color);
        Assert.Equal("Chargeuses", title("famiily_1/btn_family/txt_title"));
        Assert.Equal("Mélangeuses", title("famiily_2/btn_family/txt_title"));
        Assert.Equal("v3.00", title("Family/txt_version"));
        Assert.Equal(16, World.Get<Image>("Family/btn_lang_setting").sprite.texture.width);

        // Opening a family switches the state to Home and records that family as current, here id
        // 2.
        w.Do("click famiily_2/btn_family");

        Assert.Equal("Home", Vars.state);
        Assert.Equal(2, Vars.currentFamily.getId());
    }

    [Fact]
    public void SyncButtonDownloadsThisPlatformsEnabledFilesThenGoes()
    {
        using var w = new World().AtFamily();
        // The slider is fetched by name from Main.Instance.screens rather than by scene path.
        var slider = Main.Instance.screens.Find(g => g.name == "Downloading").transform.Find("panel/slider").GetComponent<Slider>();
        float seen = 0;
        // Keeps the highest value the slider ever reports, so the check below can prove progress
        // reached the end even after the overlay has closed.
        slider.onValueChanged.AddListener(v => seen = System.Math.Max(seen, v));

        w.Do("click DlAllRessources/btn_family");
        Assert.True(World.Find("Downloading/panel").activeSelf);
        Assert.Equal("Synchronisation des ressources en cours", title("Downloading/panel/message"));
        // The sync button disappearing and the family buttons coming back together mark the end of
        // the download and the rebuilt list.
        w.Until(() => World.Find("DlAllRessources") == null && World.Find("famiily_1") != null);

        // The maximum is the total resource count, even though the next lines show that other
        // platforms' bundles and a disabled file are not fetched.
        Assert.Equal(Vars.resources.Count, slider.maxValue);
        Assert.Equal(slider.maxValue, seen);
        Assert.Null(World.Find("message"));
        Assert.True(IOData.Exists("data/20/loader_win.bundle") && IOData.Exists("data/48/contact_form.html"));
        Assert.False(IOData.Exists("data/21/loader_android.bundle") || IOData.Exists("data/22/loader_ios.bundle"));
        Assert.False(IOData.Exists("data/54/old_brochure.pdf"));
        Assert.Empty(Debug.errors);

        // Removing one downloaded file and rebuilding the list brings the sync button back, so
        // createFamilies checks the files on disk each time it runs.
        File.Delete(IOData.path + "data/20/loader_win.bundle");
        World.Get<FamilyView>("Canvas/Family").createFamilies();
        Assert.NotNull(World.Find("DlAllRessources"));
    }

    [Fact]
    public void LanguageChosenInLangViewIsSavedAndChangesTextsMediaAndNames()
    {
        using var w = new World().AtFamily();

        w.Do("click Family/btn_lang_setting");
        // The language buttons are read in child order; this order matches the order of the
        // dropdown options in the next test.
        var buttons = World.Find("Lang/lang_parent_line").transform.Cast<Transform>().ToList();
        Assert.Equal(new[] { "Français", "English" }, buttons.Select(b => b.Find("Text").GetComponent<Text>().text));
        Assert.Equal(12, buttons[1].GetComponent<Image>().sprite.texture.height);
        // The #2 suffix picks the second of the identically named btn_lang(Clone) objects.
        w.Do("click Lang/lang_parent_line/btn_lang(Clone)#2");

        // The second entry is stored as id "2"; after the change, family names, translated texts
        // and the product's video list all follow the new language.
        Assert.Equal("2", PlayerPrefs.GetString("lang"));
        Assert.Equal("Family", Vars.state);
        Assert.False(World.Find("Canvas/Lang")?.activeSelf ?? false);
        Assert.Equal("Loaders", title("famiily_1/btn_family/txt_title"));
        Assert.Equal("Your documents", Texts._("mail_subject_form_send_file"));
        Assert.Equal(new[] { 40, 42 }, Vars.products[0].videos.Select(v => v.getId()));
    }

    [Fact]
    public void LanguageChosenInTheDropdownIsSavedAndChangesNames()
    {
        using var w = new World().AtFamily();
        var dropdown = World.Get<Dropdown>("Dropdown_lang");
        Assert.Equal(new[] { "Français", "English" }, dropdown.options.Select(o => o.text));

        // The dropdown index is zero-based, so index 1 saves the language id "2".
        w.Do("select Dropdown_lang 1");

        Assert.Equal("2", PlayerPrefs.GetString("lang"));
        Assert.Equal("Mixers", title("famiily_2/btn_family/txt_title"));
        Assert.Equal("Demonstration", Vars.products[0].videos[1].getDescription());
    }

    [Fact]
    public void HomeListsTheEnabledProductsAndDownloadsOneNotReadyBeforeOpeningIt()
    {
        using var w = new World().AtFamily();
        w.Do("click famiily_1/btn_family");

        Assert.Equal(Function.HexToColor("1E90FFFF"), World.Get<Image>("Home/btn_family").color);
        Assert.Equal("Chargeuses", title("Home/btn_family/txt_title"));
        // The banner arrives asynchronously, so the test waits for its sprite before checking its
        // 64-pixel width.
        w.Until(() => World.Get<Image>("Home/img_border/img_mask/img_banner").sprite != null);
        Assert.Equal(64, World.Get<Image>("Home/img_border/img_mask/img_banner").sprite.texture.width);
        var products = World.Find("Home/img_parent_line1").transform.Cast<Transform>().Select(t => t.name).ToArray();
        Assert.Equal(new[] { "product_1" }, products);
        // The trailing asterisk marks a product whose files are not all on disk yet; after the
        // download, the same title appears without it.
        Assert.Equal("Loader X*", title("product_1/img_title/txt_title"));

        w.Do("click product_1");
        Assert.True(World.Find("Downloading/panel").activeSelf);
        // A product that is not ready is downloaded behind the Downloading overlay and then
        // opened, with state QUABETRO, product 1 selected and a model loaded.
        w.Until(() => Vars.state == "QUABETRO" && Vars.selectedProduct?.getId() == 1 && QUABETROView.Instance.getModel() != null);
        Assert.True(IOData.Exists("data/20/loader_win.bundle"));
        // Only part of the product's files is fetched before opening; the gallery image is still
        // absent.
        Assert.False(IOData.Exists("data/46/gallery_1.png"));

        Main.Instance.goToPage("Home");
        w.Frame();
        Assert.Equal("Loader X", title("product_1/img_title/txt_title"));
        // Once the files are present, a click opens the product in the same call, with no download
        // wait.
        w.Do("click product_1");
        Assert.Equal("QUABETRO", Vars.state);

        Main.Instance.goToPage("Home");
        // Escape on Home returns to the family screen.
        w.Do("key Escape");
        Assert.Equal("Family", Vars.state);
    }

    [Fact]
    public void OfflineAProductNotReadyIsHalfColouredAndDisabled()
    {
        using var w = new World().AtFamily();
        // The server is stopped before the restart, so the app comes up with no connection.
        w.StopServer();
        w.Restart().AtFamily();

        w.Do("click famiily_1/btn_family");

        // Offline, a product that is not ready shows its title at half alpha and its button cannot
        // be clicked.
        Assert.Equal(0.5f, World.Get<Image>("product_1/img_title").color.a);
        Assert.False(World.Get<Button>("product_1").interactable);
    }

    [Fact]
    public void LoadingOverlayShowsWhileARemoteImageComesThenTheImageFadesIn()
    {
        using var w = new World().AtFamily();
        // The target Image sits on a fresh object outside the canvas; only its own color and
        // sprite are checked.
        var image = new GameObject("target").AddComponent<Image>();
        var background = World.Get<Image>("Loading/img_background");
        Assert.Equal(new Color(0, 0, 0, 0), background.color);

        Main.Instance.downloadImage(45, image);
        // The counter rises as soon as downloadImage is called, before any frame runs.
        Assert.Equal(1, DownloadImage.Count);
        w.Frame();
        // The overlay is fully transparent at rest and starts fading in within one frame of the
        // request.
        Assert.True(background.color.a > 0);

        w.Until(() => image.color.a == 1);
        Assert.Equal(80, image.sprite.texture.width);
        // The test waits until the overlay has faded below 0.02 alpha and the download_image clone
        // is gone, which leaves the counter back at zero.
        w.Until(() => background.color.a < 0.02f && World.Find("download_image(Clone)") == null);
        Assert.Equal(0, DownloadImage.Count);
    }
}
