/*
 * Builds button objects by hand and drives a started World through its text commands (hover,
 * click, key, touch) to check several behaviours. These are hover colours and icon tints, icon
 * sprites that flip on click and come back on reset, Tab and Shift+Tab between the login fields,
 * sound that plays only while Vars.sound is on, and a touch scroll that follows a drag and then
 * glides to a stop. Each test disposes its World through using when it ends, and the helpers below
 * share the layout they expect: a child named Image for the icon and one named Text for the label.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>J18: button colours and icons, Tab between fields, sounds and touch scrolling.</summary>
public class ButtonTests
{
    /// <summary>
    /// The object stays inactive while its Button, its Image and the Image and Text children are
    /// added, and is activated last. Any setup the extra components in components do on activation
    /// therefore finds both children already in place.
    /// </summary>
    static GameObject button(string name, params System.Type[] components)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.AddComponent<Button>();
        go.AddComponent<Image>();
        var icon = new GameObject("Image");
        icon.transform.SetParent(go.transform);
        icon.AddComponent<Image>();
        var text = new GameObject("Text");
        text.transform.SetParent(go.transform);
        text.AddComponent<Text>();
        foreach (var t in components) go.AddComponent(t);
        go.SetActive(true);
        return go;
    }

    /// <summary>
    /// Throws if the button has no child named Image, since Find then returns null.
    /// </summary>
    static Color icon(GameObject b) => b.transform.Find("Image").GetComponent<Image>().color;

    [Fact]
    public void HoverColoursFollowEnableEnterAndExit()
    {
        using var w = new World().Start();
        var dark = button("dark", typeof(ButtonHover));
        var light = button("light", typeof(ButtonHoverLight));
        // Channels are written as 0–255 values divided by 255, so for example 29/255 is about
        // 0.114. blue is the light button's resting icon colour and blueLight its hovered one.
        Color blue = new Color(29f / 255f, 78f / 255f, 124f / 255f), blueLight = new Color(134f / 255f, 158f / 255f, 183f / 255f);

        Assert.Equal(Color.black, dark.GetComponent<Button>().colors.normalColor);
        // With (1, 0.5, 0), the highlighted colour is expected at 0.9 of each channel with alpha
        // 0.9, which gives (0.9, 0.45, 0, 0.9). The pressed colour is expected at 0.8 of each
        // channel with alpha 0.8, which gives (0.8, 0.4, 0, 0.8).
        dark.GetComponent<ButtonHover>().setColor(new Color(1, 0.5f, 0));
        Assert.Equal(new Color(0.9f, 0.45f, 0, 0.9f), dark.GetComponent<Button>().colors.highlightedColor);
        Assert.Equal(new Color(0.8f, 0.4f, 0, 0.8f), dark.GetComponent<Button>().colors.pressedColor);
        w.Do("hover dark on");
        Assert.Equal(Color.white, icon(dark));

        // Before any hover the light button's icon already shows blue. Hovering tints both the
        // icon and the label blueLight, and leaving restores the icon to blue.
        Assert.Equal(blue, icon(light));
        w.Do("hover light on");
        Assert.Equal(blueLight, icon(light));
        Assert.Equal(blueLight, light.transform.Find("Text").GetComponent<Text>().color);
        w.Do("hover light off");
        Assert.Equal(blue, icon(light));
    }

    [Fact]
    public void IconButtonsFlipOnReleaseAndReset()
    {
        using var w = new World().Start();
        // The two sprites are told apart by their textures, 2×2 for on and 3×3 for off. RegPx and
        // Transparent are handed both, while OnOff and PluralSingle bring their own sprites.
        Sprite on = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero), off = Sprite.Create(new Texture2D(3, 3), new Rect(0, 0, 3, 3), Vector2.zero);
        var regPx = button("regpx", typeof(RegPx));
        var transparent = button("transparent", typeof(Transparent));
        regPx.GetComponent<RegPx>().on = transparent.GetComponent<Transparent>().on = on;
        regPx.GetComponent<RegPx>().off = transparent.GetComponent<Transparent>().off = off;
        var cut = button("cut", typeof(OnOff));
        var plural = button("plural", typeof(PluralSingle));
        // The starting sprites of cut and plural are captured before any click, so that the later
        // checks can compare against them.
        Sprite cutStart = cut.transform.Find("Image").GetComponent<Image>().sprite;
        Sprite pluralStart = plural.transform.Find("Image").GetComponent<Image>().sprite;

        foreach (string b in new[] { "regpx", "transparent", "cut", "plural" }) w.Do("click " + b);

        Assert.Equal(on, regPx.transform.Find("Image").GetComponent<Image>().sprite);
        Assert.Equal(on, transparent.transform.Find("Image").GetComponent<Image>().sprite);
        // Only inequality is asserted for cut and plural after the click. For cut, the texture
        // must also be the very object registered as the resource QUABETRO/btn_coupe_off_1.
        Assert.NotEqual(cutStart, cut.transform.Find("Image").GetComponent<Image>().sprite);
        Assert.NotEqual(pluralStart, plural.transform.Find("Image").GetComponent<Image>().sprite);
        Assert.Same(Resources.Load("QUABETRO/btn_coupe_off_1"), cut.transform.Find("Image").GetComponent<Image>().sprite.texture);

        // After reset, RegPx and Transparent must show off. Cut and plural are compared by texture
        // with Assert.Same, so a new Sprite built over the starting texture passes.
        regPx.GetComponent<RegPx>().reset();
        transparent.GetComponent<Transparent>().reset();
        cut.GetComponent<OnOff>().reset();
        plural.GetComponent<PluralSingle>().reset();
        Assert.Equal(off, regPx.transform.Find("Image").GetComponent<Image>().sprite);
        Assert.Equal(off, transparent.transform.Find("Image").GetComponent<Image>().sprite);
        Assert.Same(cutStart.texture, cut.transform.Find("Image").GetComponent<Image>().sprite.texture);
        Assert.Same(pluralStart.texture, plural.transform.Find("Image").GetComponent<Image>().sprite.texture);
    }

    [Fact]
    public void TabAndShiftTabMoveBetweenTheLoginFields()
    {
        using var w = new World().Start();

        // The commands run in order: clicking the email field selects it, and Tab then moves the
        // selection to the password field.
        w.Do("click login/input_email", "key Tab");
        Assert.Equal(World.Find("login/input_password"), EventSystem.current.currentSelectedGameObject);

        // LeftShift+Tab holds shift with Tab and moves the selection back to the email field.
        w.Do("key LeftShift+Tab");
        Assert.Equal(World.Find("login/input_email"), EventSystem.current.currentSelectedGameObject);
    }

    [Fact]
    public void SoundPlaysOnlyWhileSoundIsOn()
    {
        using var w = new World().Start();
        // Registers a 0.2-second clip under the resource path sound/click; the calls below ask for
        // "click" and expect this clip's name on the source.
        Engine.Register("sound/click", new AudioClip { length = 0.2f });
        var sound = World.Get<Sound>("Main Camera");
        var source = World.Get<AudioSource>("Main Camera");

        // With Vars.sound false the request is dropped and the source stays silent. With it true
        // the same call starts the clip.
        Vars.sound = false;
        sound.playThisSound("click");
        Assert.False(source.isPlaying);

        Vars.sound = true;
        sound.playThisSound("click");
        Assert.True(source.isPlaying);
        Assert.Equal("click", source.clip.name);
    }

    [Fact]
    public void ScrollFollowsADragInsideItsBoundsAndSlowsToAStop()
    {
        using var w = new World().Start();
        var scroll = new ScrollMobile();
        Rect bounds = new Rect(0, 0, 200, 300);
        // Each step applies an optional touch command, lets the scroll read input against bounds,
        // then advances one frame. Passing null runs a frame with no new touch.
        void step(string touch) { if (touch != null) Host.Apply(touch); scroll.manageScroll(bounds); w.Frame(); }

        // A drag starting at x 500 lies outside the 200-wide bounds, so it leaves the delta at 0.
        // A drag at x 100 moving from y 600 to 640 gives a delta of 40.
        step("touch 500 700 down");
        step("touch 500 720 move");
        Assert.Equal(0, scroll.deltaScrollPosition);

        step("touch 100 600 down");
        step("touch 100 640 move");
        Assert.Equal(40, scroll.deltaScrollPosition);
        // After release the delta must stay positive and never grow for 30 frames, then reach
        // exactly 0 within at most 300 more.
        step("touch 100 640 up");
        float last = scroll.deltaScrollPosition;
        for (int i = 0; i < 30; i++)
        {
            step(null);
            Assert.True(scroll.deltaScrollPosition <= last && scroll.deltaScrollPosition > 0);
            last = scroll.deltaScrollPosition;
        }
        for (int i = 0; i < 300 && scroll.deltaScrollPosition != 0; i++) step(null);
        Assert.Equal(0, scroll.deltaScrollPosition);
    }
}
