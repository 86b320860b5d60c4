/*
 * Builds small models in code and checks the model behaviours the viewer supports: material
 * swatches that can be dragged, tapping to isolate a part, free rotation, collider zoom, a split
 * slider, wheels, roads and animation speed, a wheel driven by the keyboard, and particle
 * visibility. model() activates the QUABETRO screen and returns the new object inactive, so each
 * test can add children and set fields before the components are enabled by SetActive(true). Most
 * tests then advance frames or time and compare transforms, materials, clip times or camera
 * distances against expected numbers.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J15 swatches, J16 part isolation and turning, J17 model behaviours, on models built here.</summary>
public class ModelTests
{
    static GameObject model(string name, params System.Type[] components)
    {
        QUABETROView.Instance.gameObject.SetActive(true);
        var go = new GameObject(name);
        go.SetActive(false);
        foreach (var t in components) go.AddComponent(t);
        return go;
    }

    static MeshRenderer part(GameObject parent, string name, params Material[] materials)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        var r = go.AddComponent<MeshRenderer>();
        // Materials are assigned only when some are passed, so a part built without any keeps the
        // renderer's default.
        if (materials.Length > 0) r.sharedMaterials = materials;
        return r;
    }

    [Fact]
    public void SwatchDroppedInTheMiddlePutsItsMaterialOnTheModel()
    {
        using var w = new World().Start();
        Material red = new Material { name = "Red" }, blue = new Material { name = "Blue" }, green = new Material { name = "Green" }, other = new Material { name = "Other" };
        var m = model("car");
        var body = part(m, "body", red, other);
        var door = part(m, "door", red);
        var picker = m.AddComponent<AssignMaterial>();
        picker.orignalMaterial = red;
        picker.materials = new[] { blue, green };
        m.SetActive(true);
        w.Run(0.1f);
        // The swatch list puts the original material first and then the configured ones: Red,
        // Blue, Green.
        Assert.Equal(new[] { "Red", "Blue", "Green" }, Enumerable.Range(0, 3).Select(i => World.Get<Text>("img_material_" + i + "/Text").text));

        // Drops that end at (10, 10) or at (870, 100) change nothing, and the swatch goes back to
        // its anchored slot at (924, -105).
        w.Do("touch 950 638 down", "touch 600 500 move", "touch 10 10 move", "touch 10 10 up");
        w.Do("touch 950 638 down", "touch 900 300 move", "touch 870 100 move", "touch 870 100 up");
        Assert.Equal(new[] { red, other }, body.materials);
        Assert.Equal(new Vector2(924, -105), World.Get<RectTransform>("img_material_1").anchoredPosition);

        // A drop at (512, 384) replaces every Red slot with Blue, on every part, while the Other
        // slot stays as it was.
        w.Do("touch 950 638 down", "touch 700 500 move", "touch 512 384 move", "touch 512 384 up");
        Assert.Equal(new[] { blue, other }, body.materials);
        Assert.Equal(new[] { blue }, door.materials);
        // The chosen swatch turns black and the others drop to half alpha.
        Assert.Equal(Color.black, World.Get<Image>("img_material_1").color);
        Assert.Equal(0.5f, World.Get<Image>("img_material_0").color.a);
        Assert.Equal(0.5f, World.Get<Image>("img_material_2").color.a);
    }

    [Fact]
    public void TapOnAPartIsolatesItAndBackReloadsTheProduct()
    {
        // Viewer(1, ...) opens product 1 with a model given a spinning wheel and a cab.
        using var w = new World().Viewer(1, m =>
        {
            part(m, "wheel").gameObject.AddComponent<RotateAround>();
            part(m, "cab");
        });
        var first = QUABETROView.Instance.getModel();
        var wheel = first.transform.Find("wheel").gameObject;
        w.Run(1.2f);
        float before = CameraRotation.Instance.nouveauZoomDistance;

        // Tapping the wheel hides the other renderers, makes the wheel the camera container, never
        // increases the target zoom and adds a back button.
        w.Do("tap wheel");

        Assert.False(first.transform.Find("cab").GetComponent<MeshRenderer>().enabled);
        Assert.True(wheel.GetComponent<MeshRenderer>().enabled);
        Assert.Equal(wheel, CameraRotation.Instance.getContainer());
        Assert.True(CameraRotation.Instance.nouveauZoomDistance <= before);
        Assert.NotNull(World.Find("QUABETRO/parent/btn_back(Clone)"));

        // Back loads a new model instance, so the test waits for a different getModel() and a
        // finished load before checking that the cab is visible again.
        w.Do("click QUABETRO/parent/btn_back(Clone)");
        w.Until(() => QUABETROView.Instance.getModel() != first && World.Loaded());
        Assert.Equal("container", CameraRotation.Instance.getContainer().name);
        Assert.True(QUABETROView.Instance.getModel().transform.Find("cab").GetComponent<MeshRenderer>().enabled);
    }

    [Fact]
    public void RotateObjectGivesInvertedFreeRotationFromTheRightView()
    {
        using var w = new World().Start();
        var m = model("globe", typeof(RotateObject));
        m.SetActive(true);
        w.Run(0.2f);
        Transform cam = CameraRotation.Instance.transform;
        // RotateObject starts the camera on the positive x side with z near 0, at a distance of
        // about 10.
        Assert.True(cam.position.x > 9.9f && System.Math.Abs(cam.position.z) < 0.01f);

        w.Do("touch 500 100 down");
        // A 500-pixel vertical drag in 50-pixel steps swings the camera over to x < -5, the far
        // side of the model.
        for (int y = 150; y <= 600; y += 50) w.Do($"touch 500 {y} move");
        w.Do("touch 500 600 up");
        w.Run(0.2f);
        Assert.True(cam.position.x < -5, cam.position.ToString());

        m.SetActive(false);
        w.Frame();
        // Deactivating the model moves the camera back to positive x and up above y = 9.
        Assert.True(cam.position.x > 0 && cam.position.y > 9, cam.position.ToString());
    }

    [Fact]
    public void ColliderPushesTheZoomOutWhileTheCameraIsInside()
    {
        using var w = new World().Start();
        var box = model("hull", typeof(BoxCollider), typeof(ColliderBehavior));
        box.SetActive(true);
        // The camera gets a collider only so that it can be passed as the argument of the trigger
        // messages; SendMessage calls the handlers directly, without physics.
        var camera = World.Find("Main Camera").AddComponent<BoxCollider>();
        w.Run(1);
        float start = CameraRotation.Instance.zoomDistance;

        box.SendMessage("OnTriggerEnter", camera);
        w.Run(1);
        float pushed = CameraRotation.Instance.zoomDistance;
        box.SendMessage("OnTriggerExit", camera);
        w.Run(1);

        // During one second inside, the zoom distance grows by more than 3; after exit, the target
        // zoom stays within about 1 of that pushed value.
        Assert.True(pushed > start + 3);
        Assert.True(CameraRotation.Instance.nouveauZoomDistance < pushed + 1.01f);
    }

    [Fact]
    public void SplitSliderPosesTheClipAndRotateFollowsIt()
    {
        using var w = new World().Start();
        var m = model("mixer", typeof(Split));
        m.AddComponent<Animation>().AddClip(new AnimationClip { length = 4 }, "split");
        var blade = new GameObject("blade");
        blade.transform.SetParent(m.transform);
        blade.AddComponent<Rotate>();
        m.SetActive(true);
        w.Frame();

        // A slider value of 0.5 poses the 4-second clip at 2 s and leaves it paused.
        World.Get<Slider>("QUABETRO/parent/slider_slider(Clone)").value = 0.5f;
        Assert.Equal(2, m.GetComponent<Animation>()["split"].time, 3);
        Assert.False(m.GetComponent<Animation>().isPlaying);
        float a = blade.transform.localEulerAngles.y;
        w.Frame();
        // The blade turns 5 degrees per frame at 0.5 and 10 degrees per frame at 1, so its turn
        // per frame follows the slider value.
        Assert.Equal(5, blade.transform.localEulerAngles.y - a, 2);
        World.Get<Slider>("QUABETRO/parent/slider_slider(Clone)").value = 1;
        a = blade.transform.localEulerAngles.y;
        w.Frame();
        Assert.Equal(10, blade.transform.localEulerAngles.y - a, 2);
    }

    [Fact]
    public void WheelRoadAndSpeedMoveTheirParts()
    {
        using var w = new World().Start();
        var m = model("truck", typeof(Wheel), typeof(Speed), typeof(Animation));
        m.GetComponent<Animation>().AddClip(new AnimationClip { length = 10 }, "Take 001");
        var road = part(m, "road", new Material(), new Material { name = "asphalt" });
        road.gameObject.AddComponent<Road>().speed = 0.5f;
        var slowRoad = part(m, "slow road", new Material());
        var slow = slowRoad.gameObject.AddComponent<Road>();
        slow.index = 0;
        slow.speed = 0.01f;
        m.SetActive(true);
        for (int i = 0; i < 90; i++) w.Frame();

        // Wheel turns the model 1 degree per frame about z, which gives 90 degrees after 90
        // frames.
        Assert.Equal(90, m.transform.localEulerAngles.z, 1);
        Assert.Equal(6, m.GetComponent<Animation>()["Take 001"].time, 1);
        float t = Time.realtimeSinceStartup * 0.5f;
        // The offset wraps to the fractional part of time * speed; for example, 3.2 s at 0.5 gives
        // 1.6, which becomes 0.6. The slow road uses material index 0, and its value stays below
        // 1, so no wrap shows.
        Assert.Equal(t - Mathf.FloorToInt(t), road.materials[1].GetTextureOffset("_MainTex").x, 3);
        Assert.Equal(Time.realtimeSinceStartup * 0.01f, slowRoad.materials[0].GetTextureOffset("_MainTex").x, 3);
        // The bump map offset follows the main texture offset.
        Assert.Equal(road.materials[1].GetTextureOffset("_MainTex"), road.materials[1].GetTextureOffset("_BumpMap"));
    }

    [Fact]
    public void WheelSpinsWithTheArrowKeysUpToItsCap()
    {
        using var w = new World().Start();
        var m = model("wheel", typeof(Rigidbody), typeof(ExampleWheelController));
        var blur = part(m, "blur");
        m.GetComponent<ExampleWheelController>().acceleration = 30;
        m.GetComponent<ExampleWheelController>().motionVectorRenderer = blur;
        m.SetActive(true);
        w.Frame();

        Input.PressKey(KeyCode.UpArrow);
        w.Run(1);
        // After 1 s of Up at acceleration 30, angular velocity x is -30; by then the blur's
        // _MotionAmount reads 0.25.
        Assert.Equal(-30, m.GetComponent<Rigidbody>().angularVelocity.x, 0);
        Assert.Equal(0.25f, blur.material.GetFloat(Shader.PropertyToID("_MotionAmount")), 3);
        w.Run(5);
        Input.ReleaseKey(KeyCode.UpArrow);
        // Five more seconds would exceed the cap, so the velocity holds at -100.
        Assert.Equal(-100, m.GetComponent<Rigidbody>().angularVelocity.x, 3);
    }

    [Fact]
    public void ParticlesShowOnlyWhileAlive()
    {
        using var w = new World().Start();
        var m = model("smoke", typeof(ParticleSystem), typeof(ParticleSystemRenderer), typeof(DisableInactiveParticles));
        m.SetActive(true);
        // With no particles, the renderer is already off on activation; it turns on only while
        // particleCount is above zero and is rechecked every frame.
        Assert.False(m.GetComponent<ParticleSystemRenderer>().enabled);

        m.GetComponent<ParticleSystem>().particleCount = 12;
        w.Frame();
        Assert.True(m.GetComponent<ParticleSystemRenderer>().enabled);
        m.GetComponent<ParticleSystem>().particleCount = 0;
        w.Frame();
        Assert.False(m.GetComponent<ParticleSystemRenderer>().enabled);
    }
}
