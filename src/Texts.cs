/*
 * Exposes field accessors for text rows plus a static key-to-translation dictionary that Reset
 * must create before Add or _ is used.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class Texts : Occurrence{
    public Texts() {}
    private static Dictionary<string, string> trads;
    public static Dictionary<string, string> GetDictionary(){
        return trads;
    }
    public int getId(){
        return getFieldint("text_id");
    }
    public string getKey(){
        return getFieldstring("text_key");
    }
    public string getValue(){
        return getFieldstring("text_value");
    }
    public int getLangId(){
        return getFieldint("text_lang_id");
    }
    public string getLangName() {
        return getFieldstring("lang_name");
    }
    /// <summary>
    /// Unknown keys come back unchanged, so a missing translation shows its key.
    /// </summary>
    public static string _(string key){
        if (trads.ContainsKey(key)) {
            return trads[key];
        } else {
            return key;
        }
    }
    /// <summary>
    /// Dictionary.Add throws on a duplicate key, so each key may be added only once per Reset.
    /// </summary>
    public static void Add(string key, string value){
        trads.Add(key, value);
    }
    public static void Reset(){
        trads = new Dictionary<string, string>();
    }
}
