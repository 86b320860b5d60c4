/*
 * Opens a local PDF in another Android app through JNI: the path is wrapped in a File, turned into
 * a content URI by the support-library FileProvider, set on an ACTION_VIEW intent and started from
 * Unity's current activity, and any failure is only logged.
 */
using UnityEngine;

public class AndroidNativeFunctions : MonoBehaviour {

  public static AndroidNativeFunctions Instance;

  private void Awake(){
    // Static handle for callers; the last instance to wake replaces any earlier one.
    Instance = this;
  }

  public void openPDF(string s)
  {
    string str = s;
    Debug.Log("AndroidPDF " + str);
    try
    {
      AndroidJavaObject current = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
      AndroidJavaObject context = current.Call<AndroidJavaObject>("getApplicationContext");
      // The authority is the app's package name plus ".fileprovider", and getUriForFile requires
      // it to match a provider declared in the app manifest.
      string packageName = context.Call<string>("getPackageName") + ".fileprovider";
      AndroidJavaClass androidJavaClass = new AndroidJavaClass("android.content.Intent");
      string action = androidJavaClass.GetStatic<string>("ACTION_VIEW");
      AndroidJavaObject androidJavaObject1 = new AndroidJavaObject("android.content.Intent", new object[1] { action });
      int num1 = androidJavaClass.GetStatic<int>("FLAG_ACTIVITY_NEW_TASK");
      int num2 = androidJavaClass.GetStatic<int>("FLAG_GRANT_READ_URI_PERMISSION");
      AndroidJavaObject androidJavaObject2 = new AndroidJavaObject("java.io.File", new object[1] { str });
      AndroidJavaObject androidJavaObject3 = new AndroidJavaClass("android.support.v4.content.FileProvider").CallStatic<AndroidJavaObject>("getUriForFile", (object) context, (object) packageName, (object) androidJavaObject2);
      androidJavaObject1.Call<AndroidJavaObject>("setDataAndType", (object) androidJavaObject3, (object) "application/pdf");
      androidJavaObject1.Call<AndroidJavaObject>("addFlags", (object) num1);
      // The read grant lets the receiving viewer app open the content URI.
      androidJavaObject1.Call<AndroidJavaObject>("addFlags", (object) num2);
      current.Call("startActivity", androidJavaObject1);
    }
    catch (System.Exception ex)
    {
      Debug.Log(ex.Message);
    }
  }
}
