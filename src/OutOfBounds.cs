using UnityEngine;
using UnityEngine.SceneManagement;
using Photon.Pun;

/// <summary>
/// Catches players who fall out of the map: in GameIsland they are killed, in any other scene they
/// are teleported back.
/// </summary>
public class OutOfBounds : MonoBehaviour
{
    private void OnTriggerEnter(Collider col)
    {
        if(col.gameObject.tag == "Player")
        {
            // Online, each client handles only its own player; remote players are handled by their
            // owners.
            if (col.gameObject.GetPhotonView() && !col.gameObject.GetPhotonView().IsMine)
            {
                if (PhotonNetwork.IsConnected)
                {
                    return;
                }
            }

            if (SceneManager.GetActiveScene().name == "GameIsland")
            {
                col.gameObject.GetComponent<PlayerBase>().OutOfBounds = true;
                // The OutOfBounds flag is set before the damage, so the defeat that follows can
                // already see the cause.
                col.gameObject.GetComponent<PlayerBase>().DoDamage(float.MaxValue);
                return;
            }

            col.gameObject.transform.position = new Vector3(0, 201, 0);
        }
    }
}
