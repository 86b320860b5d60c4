/*
 * Reads a family's name in one language: a row tying a family id and a language id to a name
 * string.
 */
using UnityEngine;

public class FamilyName : Occurrence {
    //constructeur par défaut
    public FamilyName() { }

    public int getId() {
        return getFieldint("familyName_id");
    }

    public string getName() {
        return getFieldstring("familyName_name");
    }

    public int getLangId() {
        return getFieldint("familyName_lang_id");
    }

    public int getFamilyId() {
        return getFieldint("familyName_family_id");
    }
}
