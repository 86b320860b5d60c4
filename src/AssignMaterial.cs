/*
 * Swaps one material across a model at runtime. On start it collects the child renderers using
 * orignalMaterial and spawns a button for the original and for each entry in materials, stacked
 * down the right edge. assignMaterial then replaces whatever material is currently applied on
 * those renderers with the chosen one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AssignMaterial : MonoBehaviour {

  public static AssignMaterial Instance;
  public Material orignalMaterial;
  public Material[] materials;
  private DragDrop[] dragNDrops;
  private List<GameObject> multicolorObjects;
  private string selectedMaterialName = "";
  private int margin = 5;
  // Use this for initialization
  void Start () {
    Instance = this;
    int i = 0;
    dragNDrops = new DragDrop[materials.Length + 1];
      getObjects();
    List<Material> GMOMaterialList = new List<Material>();
    GMOMaterialList.Add(orignalMaterial);
    foreach (Material m in materials)
    {
      GMOMaterialList.Add(m);
        }
    selectedMaterialName = orignalMaterial.name;
    foreach (Material m in GMOMaterialList){
      GameObject btn = Instantiate(Resources.Load("prefabs/img_material", typeof(GameObject)), Vector3.zero, Quaternion.identity) as GameObject;
      btn.transform.SetParent(QUABETROView.Instance.transform.Find("parent").transform, false);
      string name = "img_material_" + i.ToString();
      btn.name = name;
      dragNDrops[i] = btn.GetComponent<DragDrop>();
      btn.transform.Find("Text").GetComponent<Text>().text = m.name;
      // x sets the left edge one button width in from the canvas's right edge, and y steps down by
      // height plus margin, so height 40, margin 5 and i = 2 give -90.
      btn.GetComponent<RectTransform>().anchoredPosition = new Vector2(Screen.width/Main.Instance.canvas.scaleFactor - btn.GetComponent<RectTransform>().sizeDelta.x, -btn.GetComponent<RectTransform>().sizeDelta.y * i - i * margin);
      dragNDrops[i].setMaterial(m);
      dragNDrops[i].setId(i);
      i++;
    }
  }

  public void getObjects()
  {
    multicolorObjects = new List<GameObject>();
    foreach (MeshRenderer r in GetComponentsInChildren<MeshRenderer>())
    {
      foreach (Material m in r.materials)
      {
        // Renderer.materials returns instanced copies named with " (Instance)", so the suffix is
        // stripped before comparing.
        if (m.name.Replace(" (Instance)", "") == orignalMaterial.name)
        {
          multicolorObjects.Add(r.gameObject);
        }
      }
    }
  }

  // Update is called once per frame
  void Update () {

  }

  void OnMouseUp(){

  }

  void OnMouseDown(){

  }

  /// <summary>
  /// Slots are matched by name against selectedMaterialName, which is updated at the end so the
  /// next call finds the material just applied rather than the original.
  /// </summary>
  public void assignMaterial(Material materialToReplace, int materialIndex){
    foreach(DragDrop dND in dragNDrops){
      dND.setColor(new Color(0.22745098039f, 0.22745098039f, 0.22745098039f, 0.5f));
    }
    dragNDrops[materialIndex].setColor(Color.black);
    foreach (GameObject gameobject in multicolorObjects)
    {
      Material[] materials = gameobject.GetComponent<MeshRenderer>().materials;

      int i = 0;
      foreach (Material m in materials)
      {
        string name = m.name.Replace(" (Instance)", "");
        if (selectedMaterialName == name){
          materials[i] = materialToReplace;
        }
        i++;
      }
      // The materials array is a copy, so edits only take effect once it is assigned back.
      gameobject.GetComponent<MeshRenderer>().materials = materials;
    }
    selectedMaterialName = materialToReplace.name;
  }
}
