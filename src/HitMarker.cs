using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The cross that flashes over the crosshair when the local player's spell hits a player.
/// </summary>
public class HitMarker : MonoBehaviour
{
    public Image marker;
    public float showTime = 0.25f;

    private float m_timeLeft = 0f;

    public void PlayHitmarker()
    {
        m_timeLeft = showTime;
        if (marker)
            marker.enabled = true;
    }

    void Update()
    {
        if (m_timeLeft <= 0f)
            return;
        m_timeLeft -= Time.deltaTime;
        if (m_timeLeft <= 0f && marker)
            marker.enabled = false;
    }
}
