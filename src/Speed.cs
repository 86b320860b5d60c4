using UnityEngine;

public class Speed : MonoBehaviour {

    public float speed = 2f;

    // Use this for initialization
    void Start () {

        // The clip named "Take 001" restarts from zero at the speed set in the inspector.
        GetComponent<Animation>() ["Take 001"].time = 0;
        GetComponent<Animation>() ["Take 001"].speed = speed;
        GetComponent<Animation>().Play("Take 001");
    }

    // Update is called once per frame
    void Update () {

    }
}
