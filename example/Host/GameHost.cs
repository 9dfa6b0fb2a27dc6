// The host example: it plays the game, BepInEx's chainloader and the network for the plugin. It
// loads the game's scene (and the chosen plugins' stand-ins), starts the plugin as the chainloader
// does, then runs one command at a time, each followed by one frame (one network tick first).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BepInEx;
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;

namespace CyvaLix.Example
{
    public sealed class GameHost
    {
        /// <summary>
        /// The Plugin component added by Start; Stop destroys it and sets this to null, so a second
        /// Stop does nothing.
        /// </summary>
        private Component _plugin;
        // Every player seen since the local client joined the current room, by actor number.
        private readonly SortedDictionary<int, Photon.Realtime.Player> _seen = new SortedDictionary<int, Photon.Realtime.Player>();

        /// <summary>Starts a new game in gameDir with the chosen other plugins loaded first.</summary>
        public void Start(string gameDir, bool summitWatch, bool peakSentinel)
        {
            // Both resets run before anything else. PhotonServer.Reset drops the room, replaces
            // the local player, clears the callback targets and resubscribes PUN's event handler,
            // so nothing left from an earlier Start receives callbacks or events.
            Engine.Reset();
            PhotonServer.Reset();
            // This must be set before any BaseUnityPlugin is constructed, because that constructor
            // builds its ConfigFile path from Paths.ConfigPath.
            Paths.ConfigPath = Path.Combine(Path.GetFullPath(gameDir), "BepInEx", "config");
            Directory.CreateDirectory(Paths.ConfigPath);
            // A new game folder points the network list at this machine until the user sets it.
            string cfg = Path.Combine(Paths.ConfigPath, Plugin.GuidValue + ".cfg");
            // The file is written only when absent, so a user's own edits survive later starts.
            // When a ConfigFile over this path binds Network/NetworkUrl, the stored value replaces
            // the default.
            if (!File.Exists(cfg)) File.WriteAllText(cfg, "[Network]\nNetworkUrl = http://127.0.0.1:8000/blacklist.json\n");

            GameScene.Load();
            GameObject chainloader = new GameObject("BepInEx_Manager");
            // This setup makes one hidden manager object that Unity keeps across scene loads, and
            // every plugin component lives on it.
            chainloader.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(chainloader);
            // The chosen other plugins are added before Plugin, so they already exist as
            // components when Plugin is added.
            if (summitWatch) StartPlugins(chainloader, Assembly.Load(new AssemblyName("SummitWatch")));
            if (peakSentinel) StartPlugins(chainloader, Assembly.Load(new AssemblyName("PeakSentinel")));
            _plugin = chainloader.AddComponent(typeof(Plugin));
            // The first frame runs a network tick and then the engine frame, right after Plugin is
            // added.
            Frame();
        }

        private static void StartPlugins(GameObject chainloader, Assembly asm)
        {
            // This adds one component for each non-abstract type that derives from
            // BaseUnityPlugin, in the order GetTypes returns them. A type without a BepInPlugin
            // attribute makes the BaseUnityPlugin constructor throw InvalidOperationException,
            // which is not caught here.
            foreach (Type t in asm.GetTypes())
                if (!t.IsAbstract && typeof(BaseUnityPlugin).IsAssignableFrom(t)) chainloader.AddComponent(t);
        }

        /// <summary>Destroys the plugin, as the game does when it closes.</summary>
        public void Stop()
        {
            if (_plugin != null) UnityEngine.Object.Destroy(_plugin);
            _plugin = null;
        }

        /// <summary>
        /// The network tick comes first, so queued kicks and a requested local leave take effect
        /// before the engine frame. Only the click command uses the returned result.
        /// </summary>
        private static bool Frame()
        {
            PhotonServer.Tick();
            return Engine.Frame();
        }

        /// <summary>Runs one command line; false for quit.</summary>
        public bool Execute(string line)
        {
            // Splitting on spaces and dropping empty entries turns "  rpc 3  Foo " into
            // ["rpc","3","Foo"]. A blank line returns true without running a frame.
            string[] a = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0) return true;
            // A missing argument surfaces as IndexOutOfRangeException and a bad number as
            // FormatException. The filter catches those and the other listed types, prints the
            // line with the message, and returns without a frame. Any other exception type
            // propagates to the caller.
            try
            {
                switch (a[0])
                {
                    case "quit":
                        return false;
                    case "me":
                        // The nickname is every word after the user id, joined by single spaces.
                        PhotonServer.SetLocal(a[1], Rest(a, 2));
                        break;
                    case "room":
                        // The history restarts with each room and is refilled from PlayerList. As
                        // guest that means actor 1 "Host" and the local actor 2; as host it means
                        // only the local actor 1.
                        _seen.Clear();
                        // Only the exact word "host" makes the local client master; any other word
                        // joins as guest.
                        PhotonServer.JoinRoom(a[1], a[2] == "host");
                        foreach (Photon.Realtime.Player p in PhotonNetwork.PlayerList) _seen[p.ActorNumber] = p;
                        break;
                    case "join":
                        // "-" gives a null user id. For example, "join 3 - Bob Smith" adds actor 3
                        // with no id and the nickname "Bob Smith". A taken actor number throws
                        // InvalidOperationException.
                        Photon.Realtime.Player joined = PhotonServer.Join(int.Parse(a[1]), a[2] == "-" ? null : a[2], Rest(a, 3));
                        _seen[joined.ActorNumber] = joined;
                        break;
                    case "leave":
                        // The player stays in _seen, so players still lists them with in-room
                        // shown as no.
                        PhotonServer.Leave(int.Parse(a[1]));
                        break;
                    case "exit":
                        PhotonServer.LeaveLocal();
                        break;
                    case "master":
                        PhotonServer.SetMaster(int.Parse(a[1]));
                        break;
                    case "deaf":
                        PhotonServer.SetDeaf(int.Parse(a[1]));
                        break;
                    case "rpc":
                        // Argument order is sender, method, target. "scene" targets
                        // RunManager.ViewId; any other target is actor × 1000 + 1, so "rpc 2 Foo
                        // 3" calls Foo on view 3001 as actor 2.
                        PhotonServer.SendRpc(int.Parse(a[1]), a[3] == "scene" ? RunManager.ViewId : int.Parse(a[3]) * 1000 + 1, a[2]);
                        break;
                    case "prop":
                        // With no room, CurrentRoom is null and this throws
                        // NullReferenceException, which is caught and reported.
                        Photon.Realtime.Player target = PhotonNetwork.CurrentRoom.GetPlayer(int.Parse(a[2]));
                        if (target == null) throw new InvalidOperationException("没有玩家 " + a[2]);
                        // A missing value gives an empty string, not null, so the key is set to ""
                        // rather than removed.
                        PhotonServer.SetProperties(int.Parse(a[1]), target, new Hashtable { [a[3]] = Rest(a, 4) });
                        break;
                    case "event220":
                        // The event's Hashtable has byte keys 0 and 1 for the next two words and
                        // key 2 for the rest, which may be empty.
                        PhotonServer.RaiseEvent(int.Parse(a[1]), 220, new Hashtable { [(byte)0] = a[2], [(byte)1] = a[3], [(byte)2] = Rest(a, 4) });
                        break;
                    case "key":
                        // The key name is parsed without regard to case, so "f8" gives KeyCode.F8.
                        // An unknown name throws ArgumentException, which is reported.
                        Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), a[1], true));
                        break;
                    case "click":
                        int n;
                        // A leading number counts as the index only when more words follow. "click
                        // 2 OK" picks the second "OK", while "click 2" clicks the text "2" at
                        // index 1.
                        bool numbered = a.Length > 2 && int.TryParse(a[1], out n);
                        string text = Rest(a, numbered ? 2 : 1);
                        Engine.Click(text, numbered ? int.Parse(a[1]) : 1);
                        // Click runs its own frame and returns, so it never gets the common frame
                        // at the end as well.
                        if (!Frame()) Console.WriteLine("（没有可点击的“" + text + "”）");
                        return true;
                    case "type":
                        Engine.Type(int.Parse(a[1]), Rest(a, 2));
                        break;
                    case "wait":
                        // The invariant culture makes "0.5" parse the same under any system
                        // locale. Wait runs its own frames and adds none after.
                        Wait(double.Parse(a[1], System.Globalization.CultureInfo.InvariantCulture));
                        return true;
                    case "screen":
                        foreach (string s in Engine.LastScreen) Console.WriteLine(s);
                        Console.WriteLine("-- UI.Text --");
                        foreach (string s in Engine.ActiveTexts()) Console.WriteLine(s);
                        break;
                    case "clipboard":
                        Console.WriteLine("剪贴板: " + GUIUtility.systemCopyBuffer);
                        break;
                    case "players":
                        PrintPlayers();
                        break;
                    case "api":
                        PrintApi(a[1], a.Length > 2 ? Rest(a, 2) : null);
                        break;
                    default:
                        // An unknown command runs no frame.
                        Console.WriteLine("未知命令: " + a[0]);
                        return true;
                }
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException || e is InvalidOperationException || e is NullReferenceException)
            {
                Console.WriteLine("命令错误: " + line + " (" + e.Message + ")");
                return true;
            }
            // Each command that leaves the switch by break gets exactly one frame. Quit, click,
            // wait, unknown commands and caught errors return before this line.
            Frame();
            return true;
        }

        /// <summary>Wall-clock milliseconds that `wait` spends on each frame (the game runs at 10 frames a second).</summary>
        public static int FrameMilliseconds { get; set; } = 100;

        /// <summary>Runs frames of 0.1 s for that many seconds of game time, at the game's pace.</summary>
        public static void Wait(double seconds)
        {
            // Math.Round rounds halves to even by default, so 0.25 s gives 2.5, which rounds to 2
            // frames. A zero or negative time runs no frames.
            int frames = (int)Math.Round(seconds * 10);
            for (int i = 0; i < frames; i++)
            {
                Frame();
                // With FrameMilliseconds set to 0, wait advances game time without real delay.
                Thread.Sleep(FrameMilliseconds);
            }
        }

        private static string Rest(string[] a, int from)
        {
            // The words from index `from` onward are joined by single spaces, so runs of spaces in
            // the input collapse. Past the end the result is "".
            return from < a.Length ? string.Join(" ", a.Skip(from)) : "";
        }

        private void PrintPlayers()
        {
            Photon.Realtime.Player me = PhotonNetwork.LocalPlayer;
            // Before any room, _seen is empty, so only the local player is printed. Otherwise
            // players come out in ascending actor order from the SortedDictionary.
            if (!_seen.ContainsKey(me.ActorNumber)) Print(me);
            foreach (Photon.Realtime.Player p in _seen.Values) Print(p);
            Console.WriteLine("本局: " + (RunManager.RunEnded ? "已结束" : "进行中") + "  结算画面: "
                + (PeakHandler.Instance != null && PeakHandler.Instance.endScreen.IsOpen ? "打开" : "关闭"));
        }

        private static void Print(Photon.Realtime.Player p)
        {
            // The test compares the object itself with the room's entry for that actor, so a
            // departed player whose actor number a later join reused shows as not in the room.
            bool inRoom = PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom.GetPlayer(p.ActorNumber) == p;
            // The character is looked up only for players in the room; for everyone else, mute,
            // hidden and character print "-".
            Character c = inRoom ? PlayerHandler.GetPlayerCharacter(p) : null;
            Console.WriteLine("actor=" + p.ActorNumber + (p.IsLocal ? "(本机)" : "") + " 昵称=" + p.NickName + " id=" + (p.UserId ?? "-")
                + " 主机=" + YesNo(inRoom && p.IsMasterClient) + " 在房间=" + YesNo(inRoom)
                + " 静音=" + (c != null ? YesNo(c.data.isMuted) : "-") + " 隐藏=" + (c != null ? YesNo(!c.gameObject.activeSelf) : "-")
                + " 角色=" + (c != null ? c.State : "-"));
        }

        private static string YesNo(bool b) { return b ? "是" : "否"; }

        // Calls every member of the public API as another plugin would.
        private static void PrintApi(string id, string name)
        {
            // The name is null when only an id is given, and it prints as nothing.
            // RefreshNetworkNow is called last, so every value printed above was read before the
            // refresh.
            Console.WriteLine("API.Version = " + API.Version);
            Console.WriteLine("API.IsReady = " + API.IsReady);
            Console.WriteLine("API.IsOnline = " + API.IsOnline);
            Console.WriteLine("API.LastSyncResult = " + API.LastSyncResult);
            Console.WriteLine("API.LastSyncTime = " + API.LastSyncTime.ToString("yyyy-MM-dd HH:mm:ss"));
            Console.WriteLine("API.IsNetworkBanned(" + id + ") = " + API.IsNetworkBanned(id));
            Console.WriteLine("API.IsPardoned(" + id + ") = " + API.IsPardoned(id));
            Console.WriteLine("API.IsLocalBanned(" + id + ", " + name + ") = " + API.IsLocalBanned(id, name));
            Console.WriteLine("API.IsBannedAnywhere(" + id + ", " + name + ") = " + API.IsBannedAnywhere(id, name));
            Console.WriteLine("API.GetNetworkEntries() = " + API.GetNetworkEntries().Count + " 条");
            foreach (var e in API.GetNetworkEntries()) Console.WriteLine("  " + e.Id + " " + e.Name + " " + e.Reason + " " + e.Added);
            Console.WriteLine("API.GetLocalEntries() = " + API.GetLocalEntries().Count + " 条");
            foreach (var e in API.GetLocalEntries()) Console.WriteLine("  " + e.Id + " " + e.Name + " " + e.Reason + " " + e.Added);
            Console.WriteLine("API.HasPeakSentinel = " + API.HasPeakSentinel);
            API.RefreshNetworkNow();
            Console.WriteLine("API.RefreshNetworkNow() 已调用");
        }
    }
}
