/*
 * Reads language rows and finds one by id in the loaded Vars.langs list; the flag texture is not a
 * row field but is set later by the loader.
 */
using UnityEngine;

public class Lang : Occurrence {
    //constructeur par défaut
    public Lang() {}

    /// <summary>
    /// Returns the first match; an unknown id yields a new empty Lang rather than null.
    /// </summary>
    public static Lang GetLang(int langId) {
        foreach(Lang l in Vars.langs) {
            if(l.getId() == langId) {
                return l;
            }
        }
        return new Lang();
    }

    public int getId() {
        return getFieldint("lang_id");
    }

    public string getName() {
        return getFieldstring("lang_name");
    }

    public int getFlagResourceId() {
        return getFieldint("lang_flag_resource_id");
    }

    public bool isDisabled() {
        return (getFieldint("lang_disabled") == 1);
    }

    private Texture2D flag;

    public Texture2D getFlag() {
        return flag;
    }

    public void setFlag(Texture2D t) {
        flag = t;
    }
}
