/*
 * Checks the data layer. A Table built from Fields rows is saved and read back through both Load
 * and LoadFromText, and an XML-shaped file is read by LoadFromTextPath. Other tests cover order
 * after adding and removing occurrences, the -9999 that typed getters give for text that doesn't
 * parse, Database.addTable with a repeated name, the .md5 side file written by IOData.SaveFile,
 * and a PNG texture saved and loaded through a coroutine. Tests that touch files open a World
 * first and build their paths under IOData.path.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>J19: tables, occurrences, typed fields, the database and files with their MD5 files.</summary>
public class DataStoreTests
{
    /// <summary>
    /// Starts from an empty occurrence list and adds two product rows. The second row's scale "12a"
    /// is there to fail float parsing.
    /// </summary>
    static Table sample()
    {
        Table t = new Table();
        t.setOccurrences(new Occurrence[0]);
        foreach (string[] row in new[] { new[] { "1", "Loader", "1.5" }, new[] { "2", "Mixer", "12a" } })
        {
            Fields f = new Fields();
            f["product_id"] = row[0];
            f["product_name"] = row[1];
            f["product_scale"] = row[2];
            t.addOccurrence(new Occurrence { hashtable = f });
        }
        return t;
    }

    [Fact]
    public void TableSavedWithSaveReadsBackWithLoadAndLoadFromText()
    {
        using var w = new World(serve: false);
        string path = Path.Combine(IOData.path, "t.json");
        sample().Save(path);

        // Both readers must give the same rows in the same order: Mixer is second, and the first
        // id parses to 1.
        foreach (Table t in new[] { Table.Load(path), Table.LoadFromText(File.ReadAllText(path)) })
        {
            var products = t.getOccurrences<Product>();
            Assert.Equal(2, products.Count);
            Assert.Equal("Mixer", products[1].getName());
            Assert.Equal(1, products[0].getId());
        }
    }

    [Fact]
    public void LoadFromTextPathReadsTheXmlShape()
    {
        using var w = new World(serve: false);
        string path = Path.Combine(IOData.path, "t.xml");
        // Builds one occurrence in the nested hashtable/fields/field key-value shape. The newline
        // and spaces written between the two rows are part of what LoadFromTextPath has to accept.
        string row(int id, string name) => "<Occurrence><hashtable><fields><field><key>lang_id</key><value>" + id
            + "</value></field><field><key>lang_name</key><value>" + name + "</value></field></fields></hashtable></Occurrence>";
        File.WriteAllText(path, "<Table><OccurrenceList>" + row(2, "English") + "\n  " + row(3, "Deutsch") + "</OccurrenceList></Table>");

        Lang[] l = Table.LoadFromTextPath(path).getOccurrencesAsArray<Lang>();

        Assert.Equal(2, l.Length);
        Assert.Equal("English", l[0].getName());
        Assert.Equal(3, l[1].getId());
    }

    [Fact]
    public void AddAndRemoveOccurrenceKeepTheOrder()
    {
        // The added row lands at index 2 with id 3. Removing index 1 leaves ids 1 and 3, and
        // removing index 0 twice empties the table.
        Table t = sample();
        Fields f = new Fields();
        f["product_id"] = "3";
        t.addOccurrence(new Occurrence { hashtable = f });
        Assert.Equal(3, t.getOccurrence<Product>(2).getId());

        t.removeOccurrence(1);

        Assert.Equal(new[] { 1, 3 }, System.Array.ConvertAll(t.getOccurrencesAsArray<Product>(), p => p.getId()));
        t.removeOccurrence(0);
        t.removeOccurrence(0);
        Assert.True(t.isEmpty());
    }

    [Fact]
    public void TypedFieldsGiveMinus9999ForTextThatDoesNotParse()
    {
        Table t = sample();
        Occurrence good = t.getOccurrence(0), bad = t.getOccurrence(1);

        // "1" gives 1 and "1.5" gives 1.5f. "Loader" read as an int and "12a" read as a float both
        // give -9999.
        Assert.Equal(1, good.getFieldint("product_id"));
        Assert.Equal(1.5f, good.getFieldfloat("product_scale"));
        Assert.Equal(-9999, good.getFieldint("product_name"));
        Assert.Equal(-9999f, bad.getFieldfloat("product_scale"));
    }

    [Fact]
    public void DatabaseKeepsOneTableANameAndSavesItUnderJson()
    {
        using var w = new World(serve: false);
        Database db = new Database();
        // The second addTable under the same name, passed true, leaves a single table holding the
        // two sample rows. json/product.json under IOData.path then reads back with two
        // occurrences, while an unknown name gives null.
        db.addTable("product", new Table(), false);
        db.addTable("product", sample(), true);

        Assert.Single(db.getTables());
        Assert.Equal(2, db.getTable("product").getOccurrences().Length);
        Assert.Null(db.getTable("lang"));
        Assert.Equal(2, Table.Load(IOData.path + "json/product.json").getOccurrences().Length);
    }

    [Fact]
    public void SavedFileKeepsItsMd5UntilTheFileChanges()
    {
        using var w = new World(serve: false);
        // SaveFile also writes a .md5 file beside the data. getMd5 keeps returning that stored
        // value after the data is overwritten directly, while getActualMd5 then differs from it. A
        // file that was never saved gives an empty string.
        IOData.SaveFile("data/7/a.bin", new byte[] { 1, 2, 3 });

        Assert.True(IOData.Exists("data/7/a.bin.md5"));
        Assert.Equal("5289df737df57326fcdd22597afb1fac", IOData.getMd5("data/7/a.bin"));

        File.WriteAllBytes(IOData.path + "data/7/a.bin", new byte[] { 9 });

        Assert.Equal("5289df737df57326fcdd22597afb1fac", IOData.getMd5("data/7/a.bin"));
        Assert.NotEqual(IOData.getMd5("data/7/a.bin"), IOData.getActualMd5("data/7/a.bin"));
        Assert.Equal("", IOData.getMd5("data/7/missing.bin"));
    }

    [Fact]
    public void TexturesAreSavedAsPngAndLoadedWithTheirSize()
    {
        using var w = new World(serve: false);
        // Saves a 12×5 texture, then loads it through a coroutine started on a throwaway object's
        // Sound component. w.Until waits until the callback has set loaded, and the size must come
        // back as 12 by 5.
        IOData.SaveTexture("t.png", new Texture2D(12, 5));
        Texture2D loaded = null;
        var go = new GameObject("loader");
        go.AddComponent<Sound>().StartCoroutine(IOData.LoadTexture("t.png", t => loaded = t));

        w.Until(() => loaded != null);

        Assert.Equal((12, 5), (loaded.width, loaded.height));
    }
}
