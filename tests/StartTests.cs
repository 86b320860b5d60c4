/*
 * Checks the example's start-up. After the first frame the screens list keeps its scene order, and
 * only Overlay, Background, Loading and either Security or Intro are active; the inspector's
 * security setting picks which of the last two. goToPage fires Reset on the screen left and Init
 * on the one entered. setLang, after a family sign-in, switches the language, the texts and the
 * state to Home.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Counts the Init and Reset messages a screen gets.</summary>
public class ScreenSpy : MonoBehaviour
{
    /// <summary>
    /// Counters read back after a page switch; a freshly added spy starts at zero for both.
    /// </summary>
    public int inits, resets;
    void Init() { inits++; }
    void Reset() { resets++; }
}

/// <summary>J1: the example starts, Main.Start sets up the screens and goToPage switches them.</summary>
public class StartTests
{
    /// <summary>
    /// Names of the active screens in the order of Main.Instance.screens, so the assertions depend
    /// on that order as well as membership.
    /// </summary>
    static string[] shownScreens() =>
        Main.Instance.screens.Where(s => s.activeSelf).Select(s => s.name).ToArray();

    [Fact]
    public void StartHidesTheScreensAndOpensSecurity()
    {
        using var w = new World().Start();

        Assert.Equal(new[] { "Overlay", "Background", "Loading", "Downloading", "Security", "Intro", "Family", "Lang", "Home", "QUABETRO" },
            Main.Instance.screens.Select(s => s.name).ToArray());
        Assert.Equal(new[] { "Overlay", "Background", "Loading", "Security" }, shownScreens());
        Assert.Equal("Security", Vars.state);
    }

    [Fact]
    public void WithSecurityOffIntroOpens()
    {
        // The inspector runs before the first frame, so Main.Start already sees security turned
        // off.
        using var w = new World().Start(inspector: m => m.security = false);

        Assert.Equal(new[] { "Overlay", "Background", "Loading", "Intro" }, shownScreens());
    }

    [Fact]
    public void GoToPageResetsTheOldScreenAndInitsTheNewOneOnce()
    {
        using var w = new World().Start();
        var security = World.Find("Canvas/Security").AddComponent<ScreenSpy>();
        var intro = Main.Instance.screens.Find(s => s.name == "Intro").AddComponent<ScreenSpy>();

        Main.Instance.goToPage("Intro");
        Main.Instance.setState("Intro", true);
        Main.Instance.setState("Security", false);

        // Security got one Reset and no Init; Intro got exactly one Init, even though setState was
        // also called for it after goToPage.
        Assert.Equal((0, 1), (security.inits, security.resets));
        Assert.Equal((1, 0), (intro.inits, intro.resets));
        Assert.Equal(new[] { "Overlay", "Background", "Loading", "Intro" }, shownScreens());
        Assert.Equal("Security", Vars.previousState);
    }

    [Fact]
    public void SetLangSetsTheLanguageAndOpensHome()
    {
        using var w = new World().SignedInToFamily();
        w.Do("click Family/img_parent_line1/famiily_2/btn_family");

        Main.Instance.setLang("2");
        w.Frame();

        Assert.Equal("2", Vars.lang);
        Assert.Equal(2, Vars.currentLang.getId());
        Assert.Equal("Home", Vars.state);
        Assert.Equal("Your documents", Texts._("mail_subject_form_send_file"));
    }
}
