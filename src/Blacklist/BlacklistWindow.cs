/*
 * Draws a draggable IMGUI window that lets the player manage blacklists. It shows their own
 * platform ID, the blacklist settings, the players currently in the room with per-player actions,
 * the personal list from BlacklistStore, the synced network list from NetworkBlacklist, and a form
 * for adding entries by hand. Draw is the only entry point and does nothing unless IsOpen is set.
 * Each frame DrawWindow calls the sections in a fixed order. Button clicks are handed to the
 * shared BlacklistManager, BlacklistStore or NetworkBlacklist. The window itself keeps only its
 * rectangle, its scroll offsets, the text typed into the form and the last network result it
 * toasted.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace CyvaLix.Blacklist
{
    /// <summary>
    /// 黑名单管理的 IMGUI 窗口。
    /// </summary>
    public sealed class BlacklistWindow
    {
        /// <summary>
        /// A fixed ID lets Unity's GUILayout.Window recognise this window as the same one from
        /// frame to frame.
        /// </summary>
        private const int WindowId = 1398240999;
        private readonly BlacklistManager _mgr;

        /// <summary>为真时绘制浮动窗口。</summary>
        public bool IsOpen;

        /// <summary>
        /// Position and size of the window. Draw overwrites this with the value GUILayout.Window
        /// returns, so a drag is kept between frames.
        /// </summary>
        private Rect _rect = new Rect(80f, 120f, 780f, 680f);

        // ---- 滚动状态 ----
        private Vector2 _playerScroll;
        /// <summary>
        /// Each scroll area keeps its own offset across frames. Sharing one would make the areas
        /// scroll together.
        /// </summary>
        private Vector2 _listScroll;
        private Vector2 _netScroll;

        // ---- 手动添加 ----
        private string _newName = "";
        /// <summary>
        /// Text of the manual-add fields, kept between frames because IMGUI text fields return
        /// their new value every frame.
        /// </summary>
        private string _newId = "";
        private string _newNote = "";

        /// <summary>
        /// The last NetworkBlacklist.LastResult that was toasted. DrawNetwork compares against it
        /// so that each new result is shown only once.
        /// </summary>
        private string _lastToastResult = "";

        public BlacklistWindow(BlacklistManager mgr)
        {
            _mgr = mgr;
        }

        /// <summary>绘制黑名单管理窗口。</summary>
        public void Draw()
        {
            // Returning here draws nothing at all, so a closed window costs only this check.
            if (!IsOpen) return;

            // Ui.Ensure is called before the Ui styles are used, including the window style passed
            // below.
            Ui.Ensure();
            // The title names the key currently bound in BlacklistConfig.PanelKey, so it stays
            // correct after the binding changes.
            string title = "峰会监视 · 黑名单管理  （按 " + BlacklistConfig.PanelKey.Value.ToString() + " 关闭）";
            _rect = GUILayout.Window(WindowId, _rect, new GUI.WindowFunction(DrawWindow), title, Ui.Window);
        }

        /// <summary>
        /// The window callback draws every section top to bottom. GUI.DragWindow comes last, so the
        /// whole window area acts as a drag handle.
        /// </summary>
        private void DrawWindow(int id)
        {
            DrawMyIdentity();
            GUILayout.Space(4);
            DrawConfig();
            GUILayout.Space(6);
            DrawCurrentPlayers();
            GUILayout.Space(6);
            DrawBlacklist();
            GUILayout.Space(6);
            DrawNetwork();
            GUILayout.Space(6);
            DrawManualAdd();
            GUILayout.Space(4);
            GUILayout.Label(
                "数据文件：BepInEx/config/summitwatch-blacklist.json（ID 即平台ID，通常为 SteamID64）；本地屏蔽/静音只影响你自己，主机踢出对全大厅生效。",
                Ui.Small);
            // Called after all the controls so that clicks on buttons go to the buttons and not to
            // dragging.
            GUI.DragWindow();
        }

        /// <summary>
        /// Shows the local player's canonical ID with a copy button. Any exception is swallowed, so
        /// a failure only leaves this section out.
        /// </summary>
        private void DrawMyIdentity()
        {
            try
            {
                var lp = Photon.Pun.PhotonNetwork.LocalPlayer;
                if (lp == null) return;
                // The raw Photon UserId is passed through PlayerIdentity.CanonicalId, and that
                // result is what gets shown and copied.
                string cid = PlayerIdentity.CanonicalId(lp.UserId);
                string nick = string.IsNullOrEmpty(lp.NickName) ? "(无名)" : lp.NickName;
                GUILayout.BeginHorizontal();
                GUILayout.Label(
                    "我的身份: " + nick + " [" + cid + "]",
                    Ui.Header, GUILayout.Width(520));
                if (GUILayout.Button("复制身份ID", Ui.Button, GUILayout.Width(110)))
                {
                    GUIUtility.systemCopyBuffer = cid;
                    _mgr.ShowToast("已复制: " + cid);
                }
                GUILayout.EndHorizontal();
                GUILayout.Label(
                    "在网站「其他平台登录」粘贴此 ID 即可识别你的身份（Steam 玩家可直接用 Steam 登录）。",
                    Ui.Small);
            }
            catch { }
        }

        /// <summary>
        /// Draws the option toggles, the button that cycles the non-host action, and the reload and
        /// open-file buttons.
        /// </summary>
        private void DrawConfig()
        {
            GUILayout.BeginHorizontal();
            ConfigToggle(BlacklistConfig.Enabled, "启用黑名单", 110);
            ConfigToggle(BlacklistConfig.HostAutoKick, "主机自动踢出", 130);
            ConfigToggle(BlacklistConfig.MatchByName, "允许按名称匹配", 140);
            ConfigToggle(BlacklistConfig.ToastsEnabled, "弹出提示", 100);
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            ClientBlockAction act = BlacklistConfig.ClientAction.Value;
            if (GUILayout.Button("非主机时：" + BlacklistConfig.Label(act),
                    Ui.Button, GUILayout.Width(220)))
            {
                // 在 ClientBlockAction 的各个选项之间循环切换
                var vals = (ClientBlockAction[])Enum.GetValues(typeof(ClientBlockAction));
                // The next value wraps back to the first one. For example, with three values,
                // index 2 gives (2 + 1) % 3 = 0.
                int idx = Array.IndexOf(vals, act);
                BlacklistConfig.ClientAction.Value = vals[(idx + 1) % vals.Length];
            }
            ConfigToggle(BlacklistConfig.FallbackLocalBlock, "踢出被无视后本地屏蔽", 190);
            ConfigToggle(BlacklistConfig.LocalMute, "本地屏蔽时静音", 150);
            ConfigToggle(BlacklistConfig.LocalHide, "本地屏蔽时隐藏", 150);
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            ConfigToggle(BlacklistConfig.MaliciousRpcAutoKick, "恶意炸房自动踢出拉黑", 200);
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            if (GUILayout.Button("重载名单", Ui.Button, GUILayout.Width(90)))
            {
                // BlacklistStore is reloaded before the toast is shown.
                BlacklistStore.Reload();
                _mgr.ShowToast("黑名单已重新加载");
            }
            if (GUILayout.Button("打开文件", Ui.Button, GUILayout.Width(90)))
            {
                try
                {
                    Application.OpenURL("file:///" + BlacklistStore.FilePath.Replace('\\', '/'));
                }
                catch (Exception e) { Plugin.Log.LogWarning("打开黑名单文件失败: " + e); }
            }
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Binds a bool config entry to a toggle. The entry is written only when the toggle's value
        /// differs from the current one, so frames with no click assign nothing.
        /// </summary>
        private static void ConfigToggle(ConfigEntry<bool> entry, string label, float width)
        {
            bool cur = entry.Value;
            bool next = GUILayout.Toggle(cur, label, Ui.Toggle, GUILayout.Width(width));
            if (next != cur) entry.Value = next;
        }

        /// <summary>
        /// Lists the other players in the room inside a fixed-height scroll area. Outside a room it
        /// shows a short notice and returns before opening the scroll view.
        /// </summary>
        private void DrawCurrentPlayers()
        {
            GUILayout.Label("当前大厅玩家", Ui.Header);

            if (!Photon.Pun.PhotonNetwork.InRoom)
            {
                GUILayout.Label("当前不在大厅中。", Ui.Small);
                return;
            }

            _playerScroll = GUILayout.BeginScrollView(_playerScroll, GUILayout.Height(210));
            var members = Photon.Pun.PhotonNetwork.PlayerListOthers;
            if (members == null || members.Length == 0)
            {
                GUILayout.Label("大厅中只有你一个人。", Ui.Small);
            }
            else
            {
                foreach (var p in members)
                {
                    // Null entries and inactive players are skipped.
                    if (p == null || p.IsInactive) continue;
                    DrawPlayerRow(p);
                }
            }
            GUILayout.EndScrollView();
        }

        /// <summary>
        /// Draws one row: name, shortened ID, host marker, status tag and the action buttons. The
        /// actions go through BlacklistManager by actor number, while blacklist membership is
        /// looked up by UserId and nickname.
        /// </summary>
        private void DrawPlayerRow(Photon.Realtime.Player p)
        {
            string nick = SwAccess.SanitizeName(p.NickName);
            string uid = p.UserId ?? "";
            BlacklistEntry match;
            // match receives the matching entry, which the remove button below needs in order to
            // delete that exact record.
            bool listed = BlacklistStore.IsListed(uid, p.NickName, out match);
            bool amMaster = Photon.Pun.PhotonNetwork.IsMasterClient;

            // 检查玩家 CustomProperties 里有没有本模组的 swcn_mod 标记
            bool hasMod = false;
            try
            {
                var cp = p.CustomProperties;
                if (cp != null && cp.ContainsKey("swcn_mod"))
                    hasMod = true;
            }
            catch { }

            if (hasMod)
            {
                nick += "  [已安装此模组]";
            }

            GUILayout.BeginHorizontal();
            GUILayout.Label(nick, Ui.Label, GUILayout.Width(160));
            // An ID longer than 21 characters keeps its first 21 followed by "…". An empty ID
            // shows a placeholder.
            GUILayout.Label(uid.Length > 21 ? uid.Substring(0, 21) + "…" : (uid.Length == 0 ? "(无ID)" : uid),
                Ui.Small, GUILayout.Width(160));
            if (p.IsMasterClient)
            {
                GUILayout.Label("主机", Ui.Header, GUILayout.Width(40));
            }
            else
            {
                // An empty label of the same width keeps the columns lined up when the player is
                // not the host.
                GUILayout.Label("", Ui.Small, GUILayout.Width(40));
            }

            string tag;
            // The previous content colour is saved so it can be restored after the coloured tag
            // and button.
            Color prevColor = GUI.contentColor;
            // Only one tag is shown, in priority order: kick in progress, then local block, then
            // listed.
            if (_mgr.IsKicking(p.ActorNumber))
            {
                tag = "踢出中…";
                GUI.contentColor = new Color(1f, 0.86f, 0.3f);
            }
            else if (_mgr.IsBlocking(p.ActorNumber))
            {
                tag = "已本地屏蔽";
                GUI.contentColor = new Color(1f, 0.58f, 0.22f);
            }
            else if (listed)
            {
                tag = "黑名单";
                GUI.contentColor = new Color(1f, 0.36f, 0.36f);
            }
            else
                tag = "";
            // The tag label always takes its 86-pixel width, even when empty, so the buttons stay
            // aligned.
            GUILayout.Label(tag, Ui.Small, GUILayout.Width(86));
            GUI.contentColor = prevColor;

            if (GUILayout.Button("资料", Ui.Button, GUILayout.Width(56)))
            {
                SwAccess.SetPanelOpen(true);
                SwAccess.OpenProfile(p.ActorNumber);
            }

            if (listed)
            {
                GUI.contentColor = new Color(1f, 0.6f, 0.6f);
                if (GUILayout.Button("移出黑名单", Ui.Button, GUILayout.Width(104)))
                {
                    // Remove is skipped when IsListed gave no entry, but the manager still forgets
                    // the actor.
                    if (match != null) BlacklistStore.Remove(match);
                    _mgr.ForgetActor(p.ActorNumber);
                    _mgr.ShowToast("已将 " + nick + " 移出黑名单");
                }
                GUI.contentColor = prevColor;
            }
            else if (GUILayout.Button("加入黑名单", Ui.Button, GUILayout.Width(104)))
            {
                _mgr.AddCurrentPlayer(p.ActorNumber, "面板手动加入");
            }

            // Kicking is enabled only when the local player is the host and the target is not.
            // GUI.enabled is set back to true straight after, so the buttons that follow stay
            // clickable.
            GUI.enabled = amMaster && !p.IsMasterClient;
            if (GUILayout.Button("踢出", Ui.Button, GUILayout.Width(56)))
            {
                _mgr.ManualKick(p.ActorNumber);
            }
            GUI.enabled = true;

            if (GUILayout.Button("屏蔽", Ui.Button, GUILayout.Width(56)))
            {
                _mgr.ManualBlock(p.ActorNumber);
            }
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Shows the personal blacklist newest-first, with copy, submit and remove buttons on each
        /// row.
        /// </summary>
        private void DrawBlacklist()
        {
            int n = BlacklistStore.Entries.Count;
            GUILayout.Label("个人黑名单（" + n.ToString() + "）", Ui.Header);
            _listScroll = GUILayout.BeginScrollView(_listScroll, GUILayout.Height(220));
            if (n == 0)
            {
                GUILayout.Label("黑名单为空。在上方玩家列表点击“加入黑名单”，或在下方手动填写。", Ui.Small);
            }
            else
            {
                // The loop runs from the last index down to zero. RemoveAt(i) therefore only
                // shifts entries that have already been drawn, so none of the rows still to be
                // drawn is skipped.
                for (int i = BlacklistStore.Entries.Count - 1; i >= 0; i--)
                {
                    var e = BlacklistStore.Entries[i];
                    GUILayout.BeginHorizontal();
                    GUILayout.Label(e.DisplayName, Ui.Label, GUILayout.Width(100));
                    GUILayout.Label(e.DisplayPlatform, Ui.Small, GUILayout.Width(50));
                    GUILayout.Label(e.DisplayId, Ui.Small, GUILayout.Width(170));
                    GUILayout.Label(string.IsNullOrEmpty(e.note) ? "" : e.note, Ui.Small, GUILayout.Width(100));
                    GUILayout.Label(e.added, Ui.Small, GUILayout.Width(120));
                    if (GUILayout.Button("复制ID", Ui.Button, GUILayout.Width(58)))
                    {
                        GUIUtility.systemCopyBuffer = e.id;
                        _mgr.ShowToast("已复制ID: " + e.DisplayName);
                    }
                    if (GUILayout.Button("复制名", Ui.Button, GUILayout.Width(58)))
                    {
                        GUIUtility.systemCopyBuffer = e.name;
                        _mgr.ShowToast("已复制名称: " + e.name);
                    }
                    if (GUILayout.Button("投稿", Ui.Button, GUILayout.Width(56)))
                    {
                        // 一键构造投稿内容：复制到剪贴板 + 打开投稿页面
                        string submitText = "被举报人 ID: " + e.id + "（" + e.DisplayPlatform + "）\n" +
                            "名称: " + e.DisplayName + "\n" +
                            "理由: " + (string.IsNullOrEmpty(e.note) ? "（请补充）" : e.note) + "\n" +
                            "投稿人联系方式: （请填写，便于回访）";
                        GUIUtility.systemCopyBuffer = submitText;
                        Application.OpenURL("https://blacklist-site.example/CyvaLix/admin.html#submit");
                        _mgr.ShowToast("已复制投稿信息，浏览器将打开发稿页");
                    }
                    GUI.contentColor = new Color(1f, 0.6f, 0.6f);
                    if (GUILayout.Button("移除", Ui.Button, GUILayout.Width(56)))
                    {
                        BlacklistStore.RemoveAt(i);
                        _mgr.ShowToast("已移除一条黑名单记录");
                    }
                    GUI.contentColor = Color.white;
                    GUILayout.EndHorizontal();
                }
            }
            GUILayout.EndScrollView();
        }

        /// <summary>
        /// Shows the network list controls and status, toasts new sync results, and lists the
        /// synced entries when NetworkBlacklist.IsEnabled is true.
        /// </summary>
        private void DrawNetwork()
        {
            // Outside a room, or without a local player, an empty ID is passed to IsAdmin.
            string myUid = (Photon.Pun.PhotonNetwork.InRoom && Photon.Pun.PhotonNetwork.LocalPlayer != null)
                ? Photon.Pun.PhotonNetwork.LocalPlayer.UserId ?? "" : "";
            bool isAdmin = NetworkBlacklist.IsAdmin(myUid);

            GUILayout.BeginHorizontal();
            ConfigToggle(BlacklistConfig.EnableNetwork, "启用网络黑名单", 150);
            string status;
            // The status branches are checked in order: disabled, not ready, offline with cache,
            // failed with no entries, and synced. An error is shown only when nothing is cached.
            if (!BlacklistConfig.EnableNetwork.Value)
                status = "（已关闭，仅使用个人名单）";
            else if (!NetworkBlacklist.Ready)
                status = "（同步中…）";
            else if (NetworkBlacklist.Offline)
                status = "（离线·已缓存 " + NetworkBlacklist.Entries.Count.ToString() + " 条 · " +
                    NetworkBlacklist.LastRefresh.ToString("HH:mm") + "）";
            else if (!string.IsNullOrEmpty(NetworkBlacklist.LastError) && NetworkBlacklist.Entries.Count == 0)
                status = "（同步失败：" + NetworkBlacklist.LastError + "）";
            else
                status = "（已同步 " + NetworkBlacklist.Entries.Count.ToString() + " 条 · " +
                    NetworkBlacklist.LastRefresh.ToString("HH:mm") + "）";
            GUILayout.Label(status, Ui.Small);

            if (isAdmin)
            {
                GUI.contentColor = new Color(0.5f, 1f, 0.6f);
                GUILayout.Label("【你是网络名单管理员】", Ui.Header);
                GUI.contentColor = Color.white;
            }
            GUILayout.FlexibleSpace();
            if (GUILayout.Button("立即同步", Ui.Button, GUILayout.Width(90)))
            {
                NetworkBlacklist.RefreshAsync();
                _mgr.ShowToast("正在同步网络黑名单…");
            }
            GUILayout.EndHorizontal();

            // Each distinct non-empty result raises a toast once. If the same text comes back
            // again, it does not toast a second time.
            if (!string.IsNullOrEmpty(NetworkBlacklist.LastResult) && NetworkBlacklist.LastResult != _lastToastResult)
            {
                _lastToastResult = NetworkBlacklist.LastResult;
                _mgr.ShowToast(NetworkBlacklist.LastResult);
            }

            // Returning here skips the list. The status row above is still drawn either way.
            if (!NetworkBlacklist.IsEnabled) return;

            GUILayout.Label("网络黑名单（只读同步；以 SteamID 为主、名称为辅）", Ui.Small);
            _netScroll = GUILayout.BeginScrollView(_netScroll, GUILayout.Height(120));
            if (NetworkBlacklist.Entries.Count == 0)
            {
                GUILayout.Label("网络名单为空。", Ui.Small);
            }
            else
            {
                foreach (var e in NetworkBlacklist.Entries)
                {
                    // Pardoned entries get an extra coloured label. Their other columns look the
                    // same.
                    bool pardoned = NetworkBlacklist.IsPardoned(e.id);
                    GUILayout.BeginHorizontal();
                    GUILayout.Label(e.DisplayPlatform, Ui.Small, GUILayout.Width(50));
                    GUILayout.Label(e.id, Ui.Small, GUILayout.Width(200));
                    GUILayout.Label(string.IsNullOrEmpty(e.name) ? "(无名称)" : e.name,
                        Ui.Label, GUILayout.Width(130));
                    if (pardoned)
                    {
                        GUI.contentColor = new Color(1f, 0.85f, 0.4f);
                        GUILayout.Label("限时赦免观察中", Ui.Small, GUILayout.Width(120));
                        GUI.contentColor = Color.white;
                    }
                    GUILayout.Label(string.IsNullOrEmpty(e.reason) ? "" : e.reason, Ui.Small);
                    GUILayout.EndHorizontal();
                }
            }
            GUILayout.EndScrollView();
        }

        /// <summary>
        /// A form that adds or updates a personal entry from a typed name, ID and note. The add
        /// button is enabled once either the name or the ID has non-blank text.
        /// </summary>
        private void DrawManualAdd()
        {
            GUILayout.Label("手动添加（ID 与名称至少填一个；ID 支持 17 位 SteamID64 或 platform:id 如 epic:xxx / xbox:xxx）", Ui.Small);
            GUILayout.BeginHorizontal();
            GUILayout.Label("名称:", Ui.Label, GUILayout.Width(44));
            _newName = GUILayout.TextField(_newName, Ui.TextField, GUILayout.Width(110));
            GUILayout.Label("ID(平台):", Ui.Label, GUILayout.Width(80));
            _newId = GUILayout.TextField(_newId, Ui.TextField, GUILayout.Width(180));
            GUILayout.Label("备注:", Ui.Label, GUILayout.Width(40));
            _newNote = GUILayout.TextField(_newNote, Ui.TextField, GUILayout.Width(110));
            bool canAdd = _newName.Trim().Length > 0 || _newId.Trim().Length > 0;
            GUI.enabled = canAdd;
            if (GUILayout.Button("添加", Ui.Button, GUILayout.Width(70)))
            {
                string id = _newId.Trim();
                // A blank ID skips the format check, so an entry with only a name can still be
                // added.
                if (id.Length > 0)
                {
                    // The ID is accepted if every character is a digit, of any length, or if it
                    // contains ':' after its first character. For example, "epic:abc" has its
                    // colon at index 4 and passes, while ":abc" fails.
                    bool numeric = id.Length > 0;
                    foreach (char c in id) { if (c < '0' || c > '9') { numeric = false; break; } }
                    bool hasPrefix = id.IndexOf(':') > 0;
                    if (!numeric && !hasPrefix)
                    {
                        _mgr.ShowToast("ID 格式错误：应为 17 位数字 SteamID64，或 platform:id（如 epic:abc）");
                        // The early return resets GUI.enabled and closes the horizontal group
                        // first, so the layout's Begin and End calls stay paired.
                        GUI.enabled = true;
                        GUILayout.EndHorizontal();
                        return;
                    }
                }
                // The untrimmed field values are passed to Add. Its return value decides whether
                // the toast says "added" or "updated".
                bool added = BlacklistStore.Add(_newId, _newName, _newNote, out _);
                _mgr.ShowToast((added ? "已添加黑名单: " : "已更新黑名单条目: ") + (string.IsNullOrEmpty(_newName.Trim()) ? _newId.Trim() : _newName.Trim()));
                // The fields are cleared only after Add has been called.
                _newName = ""; _newId = ""; _newNote = "";
            }
            GUI.enabled = true;
            GUILayout.EndHorizontal();
        }
    }
}
