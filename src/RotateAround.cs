/*
 * Makes each object that carries it a selectable part. Clicking one hides the other meshes, makes
 * it the camera container, zooms in, and adds a back button that reloads the selected product.
 * Enabling turns zoom on briefly to set the minimum distance, and disabling turns zoom back on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RotateAround : MonoBehaviour
{
    /// <summary>
    /// The selection is static, so one object stays selected across all instances. Clicking the
    /// object that is already selected does nothing.
    /// </summary>
    public static GameObject selectedGameObject;

    public Material materialToReplace;

    void Start()
    {

    }

    void OnEnable()
    {
        StartCoroutine(OnEnabledCoroutine());
    }

    IEnumerator OnEnabledCoroutine()
    {
        // Zoom is on only during this short window after enabling. It goes off after one second,
        // and OnDisable turns it back on.
        CameraRotation.Instance.setZoom(true);

        Debug.Log("OnEnabled " + CameraRotation.Instance.canZoom().ToString());
        yield return new WaitForSeconds(0.05f);
        CameraRotation.Instance.setZoomMinDistance();

        yield return new WaitForSeconds(1);
        CameraRotation.Instance.setZoom(false);
    }

    void OnDisable()
    {
        CameraRotation.Instance.setZoom(true);
    }

    void Update()
    {
        // Escape does the same as the back button.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            back();
        }
    }

    public void back()
    {
        CameraRotation.Instance.resetContainer();
        QUABETROView.Instance.loadProductCo(Vars.selectedProduct);
    }

    void OnMouseUp()
    {
        if (selectedGameObject != this.gameObject)
        {
            select();
        }
    }

    private void select()
    {
        selectedGameObject = this.gameObject;

    GameObject btn_back = Instantiate(Resources.Load("prefabs/btn_back", typeof(GameObject)), Vector3.zero, Quaternion.identity) as GameObject;
        btn_back.transform.SetParent(QUABETROView.Instance.transform.Find("parent").transform, false);
        // The button goes at the top right: x is the canvas width minus the button's width, and y
        // is 0. At 1920 wide and scale 1, a button 100 wide gets x 1820.
        btn_back.GetComponent<RectTransform>().anchoredPosition = new Vector2(Screen.width / Main.Instance.canvas.scaleFactor - btn_back.GetComponent<RectTransform>().sizeDelta.x, 0f);
        btn_back.GetComponent<Button>().onClick.AddListener(() => {
            back();
        });

        // Every mesh renderer under the current container is hidden except the one on this object
        // itself. Renderers on this object's children are hidden too.
        foreach (MeshRenderer r in CameraRotation.Instance.getContainer().GetComponentsInChildren<MeshRenderer>())
        {
            if (r.gameObject != this.gameObject)
            {
                r.enabled = false;
            }
        }


        // The container is switched only after hiding, so the loop above still walks the old
        // container.
        CameraRotation.Instance.setContainer(this.gameObject);

        CameraRotation.Instance.zoomIn();
    }
}
