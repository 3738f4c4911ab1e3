/*
 * Each frame, turns the object about the vertical axis so its forward points directly away from
 * the main camera, keeping it upright.
 */
using UnityEngine;

public class FaceTowardCamera : MonoBehaviour
{
    // References

    [SerializeField] private GameObject m_camera;

    // Methods

    private void Start()
    {
        // Replaces any inspector reference with the tagged camera; if nothing is tagged, Update
        // returns early and the object never turns.
        m_camera = GameObject.FindGameObjectWithTag("MainCamera");
    }

    private void Update()
    {
        if (!m_camera) return;

        var direction = (new Vector3(transform.position.x, 0f, transform.position.z) -
                        new Vector3(m_camera.transform.position.x, 0f, m_camera.transform.position.z));

        transform.LookAt(transform.position + direction, Vector3.up);
    }
}
