/*
 * Wraps a family row: reads its id, name, banner resource id and hex colour from named fields, and
 * holds a sprite that other code assigns through setSprite.
 */
using UnityEngine;

public class Family : Occurrence {
    //constructeur par défaut
    public Family() { }

    public int getId() {
        return getFieldint("family_id");
    }

    public string getName() {
        return getFieldstring("family_name");
    }

    public int getBannerResourceId() {
        return getFieldint("family_banner_resource_id");
    }

    public Color getColor(float alpha = 1.0f) {

        Color temp = Function.HexToColor(getFieldstring("family_color"));
        // The stored colour's alpha is dropped; the caller's alpha, default 1, replaces it.
        return new Color(temp.r, temp.g, temp.b, alpha);
    }

    private Sprite sprite;
    public void setSprite(Sprite s) {
        sprite = s;
    }
    public Sprite getSprite() {
        return sprite;
    }
}
