/*
 * Creates two on-screen joysticks when enabled and, each frame, maps their four values onto a
 * HydrolicOilManager. Left vertical drives axis 0, right horizontal drives axis 1, left horizontal
 * drives axis 3, and right vertical animates the bucket tool. setup runs from OnEnable: it clears
 * the view's "parent" container, places the knobs, finds scene objects by name and registers the
 * axes. Update then runs manageJoysticks and, while any stick value is non-zero, manageVerrins to
 * aim the verrin objects at each other.
 */
using UnityEngine;
using UnityEngine.UI;


public class Joysticks : MonoBehaviour {

	private GameObject joystickLeft;
	private GameObject joystickRight;

	/// <summary>
	/// This is a public static, and Start sets it to 2 each time this component starts.
	/// </summary>
	public static float SpeedMultiplier = 1f;

	/// <summary>
	/// Dead zone: a stick value whose magnitude is not above 0.1 stops the matching axis instead of
	/// moving it.
	/// </summary>
	private float sensitivity = 0.1f;
	private float m = 0.15f;
	private float h = 0.75f;

    private GameObject bucket;
    private HydrolicOilManager hydrolicOilManager;

    private GameObject ctrlVerrin1_top;
    private GameObject ctrlVerrin1_bottom;
    private GameObject ctrlVerrin2_top;
    private GameObject ctrlVerrin2_bottom;
    private GameObject ctrlVerrin3_top;
    private GameObject ctrlVerrin3_bottom;
    private GameObject ctrlVerrin3_bielette;
    private GameObject biellette;
    private GameObject ctrlBielletteVerrin;




    // Use this for initialization
    void Start () {
		



		SpeedMultiplier = 2;
	}

	void OnEnable () {
		setup ();
	}

	private void setup() {

		// Every child of the view's "parent" object is destroyed first, so re-enabling does not
		// stack duplicate controls. Destroy takes effect at the end of the frame.
		foreach (Transform child in QUABETROView.Instance.transform.Find ("parent")) {
			Destroy (child.gameObject);
		}

		joystickLeft = Instantiate (Resources.Load ("prefabs/img_knob", typeof(GameObject)), Vector3.zero, Quaternion.identity) as GameObject; 
		joystickRight = Instantiate (Resources.Load ("prefabs/img_knob", typeof(GameObject)), Vector3.zero, Quaternion.identity) as GameObject; 

		Vector2 sizeKnob = joystickLeft.GetComponent<RectTransform> ().sizeDelta;

		joystickLeft.transform.SetParent (QUABETROView.Instance.transform.Find ("parent").transform, false);
		// The left knob sits 15% in from the left and 75% down the screen, in canvas units. At
		// 1920x1080 and scale 1 that is (288, -810).
		joystickLeft.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (m*Screen.width/Main.Instance.canvas.scaleFactor, -(Screen.height/Main.Instance.canvas.scaleFactor)*h);
		joystickLeft.name = "joystickLeft";
		joystickLeft.GetComponent<Joystick> ().setId (0);

		joystickRight.transform.SetParent (QUABETROView.Instance.transform.Find ("parent").transform, false);
		// The right knob sits at 85% of the width minus its own width. With a knob 200 wide that
		// is 1632 - 200 = 1432.
		joystickRight.GetComponent<RectTransform> ().anchoredPosition = new Vector2 ((1-m)*Screen.width/Main.Instance.canvas.scaleFactor-sizeKnob.x, -(Screen.height/Main.Instance.canvas.scaleFactor)*h);
		joystickRight.name = "joystickRight";
		// The ids must differ because Joystick's shared lock compares them.
		joystickRight.GetComponent<Joystick> ().setId (1);







        bucket = GameObject.Find("tool_godet_desileur");

        hydrolicOilManager = new HydrolicOilManager();
        hydrolicOilManager.addAxis(new Axis(GameObject.Find("ctrl_corps_fleche"), Axis.Type.ROTATION, Vector3.up, new Vector4(10, 40, 8, 32), new Vector2(0, 70), 130, false));
        hydrolicOilManager.addAxis(new Axis(GameObject.Find("ctrl_rallonge_fleche_01"), Axis.Type.TRANSLATION, Vector3.right, new Vector4(16, 60, 12, 50), new Vector2(-0.12f, -6.23f), 65, true));
        hydrolicOilManager.addAxis(new Axis(GameObject.Find("ctrl_rallonge_fleche_02"), Axis.Type.TRANSLATION, Vector3.right, new Vector4(16, 60, 12, 50), new Vector2(-0.24f, -7.70f), 65, false));
        hydrolicOilManager.addAxis(new Axis(GameObject.Find("ctrl_tablier"), Axis.Type.ROTATION, Vector3.up, new Vector4(4, 24, 4, 24), new Vector2(170, 345), 120, false));
        // getAxis(3) is the fourth axis added, the "ctrl_tablier" one. The order of registration
        // fixes the indices used in manageJoysticks.
        hydrolicOilManager.getAxis(3).addBielette(GameObject.Find("ctrl_biellette_02"));
        hydrolicOilManager.addAxis(new Axis(GameObject.Find("ctrl_tablier"), Axis.Type.ROTATION, Vector3.up, new Vector4(0.5f, 6, 0.5f, 6), new Vector2(0, 0), 50, false));


        ctrlVerrin1_top = GameObject.Find("ctrl_verrin_01_01");
        ctrlVerrin1_bottom = GameObject.Find("ctrl_verrin_01_02");
        ctrlVerrin2_top = GameObject.Find("ctrl_verrin_02_02");
        ctrlVerrin2_bottom = GameObject.Find("ctrl_verrin_02_01");
        ctrlVerrin3_top = GameObject.Find("ctrl_verrin_03_01");
        ctrlVerrin3_bottom = GameObject.Find("ctrl_verrin_03_02");
        ctrlVerrin3_bielette = GameObject.Find("ctrl_biellette");

        ctrlBielletteVerrin = GameObject.Find("ctrl_biellette_verrin");





    }

	//Update is called once per frame
	void Update () {

		// manageJoysticks always runs and moves or stops each axis. The verrin step is skipped
		// only when all four values are exactly zero, such as when both knobs are recentred.
		if(manageJoysticks() != Vector4.zero)
        {
            manageVerrins();
        }

        
    }




	private Vector4 manageJoysticks() {

		Vector2 left = joystickLeft.GetComponent<Joystick> ().getAxis ();
		Vector2 right = joystickRight.GetComponent<Joystick> ().getAxis ();

		float lH, lV, rH, rV = 0f;

		lH = left.x;
		lV = left.y;
		rH = right.x;
		rV = right.y;

        // Vertical

        if (lV > sensitivity)
        {

            // This axis is inverted: pushing the stick up (positive) passes direction -1. Speed is
            // always the absolute stick value, so 0.6 and -0.6 give the same speed.
            hydrolicOilManager.moveAxis(0, -1, Mathf.Abs(lV));

		} 
		else if (lV < -sensitivity) 
		{


            hydrolicOilManager.moveAxis(0, 1, Mathf.Abs(lV));





        }
		else
		{
            hydrolicOilManager.stopAxis(0);
        }

		// Horizontal

		if (rH > sensitivity) {

            hydrolicOilManager.moveAxis(1, 1, Mathf.Abs(rH));



        }
		else if (rH < -sensitivity) {

            hydrolicOilManager.moveAxis(1, -1, Mathf.Abs(rH));



        }
		else 
		{

            // In the dead zone, axis 2 is stopped along with axis 1, though right horizontal only
            // ever moves axis 1.
            hydrolicOilManager.stopAxis(1);
            hydrolicOilManager.stopAxis(2);


        }

		if (lH > sensitivity) {


            hydrolicOilManager.moveAxis(3, 1, Mathf.Abs(lH));



		} 
		else if (lH < -sensitivity) {

            hydrolicOilManager.moveAxis(3, -1, Mathf.Abs(lH));




        }
		else 
		{

            hydrolicOilManager.stopAxis(3);


        }


        // Tool

        if (rV > sensitivity) {

            // The tool is inverted too: pushing the right stick up passes -1 to animateTool for
            // the bucket.
            hydrolicOilManager.animateTool(bucket, -1, Mathf.Abs(rV));

		} 
		else if (rV < -sensitivity) {
            
            hydrolicOilManager.animateTool(bucket, 1, Mathf.Abs(rV));

		} 
		else 
		{

            hydrolicOilManager.stopTool(bucket);


        }











        // The raw stick values are returned, not dead-zoned, so a small offset inside the dead
        // zone still counts as non-zero in Update.
        return new Vector4 (lH, lV, rH, rV);
	}

    void manageVerrins()
    {
        // Each pair of ends looks at each other, so both halves of a verrin line up along the line
        // between them as the arms move.
        ctrlVerrin1_top.transform.LookAt(ctrlVerrin1_bottom.transform.position);
        ctrlVerrin1_bottom.transform.LookAt(ctrlVerrin1_top.transform.position);
        ctrlVerrin2_top.transform.LookAt(ctrlVerrin2_bottom.transform.position);
        ctrlVerrin2_bottom.transform.LookAt(ctrlVerrin2_top.transform.position);
        ctrlVerrin3_top.transform.LookAt(ctrlVerrin3_bottom.transform.position);
        ctrlVerrin3_bottom.transform.LookAt(ctrlVerrin3_top.transform.position);
        ctrlVerrin3_bielette.transform.LookAt(ctrlVerrin3_top.transform.position);

        // The bielette's local x and z are taken from its pose facing the verrin top. Only its y
        // rotation then follows ctrlBielletteVerrin.
        Vector3 rot = ctrlVerrin3_bielette.transform.localEulerAngles;
        ctrlVerrin3_bielette.transform.LookAt(ctrlBielletteVerrin.transform.position);
        ctrlVerrin3_bielette.transform.localEulerAngles = new Vector3(rot.x, ctrlVerrin3_bielette.transform.localEulerAngles.y, rot.z);
    }
}
