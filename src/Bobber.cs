/*
 * Bobs the object vertically on a sine wave around the local position it had when Start ran.
 */
using System.Collections;
using UnityEngine;

public class Bobber : MonoBehaviour
{
    Vector3 initialPosition;

    [SerializeField] [Min(0)] float amplitude;
    [SerializeField] [Min(0)] float frequency;


    void Start()
    {
        initialPosition = transform.localPosition;
        StartCoroutine(Bob());
    }

    IEnumerator Bob()
    {
        while (true)
        {
            // The offset swings between -amplitude and +amplitude, and frequency acts as radians
            // per second of game time.
            transform.localPosition = initialPosition + Vector3.up * Mathf.Sin(Time.time * frequency) * amplitude;
            yield return null;
        }
    }
}
