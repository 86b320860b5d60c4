/*
 * A pulsing, camera-facing marker on a model's interest point that opens its resource in a popup
 * when tapped. Markers are scaled against the one nearest the Main object, and the static zoom
 * flag shows or hides them all.
 */
using System.Collections;
using UnityEngine;

public class Feature : MonoBehaviour {

  public int resourceId;
  public Texture2D circle;

  public static int closestId = -1;
  public static float closestDistance = -1;
  public static bool zoom = true;
  public static float maxDelay = 0.15f;

  float alpha;
  int index;
  float startTime;

  void Awake(){

  }

  public void setResourceId(int i){
    resourceId = i;
  }

  public void setSizeCorrection(GameObject model){
    float f = 100000000;
    int closestIndex = -1;
    // Only the first call made while closestId is -1 runs the search, and later features reuse the
    // shared result.
    if(closestId == -1){
      foreach (Transform child in model.transform){
        if(child.gameObject.name.Contains("InterestPoint")){
          float distance = (Main.Instance.gameObject.transform.position - child.position).magnitude;
          if(distance < f){
            f = distance;
            closestIndex = child.gameObject.GetComponent<Feature>().resourceId;
          }
        }
      }
      closestId = closestIndex;
      closestDistance = f;
    }
    if(closestId != resourceId){
      // Scales by the distance ratio, so a closest marker at 2 and this one at 6 give 3, keeping
      // far markers a similar screen size. The closest marker keeps 1.
      sizeCorrection = (Main.Instance.gameObject.transform.position - transform.position).magnitude/closestDistance;
    }
  }

  float variation = 0.25f;
  float size = 0.5f;
  float sizeCorrection = 1;
  void Start () {
    circle = Resources.Load("QUABETRO/pi_carre") as Texture2D;
  }

  void Update () {
    Vector3 eulerAngle = Main.Instance.GetComponent<Camera>().transform.eulerAngles;
    transform.eulerAngles = new Vector3(eulerAngle.x + 90, eulerAngle.y, eulerAngle.z);
    // The sine term spans 0 to 1, so the factor pulses between 0.75 and 1. Dividing by the
    // parent's x scale cancels the parent's scaling.
    float f = sizeCorrection * size/ transform.parent.localScale.x * (1-variation * ((Mathf.Sin(Time.realtimeSinceStartup * 5)/2) + 0.5f));
    transform.localScale = new Vector3(f, 0, f);
    GetComponent<Renderer>().enabled = zoom;
    this.GetComponent<BoxCollider>().enabled = zoom;
    GetComponent<Renderer>().material.SetTexture("_MainTex", circle as Texture);
  }

	void OnMouseDown () {
    startTime = Time.realtimeSinceStartup;
   }

  void OnMouseUp () {
    // A tap needs the timer against maxDelay to be below 1 and the pointer to be outside every
    // popup.
    if(zoom && Function.getTimerNormalized(startTime, maxDelay) < 1  && Popup.isMouseOutsideAllPopup()){
      loadSpriteCo();
    }
  }

  void loadSpriteCo(){
    StartCoroutine(loadSprite());
  }

  IEnumerator loadSprite () {
      Resource r = Resource.GetResource(resourceId);
      // Loading is skipped when this resource's popup is already open.
      if (!Popup.IsOpen(r)){
        Texture2D t = null;
        string localPath = WWWCall.dataFolder + r.getId() +"/" + r.getFilename();
        yield return StartCoroutine(IOData.LoadTexture(localPath, delegate (Texture2D value) { t = value; }));
        r.setSprite(Function.GetSprite(t));
        QUABETROView.Instance.createPopup(r.getSprite(), true, true, r, true, false);
      }
  }

  public void setIndex(int i){
    index = i;
  }

}
