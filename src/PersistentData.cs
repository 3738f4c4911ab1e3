/// <summary>
/// What outlives scene loads: the signed-in player, filled on login and read by the lobby and the
/// match (the host's name, the room's display names, the tournament standings).
/// </summary>
public static class PersistentData
{
    public static PlayerData localPlayerData = new PlayerData();

    public class PlayerData
    {
        public string username;
        public string playFabId;
    }
}
