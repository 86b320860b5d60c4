/*
 * Builds a bare machine out of named empty objects, attaches Joysticks and drives it with
 * simulated touches on the on-screen sticks. The tests then check the angles, positions or
 * animation time of the named parts against their limits. The last test skips the scene and calls
 * HydrolicOilManager directly with three Axis objects to check how pump flow is split among the
 * axes that are moving.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>J14: two sticks drive the machine's axes through HydrolicOilManager.</summary>
public class MachineTests
{
    /// <summary>
    /// These are the child names the machine is built from; their order sets each child's position
    /// in machine().
    /// </summary>
    static readonly string[] parts = { "ctrl_corps_fleche", "ctrl_rallonge_fleche_01", "ctrl_rallonge_fleche_02", "ctrl_tablier",
        "ctrl_biellette_02", "ctrl_biellette", "ctrl_biellette_verrin", "tool_godet_desileur",
        "ctrl_verrin_01_01", "ctrl_verrin_01_02", "ctrl_verrin_02_01", "ctrl_verrin_02_02", "ctrl_verrin_03_01", "ctrl_verrin_03_02" };

    /// <summary>The machine, built at the root with the QUABETRO screen shown, where its sticks go.</summary>
    static GameObject machine()
    {
        QUABETROView.Instance.gameObject.SetActive(true);
        var m = new GameObject("machine");
        // The root stays inactive until every child and the bucket clip exist, so Joysticks is
        // only enabled once the whole hierarchy is in place.
        m.SetActive(false);
        float x = 0;
        foreach (string p in parts)
        {
            var go = new GameObject(p);
            go.transform.SetParent(m.transform, false);
            // x counts 1, 2, 3 and so on, with y = x % 3, so the first three parts sit at (1,1,0),
            // (2,2,0) and (3,0,0); every cylinder pair gets distinct points.
            go.transform.localPosition = new Vector3(x += 1, x % 3, 0);
        }
        // The apron starts at a yaw of 200 degrees; the sideways test measures its limits from
        // there.
        m.transform.Find("ctrl_tablier").localEulerAngles = new Vector3(0, 200, 0);
        // The bucket gets a 10-second clip named animate, which makes its 10% and 90% stops fall
        // at 1 s and 9 s.
        m.transform.Find("tool_godet_desileur").gameObject.AddComponent<Animation>().AddClip(new AnimationClip { length = 10 }, "animate");
        m.AddComponent<Joysticks>();
        m.SetActive(true);
        return m;
    }

    /// <summary>Presses a stick at its centre and holds it pushed by (dx, dy) canvas units, up positive.</summary>
    static void push(World w, string stick, float dx, float dy, float seconds)
    {
        var rt = World.Find(stick).GetComponent<RectTransform>();
        // The stick centre is taken 50 units right of and 50 below its anchored position, with y
        // counted down from 768. For example, an anchor of (100, -200) gives a touch at (150,
        // 518).
        float x = rt.anchoredPosition.x + 50, y = 768 + rt.anchoredPosition.y - 50;
        // Down and move are sent together, so the stick stays deflected for the whole Run; up
        // releases it.
        w.Do($"touch {x} {y} down", $"touch {x + dx} {y + dy} move");
        w.Run(seconds);
        w.Do($"touch {x + dx} {y + dy} up");
    }

    static float angle(GameObject m, string part) => m.transform.Find(part).localEulerAngles.y;

    [Fact]
    public void LeftStickTurnsTheBoomWithinItsLimitsAtItsSpeed()
    {
        using var w = new World().Start();
        var m = machine();
        w.Frame();

        push(w, "joystickLeft", 0, -25, 1);
        // A half push (25 of the 50 units used elsewhere) held for 1 s expects 30 * 0.14 * 2 * 0.5
        // = 4.2 degrees. Precision 0 compares whole-degree roundings, so 4.2 passes as 4.
        Assert.Equal(30 * 0.14f * 2 * 0.5f, angle(m, "ctrl_corps_fleche"), 0);
        push(w, "joystickLeft", 0, -50, 20);
        // A long full push stops the boom near its upper limit of about 70 degrees; the opposite
        // push brings it back near 0.
        Assert.InRange(angle(m, "ctrl_corps_fleche"), 69.5f, 71f);
        push(w, "joystickLeft", 0, 50, 20);
        Assert.InRange(angle(m, "ctrl_corps_fleche"), 0f, 1f);
        var top = m.transform.Find("ctrl_verrin_01_01");
        var bottom = m.transform.Find("ctrl_verrin_01_02");
        // A dot product above 0.999 means the top cylinder faces the bottom one to within about
        // 2.6 degrees.
        Assert.True(Vector3.Dot(top.forward, (bottom.position - top.position).normalized) > 0.999f);
        // Camera rotation is enabled again once the stick is released.
        Assert.True(CameraRotation.Instance.rotationEnabled);
    }

    [Fact]
    public void RightStickMovesBothExtensionsTogetherWithinTheirLimits()
    {
        using var w = new World().Start();
        var m = machine();
        // The starting x positions are read before the first frame, so they show where the parts
        // were built.
        float first = m.transform.Find("ctrl_rallonge_fleche_01").localPosition.x, second = m.transform.Find("ctrl_rallonge_fleche_02").localPosition.x;
        w.Frame();

        push(w, "joystickRight", 50, 0, 0.5f);
        // A push to the right lowers x for both extensions, and the test counts that drop as
        // movement.
        float moved1 = first - m.transform.Find("ctrl_rallonge_fleche_01").localPosition.x;
        float moved2 = second - m.transform.Find("ctrl_rallonge_fleche_02").localPosition.x;
        Assert.True(moved1 > 0 && moved2 > 0);
        push(w, "joystickRight", 50, 0, 30);
        // The two extensions stop in different bands, near -6.5 and near -8.
        Assert.InRange(m.transform.Find("ctrl_rallonge_fleche_01").localPosition.x, -7f, -6f);
        Assert.InRange(m.transform.Find("ctrl_rallonge_fleche_02").localPosition.x, -8.5f, -7.5f);
    }

    [Fact]
    public void LeftStickSidewaysTurnsTheApronWithinItsLimits()
    {
        using var w = new World().Start();
        var m = machine();
        w.Frame();

        push(w, "joystickLeft", 50, 0, 30);
        // From its start at 200 degrees, the apron reaches 340 to 345 degrees turning one way and
        // 170 to 175 degrees turning the other.
        Assert.InRange(angle(m, "ctrl_tablier"), 340f, 345f);
        push(w, "joystickLeft", -50, 0, 30);
        Assert.InRange(angle(m, "ctrl_tablier"), 170f, 175f);
    }

    [Fact]
    public void RightStickPlaysTheBucketBetweenTenAndNinetyPercent()
    {
        using var w = new World().Start();
        var m = machine();
        var clip = m.transform.Find("tool_godet_desileur").GetComponent<Animation>()["animate"];
        w.Frame();

        push(w, "joystickRight", 0, 50, 5);
        // An upward push stops the 10-second clip near 9 s, or 90%, and disables it so the pose
        // holds; a downward push stops it near 1 s, or 10%.
        Assert.InRange(clip.time, 9f, 9.3f);
        Assert.False(clip.enabled);
        push(w, "joystickRight", 0, -50, 5);
        Assert.InRange(clip.time, 0.7f, 1f);
    }

    [Fact]
    public void PumpFlowIsSharedAmongMovingAxes()
    {
        var h = new HydrolicOilManager();
        Axis[] axes = Enumerable.Range(0, 3).Select(i => new Axis(null, Axis.Type.ROTATION, Vector3.up, Vector4.zero, Vector2.zero, 130)).ToArray();
        foreach (var a in axes) h.addAxis(a);
        axes[0].setIsMoving(true); axes[0].setFlowNeeded(50);
        axes[1].setIsMoving(true); axes[1].setFlowNeeded(40);
        // Axis 2 asks for flow but is not moving, so it gets 0.
        axes[2].setFlowNeeded(100);

        // With manageFlow(1), the requests of 50 and 40 are met in full.
        h.manageFlow(1);
        Assert.Equal(new[] { 50f, 40f, 0f }, axes.Select(a => a.getAllocatedFlow()));

        axes[1].setFlowNeeded(150);
        // With demand raised to 50 + 150 = 200, manageFlow(0) shares a total of 61 in proportion:
        // 61 * 50 / 200 = 15.25 for axis 0 and 45.75 for axis 1.
        h.manageFlow(0);
        Assert.Equal(61f * 50 / 200, axes[0].getAllocatedFlow(), 3);
        Assert.Equal(61f * 150 / 200, axes[1].getAllocatedFlow(), 3);
        Assert.Equal(61f, h.getAllocatedFlow(), 3);
    }
}
