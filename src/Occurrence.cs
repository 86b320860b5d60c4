/// <summary>
/// Wraps one record as a Fields table of key/value pairs and reads its values as strings, ints or
/// floats, returning -9999 when a value will not parse; typed subclasses are made by pointing a new
/// instance at the same Fields object.
/// </summary>
public class Occurrence
{

    public Fields hashtable;
    public Occurrence() { 

    }
    public T Instantiate<T>(Fields f) where T : Occurrence, new()
    {
        var t = new T();
        t.hashtable = f;

        return t;

    }
    public Fields getFields()
    {
        return this.hashtable;
    }
    /// <summary>
    /// Example: "42" gives 42, while "4.2" or "abc" fails to parse and yields -9999.
    /// </summary>
    public int getFieldint(string field)
    {
        int tmp = -1;
        bool b = int.TryParse(getFieldstring(field), out tmp);
        if (b) { return tmp; }
        else { return -9999; }
    }
    public string getFieldstring(string field)
    {

        return hashtable.getField(field).ToString();
    }
    public float getFieldfloat(string field)
    {

        float tmp = -1;
        // A dot is the decimal mark whatever the culture, so "3.5" reads as 3.5.
        bool b = float.TryParse(getFieldstring(field), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out tmp);
        if (b) { return tmp; }
        else { return -9999; }
    }
    public void setField(string field, string value)
    {
        this.hashtable[field] = value;
    }
    public void iterateTrough()
    {
        hashtable.iterateTrough();
    }


}
