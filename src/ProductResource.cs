/*
 * Reads rows attaching a resource, its thumbnail resource, an optional linked product and a
 * language to a product, and looks rows up by their own id.
 */
using UnityEngine;

public class ProductResource : Occurrence {
    //constructeur par défaut
    public ProductResource() { }

    /// <summary>
    /// Searches Vars.productResources in order; an id with no row returns a new empty
    /// ProductResource.
    /// </summary>
    public static ProductResource GetProductResource(int id) {
        foreach(ProductResource pr in Vars.productResources) {
            if(pr.getId() == id) {
                return pr;
            }
        }

        return new ProductResource();
    }

    public int getId() {
        return getFieldint("productResource_id");
    }

    public int getProductId() {
        return getFieldint("productResource_product_id");
    }

    public int getResourceId() {
        return getFieldint("productResource_resource_id");
    }

    public int getThumbnailResourceId() {
        return getFieldint("productResource_thumbnail_resource_id");
    }

    public int getLinkProductId() {
        return getFieldint("productResource_link_product_id");
    }

    public int getLangId() {
        return getFieldint("productResource_lang_id");
    }
}
