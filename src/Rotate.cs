using UnityEngine;

// Turns the menu camera slowly around the island until a player spawns
public class Rotate : MonoBehaviour
{
    public bool canRot = true;

    public float speed = 5;

    void Update()
    {
        if (canRot)
        {
            transform.rotation = Quaternion.Euler(0, speed * Time.deltaTime, 0) * transform.rotation;
        }
    }
}
