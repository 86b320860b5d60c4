using UnityEngine;

public class Road : MonoBehaviour {

    public float speed = 1.0f;
    public int index = 1;
    public int direction = 1;

    MeshRenderer renderer;

    void Start() {
        renderer = GetComponent<MeshRenderer>();
    }

    void Update() {
        float t = Time.realtimeSinceStartup * speed * direction;

        // Keeps only the fractional part of t so the offset stays within 0..1.
        Vector2 offset = new Vector2(t - Mathf.FloorToInt(t), 0);
        renderer.materials[index].SetTextureOffset("_MainTex", offset);
        renderer.materials[index].SetTextureOffset("_BumpMap", offset);
    }
}
