/*
 * Plays a clip loaded from the Resources sound folder on the attached AudioSource, only while
 * Vars.sound is set; the coroutine then yields until the clip's length has passed.
 */
using UnityEngine;
using System.Collections;

public class Sound : MonoBehaviour {

    public void playThisSound (string soundName) {
        if (Vars.sound) {
            StartCoroutine (playThisSoundCoroutine (soundName));
        }
    }

    public IEnumerator playThisSoundCoroutine (string soundName) {
        GetComponent<AudioSource> ().clip = Resources.Load ("sound/" + soundName) as AudioClip;
        GetComponent<AudioSource> ().Play ();
        yield return new WaitForSeconds (GetComponent<AudioSource> ().clip.length);
    }

    // Update is called once per frame
    void Update () {

    }

    void OnMouseDown () {
        
    }
}
