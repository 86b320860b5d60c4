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
        // Stored as "x/y/z" with dots turned into commas. float.Parse uses the current culture, so
        // "1,5" reads as 1.5 only where a comma is the decimal separator.
        string[] temp = getFieldstring("interestPoint_position").Replace('.',',').Split('/');
        return new Vector3(float.Parse(temp[0]), float.Parse(temp[1]), float.Parse(temp[2]));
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
