/*
 * Builds a ring of dots from a template child and steps them around the circle at a fixed interval
 * while enabled. Dot order is kept in each child's name, circle_N, which Update parses to find the
 * next slot.
 */
using UnityEngine;
using UnityEngine.UI;

public class Spinner : MonoBehaviour {
    /// <summary>
    /// Separate from the component's own enabled flag: only setEnabled changes it, and Update does
    /// nothing while it is false.
    /// </summary>
    private bool enabled;
    [SerializeField]
    private int circleCount = 8;
    [SerializeField]
    private int radius = 50;
    [SerializeField]
    private int ballSize = 15;
    [SerializeField]
    private float minSize = 0.4f;
    [SerializeField]
    private float minAlpha = 0.4f;
    [SerializeField] private float dtMax = 0.12f;

    public Color color = new Color();

    // Start is called before the first frame update
    void Start() {
        // Each copy sits at 360*(i+1)/circleCount degrees and fades in alpha and size with that
        // fraction; with 8 dots the first is at 45 degrees, the last at 360 with minAlpha and
        // ballSize*minSize. The template is destroyed afterward so only copies remain.
        GameObject obj = transform.GetChild(0).gameObject;
        for (int i = 0; i < circleCount; ++i) {
            float percent = (i + 1) / (circleCount + 0.0f);
            float angle = 360.0f * percent;
            GameObject go = Instantiate(obj);
            go.transform.SetParent(transform);
            go.name = "circle_" + (i + 1);
            go.GetComponent<RectTransform>().anchoredPosition = getPositionInCircle(radius, angle);
            go.GetComponent<Image>().color = Color.Lerp(new Color(color.r, color.g, color.b, 1.0f), new Color(color.r, color.g, color.b, minAlpha), percent);
            go.GetComponent<RectTransform>().sizeDelta = Vector2.Lerp(Vector2.one * ballSize, Vector2.one * ballSize * minSize, percent);
        }
        Destroy(obj);
    }

    float dt = 0.0f;
    
    // Update is called once per frame
    void Update() {
        if(!enabled) {
            return;
        }
        dt += Time.deltaTime;
        int i = 0;
        // Every dtMax seconds each dot moves to the slot one index lower, so with 8 dots the ring
        // shifts 45 degrees per step.
        if(dt >= dtMax) {
            foreach(Transform t in transform) {
                int idx = int.Parse(t.gameObject.name.Split('_')[1]);
                int next = getNextIndex(idx);
                t.GetComponent<RectTransform>().anchoredPosition = getPositionInCircle(radius, 360 * next / (circleCount + 0.0f));
                t.gameObject.name = "circle_" + next;
                ++i;
            }
            dt = 0.0f;
        }
    }

    /// <summary>
    /// Index 1 wraps to circleCount, keeping indices in 1..circleCount.
    /// </summary>
    public int getNextIndex(int index) {
        if(index - 1 < 1) {
            return circleCount;
        }
        return index - 1;
    }

    public Vector2 getPositionInCircle(float r, float angle) {
        return new Vector2(r * Mathf.Cos(Mathf.Deg2Rad * angle), r * Mathf.Sin(Mathf.Deg2Rad * angle));
    }

    public void setEnabled(bool b) {
        enabled = b;
    }
}
