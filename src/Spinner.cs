using UnityEngine;

/// <summary>
/// Spins the object about its local axes in degrees per second, starting from a fixed initial
/// rotation.
/// </summary>
public class Spinner : MonoBehaviour
{
    [Header ("Spin Settings")]
    [Tooltip ("X = Pitch, Y = Yaw, Z = Roll")]
    public Vector3 spinSpeeds;

    [Header ("Randomization")] 
    public bool randomizeStartRotation;
    public float speedVariation;
    [Range (0, 10)] public float sizeVariation;

    private Quaternion initialRotation; //the starting rotation of this gameObject's transform

    private float pitch; //x-values
    private float yaw; //y-values
    private float roll; //z-values

    void Start()
    {
        ProcessRandomization();
        
    }

    void Update()
    {
        UpdatePersistantValues();
        ApplyRotations();
    }

    //ran once in Start
    void ProcessRandomization()
    {
        //Random starting rotation
        if (randomizeStartRotation)
        {
            // Stored so that each frame rebuilds the rotation from here instead of accumulating
            // drift.
            initialRotation = transform.localRotation = Quaternion.Euler(Random.Range(0, 360), Random.Range(0, 360), Random.Range(0, 360));
        }
        else
        {
            initialRotation = transform.localRotation;
        }
        //Random size
        if (sizeVariation != 0)
        {
            // The scale factor lies between half and all of sizeVariation. For example, 4 gives ×2
            // to ×4, and values below 2 can shrink the object.
            transform.localScale *= Random.Range(sizeVariation/2, sizeVariation);
        }
        //Random speed variation
        if (speedVariation != 0)
        {
            // A single random factor scales all three axes, so their ratios stay the same. A
            // negative factor reverses the spin. For example, 2 gives a factor in [-2, 2].
            spinSpeeds *= Random.Range(-speedVariation, speedVariation);
        }
    }

    //update persistant values --> only called once per update
    void UpdatePersistantValues()
    {
        //Update the pitch
        if (spinSpeeds.x != 0)
        {
            pitch += spinSpeeds.x * Time.deltaTime; //set the pitch = degrees per second * seconds since this frame
            //Clamp the pitch between 0-360 degrees
            pitch = pitch > 360 ? pitch - 360 : pitch;
            // One wrap per frame holds the angle only while each step is under 360 degrees. For
            // example, 350 + 20 wraps to 10.
            pitch = pitch < 0 ? pitch + 360 : pitch;
        }
        //Update the yaw
        if (spinSpeeds.y != 0)
        {
            yaw += spinSpeeds.y * Time.deltaTime; //set the yaw = degrees per second * seconds since this frame
            //Clamp the yaw between 0-360 degrees
            yaw = yaw > 360 ? yaw - 360 : yaw;
            yaw = yaw < 0 ? yaw + 360 : yaw;
        }
        //Update the roll
        if (spinSpeeds.z != 0)
        {
            roll += spinSpeeds.z * Time.deltaTime; //set the roll = degrees per second * seconds since this frame
            //Clamp the roll between 0-360 degrees
            roll = roll > 360 ? roll - 360 : roll;
            roll = roll < 0 ? roll + 360 : roll;
        }
    }

    //called once per update to transform the game object
    void ApplyRotations()
    {
        // Applied in the order yaw, pitch, roll on each frame, and changing that order changes the
        // result. Yaw is negated, so a positive y speed turns the opposite way.
        transform.localRotation = initialRotation; //Reset the rotation before each spin axis
        transform.localRotation *= (Quaternion.Euler(0, -yaw, 0)); //rotate on the yaw about the y-axis
        transform.localRotation *= (Quaternion.Euler(pitch, 0, 0)); //rotate on the pitch about the x-axis
        transform.localRotation *= (Quaternion.Euler(0, 0, roll)); //rotate on the roll about the z-axis
    }
}
