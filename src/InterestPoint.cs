using UnityEngine;

public class InterestPoint : Occurrence {
    //constructeur par défaut
    public InterestPoint() { }

    public int getId() {
        return getFieldint("interestPoint_id");
    }

    public int getProductId() {
        return getFieldint("interestPoint_product_id");
    }

    public Vector3 getPosition() {
        // Stored as "x/y/z" with a dot as decimal mark, read the same whatever the culture.
        string[] temp = getFieldstring("interestPoint_position").Split('/');
        System.Globalization.CultureInfo c = System.Globalization.CultureInfo.InvariantCulture;
        return new Vector3(float.Parse(temp[0], c), float.Parse(temp[1], c), float.Parse(temp[2], c));
    }

    /// <summary>
    /// -1 means no resource, and Synchronization skips it.
    /// </summary>
    private int resourceId = -1;

    public void setResourceId(int i) {
        resourceId = i;
    }

    public int getResourceId() {
        return resourceId;
    }
}
