/*
 * Keeps named tables in an in-memory Hashtable keyed by name; adding under an existing name
 * replaces the old table, and the save flag also writes it out as JSON.
 */
using System.Collections.Generic;
using System.Collections;

public class Database
{
    private Hashtable tables;

   
    public Database()
    {
        tables = new Hashtable();
    }
    /// <summary>
    /// With save set, the file goes to json/&lt;tableName&gt;.json under IOData.path, after
    /// IOData.checkDirectories is called on that relative path.
    /// </summary>
    public void addTable(string tableName, Table t, bool save = false)
    {
        if (tables.Contains(tableName))
        {
            tables.Remove(tableName);
        }
        tables.Add(tableName, t);
        if (save)
        {

            IOData.checkDirectories("json/" + tableName + ".json");
            t.Save(IOData.path + "json/" + tableName + ".json");
        }

    }
    public bool hasTable(string tableName)
    {
        return tables.ContainsKey(tableName);
    }

    public Hashtable getTables()
    {
        return tables;
    }

    /// <summary>
    /// Returns null when no table has this name, since the Hashtable indexer gives null for a
    /// missing key.
    /// </summary>
    public Table getTable(string tableName)
    {
        return (Table)tables[tableName];
    }

    public void reset()
    {

        tables.Clear();
    }

}
