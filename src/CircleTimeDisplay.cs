using Photon.Pun;
using TMPro;
using UnityEngine;

// Shows the time left until the storm closes in, or until the closing circle stops
public class CircleTimeDisplay : MonoBehaviour
{
    public TMP_Text circleTimeText;

    // the moment on the network clock (offline: unscaled time) the shown countdown ends
    private float nextStormTime = -1;
    private bool stormWaiting = true;

    void Update()
    {
        if (nextStormTime < 0)
            return;

        float now = PhotonNetwork.IsConnected ? (float)PhotonNetwork.Time : Time.unscaledTime;
        int secondsLeft = Mathf.Max(0, Mathf.CeilToInt(nextStormTime - now));
        string time = (secondsLeft / 60) + ":" + (secondsLeft % 60).ToString("00");
        circleTimeText.SetText((stormWaiting ? "Storm in " : "Storm closing ") + time);
    }

    public void SetNextStormTime(float time)
    {
        nextStormTime = time;
    }

    public void SetStormWaiting(bool waiting)
    {
        stormWaiting = waiting;
    }
}
