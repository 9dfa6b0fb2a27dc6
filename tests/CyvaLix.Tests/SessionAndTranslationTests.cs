/*
 * End-to-end tests that drive the Game harness with scripted command strings and check the text it
 * prints. They cover the session log of room entry, joins, leaves and host switches, the ordered
 * pattern table behind L10n.T, and in-place translation of UI.Text objects. They also check how
 * the plugin behaves beside the other plugins that HostProcess.Run starts with the --summitwatch
 * and --peaksentinel flags. Tests that call Start load the plugin in-process, while the
 * HostProcess tests build an unstarted Game and hand its directory to HostProcess.Run.
 */
using System.IO;
using CyvaLix.I18n;
using UnityEngine;
using Xunit;

namespace CyvaLix.Tests
{
    public class SessionAndTranslationTests
    {
        /// <summary>
        /// Shared script for both HostProcess tests: host r1, let Bob join, open the panel with F8,
        /// click Bob's 资料 button so his own window is drawn, dump the screen, then have Bob leave
        /// and wait one second before the logs are checked.
        /// </summary>
        private static readonly string[] BothPluginsRun =
        {
            "room r1 host", "join 2 76561198000000002 Bob", "key F8", "click 资料", "screen", "leave 2", "wait 1"
        };

        [Fact]
        public void TheSessionLogRecordsTheRoomJoinsLeavesWithStayMasterSwitchAndIdentity()
        {
            using (Game game = new Game().Start())
            {
                // me sets the local identity before entering as guest, so the roster lists Host as
                // actor 1 and Zed as actor 2 with the 本机 marker.
                string output = game.Run("me 76561198000000009 Zed", "room r1 guest");
                Assert.Contains("===== 进房成功 room=r1 =====", output);
                Assert.Contains("已在房间: Host <steam:76561190000000001> (游戏ID=76561190000000001, actor=1)（主机）", output);
                Assert.Contains("已在房间: Zed <steam:76561198000000009> (游戏ID=76561198000000009, actor=2)（本机）", output);
                Assert.Contains("本机身份: Zed [steam:76561198000000009] actor=2 平台=steam", output);

                // Bob joins with - as his id, which is logged as unknown with no game id; leaving
                // actor 1, the host, makes Zed the new master.
                output = game.Run("join 3 - Bob", "leave 3", "leave 1", "exit");
                Assert.Contains("玩家加入: Bob <unknown> (游戏ID=(无), actor=3)", output);
                // Matches is used instead of Contains because the join time and stay duration
                // differ on every run, so only their shape is checked.
                Assert.Matches(@"玩家离开: Bob <unknown> \(游戏ID=\(无\), actor=3\) 加入于 \d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} 停留 \d\d:\d\d:\d\d", output);
                Assert.Contains("主机切换 → Zed [steam:76561198000000009]", output);
                Assert.Contains("----- 离开房间 -----", output);
            }
        }

        [Fact]
        public void PatternRulesGoInOrderAndUnknownTextComesBackAsItIs()
        {
            // The double space is part of the source text, and the bracketed F7 and idle suffixes
            // lead to two different results, so the rule choice depends on the suffix.
            Assert.Equal("峰会监视（按 F7 关闭）", L10n.T("Summit Watch  (F7 to close)"));
            Assert.Equal("峰会监视（idle）", L10n.T("Summit Watch  (idle)"));
            // Ann and Bob are carried into the result, and the two suffixes pick different
            // endings, so the rules are tried in order and the first match wins.
            Assert.Equal("Ann 请求踢出 Bob（按 F6 回应）", L10n.T("Ann asks to kick Bob (F6 to answer)"));
            Assert.Equal("Ann 请求踢出 Bob（无证据）", L10n.T("Ann asks to kick Bob (no evidence)"));
            Assert.Equal("踢出", L10n.T("Kick"));
            Assert.Equal("已解除封禁（Bob)", L10n.T("unbanned (Bob)"));
            // Only the bracketed tail is replaced, and 'flew 40 m' stays in English.
            Assert.Equal("flew 40 m （你自己的操作，仅警告：未拦截任何内容）", L10n.T("flew 40 m (your own action, only a warning; nothing was blocked)"));
            Assert.Equal("Nothing known here", L10n.T("Nothing known here"));
        }

        [Fact]
        public void SentinelTextsAreTranslatedInPlaceAndChineseOnesLeftAlone()
        {
            using (Game game = new Game().Start())
            {
                // The Canvas holds three UI.Text children: a known title, a line that already has
                // Chinese in it, and a line that no rule matches.
                GameObject canvas = new GameObject("Canvas");
                canvas.AddComponent<Canvas>();
                GameObject title = new GameObject("SentinelTitle");
                title.transform.SetParent(canvas.transform);
                title.AddComponent<UnityEngine.UI.Text>().text = "Peak Sentinel 1.0.0";
                GameObject mixed = new GameObject("Note");
                mixed.transform.SetParent(canvas.transform);
                // Kick alone translates to 踢出, yet this line keeps it because the Chinese already
                // in the text makes the whole line stay as it is.
                mixed.AddComponent<UnityEngine.UI.Text>().text = "已确认 Kick";
                GameObject other = new GameObject("Other");
                other.transform.SetParent(canvas.transform);
                other.AddComponent<UnityEngine.UI.Text>().text = "Some unknown line";

                // The half-second wait gives the plugin time to find and rewrite the texts before
                // the screen dump.
                string output = game.Run("wait 0.5", "screen");
                // \r is stripped so the expected newline-joined block matches whatever line
                // endings the output uses.
                Assert.Contains("-- UI.Text --\nPeak 哨兵 1.0.0\n已确认 Kick\nSome unknown line\n", output.Replace("\r", ""));
            }
        }

        [Fact]
        public void WithBothPluginsTheirInterfaceIsChineseWithTheCjkFontAndTheHandOffsReachSummitWatch()
        {
            // The Game is not started here, because HostProcess.Run loads the plugins itself from
            // game.Dir with the given flags.
            using (Game game = new Game())
            {
                string output = HostProcess.Run(game.Dir, "--summitwatch --peaksentinel", BothPluginsRun);
                Assert.Contains("Summit Watch 界面汉化补丁已安装", output);
                // A window header carries its size and font name, so this checks both the
                // translated title and the CJK font.
                Assert.Contains("== 峰会监视（按 F7 关闭） == (980x420, Microsoft YaHei)", output);
                Assert.Contains("角色： | 主机", output);
                Assert.Contains("Bob | [踢出]", output);
                Assert.Contains("== Bob == (360x300, Microsoft YaHei)", output);
                Assert.Contains("角色： | 不受信任", output);
                Assert.Contains("76561198000000002 | [复制ID]", output);
                Assert.Contains("Peak 哨兵 1.0.0", output);
                Assert.Contains("开启后：攻击者被记录；拦截：该指令在你这边无效，其他人需要自己的哨兵才安全 → 仅保护你", output);
                Assert.Contains("封禁玩家（你当主机时进房即踢出）：", output);

                // Session records also reach the shared evidence log, tagged with their source in
                // brackets.
                string evidence = File.ReadAllText(Path.Combine(game.Dir, "BepInEx", "SummitWatch", "evidence.log"));
                Assert.Contains("[黑名单附属] 进入大厅 r1", evidence);
                Assert.Contains("[会话]", evidence);
                Assert.Contains("玩家离开: Bob", evidence);
            }
        }

        [Fact]
        public void WithLocalizationOffTheOtherPluginsStayEnglish()
        {
            // The config text turns LocalizationEnabled off, so the same script must now print the
            // English labels.
            using (Game game = new Game("[General]\nLocalizationEnabled = false\n"))
            {
                string output = HostProcess.Run(game.Dir, "--summitwatch --peaksentinel", BothPluginsRun);
                Assert.Contains("== Summit Watch  (F7 to close) ==", output);
                Assert.Contains("Role: | HOST", output);
                Assert.Contains("Bob | [Kick]", output);
                Assert.Contains("If on: the attacker is logged; Block: the command does nothing on your side", output);
            }
        }

        [Fact]
        public void WithSummitWatchRpcBlockingIsLeftToItAndAskHostSendsItsKickRequest()
        {
            // ClientAction = AskHost makes a guest ask the host to kick a listed player instead of
            // acting on its own.
            using (Game game = new Game("[Blacklist]\nClientAction = AskHost\n"))
            {
                // Trudy's SteamID64 is on the list before the run, so she is matched when she
                // joins.
                File.WriteAllText(game.ListPath, "{\"entries\":[{\"id\":\"76561198000000003\",\"name\":\"Trudy\"}]}");
                // The prop command announces the other plugin on actor 1, and the wait gives the
                // join check time; 角色=dead later shows that Trudy's RPCA_Die went through, because
                // blocking was handed over.
                string output = HostProcess.Run(game.Dir, "--summitwatch",
                    "room r2 guest", "prop 1 1 summitwatch 1.0", "join 3 76561198000000003 Trudy", "wait 1.5", "rpc 3 RPCA_Die 2", "players");
                Assert.Contains("[RpcBlock] 检测到 SummitWatch，本机拦截交由 SummitWatch 处理。", output);
                Assert.Contains("Kick request sent to the host: Trudy (actor 3)", output);
                Assert.Contains("actor=2(本机) 昵称=Player id=76561198000000001 主机=否 在房间=是 静音=否 隐藏=否 角色=dead", output);
                Assert.Contains("actor=3 昵称=Trudy id=76561198000000003 主机=否 在房间=是 静音=否 隐藏=否", output);
            }
        }

        [Fact]
        public void WithPeakSentinelThisPluginDetectsAndBlocksNothing()
        {
            using (Game game = new Game())
            {
                // Mallory's RPCA_Die reaches the local host, who is shown as dead, and nothing is
                // added to the local list.
                string output = HostProcess.Run(game.Dir, "--peaksentinel",
                    "room r1 host", "join 2 76561198000000002 Mallory", "rpc 2 RPCA_Die 1", "players", "api 76561198000000002");
                Assert.Contains("actor=1(本机) 昵称=Player id=76561198000000001 主机=是 在房间=是 静音=否 隐藏=否 角色=dead", output);
                Assert.Contains("actor=2 昵称=Mallory id=76561198000000002 主机=否 在房间=是", output);
                Assert.Contains("API.GetLocalEntries() = 0 条", output);
                Assert.Contains("API.HasPeakSentinel = True", output);
            }
        }
    }
}
