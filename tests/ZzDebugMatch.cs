using System.Reflection;
using Xunit;
using Xunit.Abstractions;
public class ZzDebugMatch
{
    [Fact]
    public void Dbg()
    {
        var t = new MatchTests();
        try { t.J13_Online_WaitsForEveryMemberOrAForcedStart_ThenDropsTheLocalPlayerRandomly_OrSpectates("forced"); }
        catch (System.Exception e) {
            var sm = UnityEngine.Object.FindObjectOfType<StartMatch>();
            var gen = UnityEngine.Object.FindObjectOfType<GameGenerator>();
            throw new System.Exception("forced=" + gen.startMatchForced + " rpcs=" + string.Join(",", Photon.Pun.PhotonStandIn.SentRpcs.ConvertAll(r => r.Method)) + " master=" + Photon.Pun.PhotonNetwork.IsMasterClient + " players=" + Photon.Pun.PhotonNetwork.CurrentRoom.Players.Count + " t=" + UnityEngine.Time.unscaledTime, e);
        }
    }
}
