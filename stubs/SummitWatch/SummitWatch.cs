// Stand-in for the SummitWatch plugin (assembly SummitWatch), which the blacklist plugin finds by
// name and reaches through reflection: the Watch with its records of the room, its panel and
// player profile drawn with IMGUI in English, kick requests, the evidence log and its styles.
// Not SummitWatch's code; written from what the blacklist plugin looks up and calls.
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;

namespace SummitWatch
{
    public enum WatchMode { Off, Full }

    public class PlayerRecord
    {
        public int Actor;
        public string Name;
        public string UserId;
    }

    [BepInPlugin("summitwatch", "Summit Watch", "1.0.0")]
    public class Watch : BaseUnityPlugin
    {
        /// <summary>The property that marks a player whose client runs Summit Watch.</summary>
        public const string Marker = "summitwatch";

        public static Watch Instance { get; private set; }
        /// <summary>Full shows the panel; F7 switches.</summary>
        public static WatchMode Mode { get; set; }

        public readonly Dictionary<int, PlayerRecord> Records = new Dictionary<int, PlayerRecord>();
        public readonly ProfileWindow Profile = new ProfileWindow();
        private readonly Panel _panel = new Panel();
        private readonly MiniOverlay _mini = new MiniOverlay();

        /// <summary>The master client carries Summit Watch's marker.</summary>
        public bool HostHasMod
        {
            get { return PhotonNetwork.MasterClient != null && PhotonNetwork.MasterClient.CustomProperties.ContainsKey(Marker); }
        }

        private void Awake()
        {
            Instance = this;
            Mode = WatchMode.Off;
            Logger.LogInfo("Summit Watch loaded.");
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.F7)) Mode = Mode == WatchMode.Full ? WatchMode.Off : WatchMode.Full;
            if (!PhotonNetwork.InRoom)
            {
                Records.Clear();
                return;
            }
            if (!PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey(Marker))
                PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable { [Marker] = Info.Version.ToString() });

            // The records follow the room: one for each other player.
            HashSet<int> present = new HashSet<int>();
            foreach (Photon.Realtime.Player p in PhotonNetwork.PlayerListOthers)
            {
                present.Add(p.ActorNumber);
                if (!Records.ContainsKey(p.ActorNumber))
                    Records[p.ActorNumber] = new PlayerRecord { Actor = p.ActorNumber, Name = p.NickName, UserId = p.UserId ?? "" };
            }
            foreach (int actor in new List<int>(Records.Keys))
                if (!present.Contains(actor)) Records.Remove(actor);
        }

        /// <summary>Asks the host's Summit Watch to kick that player.</summary>
        public void RequestKick(PlayerRecord record)
        {
            string line = "Kick request sent to the host: " + record.Name + " (actor " + record.Actor + ")";
            Logger.LogInfo(line);
            EvidenceLog.Line(line);
        }

        private void OnGUI()
        {
            Styles.Ensure();
            _mini.Ensure();
            if (Mode == WatchMode.Full)
                _panel._rect = GUILayout.Window(7001, _panel._rect, DrawPanel, "Summit Watch  (F7 to close)", Styles.Window);
            else if (PhotonNetwork.InRoom)
            {
                GUI.Label(new Rect(10f, 10f, 90f, 20f), "Watch", _mini._name);
                GUI.Label(new Rect(100f, 10f, 60f, 20f), Records.Count + " scouts", _mini._value);
            }
            Profile.Draw(this);
        }

        private void DrawPanel(int id)
        {
            if (!PhotonNetwork.InRoom)
            {
                GUILayout.Label("Not in a lobby.", Styles.Text);
                return;
            }
            GUILayout.BeginHorizontal();
            GUILayout.Label("Role:", Styles.Text);
            GUILayout.Label(PhotonNetwork.IsMasterClient ? "HOST" : HostHasMod ? "Not trusted" : "Not trusted (the host doesn't have Summit Watch)", Styles.Text);
            GUILayout.EndHorizontal();
            if (Records.Count == 0) GUILayout.Label("No other scouts in this lobby yet.", Styles.Text);
            foreach (PlayerRecord r in new List<PlayerRecord>(Records.Values))
            {
                Photon.Realtime.Player p = PhotonNetwork.CurrentRoom.GetPlayer(r.Actor);
                GUILayout.BeginHorizontal();
                GUILayout.Label(r.Name, Styles.Text);
                if (p != null && p.IsMasterClient) GUILayout.Label("HOST", Styles.Text);
                if (PhotonNetwork.IsMasterClient)
                {
                    if (GUILayout.Button("Kick", Styles.Button)) PhotonNetwork.CloseConnection(p);
                }
                else if (GUILayout.Button("Request kick", Styles.Button)) RequestKick(r);
                GUILayout.EndHorizontal();
            }
            GUILayout.Label("Click a name for their profile.", Styles.Text);
        }
    }

    public class Panel
    {
        internal Rect _rect = new Rect(40f, 40f, 620f, 420f);
    }

    public class MiniOverlay
    {
        internal GUIStyle _name, _value;

        internal void Ensure()
        {
            if (_name != null) return;
            _name = new GUIStyle(GUI.skin.label) { fontSize = 16, clipping = TextClipping.Clip };
            _value = new GUIStyle(GUI.skin.label) { fontSize = 14, clipping = TextClipping.Clip };
        }
    }

    public class ProfileWindow
    {
        private int _actor;
        private Rect _rect = new Rect(680f, 40f, 360f, 300f);

        public void Open(int actor) { _actor = actor; }

        internal void Draw(Watch watch)
        {
            PlayerRecord r;
            if (_actor == 0 || !watch.Records.TryGetValue(_actor, out r)) return;
            _rect = GUILayout.Window(7002, _rect, id => DrawBody(r), r.Name, Styles.Window);
        }

        private void DrawBody(PlayerRecord r)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label("Role:", Styles.Text);
            GUILayout.Label("Not trusted", Styles.Text);
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            GUILayout.Label(r.UserId.Length > 0 ? r.UserId : "no id yet", Styles.Text);
            if (GUILayout.Button("Copy ID", Styles.Button)) GUIUtility.systemCopyBuffer = r.UserId;
            GUILayout.EndHorizontal();
            GUILayout.Label("Evidence by detector", Styles.Text);
            GUILayout.Label("No current evidence.", Styles.Text);
        }
    }

    public static class EvidenceLog
    {
        /// <summary>BepInEx/SummitWatch/evidence.log in the game folder.</summary>
        public static string FilePath
        {
            get { return Path.Combine(Path.GetDirectoryName(Paths.ConfigPath), "SummitWatch", "evidence.log"); }
        }

        public static void Line(string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.AppendAllText(FilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + "\n");
            Console.WriteLine("[Evidence] " + text);
        }
    }

    public static class Styles
    {
        public static GUIStyle Window, Text, Button;

        internal static void Ensure()
        {
            if (Window != null) return;
            Window = new GUIStyle(GUI.skin.window);
            Text = new GUIStyle(GUI.skin.label);
            Button = new GUIStyle(GUI.skin.button);
        }
    }
}
