// Stand-in for the game's own assembly (Assembly-CSharp): the scene with the player handler that
// gives each player in the room a Character, the characters' RPCs that really change their state,
// the room-owned run object whose RPCEndGame_ForceWin ends the run, and the PeakHandler with its
// end screen. Not the game's code; written from what the plugin and the host call.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public static class GameScene
{
    /// <summary>Loads the scene: the player handler, the run object and the peak handler.</summary>
    public static void Load()
    {
        new GameObject("GameHandler").AddComponent<PlayerHandler>();
        GameObject run = new GameObject("RunManager");
        run.AddComponent<PhotonView>().ViewID = RunManager.ViewId;
        run.AddComponent<RunManager>();
        GameObject peak = new GameObject("PeakHandler");
        PeakHandler handler = peak.AddComponent<PeakHandler>();
        GameObject end = new GameObject("EndScreen");
        end.transform.SetParent(peak.transform);
        handler.endScreen = end.AddComponent<EndScreen>();
        end.SetActive(false);
    }
}

public class CharacterData
{
    public bool isMuted;
    public bool dead;
    public bool passedOut;
    public bool petrified;
    public bool zombie;
}

public class Character : MonoBehaviour
{
    public CharacterData data = new CharacterData();
    public Photon.Realtime.Player player;

    public string State
    {
        get
        {
            if (data.zombie) return "zombie";
            if (data.petrified) return "stone";
            if (data.dead) return "dead";
            if (data.passedOut) return "passed out";
            return "alive";
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void RPCA_Die() { data.dead = true; Say("died"); }
    [MethodImpl(MethodImplOptions.NoInlining)] public void RPCA_SetDead() { data.dead = true; Say("is dead"); }
    [MethodImpl(MethodImplOptions.NoInlining)] public void RPCA_PassOut() { data.passedOut = true; Say("passed out"); }
    [MethodImpl(MethodImplOptions.NoInlining)] public void RPC_PetrifyInstantly() { data.petrified = true; Say("turned to stone"); }
    [MethodImpl(MethodImplOptions.NoInlining)] public void RPCA_Zombify() { data.zombie = true; Say("became a zombie"); }

    private void Say(string what) { Log("[Game] " + player.NickName + " " + what); }

    internal static void Log(string line) { System.Console.WriteLine(line); }
}

/// <summary>Gives every player in the room a Character and takes it away when they leave.</summary>
public class PlayerHandler : MonoBehaviourPunCallbacks
{
    private static readonly Dictionary<int, Character> Characters = new Dictionary<int, Character>();

    public static Character GetPlayerCharacter(Photon.Realtime.Player player)
    {
        Character c;
        return player != null && Characters.TryGetValue(player.ActorNumber, out c) && c != null ? c : null;
    }

    /// <summary>The player's object in the scene: its character.</summary>
    public static Character GetPlayer(Photon.Realtime.Player player) { return GetPlayerCharacter(player); }

    /// <summary>The host tells that player's client to leave; it goes on the next network tick.</summary>
    public static void Kick(int actorNumber)
    {
        Photon.Realtime.Player p = PhotonNetwork.CurrentRoom != null ? PhotonNetwork.CurrentRoom.GetPlayer(actorNumber) : null;
        if (p == null || !PhotonNetwork.IsMasterClient) return;
        Character.Log("[Game] kicking " + p.NickName);
        PhotonNetwork.CloseConnection(p);
    }

    private void Awake() { Characters.Clear(); }

    public override void OnJoinedRoom()
    {
        foreach (Photon.Realtime.Player p in PhotonNetwork.PlayerList) Spawn(p);
    }

    public override void OnPlayerEnteredRoom(Photon.Realtime.Player newPlayer) { Spawn(newPlayer); }

    public override void OnPlayerLeftRoom(Photon.Realtime.Player otherPlayer) { Despawn(otherPlayer.ActorNumber); }

    public override void OnLeftRoom()
    {
        foreach (int actor in new List<int>(Characters.Keys)) Despawn(actor);
    }

    private static void Spawn(Photon.Realtime.Player p)
    {
        GameObject go = new GameObject("Character " + p.NickName);
        PhotonView view = go.AddComponent<PhotonView>();
        view.ViewID = p.ActorNumber * 1000 + 1;
        view.Owner = p;
        Character c = go.AddComponent<Character>();
        c.player = p;
        Characters[p.ActorNumber] = c;
    }

    private static void Despawn(int actor)
    {
        Character c;
        if (Characters.TryGetValue(actor, out c) && c != null) Destroy(c.gameObject);
        Characters.Remove(actor);
    }
}

/// <summary>The room-owned object that runs the current run.</summary>
public class RunManager : MonoBehaviour
{
    public const int ViewId = 1;
    public static bool RunEnded;

    private void Awake() { RunEnded = false; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCEndGame_ForceWin()
    {
        RunEnded = true;
        Character.Log("[Game] the run was ended");
        if (PeakHandler.Instance != null) PeakHandler.Instance.endScreen.Show();
    }
}

public class EndScreen : MonoBehaviour
{
    public bool IsOpen { get { return gameObject.activeSelf; } }

    public void Show() { gameObject.SetActive(true); }

    public void Close()
    {
        gameObject.SetActive(false);
        Character.Log("[Game] end screen closed");
    }
}

public class PeakHandler : MonoBehaviour
{
    public static PeakHandler Instance { get; private set; }
    public EndScreen endScreen;
    public bool everyoneDone;

    private void Awake() { Instance = this; }

    /// <summary>Every player is done with the end screen: it closes and play goes on.</summary>
    public void ForceEveryPlayerDoneWithEndScreenRPC()
    {
        everyoneDone = true;
        if (endScreen.IsOpen) endScreen.Close();
        Character.Log("[Game] every player is done with the end screen");
    }
}
