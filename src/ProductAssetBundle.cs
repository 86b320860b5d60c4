/*
 * Reads rows that map a product and a platform to an asset bundle resource, and finds the row for
 * a given pair in Vars.productAssetBundles.
 */
using UnityEngine;

public class ProductAssetBundle : Occurrence {
    //constructeur par défaut
    public ProductAssetBundle() { }

    /// <summary>
    /// Both ids must match; the first such row wins, and no match returns a new empty instance
    /// instead of null.
    /// </summary>
    public static ProductAssetBundle GetProductAssetBundle(int idPro, int idPlat) {
        foreach(ProductAssetBundle pab in Vars.productAssetBundles) {
            if(pab.getProductId() == idPro && pab.getPlatformId() == idPlat) {
                return pab;
            }
        }
        return new ProductAssetBundle();
    }

    public int getId() {
        return getFieldint("productAssetBundle_id");
    }

    public int getProductId() {
        return getFieldint("productAssetBundle_product_id");
    }

    public int getResourceId() {
        return getFieldint("productAssetBundle_resource_id");
    }

    public int getPlatformId() {
        return getFieldint("productAssetBundle_platform_id");
    }

    public string getPlatformName() {
        return getFieldstring("platform_name");
    }
}
