/*
 * Unit checks of static helpers in Function and Vars and of the texts writer. They cover date
 * validation and reformatting, e-mail matching, diacritic stripping, hex colours, power-of-two
 * rounding and a polygon hit test. They also cover normal maps from a flat texture, a PNG
 * screenshot in the gallery folder, array growth and shrinking, and per-page texts. The screenshot
 * and texts tests build a World without a server, only for its fresh engine and reset state.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>J20: dates, e-mail check, diacritics, colours, normal maps, polygon hit test, screenshot, Vars arrays.</summary>
public class UtilityTests
{
    [Fact]
    public void DatesAreCheckedAndTurned()
    {
        Assert.True(Function.isDateGoodFormat("29/02/2024"));
        // 2023 is not a leap year, so 29 February is rejected; 31 April fails on the month's
        // length.
        Assert.False(Function.isDateGoodFormat("29/02/2023"));
        Assert.False(Function.isDateGoodFormat("31/04/2024"));
        Assert.Equal("2024/02/29", Function.formatDate("29/02/2024"));
        // Input not in day/month/year form with slashes gives the zero date instead of a reordered
        // one.
        Assert.Equal("0000-00-00", Function.formatDate("2024-02-29"));
    }

    [Fact]
    public void EmailMustBeOneAddressAndNothingElse()
    {
        Assert.True(Function.emailIsValid("ada.active@example.com"));
        // Two addresses run together must fail, so the match has to cover the whole string.
        Assert.False(Function.emailIsValid("ada@example.combob@example.com"));
        Assert.False(Function.emailIsValid("mail: ada@example.com"));
        Assert.False(Function.emailIsValid("ada"));
    }

    [Fact]
    public void DiacriticsAreDroppedAndTextLowered()
    {
        Assert.Equal("melangeuses a beton", Function.RemoveDiacritics("Mélangeuses À Béton"));
    }

    [Fact]
    public void ColoursRoundTripThroughHex()
    {
        Color32 c = new Color32(30, 144, 255, 128);
        string hex = Function.ColorToHex(c);

        // 30, 144, 255 and 128 are 1E, 90, FF and 80 in hex, written uppercase in red, green,
        // blue, alpha order.
        Assert.Equal("1E90FF80", hex);
        Assert.Equal(c, (Color32)Function.HexToColor(hex));
        Assert.Equal(new Color(1, 1, 1), Function.desaturate(new Color(1, 0, 0)));
    }

    [Fact]
    public void PowersOfTwoRoundUp()
    {
        Assert.Equal(8, Function.nearestHighestPowerOf2(5));
        Assert.Equal(8, Function.nearestHighestPowerOf2(8));
        Assert.Equal(1024, Function.nearestHighestPowerOf2(513));
    }

    [Fact]
    public void PointInLoopTellsInsideFromOutside()
    {
        // A concave pentagon: the vertex at (5, 4) cuts a notch down from the top edge, so (5, 8)
        // lies in the notch and outside, while (2, 2) is inside.
        Vector2[] l = { new Vector2(0, 0), new Vector2(10, 0), new Vector2(10, 10), new Vector2(5, 4), new Vector2(0, 10) };

        Assert.True(Function.pointInLoop(new Vector2(2, 2), l));
        Assert.False(Function.pointInLoop(new Vector2(5, 8), l));
        Assert.False(Function.pointInLoop(new Vector2(12, 5), l));
    }

    [Fact]
    public void NormalMapsCarryTheChannelsAndTheSlope()
    {
        Texture2D t = new Texture2D(4, 4);
        for (int x = 0; x < 4; x++) for (int y = 0; y < 4; y++) t.SetPixel(x, y, new Color(0.25f, 0.75f, 0, 1));

        Color n = Function.toNormalMap(t).GetPixel(1, 1);
        Color flat = Function.toNormalMapFromGrayscale(t, 0).GetPixel(1, 1);

        // For a source pixel with r 0.25 and g 0.75, toNormalMap yields 0.75 in r, g and b and
        // 0.25 in alpha.
        Assert.Equal(new Color(0.75f, 0.75f, 0.75f, 0.25f), n);
        // With strength 0 the grayscale slope is flat, so r and g sit at the midpoint 0.5.
        Assert.Equal(0.5f, flat.r, 3);
        Assert.Equal(0.5f, flat.g, 3);
    }

    [Fact]
    public void ScreenshotIsWrittenAsPngToTheGalleryFolder()
    {
        using var w = new World(serve: false);
        var before = Directory.Exists("/mnt/sdcard/Vision/") ? Directory.GetFiles("/mnt/sdcard/Vision/") : new string[0];
        new GameObject("shooter").AddComponent<Sound>().StartCoroutine(Function.TakeScreenshot());

        w.Run(0.1f);

        // Only files that were not in the folder before the shot count, so leftovers from earlier
        // runs do not matter.
        string[] shots = Array.FindAll(Directory.GetFiles("/mnt/sdcard/Vision/"), f => Array.IndexOf(before, f) < 0);
        Assert.Single(shots);
        byte[] png = File.ReadAllBytes(shots[0]);
        File.Delete(shots[0]);
        // In a PNG file byte 1 is 'P', and bytes 16 to 19 hold the width big-endian; only the low
        // two bytes are compared with Screen.width.
        Assert.Equal((byte)'P', png[1]);
        Assert.Equal(Screen.width, png[18] << 8 | png[19]);
    }

    [Fact]
    public void VarsArraysGrowAndShrink()
    {
        var a = new GameObject("a");
        var b = new GameObject("b");
        object[] arr = Vars.addObjectToArray(Vars.addObjectToArray(new UnityEngine.Object[0], a), b);

        Assert.Equal(new object[] { a, b }, arr);
        // Removing index 0 shifts b to the front of a one-element array.
        Assert.Equal(new object[] { b }, Vars.removeObjectFromArray(arr, 0));
    }

    [Fact]
    public void SetTextsWritesTheTextsOfThatPageOnly()
    {
        using var w = new World(serve: false);
        var page = new GameObject("Intro");
        var info = new GameObject("txt_info");
        info.transform.SetParent(page.transform);
        info.AddComponent<UnityEngine.UI.Text>();
        Texts.Reset();
        Texts.Add("Intro/txt_info", "{b}Loading{/b}");
        Texts.Add("Home/txt_info", "Home");

        // Only the Intro entry has a matching object; {b} markup becomes rich-text tags.
        Vars.setTexts("Intro");

        Assert.Equal("<b>Loading</b>", info.GetComponent<UnityEngine.UI.Text>().text);
    }
}
