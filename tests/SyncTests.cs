/*
 * Runs the start-up sync against the local content server and checks what it leaves on disk and in
 * Vars. A first online start fetches the start-up files, each with its .md5 companion. A saved
 * language setting is honoured on the next start. A restart with the server stopped works from the
 * saved files. A restart refetches a file whose served content changed and leaves an unchanged
 * saved file alone.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>J4: the start-up sync, online and offline.</summary>
public class SyncTests
{
    [Fact]
    public void FirstStartOnlineFetchesTheStartUpFilesAndOpensFamily()
    {
        using var w = new World();
        w.Start(inspector: m => m.security = false);
        int percent = 0;
        // Keeps the highest percentage Intro shows while waiting, since the label changes from
        // frame to frame and may be empty; the wait ends once the state reaches Family.
        w.Until(() =>
        {
            var text = World.Find("Intro/txt_percent")?.GetComponent<UnityEngine.UI.Text>();
            if (text != null && text.text != "") percent = System.Math.Max(percent, int.Parse(text.text));
            return Vars.state == "Family";
        });

        Assert.True(IOData.Exists("json/resource.json"));
        foreach (string f in new[] { "data/1/lang.json", "data/2/text.json", "data/10/fr.png", "data/12/banner_loaders.png", "data/14/loader.png" })
            Assert.True(IOData.Exists(f) && IOData.Exists(f + ".md5"), f);
        // This bundle is not among the files the start-up sync fetches.
        Assert.False(IOData.Exists("data/20/loader_win.bundle"));
        Assert.Equal(new[] { "Français", "English" }, Vars.langs.Select(l => l.getName()));
        Assert.Equal("1", PlayerPrefs.GetString("lang"));
        Assert.Equal(16, Vars.langs[1].getFlag().width);
        Assert.Equal(32, Vars.products[0].getThumbnail().width);
        Assert.NotNull(Vars.products[0].getSprite());
        Assert.Equal(3, Vars.products.Count);
        Assert.Equal(100, Mathf.RoundToInt(Synchronization.Instance.progress * 100));
        Assert.True(percent >= 66, percent.ToString());
    }

    [Fact]
    public void SavedLanguageApplies()
    {
        using var w = new World();
        // Set before Restart, so resetStatics copies it into Vars.lang for the new start.
        PlayerPrefs.SetString("lang", "2");
        w.Restart().AtFamily();

        Assert.Equal(2, Vars.currentLang.getId());
        Assert.Equal("Loaders", World.Get<UnityEngine.UI.Text>("famiily_1/btn_family/txt_title").text);
    }

    [Fact]
    public void SecondStartWithTheServerStoppedUsesTheSavedFiles()
    {
        using var w = new World().AtFamily();
        w.StopServer();

        // The restart finds no server, so it relies on what the first start saved under
        // IOData.path.
        w.Restart().AtFamily();

        Assert.False(WWWCall.hasConnection);
        Assert.Equal(2, Vars.families.Count);
        Assert.Null(World.Find("DlAllRessources"));
        Assert.Equal("Chargeuses", World.Get<UnityEngine.UI.Text>("famiily_1/btn_family/txt_title").text);
    }

    [Fact]
    public void AFileChangedOnTheServerIsFetchedAgainAndAnUnchangedOneIsNot()
    {
        using var w = new World().AtFamily();
        string lang = IOData.path + "data/1/lang.json";
        // Backdating the saved lang.json makes a refetch visible: if the sync rewrote the file,
        // its write time would no longer be this date.
        File.SetLastWriteTimeUtc(lang, new System.DateTime(2020, 1, 1));
        string served = Path.Combine(w.content, "data/4/family.json");
        File.WriteAllText(served, File.ReadAllText(served).Replace("\"Loaders\"", "\"Telehandlers\""));

        w.Restart().AtFamily();

        Assert.Equal(new System.DateTime(2020, 1, 1), File.GetLastWriteTimeUtc(lang));
        Assert.Equal("Telehandlers", Vars.families[0].getName());
        // After the refetch the stored md5 must match the file's actual md5.
        Assert.Equal(IOData.getActualMd5("data/4/family.json"), IOData.getMd5("data/4/family.json"));
    }
}
