/*
 * Wraps a resource row and builds its local file path from the data folder, id and filename. It
 * also caches a texture and a sprite loaded on demand, which releaseTextures clears.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

[Serializable]
public class Resource : Occurrence {

    /// <summary>
    /// These serialized fields are separate from the getters below, which read row fields through
    /// getFieldint and getFieldstring.
    /// </summary>
    public int resource_id;
    public string resource_filename;
    public string resource_md5_hash;
    public int resourceType_id;

    //constructeur par défaut
    public Resource() { }

    public static Resource GetResource(int id) {
        foreach(Resource r in Vars.resources) {
            if(r.getId() == id) {
                return r;
            }
        }
        return new Resource();
    }

    /// <summary>
    /// Example: id 12 with filename a.png gives WWWCall.dataFolder followed by 12/a.png;
    /// loadTexture reads the same path.
    /// </summary>
    public string getUrl() {
        return WWWCall.dataFolder + getId() + "/" + getFilename();
    }
    
    public int getPlatform() {
        return getFieldint("resource_platform_id");
    }

    private string _tempDescription = "";

    public void setTempDescription(string t) {
        _tempDescription = t;
    }

    public string getTempDescription() {
        return _tempDescription;
    }

    public int getId() {
        return getFieldint("resource_id");
    }

    public int getTypeId() {
        return getFieldint("resource_resourceType_id");
    }

    public string getName() {
        return getFieldstring("resource_name");
    }

    public string getFilename() {
        return getFieldstring("resource_filename");
    }

    public int getLangId() {
        return getFieldint("resource_lang_id");
    }
    
    /// <summary>
    /// Reads the resourceType_id field, not resource_resourceType_id as getTypeId does; the
    /// synchronization code branches on this one.
    /// </summary>
    public int getResourceTypeId() {
        return getFieldint("resourceType_id"); 
    }

    public string getDescription() {
        return getFieldstring("resource_description");
    }

    public string getGoTo() {
        return getFieldstring("resource_goto");
    }

    public string getMd5Hash() {
        return getFieldstring("resource_md5_hash");
    }

    public bool isDisabled() {
        return getFieldint("resource_disabled") == 1;
    }

    public Texture2D t;

    public void setTexture(Texture2D _t) {
        t = _t;
    }

    /// <summary>
    /// Coroutine: t is only set when IOData.LoadTexture calls back, so getTexture may still return
    /// null before the coroutine finishes.
    /// </summary>
    public IEnumerator loadTexture() {

        string file = WWWCall.dataFolder + getId() + "/" + getFilename();
        yield return IOData.LoadTexture(file, value => t = value);
    }

    public Texture2D getTexture() {
        return t;
    }

    public Sprite s;

    public void setSprite(Sprite _s) {
        s = _s;
    }

    public Sprite getSprite() {
        return s;
    }

    /// <summary>
    /// Only clears the two references held by this resource.
    /// </summary>
    public void releaseTextures() {
        t = null;
        s = null;
    }
}
