/*
 * Holds a table as an array of Occurrence records, grows and shrinks that array by copying, hands
 * out records retyped as Occurrence subclasses, and saves or loads the table as JSON or, from a
 * file, as XML.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System;
using System.Text;

[XmlRootAttribute("Table")]
public class Table
{
    /// <summary>
    /// These names apply only to XmlSerializer, as used by LoadFromTextPath; the JSON written by
    /// Save and read by Load uses the field name occurrences.
    /// </summary>
    [XmlArray("OccurrenceList")]
    [XmlArrayItem("Occurrence")]
    public Occurrence[] occurrences;

    /// <summary>
    /// Private and unattributed, so Newtonsoft's default settings leave it out of saved JSON and a
    /// loaded table has it null until setTableName.
    /// </summary>
    private string tableName;
    /// <summary>
    /// Reports UTF-8 as its encoding, so an XmlWriter writing into it declares utf-8 instead of the
    /// UTF-16 that StringWriter reports.
    /// </summary>
    public class Utf8StringWriter : StringWriter
    {
        public override Encoding Encoding { get { return Encoding.UTF8; } }
    }

    public Table()
    {

    }

    public bool isEmpty()
    {
        return this.occurrences.Length < 1;
    }

    public string getTableName() { return tableName; }

    public void setTableName(string s) { tableName = s; }


    public void setOccurrence(int index, Occurrence o)
    {
        this.occurrences[index] = o;
    }

    public void setOccurrences(Occurrence[] o)
    {
        this.occurrences = new Occurrence[o.Length];
        this.occurrences = o;
    }
    public Occurrence getFirstOccurrence()
    {
        return this.occurrences[0];
    }

    public T getFirstOccurrenceAs<T>() where T : Occurrence, new()
    {

        return this.getFirstOccurrence().Instantiate<T>(this.getFirstOccurrence().getFields());
    }

    public Occurrence getOccurrence(int i)
    {
        return this.occurrences[i];
    }
    public Occurrence[] getOccurrences()
    {
        return this.occurrences;
    }

    public T[] getOccurrencesAsArray<T>() where T : Occurrence, new ()
    {
        T[] tmp = new T[this.occurrences.Length];

        for (int i = 0; i < this.occurrences.Length; i++)
        {
            tmp[i] = this.getOccurrence<T>(i);
        }

        return tmp;
    }
    public List<T> getOccurrences<T>() where T : Occurrence, new()
    {
        List<T> tmp = new List<T>();

        for (int i = 0; i < this.occurrences.Length; i++)
        {
            tmp.Add(this.getOccurrence<T>(i));
        }

        return tmp;
    }
    /// <summary>
    /// Builds a fresh T pointing at the same Fields object, not a copy, so setField on the returned
    /// record also changes the stored one.
    /// </summary>
    public T getOccurrence<T>(int i) where T : Occurrence, new()
    {

        return this.occurrences[i].Instantiate<T>(this.occurrences[i].getFields());
    }

    /// <summary>
    /// Copies into an array one slot longer with o last, then copies again into the field; for [a,
    /// b] it ends as [a, b, o].
    /// </summary>
    public void addOccurrence(Occurrence o)
    {
        Occurrence[] tmp1 = new Occurrence[this.occurrences.Length + 1];
        for (int i = 0; i < this.occurrences.Length; i++)
        {
            tmp1[i] = this.occurrences[i];
        }
        tmp1[this.occurrences.Length] = o;
        this.occurrences = new Occurrence[tmp1.Length];
        for (int i = 0; i < this.occurrences.Length; i++)
        {
            this.occurrences[i] = tmp1[i];
        }

    }


    /// <summary>
    /// Shifts every record after index down one slot and drops the last; for [a, b, c] and index 1,
    /// tmp1 becomes [a, c, c] and the result is [a, c].
    /// </summary>
    public void removeOccurrence(int index)
    {
        Occurrence[] tmp1 = new Occurrence[this.occurrences.Length];
        for (int i = 0; i < this.occurrences.Length; i++)
        {
            tmp1[i] = this.occurrences[i];
        }
        for (int i = index; i < this.occurrences.Length - 1; i++)
        {
            tmp1[i] = tmp1[i + 1];
        }
        this.occurrences = new Occurrence[tmp1.Length - 1];
        for (int i = 0; i < this.occurrences.Length; i++)
        {
            this.occurrences[i] = tmp1[i];
        }



    }


    /// <summary>
    /// File.CreateText creates or overwrites the file at path.
    /// </summary>
    public void Save(string path)
    {
        JsonSerializer serializer = new JsonSerializer();
        using (StreamWriter sw = File.CreateText(path))
        {
            serializer.Serialize(sw, this);
        }
    }

    public static Table Load(string path)
    {
        JsonSerializer serializer = new JsonSerializer();
        // Read and deserialize JSON file

        using (StreamReader sw = File.OpenText(path))
        {
            UnityEngine.Debug.Log(path);
            Table cn = (Table)serializer.Deserialize(sw, typeof(Table));

            return cn;
        }

    }

    public static Table LoadFromTextPath(string path)
    {

       
        String xmlString = File.ReadAllText(path);
        XmlSerializer serializer = new XmlSerializer(typeof(Table));
        // DTD processing is prohibited and no resolver is set, so the XML cannot pull in external
        // entities or files.
        XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
        using (TextReader reader = new StringReader(xmlString))
        using (XmlReader xmlReader = XmlReader.Create(reader, settings))
        {
            // Deserialise the XML back into an object
             return serializer.Deserialize(xmlReader) as Table;
        }

    }

    /// <summary>
    /// Parses JSON straight from a string, logging the text first, giving the same result as Load
    /// reading a file.
    /// </summary>
    public static Table LoadFromText(String text)
    {
        UnityEngine.Debug.Log(text);
        return JsonConvert.DeserializeObject<Table>(text);

    }



}
