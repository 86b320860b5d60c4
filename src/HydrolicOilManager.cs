/*
 * Simulates the axes of a hydraulic machine. Each Axis holds one joint's object, motion type,
 * value range, travel timings and flow figures, and HydrolicOilManager owns a list of them
 * addressed by index. moveAxis steps a joint's rotation or position once per call and marks it
 * moving with a flow demand, animateTool drives a tool through its animation clip, and the stop
 * calls clear the moving flag. manageFlow then shares a pump flow, set by engine speed, among the
 * axes marked moving. moveAxis compares indices with TypeAxis, while the tool animation uses entry
 * 4, so at least five axes must be added before animateTool or stopTool drives a tool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Per-joint data: the manager reads its range, timings and flow limit to step it, and writes the
/// moving flag and the needed and allocated flow.
/// </summary>
public class Axis 
{
    public enum Type
    {
        TRANSLATION = 0,
        ROTATION = 1,
        TOOL = 2
    }
    private GameObject _gameObject;
   

    /// <summary>
    /// Optional linked object turned alongside a tool rotation at 0.8 of its step; hasBielette
    /// tells whether one was added.
    /// </summary>
    private GameObject _bielette;

    private bool _isDivided;       // is the axis divided into subaxes (divide simulatneously)
    private bool _isMoving;

    private Type _type;            // types of the axis : Translation, Rotation or Tool
    /// <summary>
    /// Direction of travel; moveAxis only recognises exactly Vector3.up, right or forward when
    /// reading the current value.
    /// </summary>
    private Vector3 _axis;
    private Vector4 _timings;       // minRotationUp, maxRotationUp, minRotationDown, maxRotationDown

    /// <summary>
    /// Each move sets the demand to intensity times _maxFlow, and manageFlow writes the share it
    /// could grant into _flowAllocated.
    /// </summary>
    private float _maxFlow;
    private float _flowNeeded;

    private float _flowAllocated;

    /// <summary>
    /// x is read as the minimum and y as the maximum value; getAmplitude uses their distance
    /// whatever the order.
    /// </summary>
    private Vector2 _values;
    private float _position;

    public Axis(GameObject gameObject, Type type, 
        Vector3 axis, Vector4 timings, 
        Vector2 values,
        float maxFlow, bool isDivided = false)
    {
        _gameObject = gameObject;
        _isDivided = isDivided;
        _type = type;
        _axis = axis;

        _timings = timings;
        _values = values;
        _maxFlow = maxFlow;
        _position = 0;
    }

    #region flow

    public void setFlowNeeded(float f)
    {
        _flowNeeded = f;
    }

    public float getNeededFlow()
    {
        return _flowNeeded;
    }

    public void allocateFlow(float f)
    {
        _flowAllocated = f;
    }

    public float getAllocatedFlow()
    {
        return _flowAllocated;
    }
    #endregion

    #region speed
    /// <summary>
    /// Fixed at 1, so getSpeed always returns getMaxSpeed(direction).
    /// </summary>
    public float getNormalizedSpeed()
    {
        float speedPct = 1;     
        return speedPct;
    }

    /// <summary>
    /// With normalized speed 1 the Lerp lands on its upper end, the per-step distance amplitude /
    /// getMaxTiming * Vars.timeStep.
    /// </summary>
    public float getSpeed(int direction)
    {
        return Mathf.Lerp(getMinSpeed(direction), getMaxSpeed(direction), getNormalizedSpeed());
    }

    #endregion

    public bool isDivided()
    {
        return _isDivided;
    }

    #region getters / setters
    public GameObject getGameObject()
    {
        return _gameObject;
    }

    public void setGameObject(GameObject g)
    {
        _gameObject = g;
    }

    public Type getType()
    {
        return _type;
    }

    public Vector3 getAxis()
    {
        return _axis;
    }

    public float getMinValue()
    {
        return _values.x;
    }

    public float getMaxValue()
    {
        return _values.y;
    }

    /// <summary>
    /// A positive direction reads y and zero or negative reads w; getMaxTiming reads x and z the
    /// same way, so direction 0 counts as downward.
    /// </summary>
    public float getMinTiming(int direction)
    {
        if (direction <= 0)
            return _timings.w;

        return _timings.y;
    }

    public float getMaxTiming(int direction)
    {
        if (direction <= 0)
            return _timings.z;

        return _timings.x;
    }

    /// <summary>
    /// Distance per step: the full range divided by the travel time, times Vars.timeStep. Example:
    /// values (0, 60), timing 4 and a time step of 0.02 give 60 / 4 * 0.02 = 0.3 per call.
    /// </summary>
    public float getMinSpeed(int direction)
    {
        float timing = getMinTiming(direction);

        return getAmplitude()/timing * Vars.timeStep;
    }

    public float getMaxSpeed(int direction)
    {
        float timing = getMaxTiming(direction);

        return getAmplitude()/timing * Vars.timeStep;
    }

    /// <summary>
    /// Example: values (30, -10) give 30 - (-10) = 40.
    /// </summary>
    public float getAmplitude()
    {
        return Mathf.Max(getMaxValue(), getMinValue()) - Mathf.Min(getMaxValue(), getMinValue());
    }

    public float getMaxFlow()
    {
        return _maxFlow;
    }

    public void setIsMoving(bool b)
    {
        _isMoving = b;
    }

    public bool isMoving()
    {
        return _isMoving;
    }

    public void addBielette(GameObject b)
    {
        _bielette = b;
    }

    public bool hasBielette()
    {
        return _bielette != null;
    }

    public GameObject getBielette()
    {
        return _bielette;
    }
    #endregion
}


public class HydrolicOilManager
{
    public enum TypeAxis
    {
        LIFTING = 0,
        TELESCOPING = 1,
        BREAKOUT = 2,
        TOOL = 3
    }

    public static ParticleSystem pSystem;

    private int axisMoving;

    /// <summary>
    /// Totals from the last manageFlow call; the getters below return them unchanged until the next
    /// call.
    /// </summary>
    private float availableFlow;
    private float neededFlow;
    private float allocatedFlow;

    private float[] maxFlowPerAxis = new float[]{ 130, 130, 120, 50 };
    private float[] flowPerAxis;
    private List<Axis> axes;

    /// <summary>
    /// Pump flow range that manageFlow maps normalized engine speed onto.
    /// </summary>
    float minFlow = 61;
    float maxFlow = 166;

    // Tool
    float maxTool = 0.9f;
    /// <summary>
    /// The tool animation stops once its time passes 90% of the clip going forward or drops under
    /// 10% going back; currentTime keeps where it stopped so the next play resumes there.
    /// </summary>
    float minTool = 0.1f;
    float currentTime = 0;

    int lastDirection = 0;

    // Pas Hydraulique
    float startNormalizedSpeed = 0; 


    /// <summary>
    /// Last local y Euler angle of the lifting axis, written after each lifting rotation and read
    /// by getRotationFleche.
    /// </summary>
    float rotationFleche;

    #region public

    public HydrolicOilManager()
    {
        axes = new List<Axis>();

        flowPerAxis = new float[4];
    }

    // add an axis on the manager
    public void addAxis(Axis a)
    {
        axes.Add(a);
    }

    public Axis getAxis(int i)
    {
        return axes[i];
    }

    public void manageFlow(float engineRPMNormalized)
    {
        // Mathf.Lerp clamps the engine value to 0..1, so available flow stays between 61 and 166;
        // for example 0.5 gives 113.5.
        availableFlow = Mathf.Lerp(minFlow, maxFlow, engineRPMNormalized);
        // Counters are reset each call so they reflect only the axes marked moving right now.
        axisMoving = 0;
        neededFlow = 0;
        allocatedFlow = 0;

        // calculate number of axis currently moving
        foreach (Axis a in axes)
        {
            if (a.isMoving())
            {
                axisMoving++;
                neededFlow += a.getNeededFlow();
            }
        }
        
        // calculate allocated flow
        float currentAllocatedFlow = 0;
        foreach (Axis a in axes)
        {
            if (!a.isMoving())
            {
                // Stopped axes get zero so an allocation from an earlier call does not linger.
                a.allocateFlow(0);
                continue;
            }

            // When demand exceeds supply every moving axis gets the same fraction, so the shares
            // add up to the available flow. Example: needs of 130 and 50 with 113.5 available
            // scale by 113.5 / 180 ≈ 0.63, giving about 81.97 and 31.53. The division is only
            // reached when needed flow is above available flow, which is at least 61, so it never
            // divides by zero.
            if (neededFlow <= availableFlow)
            {
                currentAllocatedFlow = a.getNeededFlow();
            }
            else
            {
                currentAllocatedFlow = a.getNeededFlow() * (availableFlow / neededFlow);
            }

            allocatedFlow += currentAllocatedFlow;

            a.allocateFlow(currentAllocatedFlow);
        }
    }

    public float getAvailableFlow()
    {
        return availableFlow;
    }

    public float getAllocatedFlow()
    {
        return allocatedFlow;
    }

    public float getNeededFlow()
    {
        return neededFlow;
    }

    public void animateTool(GameObject tool, int direction, float intensity = 1)
    {
        // For the object with this name the direction is flipped first, and the flipped value is
        // what getLastDirection reports.
        if (tool.name == "tool_godet_desileur")
            direction = -direction;

        lastDirection = direction;     
        
        // Only tools with an Animation that holds a clip are driven; that clip must be named
        // animate.
        if (tool.GetComponent<Animation>() != null && tool.GetComponent<Animation>().GetClipCount() > 0)
        {
            Axis a = axes[4];

            // Update the Speed of the animation if our normalize speed is update
            if (a.isMoving() && startNormalizedSpeed == 0)
            {
                tool.GetComponent<Animation>()["animate"].speed = Mathf.Lerp(a.getMaxTiming(direction), a.getMinTiming(direction), a.getNormalizedSpeed()) * intensity * direction;
                startNormalizedSpeed = a.getNormalizedSpeed();
            }
            
            // The animation is not playing
            if (!tool.GetComponent<Animation>().isPlaying)
            {
                // Restarts only if there is room left in the chosen direction. Example: with a 2 s
                // clip and currentTime 1.9 it will not restart forward (limit 1.8) but will
                // restart backward (floor 0.2). Direction 0 matches neither side, so nothing
                // plays.
                if ((direction > 0 && currentTime < maxTool * tool.GetComponent<Animation>()["animate"].length) || (direction < 0 && currentTime > minTool * tool.GetComponent<Animation>()["animate"].length) )
                {
                    // re-set the animation to his last time position
                    tool.GetComponent<Animation>()["animate"].time = currentTime;
                    // The flow demand and moving flag are set only when playback starts, so
                    // manageFlow sees this tool.
                    a.setFlowNeeded(intensity * a.getMaxFlow());
                    a.setIsMoving(true);
                    startNormalizedSpeed = a.getNormalizedSpeed();
                    tool.GetComponent<Animation>()["animate"].time = currentTime;
                    tool.GetComponent<Animation>()["animate"].speed = Mathf.Lerp(a.getMaxTiming(direction), a.getMinTiming(direction), a.getNormalizedSpeed()) * intensity* direction;
                    tool.GetComponent<Animation>().Play("animate");
                }
            }
            // the animation is playing
            else
            {
                // Past the limit for the current direction, playback stops and its time is stored.
                if ((direction > 0 && tool.GetComponent<Animation>()["animate"].time > maxTool * tool.GetComponent<Animation>()["animate"].length) || (direction < 0 && tool.GetComponent<Animation>()["animate"].time < minTool * tool.GetComponent<Animation>()["animate"].length))
                {
                    // store the current time
                    currentTime = tool.GetComponent<Animation>()["animate"].time;
                    a.setIsMoving(false);
                    tool.GetComponent<Animation>().Stop();
                }
                // A speed whose sign opposes the requested direction means the input reversed;
                // stopping here lets the next call resume from the stored time with the new sign.
                if ((direction > 0 && tool.GetComponent<Animation>()["animate"].speed < 0)
                        || (direction < 0 && tool.GetComponent<Animation>()["animate"].speed > 0))
                {
                    // store the current time
                    currentTime = tool.GetComponent<Animation>()["animate"].time;
                    a.setIsMoving(false);
                    tool.GetComponent<Animation>().Stop();
                }
            }
        }
    }

    public void stopTool(GameObject tool)
    {
        if (tool.GetComponent<Animation>() != null && tool.GetComponent<Animation>().isPlaying)
        {
            axes[4].setIsMoving(false);
            // Saving the time before Stop lets animateTool resume from the same pose.
            currentTime = tool.GetComponent<Animation>()["animate"].time;
            tool.GetComponent<Animation>().Stop();
        }
    }

    public void moveAxis(int index, int direction, float intensity = 1)
    {
        // Joysticks.SpeedMultiplier scales both the flow demand and the step length computed
        // below.
        intensity = intensity * Joysticks.SpeedMultiplier;  
        Axis a = axes[index];
        a.setFlowNeeded(intensity * a.getMaxFlow());
        a.setIsMoving(true);


        // current position
        Vector3 sourceAxis = Vector3.zero;

        // Rotations read local Euler angles and translations local position; a TOOL-type axis
        // leaves the source at zero.
        if (a.getType() == Axis.Type.ROTATION)
            sourceAxis = a.getGameObject().transform.localEulerAngles;

        if (a.getType() == Axis.Type.TRANSLATION)
            sourceAxis = a.getGameObject().transform.localPosition;

        // get rid of decimal part
        float s = 0;
        float sRounded = 0;
        float t = 0;
        
        // get the position of the target axis
        if (a.getAxis() == Vector3.up)
            s = sourceAxis.y;

        if (a.getAxis() == Vector3.right)
            s = sourceAxis.x;

        if (a.getAxis() == Vector3.forward)
            s = sourceAxis.z;

        // Only an axis exactly equal to up, right or forward selects a component; any other vector
        // leaves s at 0. Whole units drive the range tests below.
        s = Mathf.Round(s);
        sRounded = s;
        
        // debug for liiing arm inversion
        if (Mathf.Sign(direction) > 0)
        {
            // Going up, s is the current value and t the maximum; going down, s is the minimum and
            // t the current value, so one test s < t + direction * newSpeed guards both ends.
            t = a.getMaxValue();
            s = s;
        }
        else
        {
            s = a.getMinValue();
            t = sRounded;
        }
        // -------


        if (a.getType() == Axis.Type.TRANSLATION)
        {
            // Translations compare magnitudes, so a range of negative positions is checked by
            // absolute value.
            s = Mathf.Abs(s);
            t = Mathf.Abs(t);
        }

        // -------

        float newSpeed = a.getSpeed(direction) * intensity;
        
        if (a.getType() == Axis.Type.ROTATION)
        {			
            if (index == (int)TypeAxis.TOOL) {
                // The rounded current angle must lie strictly between min and max shifted one step
                // against the direction. Example: min 0, max 90, step 1 upward: 45 passes since -1
                // < 45 < 89, but 89 does not.
                if (sRounded > a.getMinValue() - direction * newSpeed && sRounded < a.getMaxValue() - direction * newSpeed) {      
                    
                    a.getGameObject().transform.localEulerAngles = sourceAxis + (float)direction * a.getAxis() * newSpeed;

                    // The linked object turns the same way by 0.8 of the step.
                    if (a.hasBielette()) {
                        a.getBielette().transform.localEulerAngles = new Vector3(a.getBielette().transform.localEulerAngles.x, a.getBielette().transform.localEulerAngles.y, a.getBielette().transform.localEulerAngles.z) + (float)direction * a.getAxis() * newSpeed * 0.8f;
                    }
                }
            }
            else  if (s < t + direction * newSpeed) {
                // Example: max 60, step 0.5 and current 59.6 round to 60, and 60 < 60.5 still
                // moves up; going down with min 0 and current 0.4, 0 < 0 - 0.5 fails and it stops.
                a.getGameObject().transform.localEulerAngles = sourceAxis + (float)direction * a.getAxis() * newSpeed;        

                // we are moving the left arm, so we have to move the left arm elbow in the opposite direction
                // In case of the open/close drive
                if (index == (int)TypeAxis.LIFTING)
                {
                    // The counter-turn is bounded by the tool axis's y angle range, and that axis
                    // needs a bielette because it is turned here without a hasBielette check.
                    Axis elbow = getAxis((int)TypeAxis.TOOL);
                    Vector3 sourceAxisElbow = elbow.getGameObject().transform.localEulerAngles;

                    if (sourceAxisElbow.y > elbow.getMinValue() + direction * newSpeed && sourceAxisElbow.y < elbow.getMaxValue() + direction * newSpeed)
                    {
                        elbow.getGameObject().transform.localEulerAngles = sourceAxisElbow - (float)direction * elbow.getAxis() * newSpeed;
                        elbow.getBielette().transform.localEulerAngles = new Vector3(elbow.getBielette().transform.localEulerAngles.x, elbow.getBielette().transform.localEulerAngles.y, elbow.getBielette().transform.localEulerAngles.z) - (float)direction * elbow.getAxis() * newSpeed * 0.8f;

                    }
                }
            }

            if (index == (int)TypeAxis.LIFTING)
            {
                rotationFleche = a.getGameObject().transform.localEulerAngles.y;
            }
        }

        if (a.getType() == Axis.Type.TRANSLATION)
        {
            // Translations step with the opposite sign to rotations: position minus direction
            // times axis times step.
            if (s < t + direction * newSpeed)
                a.getGameObject().transform.localPosition = sourceAxis - (float)direction * a.getAxis() * newSpeed;

            // move axis simultaneously
            if (a.isDivided())
            {
                // The next index must exist; it is driven with the default intensity, and the
                // speed multiplier is applied again inside that call.
                moveAxis(index + 1, direction);
            }
        }
    }

    public void stopAxis(int index)
    {
        axes[index].setIsMoving(false);
        // A divided axis drove the next index too, so that one stops with it.
        if (axes[index].isDivided())
            stopAxis(index + 1);
    }

    public float getRotationFleche()
    {
        return rotationFleche;
    }

    public int getLastDirection()
    {
        return lastDirection;
    }

    public void getNormalizedAxisSpeed(int direction)
    {
    }
    #endregion
}
