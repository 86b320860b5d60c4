/*
 * Downloads an image from WWWCall.baseUrl plus a file name into a given UI Image, fades it in,
 * then destroys this helper object. Count tracks the downloads still in flight.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class DownloadImage : MonoBehaviour {

  public static int Count = 0;

  WWW w;
  Image currentImage;

  bool show;
  float alpha;
  Color c = Color.white;
  float speed = 5f;

  void Start () {
    transform.SetParent(Main.Instance.canvas.transform);
  }

  public void startDownload(string filename, Image image){
    Count++;
    currentImage = image;
    // The image starts fully transparent so Update can fade it in.
    currentImage.color = new Color(1, 1, 1, 0);
    StartCoroutine(startDownloadCo(filename));
  }

	public IEnumerator startDownloadCo (string filename) {
    w = new WWW(WWWCall.baseUrl + filename );
    yield return w;
    currentImage.sprite = Function.GetSprite(w.texture);
    show = true;
    Count--;
  }

  void Update(){
    if(show){
      alpha = Mathf.Lerp(alpha, 1f, Time.deltaTime * speed);
      // Lerp only approaches 1, so alpha is snapped at 0.95 to let the destroy check fire.
      if(alpha >= 0.95f){
        alpha = 1f;
      }
      currentImage.color = new Color(c.r, c.g, c.b, alpha);
      if(alpha == 1){
        Destroy();
      }
    }
  }

  public void Destroy(){
    Destroy(gameObject);
  }
}
