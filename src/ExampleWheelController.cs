/*
 * Spins a rigidbody wheel about its local x axis with the arrow keys and feeds its spin rate to a
 * motion-vector shader.
 */
using UnityEngine;

public class ExampleWheelController : MonoBehaviour
{
    static class Uniforms
    {
        internal static readonly int _MotionAmount = Shader.PropertyToID("_MotionAmount");
    }

    public float acceleration;
    public Renderer motionVectorRenderer;

    Rigidbody m_Rigidbody;

    void Start()
    {
        m_Rigidbody = GetComponent<Rigidbody>();
        m_Rigidbody.maxAngularVelocity = 100f;
    }

    void Update()
    {

      if (Input.GetKey(KeyCode.UpArrow))
      {
        m_Rigidbody.AddRelativeTorque(new Vector3(-1f * acceleration, 0, 0), ForceMode.Acceleration);
      }
      else if (Input.GetKey(KeyCode.DownArrow))
      {
        m_Rigidbody.AddRelativeTorque(new Vector3(1f * acceleration, 0, 0), ForceMode.Acceleration);
      }

      // The value is negated and scaled so the 100 rad/s cap maps to about ±1. For example, an
      // angularVelocity.x of -30 gives 0.3, which the clamp cuts to 0.25.
      var velocity = -m_Rigidbody.angularVelocity.x / 100f;

        if (motionVectorRenderer)
        {
            motionVectorRenderer.material.SetFloat(Uniforms._MotionAmount, Mathf.Clamp(velocity, -0.25f, 0.25f));
        }
    }
}
