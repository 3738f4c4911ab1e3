using UnityEngine;

// Moves the camera pivot along with the player being spectated, or flies free when there is no one left to follow
public class SpectatorController : MonoBehaviour
{
    public bool freeFlying;

    public Transform cameraPivot;

    public float heightOffset = 1;

    public float flySpeed = 20;

    private Transform target;
    private bool spectating;

    public void SpectateAnyPlayer()
    {
        spectating = true;
        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
        if (players.Length == 0)
        {
            target = null;
            freeFlying = true;
            return;
        }

        SpectatePlayer(players[0].transform);
    }

    public void SpectatePlayer(Transform player)
    {
        spectating = true;
        target = player;
        freeFlying = false;
    }

    public bool IsCurrentlySpectatingPlayer()
    {
        return spectating && !freeFlying && target != null;
    }

    void LateUpdate()
    {
        if (!spectating)
            return;

        // the spectated player was defeated or left, or no one had landed yet: follow someone else
        if (target == null)
            SpectateAnyPlayer();

        if (cameraPivot == null)
        {
            GameObject pivot = GameObject.FindGameObjectWithTag("Camera Pivot");
            if (!pivot)
                return;
            cameraPivot = pivot.transform;
        }

        if (freeFlying)
        {
            cameraPivot.position += (cameraPivot.forward * Input.GetAxis("Vertical") + cameraPivot.right * Input.GetAxis("Horizontal")) * flySpeed * Time.deltaTime;
        }
        else
        {
            cameraPivot.position = target.position + Vector3.up * heightOffset;
        }
    }
}
