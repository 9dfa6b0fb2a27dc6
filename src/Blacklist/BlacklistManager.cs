/*
 * Checks the current Photon room once a second, compares each remote player with the local and
 * network blacklists, and acts on the first hit for each actor. Per-actor TargetState records in
 * _states carry the handled, kicking, blocking and asked-host flags from one poll to the next.
 * They are cleared when the room name changes or the client leaves the room, and pruned when an
 * actor disappears. Update drives polling and the periodic network refresh, while OnGUI draws the
 * window and a toast. The public methods let the window add, kick or block a player through the
 * same state and the same HandleSeen path.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using Photon.Pun;
using Photon.Realtime;
using CyvaLix.I18n;
using UnityEngine;

namespace CyvaLix.Blacklist
{
    /// <summary>
    /// Drives enforcement: kicks as master client, otherwise applies the configured client action.
    /// </summary>
    public sealed class BlacklistManager : MonoBehaviour
    {
        /// <summary>
        /// Awake sets this to the most recently awakened component, and other code reaches the
        /// manager through it.
        /// </summary>
        public static BlacklistManager Instance { get; private set; }

        private BlacklistWindow _window;
        public BlacklistWindow Window { get { return _window; } }

        private string _room;
        private float _nextPoll;
        private float _nextNetRefresh;
        private bool _leftThisRoom;
        /// <summary>
        /// Keyed by Photon actor number rather than user id. A player who rejoins under a new actor
        /// number gets a fresh state and can be handled again.
        /// </summary>
        private readonly Dictionary<int, TargetState> _states = new Dictionary<int, TargetState>();
        private string _toast = "";
        /// <summary>
        /// Expiry in unscaled seconds; DrawToast hides the toast once this time has passed.
        /// </summary>
        private double _toastUntil;
        private float _nextFontApply;
        /// <summary>
        /// Caps on logged errors, so an exception that repeats every frame doesn't flood the log.
        /// </summary>
        private int _drawErrors, _updateErrors;
        private static int _fontErrors;

        private void Awake()
        {
            Instance = this;
            _window = new BlacklistWindow(this);
        }

        private void Update()
        {
            // The exception is caught so that one failing frame doesn't stop the next frame's
            // polling. Only the first 10 failures are logged.
            try { UpdateImpl(); }
            catch (Exception ex)
            {
                if (_updateErrors++ < 10) Plugin.Log.LogError("黑名单管理器轮询异常: " + ex);
            }
        }

        private void LateUpdate()
        {
            try { GuiTranslatePatches.ScanSentinelWindow(); }
            catch (Exception ex)
            {
                // This shares the update error counter, so errors logged here and in Update count
                // toward the same limit.
                if (_updateErrors < 20) { Plugin.Log.LogError("Sentinel 窗口翻译校正异常: " + ex); _updateErrors++; }
            }
        }

        private void UpdateImpl()
        {
            if (Input.GetKeyDown(BlacklistConfig.PanelKey.Value)) _window.IsOpen = !_window.IsOpen;

            if (Time.unscaledTime >= _nextPoll)
            {
                // Unscaled time keeps the one-second polling rate independent of Time.timeScale,
                // so pausing or slow motion doesn't stretch it.
                _nextPoll = Time.unscaledTime + 1f;
                Poll();
            }

            // _nextNetRefresh starts at 0, so the first Update refreshes right away. The interval
            // is clamped to at least one minute, so a configured 0 or -5 refreshes every 60 s.
            if (_nextNetRefresh < Time.unscaledTime)
            {
                int minutes = Mathf.Max(1, BlacklistConfig.NetworkRefreshMinutes.Value);
                _nextNetRefresh = Time.unscaledTime + minutes * 60f;
                // This call is not awaited. Poll reads its effect through
                // NetworkBlacklist.IsNetworkBanned on later passes.
                NetworkBlacklist.RefreshAsync();
            }
        }

        // ------------------------------------------------------------------ fonts + GUI

        private static void ApplyFonts()
        {
            try
            {
                Font f = FontHelper.Cjk;
                // GUI.skin can only be touched inside OnGUI, which is why ApplyFonts is called
                // only from there.
                if (f == null || GUI.skin == null) return;
                GUI.skin.font = f;
                GUI.skin.label.font = f;
                GUI.skin.button.font = f;
                GUI.skin.box.font = f;
                GUI.skin.window.font = f;
                GUI.skin.toggle.font = f;
                GUI.skin.textField.font = f;
                GUI.skin.textArea.font = f;
                SwAccess.ApplySummitWatchFonts(f);
                SwAccess.EnsurePanelWidth(SwAccess.PanelMinWidth);
            }
            catch (Exception ex)
            {
                // The counter is static, so the three-warning limit holds across the whole run.
                if (_fontErrors++ < 3) Plugin.Log.LogWarning("字体应用失败: " + ex.GetType().Name + " " + ex.Message);
            }
        }

        private void OnGUI()
        {
            if (Time.unscaledTime >= _nextFontApply)
            {
                // The fonts and panel width are reapplied every 2 seconds, not every frame.
                _nextFontApply = Time.unscaledTime + 2f;
                ApplyFonts();
            }

            try
            {
                _window.Draw();
                DrawToast();
            }
            catch (Exception ex)
            {
                if (_drawErrors++ < 20) Plugin.Log.LogError("黑名单窗口绘制异常: " + ex);
            }
        }

        public void ShowToast(string text)
        {
            // The ToastsEnabled setting turns every toast off.
            if (!BlacklistConfig.ToastsEnabled.Value) return;
            _toast = text;
            // The toast lasts 6 seconds. A newer toast replaces the current one at once, with no
            // queue.
            _toastUntil = Time.unscaledTimeAsDouble + 6.0;
        }

        private void DrawToast()
        {
            if (string.IsNullOrEmpty(_toast) || Time.unscaledTimeAsDouble > _toastUntil) return;
            Ui.Ensure();
            GUI.Box(new Rect(20f, 20f, 430f, 56f), "黑名单：\n" + _toast, Ui.Toast);
        }

        // ------------------------------------------------------------------ polling

        private void ResetRoom()
        {
            // Clearing _leftThisRoom lets the LeaveRoom action fire again in the next room.
            _states.Clear();
            _leftThisRoom = false;
        }

        private void Poll()
        {
            if (!PhotonNetwork.InRoom || PhotonNetwork.CurrentRoom == null)
            {
                // The reset runs only on the transition out of a room, not on every idle poll.
                if (_room != null)
                {
                    _room = null;
                    ResetRoom();
                }
                return;
            }

            string roomName = PhotonNetwork.CurrentRoom.Name;
            // A room change is detected by name. Entering a room resets all actor state and logs
            // the new room.
            if (roomName != _room)
            {
                _room = roomName;
                ResetRoom();
                SwAccess.EvidenceLine("[黑名单附属] 进入大厅 " + roomName);
            }

            // Collects the actor numbers seen in this pass, used below to prune states whose
            // players are gone.
            HashSet<int> live = new HashSet<int>();
            Photon.Realtime.Player[] players = PhotonNetwork.PlayerList;
            for (int i = 0; i < players.Length; i++)
            {
                Photon.Realtime.Player p = players[i];
                // Local, null and inactive players get no state this pass, so an inactive player's
                // state is pruned below.
                if (p == null || p.IsLocal || p.IsInactive) continue;
                live.Add(p.ActorNumber);

                TargetState st;
                if (!_states.TryGetValue(p.ActorNumber, out st))
                {
                    st = new TargetState();
                    _states[p.ActorNumber] = st;
                }
                // Name and user id are refreshed on every poll, so a later rename is reflected in
                // toasts and logs.
                st.Name = SwAccess.SanitizeName(p.NickName);
                st.UserId = p.UserId ?? "";

                BlacklistEntry local;
                // The local match may use the id or, depending on settings, the name. The network
                // match uses the user id only.
                bool localHit = BlacklistStore.IsListed(p.UserId, p.NickName, out local);
                bool netHit = NetworkBlacklist.IsNetworkBanned(st.UserId);

                // Handled is never cleared while the state exists, so each actor is acted on once.
                // With Enabled off, no new players are handled, but kicks and blocks already
                // running keep ticking.
                if (!st.Handled && BlacklistConfig.Enabled.Value && (localHit || netHit))
                {
                    st.Handled = true;
                    st.Entry = local;
                    // A hit from the network list alone gets a BlacklistEntry made in memory for
                    // the messages. It is not added to the store.
                    if (st.Entry == null) st.Entry = new BlacklistEntry(st.UserId, st.Name, "网络黑名单");
                    HandleSeen(p, st);
                }

                // Both ticks run for every live player on each pass. They do nothing unless that
                // state's flag is set.
                TickKicking(p, st);
                TickBlocking(p, st);
            }

            // Every live actor has a state, so the two counts differ only when some stored actor
            // is no longer live.
            if (_states.Count != live.Count)
            {
                // The keys are collected first because removing from a Dictionary while
                // enumerating it throws.
                List<int> gone = new List<int>();
                foreach (KeyValuePair<int, TargetState> kv in _states)
                    if (!live.Contains(kv.Key)) gone.Add(kv.Key);
                for (int i = 0; i < gone.Count; i++)
                {
                    TargetState st = _states[gone[i]];
                    // A player who left while being kicked is reported once, as the state goes.
                    if (st.Kicking)
                    {
                        ShowToast(st.Name + " 已被踢出大厅");
                        SwAccess.EvidenceLine("[黑名单附属] " + st.Name + " 已离开大厅，踢出成功");
                    }
                    _states.Remove(gone[i]);
                }
            }
        }

        private void HandleSeen(Photon.Realtime.Player p, TargetState st)
        {
            // Logs the find with any note, then chooses the action. As host with auto-kick on, it
            // kicks. As host with auto-kick off, it only notifies. As a client, it follows
            // ClientAction.
            string desc = PlayerIdentity.Describe(st.Name, st.UserId);
            string line = "[黑名单附属] 发现黑名单玩家 " + desc;
            if (st.Entry != null && !string.IsNullOrEmpty(st.Entry.note)) line += "，备注：" + st.Entry.note;
            Plugin.Log.LogInfo(line);
            SwAccess.EvidenceLine(line);

            bool amMaster = PhotonNetwork.IsMasterClient;

            // The master client can't be kicked. If the target is the master, this falls through
            // to the notify-only host branch.
            if (amMaster && BlacklistConfig.HostAutoKick.Value && !p.IsMasterClient)
            {
                ShowToast("发现黑名单玩家 " + st.Name + "，正在踢出…");
                BeginHostKick(p, st, "进房自动踢出");
                return;
            }

            if (amMaster)
            {
                ShowToast("发现黑名单玩家 " + st.Name + "（主机自动踢出已关闭，可在黑名单窗口手动踢出）");
                return;
            }

            switch (BlacklistConfig.ClientAction.Value)
            {
                case ClientBlockAction.LocalBlock:
                    st.Blocking = true;
                    TickBlocking(p, st, force: true);
                    ShowToast("发现黑名单玩家 " + st.Name + "，已在本地屏蔽");
                    SwAccess.EvidenceLine("[黑名单附属] 已在本地屏蔽 " + desc);
                    break;

                case ClientBlockAction.LeaveRoom:
                    // Leaving happens at most once per room, even if several listed players are
                    // found.
                    if (!_leftThisRoom)
                    {
                        _leftThisRoom = true;
                        ShowToast("发现黑名单玩家 " + st.Name + "，正在离开大厅…");
                        SwAccess.EvidenceLine("[黑名单附属] 因黑名单玩家 " + desc + " 离开大厅");
                        try { PhotonNetwork.LeaveRoom(); }
                        catch (Exception ex) { Plugin.Log.LogWarning("离开大厅失败: " + ex); }
                    }
                    break;

                case ClientBlockAction.AskHost:
                    // The request is sent at most once per actor state. If the host has no support
                    // for it, the player is blocked locally instead.
                    if (SwAccess.HostHasMod)
                    {
                        if (!st.AskedHost)
                        {
                            st.AskedHost = true;
                            SwAccess.InvokeRequestKick(p.ActorNumber);
                            ShowToast("发现黑名单玩家 " + st.Name + "，已请求主机踢出");
                            SwAccess.EvidenceLine("[黑名单附属] 请求主机踢出 " + desc);
                        }
                    }
                    else
                    {
                        // No host support in this room, so fall back to a purely local block.
                        st.Blocking = true;
                        TickBlocking(p, st, force: true);
                        ShowToast("发现黑名单玩家 " + st.Name + "，主机未装 Summit Watch，已本地屏蔽");
                        SwAccess.EvidenceLine("[黑名单附属] 主机无 Summit Watch，本地屏蔽 " + desc);
                    }
                    break;

                // Covers notify-only mode and any other ClientAction value.
                default:
                    ShowToast("发现黑名单玩家 " + st.Name + "（当前为仅提示模式）");
                    break;
            }
        }

        // ------------------------------------------------------------------ kicking

        private void BeginHostKick(Photon.Realtime.Player p, TargetState st, string why)
        {
            // Counts this as attempt 1 and stamps the time, which spaces out the retries in
            // TickKicking.
            st.Kicking = true;
            st.Kicks = 1;
            st.LastKickAt = Time.unscaledTime;
            GameKick.HostKick(p);
            string desc = PlayerIdentity.Describe(st.Name, st.UserId);
            SwAccess.EvidenceLine("[黑名单附属] 主机踢出 " + desc + "，原因：" + why);
            Plugin.Log.LogInfo("已对黑名单玩家执行踢出: " + desc);
        }

        private void TickKicking(Photon.Realtime.Player p, TargetState st)
        {
            // Only the master client retries. If the client is no longer master, Kicking stays set
            // but nothing more is sent.
            if (!st.Kicking || !PhotonNetwork.IsMasterClient) return;

            // Success is judged by the player's absence, checked before the retry timer. A player
            // who has left is no longer ticked: Poll reports the departure when it prunes the state.
            if (!GameKick.StillInRoom(p.ActorNumber))
            {
                st.Kicking = false;
                return;
            }

            float now = Time.unscaledTime;
            float retryEvery = Mathf.Max(1f, BlacklistConfig.KickRetrySeconds.Value);
            // For example, with a 3 s retry and a maximum of 4, kicks go out at t=0, 3, 6 and 9.
            // If the player is still present at t=12, Kicks has reached 4 and the kick is given
            // up.
            if (now - st.LastKickAt < retryEvery) return;

            // Clamped to at least 1, so a maximum of 0 gives up at the first retry check, after
            // the single initial kick.
            int maxRetries = Mathf.Max(1, BlacklistConfig.KickMaxRetries.Value);
            if (st.Kicks >= maxRetries)
            {
                st.Kicking = false;
                string finalMsg = st.Name + " 无视了踢出（疑似作弊菜单拦截）";
                if (BlacklistConfig.FallbackLocalBlock.Value)
                {
                    st.Blocking = true;
                    TickBlocking(p, st, force: true);
                    finalMsg += "，已在本地屏蔽";
                }
                ShowToast(finalMsg);
                SwAccess.EvidenceLine("[黑名单附属] " + finalMsg);
                return;
            }

            st.Kicks++;
            st.LastKickAt = now;
            GameKick.HostKick(p);
            Plugin.Log.LogInfo("重试踢出 " + st.Name + "（第 " + st.Kicks + " 次）");
        }

        private void TickBlocking(Photon.Realtime.Player p, TargetState st, bool force = false)
        {
            // Mute and hide are reapplied on every poll while Blocking is set, and the LocalMute
            // and LocalHide settings are read fresh each time.
            if (!st.Blocking) return;
            if (BlacklistConfig.LocalMute.Value) GameKick.LocalMute(p);
            if (BlacklistConfig.LocalHide.Value) GameKick.LocalHide(p);
        }

        // ------------------------------------------------------------------ API used by the window

        // Public entry points so the window can act on a specific player directly, without
        // re-running the whole polling pass.
        public void ForgetActor(int actor) { _states.Remove(actor); }
        /// <summary>
        /// These lookups return false for an actor with no state, such as one that has left or was
        /// never seen.
        /// </summary>
        public bool IsHandled(int actor) { TargetState st; return _states.TryGetValue(actor, out st) && st.Handled; }
        public bool IsBlocking(int actor) { TargetState st; return _states.TryGetValue(actor, out st) && st.Blocking; }
        public bool IsKicking(int actor) { TargetState st; return _states.TryGetValue(actor, out st) && st.Kicking; }

        /// <summary>
        /// Adds or updates the store entry, then runs HandleSeen at once when the actor isn't
        /// already handled, so the action doesn't wait for the next poll.
        /// </summary>
        public void AddCurrentPlayer(int actor, string note)
        {
            Photon.Realtime.Player p = PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom != null
                ? PhotonNetwork.CurrentRoom.GetPlayer(actor) : null;
            // An actor who is no longer in the room is ignored, with no toast and no store change.
            if (p == null) return;

            string name = SwAccess.SanitizeName(p.NickName);
            BlacklistEntry entry;
            bool created = BlacklistStore.Add(p.UserId, name, note, out entry);
            ShowToast((created ? "已加入黑名单: " : "已更新黑名单条目: ") + name);
            SwAccess.EvidenceLine("[黑名单附属] 手动" + (created ? "加入" : "更新") + " " + name + "（ID: " + (p.UserId ?? "未知") + "）");

            TargetState st;
            if (!_states.TryGetValue(actor, out st))
            {
                st = new TargetState { Name = name, UserId = p.UserId ?? "" };
                _states[actor] = st;
            }
            // If the actor was already handled, or Enabled is off, only the stored entry changes.
            if (!st.Handled && BlacklistConfig.Enabled.Value)
            {
                st.Handled = true;
                st.Entry = entry;
                HandleSeen(p, st);
            }
        }

        public void ManualKick(int actor)
        {
            Photon.Realtime.Player p = PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom != null
                ? PhotonNetwork.CurrentRoom.GetPlayer(actor) : null;
            if (p == null) { ShowToast("该玩家已不在大厅"); return; }
            // Checked in this order: player present, local client is master, target is not the
            // master.
            if (!PhotonNetwork.IsMasterClient) { ShowToast("只有主机可以直接踢出玩家"); return; }
            if (p.IsMasterClient) { ShowToast("不能踢出主机"); return; }

            TargetState st;
            if (!_states.TryGetValue(actor, out st))
            {
                st = new TargetState { Name = SwAccess.SanitizeName(p.NickName), UserId = p.UserId ?? "" };
                _states[actor] = st;
            }
            // Restarts the attempt count at 1 even if a kick is already in progress. The toast
            // appears before success is confirmed; Poll and TickKicking report the outcome.
            BeginHostKick(p, st, "黑名单窗口手动踢出");
            ShowToast("已踢出 " + st.Name);
        }

        /// <summary>
        /// Works as host or client and ignores Enabled. The block lasts until the actor's state is
        /// pruned or the room changes.
        /// </summary>
        public void ManualBlock(int actor)
        {
            Photon.Realtime.Player p = PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom != null
                ? PhotonNetwork.CurrentRoom.GetPlayer(actor) : null;
            if (p == null) { ShowToast("该玩家已不在大厅"); return; }

            TargetState st;
            if (!_states.TryGetValue(actor, out st))
            {
                st = new TargetState { Name = SwAccess.SanitizeName(p.NickName), UserId = p.UserId ?? "" };
                _states[actor] = st;
            }
            st.Blocking = true;
            TickBlocking(p, st, force: true);
            ShowToast("已在本地屏蔽 " + st.Name);
            SwAccess.EvidenceLine("[黑名单附属] 手动本地屏蔽 " + st.Name);
        }
    }
}
