/*
 * Drives start-up loading: a ping decides online or offline, then nextCo builds a new Database,
 * fills the resource table from the server or a local file, downloads changed data files, loads
 * the downloaded tables, loads thumbnail and flag textures and opens the first page. progress
 * moves from 0 toward 1 in three equal parts across these steps. A separate path,
 * downloadSpecificData, fetches the files of one product or of all resources and reports progress
 * to a DownloadingView.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using Newtonsoft.Json;

public class Synchronization : MonoBehaviour {
    //from offline to start load tables without connection
    public bool offline = false;

    public static Synchronization Instance;

    //increase from 0 to 1 wait Sync
    public float progress;

    private float quanta;

    /// <summary>
    /// quanta is 1/step; with step 3, nextCo's start, downloadData and loadTextures each add about
    /// 0.333, giving 1 in total.
    /// </summary>
    private float step = 3.0f;

    /// <summary>
    /// Guards nextCo so it starts only once; nothing here resets it to false.
    /// </summary>
    private bool _next = false;

    public bool inFirst = false;

    void Awake() {
        Instance = this;
        quanta = 1.0f / step;
    }

    /// <summary>
    /// Timeouts are checked each frame only while Vars.state is Intro.
    /// </summary>
    void Update() {
        switch(Vars.state) {
            case "Intro":
                WWWCall.manageTimeOut();
                break;
        }
    }

    /// <summary>
    /// Resets WWWCall first; online, only an exact pong response sets hasConnection to true.
    /// Offline mode skips the request and leaves hasConnection untouched here, then both paths
    /// continue through next.
    /// </summary>
    public IEnumerator ping() {
        WWWCall.reset();
        if(!offline) {
            string pingResponse = "";
            yield return StartCoroutine(WWWCall.asynchronousCall("ping.php", value => pingResponse = value));
            Debug.Log(pingResponse);
            if(pingResponse == "pong") {
                WWWCall.hasConnection = true;
            } else {
                WWWCall.hasConnection = false;
            }
        }
        next();
    }

    public void setNext(bool b) {
        _next = b;
    }

    public bool hasNext() {
        return _next;
    }

    public void next() {
        if(!hasNext()) {
            StartCoroutine(nextCo());
        }
    }

    /// <summary>
    /// Order matters: the resource table must be in Vars.dbb before Vars.setResources, and the
    /// downloaded tables must be loaded before Vars.setTables and loadTextures, which read products
    /// and langs.
    /// </summary>
    public IEnumerator nextCo() {
        setNext(true);
        progress += quanta;
        Vars.dbb = new Database();
        //Online
        if(WWWCall.hasConnection) {
            yield return StartCoroutine(downloadResources());
        } else {
            //Offline
            loadLocalData();
        }
        Vars.setResources();
        yield return StartCoroutine(downloadData());
        loadDowloadedTable();
        Vars.setTables();
        yield return StartCoroutine(loadTextures());
        // With home off no family is chosen: the first product's family gives the colours.
        if(!Main.Instance.home && Vars.products.Count > 0) {
            Vars.currentFamily = Vars.families.Find(f => f.getId() == Vars.products[0].getFamilyId());
        }
        Main.Instance.goToPage(Main.Instance.home ? "Family" : "QUABETRO");
    }

    /// <summary>
    /// Thin wrapper that runs downloadSpecificData as a nested coroutine.
    /// </summary>
    public IEnumerator downloadRessourcesFilesFromProductId(int idP, GameObject loader) {
        yield return StartCoroutine(downloadSpecificData(idP, loader));
    }

    public IEnumerator downloadResources() {
        yield return new WaitForSeconds(0.0f);
        yield return StartCoroutine(getResources("resource", true));
    }

    /// <summary>
    /// idP -1 means every enabled resource; otherwise only the product's ids are eligible, gathered
    /// as Product.getResourcesIds does. A file is requested when it is missing locally or its MD5
    /// differs from the row's hash. Type 15 resources are further limited by platform: platform 0
    /// always, 1, 2 or 3 on the matching player, and any in the Windows editor.
    /// </summary>
    public IEnumerator downloadSpecificData(int idP, GameObject loader) {
        // The loader counts every resource, including skipped ones, since i advances on each loop
        // pass.
        loader.GetComponent<DownloadingView>().initLoading(Vars.resources.Count);
        progress = 0;
        int i = 0;
        inFirst = true;
        List<int> idL = new List<int>();
        Product p = null;
        if(idP != -1) {
            p = Product.GetProduct(idP);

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
            ProductAssetBundle pab = ProductAssetBundle.GetProductAssetBundle(p.getId(), idPlatform);
            
            idL.Add(pab.getResourceId());

            foreach(InterestPoint ip in p.interestPoints) {
                if(ip.getResourceId() != -1) {
                    idL.Add(ip.getResourceId());
                }
            }

            foreach(Resource r in p.videos) {
                idL.Add(r.getId());
            }

            foreach(Resource r in p.pdfs) {
                idL.Add(r.getId());
            }

            foreach(Resource r in p.info) {
                idL.Add(r.getId());
            }
        }

        foreach(Resource r in Vars.resources) {
            bool b = false;

            if(!r.isDisabled()) {
                if(idL.Contains(r.getId()) || idP == -1) {
                    if(r.getResourceTypeId() != 15) {
                        b = true;
                    } else {
                        if(r.getPlatform() == 0) {
                            b = true;
                        } else if(r.getPlatform() == 1 && (Application.platform == RuntimePlatform.WindowsPlayer)) {
                            b = true;
                        } else if((Application.platform == RuntimePlatform.WindowsEditor)) {
                            b = true;
                        } else if(r.getPlatform() == 2 && (Application.platform == RuntimePlatform.Android)) {
                            b = true;
                        } else if(r.getPlatform() == 3 && (Application.platform == RuntimePlatform.IPhonePlayer)) {
                            b = true;
                        }
                    }
                }
            }

            if(b) {
                string file = WWWCall.dataFolder + r.getId().ToString() + "/" + r.getFilename();
                if(!IOData.Exists(file) || (IOData.Exists(file) && r.getMd5Hash() != IOData.getMd5(file))) {
                    byte[] rep = new byte[0];
                    yield return StartCoroutine(WWWCall.asynchronousCall(file, true, value => rep = value));
                    rep = null;
                }
            }
            i++;
            loader.GetComponent<DownloadingView>().setState(i);
        }
        
        // A single product opens the QUABETRO page and loads it. A full run rebuilds the families.
        if(idP != -1) { 
            Main.Instance.goToPage("QUABETRO");
            QUABETROView.Instance.openLoading();
            QUABETROView.Instance.loadProductCo(p);
        } else {
            GameObject.Find("Family").GetComponent<FamilyView>().createFamilies();
        }
        
    }

    /// <summary>
    /// Only non-disabled resources of types 4, 5 and 6, and of type 7 with language 0, are fetched;
    /// .xml in the path becomes .json before the local check and the request. progress grows by
    /// quanta divided by the resource count for every resource, fetched or not.
    /// </summary>
    public IEnumerator downloadData() {
        int i = 0;
        foreach(Resource r in Vars.resources) {
            bool isJSON = false;
            if(!r.isDisabled()) {
                if(r.getResourceTypeId() == 5) {//Lang
                    isJSON = true;
                }
                if(r.getResourceTypeId() == 4) {//Product
                    isJSON = true;
                }
                if(r.getResourceTypeId() == 6) {//Product assetBundle
                    isJSON = true;
                }
                if(r.getResourceTypeId() == 7) {//application_text
                    if(r.getLangId() == 0) {//English
                        isJSON = true;
                    }
                }
            }

            if(isJSON) {
                string file = WWWCall.dataFolder + r.getId().ToString() + "/" + r.getFilename();
                Debug.Log(file);
                file = file.Replace(".xml", ".json");
                Debug.Log(file);
                if(!IOData.Exists(file) || (IOData.Exists(file) && r.getMd5Hash() != IOData.getMd5(file))) {
                    byte[] rep = new byte[0];
                    yield return StartCoroutine(WWWCall.asynchronousCall(file, true, value => rep = value));
                    rep = null;
                }
            }
            progress += quanta / Vars.resources.Count;
            i++;
        }
    }

    /// <summary>
    /// Matches resources against products' thumbnail ids for types 6, 7 and 11, and against
    /// language flag ids for type 4, loading the file once per matching product or language. After
    /// the loop the FirstSynchro player pref is set to 1 if not yet present.
    /// </summary>
    public IEnumerator loadTextures() {
        int i = 0;
        foreach(Resource r in Vars.resources) {
            Texture2D t = null;
            string file = WWWCall.dataFolder + r.getId().ToString() + "/" + r.getFilename();
            if(r.getResourceTypeId() == 6 || r.getResourceTypeId() == 7 || r.getResourceTypeId() == 11) {//Product banner | Product Thumbnail | Product Resource Thumbnail
                foreach(Product p in Vars.products) {
                    if(p.getThumbId() == r.getId()) {
                        yield return StartCoroutine(IOData.LoadTexture(file, value => t = value));
                        p.setThumbnail(t);
                        p.setSprite(Function.GetSprite(t));
                    }
                }
            }
            if(r.getResourceTypeId() == 4) {//Flag
                foreach(Lang l in Vars.langs) {
                    if(l.getFlagResourceId() == r.getId()) {
                        yield return StartCoroutine(IOData.LoadTexture(file, value => t = value));
                        l.setFlag(t);
                    }
                }
            }
            i++;
            progress += quanta / Vars.resources.Count;
        }
        if(!PlayerPrefs.HasKey("FirstSynchro")) {
            PlayerPrefs.SetInt("FirstSynchro", 1);
        }
    }

    public void loadLocalData() {
        loadOfflineTable("resource");
    }

    /// <summary>
    /// Each type 5 resource becomes a table named after its filename up to the first dot: lang.json
    /// with id 3 is read from IOData.path + data/3/lang.json into table lang.
    /// </summary>
    public void loadDowloadedTable() {
        foreach(Resource r in Vars.resources) {
            if(r.getResourceTypeId() == 5) {
                loadDownloadedTable(r.getFilename().Split('.')[0], r.getId());
            }
        }
    }

    /// <summary>
    /// tableName only names the table; the request always goes to resourceJSON.php, and save is
    /// passed through to addTable.
    /// </summary>
    private IEnumerator getResources(string tableName, bool save = false) {
        string response = "";
        yield return StartCoroutine(WWWCall.asynchronousCall("resourceJSON.php", value => response = value));
        Vars.dbb.addTable(tableName, Table.LoadFromText(response), save);
    }

    private IEnumerator getMd5OnlineFile(string filename, System.Action<string> md5) {
        string response = "";
        WWWCall.data.Add("filename", filename);
        yield return StartCoroutine(WWWCall.asynchronousCall("md5.php", value => response = value));
        md5.Invoke(response);
    }


    /// <summary>
    /// The response must be an integer string, or int.Parse throws and the callback is not invoked.
    /// </summary>
    private IEnumerator makeActionQuery(string query, System.Action<int> id) {
        Debug.Log(query);
        string response = "";
        WWWCall.data.Add("query", query);
        yield return StartCoroutine(WWWCall.asynchronousCall("query.php", value => response = value));
        Debug.Log(response);
        id.Invoke(int.Parse(response));
    }

    private void loadOfflineTable(string tableName) {
        Vars.dbb.addTable(tableName, Table.Load(IOData.path + "json/" + tableName + ".json"), false);
    }

    private void loadDownloadedTable(string tableName, int id) {
        Vars.dbb.addTable(tableName, Table.Load(IOData.path + "data/" + id + "/" + tableName + ".json"), false);
    }
}
