/*
 * Wraps a product row and carries the lists of resources, sub-products and interest points that
 * other code fills. The lists start null and resetList gives each an empty list; getResourcesIds
 * reads several of them and so needs them set first. Lookup by id, parent and child tests and
 * disabled checks read the row fields or scan Vars.products.
 */
using System.Collections.Generic;
using UnityEngine;

public class Product : Occurrence {
    //constructeur par défaut
    public Product() { }

    //partie Pdf QUABETRO

    public List<Resource> getInfoByLang() {
        List<Resource> r = new List<Resource>();

        foreach(Resource t in info) {
        }

        return r;
    }

    /// <summary>
    /// Replaces every list with a new empty one, dropping earlier contents; call it before filling
    /// a product or calling getResourcesIds.
    /// </summary>
    public void resetList() {
        info = new List<Resource>();
        images = new List<Resource>();
        imagesThumbnail = new List<Resource>();
        videos = new List<Resource>();
        videosThumbnail = new List<Resource>();
        pdfs = new List<Resource>();
        forms = new List<Resource>();
        products = new List<Product>();
        pdfsThumbnail = new List<Resource>();
        interestPoints = new List<InterestPoint>();
    }

    /// <summary>
    /// Linear scan of Vars.products; a missing id logs an error and returns a new empty Product,
    /// not null.
    /// </summary>
    public static Product GetProduct(int id) {
        foreach(Product p in Vars.products) {
            if(p.getId() == id) {
                return p;
            }
        }
        Debug.LogError("product id:" + id + " not found");
        return new Product();
    }

    /// <summary>
    /// Collects the ids a product needs on this device: the asset bundle resource for the current
    /// platform, then each interest point resource, video, PDF and info resource. The platform id
    /// is 1 for the Windows player, 2 for Android, 3 for iPhone, the Main component's platform
    /// value in the Windows editor, and 0 elsewhere. Ids are added in that order and are not
    /// deduplicated.
    /// </summary>
    public List<int> getResourcesIds() {
        List<int> idL = new List<int>();
        int idPlatform = 0;
        if(Application.platform == RuntimePlatform.WindowsPlayer) {
            idPlatform = 1;
        } else if(Application.platform == RuntimePlatform.WindowsEditor) {
            idPlatform = Camera.main.GetComponent<Main>().platform;
        } else if(Application.platform == RuntimePlatform.Android) {
            idPlatform = 2;
        } else if(Application.platform == RuntimePlatform.IPhonePlayer) {
            idPlatform = 3;
        }

        ProductAssetBundle pab = ProductAssetBundle.GetProductAssetBundle(getId(), idPlatform);

        idL.Add(pab.getResourceId());

        // -1 is an interest point's initial resource id, meaning none was assigned.
        foreach(InterestPoint ip in interestPoints) {
            if(ip.getResourceId() != -1) {
                idL.Add(ip.getResourceId());
            }
        }

        foreach(Resource r in videos) {
            idL.Add(r.getId());
        }

        foreach(Resource r in pdfs) {
            idL.Add(r.getId());
        }
        
        foreach(Resource r in info) {
            idL.Add(r.getId());
        }
        
        return idL;
    }

    /// <summary>
    /// A parent value of -1 or below means the product is top level.
    /// </summary>
    public bool hasParent() {
        return getParent() > -1;
    }

    public int getParent() {
        return getFieldint("product_parent");
    }

    public string getName() {
        return getFieldstring("product_name");
    }

    /// <summary>
    /// Scans all loaded products on each call, so cost grows with the product count.
    /// </summary>
    public bool hasChild() {
        foreach(Product p in Vars.products) {
            if(p.hasParent() && p.getParent() == getId()){
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Null lists count as empty, so these checks work before resetList.
    /// </summary>
    public bool hasForms() {
        return forms != null && forms.Count > 0;
    }

    public bool hasPdfs() {
        return pdfs != null && pdfs.Count > 0;
    }

    public bool hasVideos() {
        return videos != null && videos.Count > 0;
    }

    public bool hasImages() {
        return images != null && images.Count > 0;
    }


    public int getId() {
        return getFieldint("product_id");
    }

    public float getScale() {
        return getFieldfloat("product_scale");
    }

    public bool isSplit() {
        return getFieldint("product_split") == 1;
    }

    public string getRotation() {
        return getFieldstring("product_rotation");
    }
    

    public string getShortName() {
        return getFieldstring("product_short_name");
    }

    public int getThumbId() {
        return getFieldint("product_thumbnail_id");
    }

    public int getFamilyId() {
        return getFieldint("product_family_id");
    }

    /// <summary>
    /// Filled by the texture loading step when a resource id equals getThumbId; null until then.
    /// </summary>
    private Texture2D thumbnail;

    public void setThumbnail(Texture2D t) {
        thumbnail = t;
    }

    public Texture2D getThumbnail() {
        return thumbnail;
    }


    private Sprite sprite;

    public Resource backgroundResource;

    public List<Resource> info;

    public List<Resource> images;
    public List<Resource> imagesThumbnail;

    public List<Resource> videos;
    public List<Resource> videosThumbnail;

    public List<Resource> pdfs;

    public List<Resource> forms;

    public List<Product> products;

    public List<Resource> pdfsThumbnail;

    public List<InterestPoint> interestPoints;


    public void setBackgroundResource(Resource r) {
        backgroundResource = r;
    }

    public Resource getBackgroundResource() {
        return backgroundResource;
    }
    
    public void setSprite(Sprite s) {
        sprite = s;
    }
    
    public Sprite getSprite() {
        return sprite;
    }

    private Sprite spriteHome;
    public void setSpriteHome(Sprite s) {
        spriteHome = s;
    }
    public Sprite getSpriteHome() {
        return spriteHome;
    }

    public string getModelName() {
        return getFieldstring("product_model");
    }

    public string getGalleryName() {
        return getFieldstring("product_gallery_name");
    }

    public int getAssetBundleID() {
        return getFieldint("product_assetBundle_id");
    }

    public bool hasVideo() {
        return (getFieldint("product_has_video") == 1);
    }

    /// <summary>
    /// In the editor only a value of 1 disables the product; in builds any nonzero value does, so a
    /// value of 2 is enabled in the editor but disabled in a build.
    /// </summary>
    public bool isDisabled() {
        if(Application.isEditor) {
            return (getFieldint("product_disabled") == 1);
        } else {
            return (getFieldint("product_disabled") != 0);
        }
    }

    public bool hasSeparateVideo() {
        return (getFieldint("product_has_separate_video") == 1);
    }

    public int getNbZoom() {
        return getFieldint("product_nb_zoom");
    }
}
