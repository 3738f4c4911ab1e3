/*
 * Runs the shrinking storm circle: once every player has loaded or the match start is forced, it
 * shrinks the parent transform in timed rounds, each aiming at half the previous target size and a
 * random center near the last one. With Photon connected, only the master client times the rounds
 * and picks centers, sending each center to the others by RPC and storm times to everyone; other
 * clients shrink only when that RPC arrives. Offline, the same rounds run locally. Trigger
 * callbacks toggle the smog for the camera and start or stop storm damage for the local player.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

public class CircleScript : MonoBehaviour
{
    /// <summary>
    /// Entries 0 to 3 are waits before rounds and entries 1 to 4 also set shrink lengths, so at
    /// least five entries are needed.
    /// </summary>
    public List<int> stormTimes; //time to wait between storm
    public GameObject smog;

    private Transform circle;
    private int circleNum;
    /// <summary>
    /// Target x and z scale for the next shrink; starts at startSize and halves after each shrink.
    /// </summary>
    private float circleSize;
    /// <summary>
    /// Damage per storm tick; one more after each finished shrink.
    /// </summary>
    private int damageRate = 1;
    private float startSize = 900;
    /// <summary>
    /// Center of the last target, in x and z, around which the next center is picked.
    /// </summary>
    private Vector2 lastPoints;
    private PhotonView view;
    /// <summary>
    /// The running damage loop, kept so a later exit can stop it.
    /// </summary>
    private IEnumerator m_stormDamage;
    [SerializeField]
    private CircleTimeDisplay circleTimeDisplay;

    public AudioManager audioManager;
    public AudioClip exitTheCircleNoise;
    public AudioClip circleClosingNoise;
    public AudioClip outsideTheCircleMusic;
    public GameGenerator generator;

    [Header("Debug")]
    [SerializeField, ReadOnly]
    private string m_debugDesignation = "[CircleScript] ";
    [SerializeField]
    private bool m_enableDebugMessages = false;

    void Start()
    {
        circle = transform.parent;
        circleSize = startSize;

        view = GetComponent<PhotonView>();


        var gameManager = GameObject.FindGameObjectWithTag("Game Manager");
        if (gameManager)
        {
            circleTimeDisplay = gameManager.GetComponent<CircleTimeDisplay>();
        }
        else
        {
            if (m_enableDebugMessages)
            {
                Debug.LogWarning(m_debugDesignation + "Unable to locate an active Game Manager. Circle display will not update without it.");
            }
        }

        if (m_enableDebugMessages)
        {
            Debug.Log(m_debugDesignation + "Start the circle!");
        }
        StartCoroutine(WaitAndStartCircle());
    }

    /// <summary>
    /// Offline, it only waits for the grid to initialize. Online, it loops until no player in the
    /// room has a true loading property or the match start is forced; players without that property
    /// count as loaded.
    /// </summary>
    private IEnumerator WaitAndStartCircle()
    {
        if (!PhotonNetwork.IsConnected)
        {

            if (m_enableDebugMessages)
            {
                Debug.Log(m_debugDesignation + "Not connected to Photon. Waiting for GridHandler to initialize...");
            }

            while (GridHandler.initializing)
            {
                yield return null;
            }


            if (m_enableDebugMessages)
            {
                Debug.Log(m_debugDesignation + "GridHandler Initialized");
            }
        }
        else
        {
            bool completed = false;
            while (!completed && !generator.startMatchForced)
            {
                if (m_enableDebugMessages)
                {
                    Debug.Log(m_debugDesignation + "Checking for match start...");
                }

                if (PhotonNetwork.IsConnected)
                {
                    if (m_enableDebugMessages)
                    {
                        Debug.Log(m_debugDesignation + "Connected!");
                    }

                    var players = PhotonNetwork.CurrentRoom.Players;

                    completed = true;
                    foreach (KeyValuePair<int, Player> entry in players)
                    {
                        if (entry.Value.CustomProperties.TryGetValue("loading", out object val))
                        {
                            // One player still loading: wait a frame and restart the check from
                            // the first player.
                            if ((bool)val)
                            {
                                if (m_enableDebugMessages)
                                {
                                    Debug.Log(m_debugDesignation + "UserID " + entry.Value.UserId + " not loaded yet. Wait for player to load first!");
                                }
                                completed = false;
                                yield return null;
                                break;
                            }
                        }
                    }

                }
                else
                {
                    if (m_enableDebugMessages)
                    {
                        Debug.Log(m_debugDesignation + "Not connected!");
                    }

                    yield return null;
                }
            }
        }
        // Started on every client, master or not.
        StartCoroutine(ShrinkCircle());
    }

    private void OnTriggerEnter(Collider col)
    {
        //if they are outside and enter, they are safe again
        if (col.tag == "MainCamera")
        {
            smog.SetActive(false);
        }

        if (col.tag == "Player")
        {
            var player = col.GetComponent<PlayerBase>();

            if (!player)
            {
                return;
            }

            // Only the locally owned player changes music and storm state; setting InStorm false
            // ends PlayerInStorm at its next check.
            if (!CheckIfPlayerIsMe(player.gameObject))
            {
                return;
            }

            audioManager.StopMusic();
            player.InStorm = false;
        }

    }

    private void OnTriggerExit(Collider col)
    {
        //if they are inside and exit, they start taking dmg
        if (col.tag == "MainCamera")
        {

            smog.SetActive(true);
        }

        if (col.tag == "Player")
        {
            var player = col.GetComponent<PlayerBase>();

            if (!player)
            {
                return;
            }

            if (!CheckIfPlayerIsMe(col.gameObject))
            {
                return;
            }

            audioManager.PlaySound2D(exitTheCircleNoise);
            audioManager.PlayMusic(outsideTheCircleMusic, 1);
            // A damage loop left from an earlier exit ends, so at the edge the storm hurts once a second.
            if (m_stormDamage != null)
            {
                StopCoroutine(m_stormDamage);
            }
            m_stormDamage = PlayerInStorm(col.gameObject);
            StartCoroutine(m_stormDamage);
        }
    }

    /// <summary>
    /// Returns false only when a PhotonView exists and is not owned here; an object without one
    /// counts as the local player.
    /// </summary>
    private bool CheckIfPlayerIsMe(GameObject player)
    {
        var photonView = player.GetComponent<PhotonView>();
        if (photonView)
        {
            if (!photonView.IsMine)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Runs after each shrink. Example: targets for the four timed rounds are 900, 450, 225 and
    /// 112.5, leaving 56.25 for the final phase, and damage per tick rises from 1 to 5.
    /// </summary>
    private void AdjustSize()
    {
        circleNum++;
        damageRate++;
        if (m_enableDebugMessages)
        {
            Debug.Log(m_debugDesignation + " " + circleSize);
        }
        circleSize /= 2;
    }

    IEnumerator ShrinkCircle()
    {
        if (m_enableDebugMessages)
        {
            Debug.Log(m_debugDesignation + "Shrinking time!");
        }

        // AdjustSize raises circleNum after each shrink, so this loop runs four rounds, for
        // circleNum 0 to 3.
        while (circleNum <= 3)
        {
            if (m_enableDebugMessages)
            {
                Debug.Log(m_debugDesignation + "Circle " + circleNum + " has begun!");
            }
            // Only the master client times rounds and picks centers; a client that becomes master
            // picks up at its current circleNum.
            if(PhotonNetwork.IsConnected && PhotonNetwork.IsMasterClient && view)
            {


                PhotonDebugger.IncrementNumberOfMessages("circle");
                // RpcTarget.All includes the master, which also sets its own display directly
                // below.
                view.RPC("SetStormTime", RpcTarget.All, (float)PhotonNetwork.Time + stormTimes[circleNum]);

                if (m_enableDebugMessages)
                {
                    Debug.Log(m_debugDesignation + stormTimes[circleNum] + " seconds remaining for this circle");
                }

                if (circleTimeDisplay)
                {
                    circleTimeDisplay.SetNextStormTime((float)PhotonNetwork.Time + stormTimes[circleNum]);
                }
                // Realtime waits ignore the time scale, while the shrink itself uses the scaled
                // deltaTime.
                yield return new WaitForSecondsRealtime(stormTimes[circleNum]);

                // Above a scale of 1200 the center is random within 281.8 of the origin. Otherwise
                // the offset from lastPoints is at most half the gap between current scale and
                // target, so, reading scale as a diameter, the new circle stays inside the old
                // one; scale 900 and target 450 allow up to 225.
                Vector2 circlePoints = circle.localScale.x > 1200 ? Random.insideUnitCircle * 281.8f :
                    Random.insideUnitCircle * (circle.localScale.x / 2 - circleSize / 2) + lastPoints;

                PhotonDebugger.IncrementNumberOfMessages("circle");
                view.RPC("StartCircleShrinkToPoints", RpcTarget.Others, circlePoints);
                // The others shrink when the RPC arrives; the master shrinks through this awaited
                // call only.
                yield return StartCoroutine(ShrinkCircleToPoints(circlePoints));
            }
            else if (!PhotonNetwork.IsConnected)
            {
                // Offline, one frame is yielded, the countdown uses unscaled local time, and the
                // whole round runs here.
                yield return null;

                if (circleTimeDisplay)
                {
                    circleTimeDisplay.SetNextStormTime(Time.unscaledTime + stormTimes[circleNum]);
                }

                yield return new WaitForSecondsRealtime(stormTimes[circleNum]);

                Vector2 circlePoints = circle.localScale.x > 1200 ? Random.insideUnitCircle * 281.8f :
                    Random.insideUnitCircle * (circle.localScale.x / 2 - circleSize / 2) + lastPoints;
                yield return StartCoroutine(ShrinkCircleToPoints(circlePoints));
            }
            else
            {
                // Non-master clients only poll; their circleNum moves when an RPC-started shrink
                // finishes, which in time ends this loop.
                yield return new WaitForSecondsRealtime(3);
            }
        }

        if (m_enableDebugMessages)
        {
            Debug.Log(m_debugDesignation + "Final round! Shrinking to nothing!");
        }
        StartCoroutine(ShrinkCircleUntilNothingIsLeft());
    }

    private IEnumerator ShrinkCircleToPoints(Vector2 circlePoints)
    {
        float t = 0;

        Vector3 startScale = circle.localScale;
        Vector3 startPos = circle.position;
        // Set before the shrink, so the next center is picked around this target.
        lastPoints = circlePoints;

        Vector3 newPos = new Vector3(circlePoints.x, -150f, circlePoints.y);

        if (circleTimeDisplay)
        {
            circleTimeDisplay.SetStormWaiting(false);

            // The countdown ends with this shrink, using the same stormTimes entry that sets its
            // length; after the fourth round it shows 30 seconds. Only the master broadcasts it.
            if(PhotonNetwork.IsConnected && PhotonNetwork.IsMasterClient)
            {
                float nextStormTime = 30;
                if (circleNum < 4)
                {
                    nextStormTime = stormTimes[circleNum + 1];
                }

                float updatedTime = nextStormTime + ((PhotonNetwork.IsConnected ? (float)PhotonNetwork.Time : Time.unscaledTime));
                circleTimeDisplay.SetNextStormTime(updatedTime);
                PhotonDebugger.IncrementNumberOfMessages("circle");
                view.RPC("SetStormTime", RpcTarget.All, updatedTime);
            }
            else
            {
                float nextStormTime = 30;
                if (circleNum < 4)
                {
                    nextStormTime = stormTimes[circleNum + 1];
                }

                float updatedTime = nextStormTime + ((PhotonNetwork.IsConnected ? (float)PhotonNetwork.Time : Time.unscaledTime));
                circleTimeDisplay.SetNextStormTime(updatedTime);
            }
        }

        audioManager.PlaySound2D(circleClosingNoise);

        // t grows by deltaTime over the duration. Example: with stormTimes[2] of 40 in round 1,
        // the shrink takes about 40 seconds of scaled time; from round 4 on it takes 60.
        // Vector3.Lerp clamps t, so the last frame lands on the target.
        while (t < 1f)
        {
            if (circleNum < 4)
            {
                t += Time.deltaTime / stormTimes[circleNum + 1];
            }
            else
            {
                t += Time.deltaTime / 60;
            }

            circle.localScale = Vector3.Lerp(startScale, new Vector3(circleSize, 100, circleSize), t);
            circle.position = Vector3.Lerp(startPos, newPos, t);
            yield return null;
        }

        if (circleTimeDisplay)
        {
            circleTimeDisplay.SetStormWaiting(true);
        }
        // Advances circleNum, which ends the timed loop after the fourth shrink.
        AdjustSize();
    }

    IEnumerator ShrinkCircleUntilNothingIsLeft()
    {
        // Each round waits stormTimes[3], shrinks over 60 seconds and halves the target, so from
        // 56.25 it takes 14 rounds to drop below 0.01.
        while (circle.localScale.x > .01f)
        {
            if (PhotonNetwork.IsConnected && PhotonNetwork.IsMasterClient && view)
            {
                PhotonDebugger.IncrementNumberOfMessages("circle");
                view.RPC("SetStormTime", RpcTarget.All, (float)PhotonNetwork.Time + stormTimes[3]);

                if (circleTimeDisplay)
                {
                    circleTimeDisplay.SetNextStormTime((float)PhotonNetwork.Time + stormTimes[3]);
                }

                yield return new WaitForSecondsRealtime(stormTimes[3]);

                Vector2 circlePoints = circle.localScale.x > 1200 ? Random.insideUnitCircle * 281.8f :
                    Random.insideUnitCircle * (circle.localScale.x / 2 - circleSize / 2) + lastPoints;

                PhotonDebugger.IncrementNumberOfMessages("circle");
                view.RPC("StartCircleShrinkToPoints", RpcTarget.Others, circlePoints);
                yield return StartCoroutine(ShrinkCircleToPoints(circlePoints));
            }
            else if (!PhotonNetwork.IsConnected)
            {
                yield return null;

                if (circleTimeDisplay)
                {
                    circleTimeDisplay.SetNextStormTime(Time.unscaledTime + stormTimes[3]);
                }
                yield return new WaitForSecondsRealtime(stormTimes[3]);

                Vector2 circlePoints = circle.localScale.x > 1200 ? Random.insideUnitCircle * 281.8f :
                                Random.insideUnitCircle * (circle.localScale.x / 2 - circleSize / 2) + lastPoints;
                yield return StartCoroutine(ShrinkCircleToPoints(circlePoints));
            }
            else
            {
                yield return new WaitForSecondsRealtime(3);
            }
        }
    }

    private IEnumerator PlayerInStorm(GameObject player)
    {
        PlayerBase pBase = player.GetComponent<PlayerBase>();
        // Half a second of grace, then damageRate is read anew at each tick, so damage grows with
        // the rounds even during one exposure.
        pBase.InStorm = true;
        yield return new WaitForSeconds(.5f);
        while (pBase.InStorm)
        {
            pBase.DoDamage(damageRate, null);
            yield return new WaitForSeconds(1f);
        }

        yield return null;
    }

    /// <summary>
    /// Received by every client, the master included, and only updates the countdown display.
    /// </summary>
    [PunRPC]
    public void SetStormTime(float currentStormTime)
    {
        if (m_enableDebugMessages)
        {
            Debug.Log(m_debugDesignation + "Setting Storm Time to " + currentStormTime);
        }
        if (circleTimeDisplay)
        {
            circleTimeDisplay.SetNextStormTime(currentStormTime);
        }
    }

    /// <summary>
    /// Runs on clients other than the master; their circleSize and circleNum advance through the
    /// same AdjustSize call.
    /// </summary>
    [PunRPC]
    public void StartCircleShrinkToPoints(Vector2 circlePoints)
    {
        StartCoroutine(ShrinkCircleToPoints(circlePoints));
    }
}
