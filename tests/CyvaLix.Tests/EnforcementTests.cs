/*
 * Checks what the plugin does when a player already on the local blacklist is in the room, using a
 * Game driven by text commands and INI config. As host, the player is kicked, an ignored kick is
 * retried a set number of times and then optionally blocked locally, or the host is only told when
 * auto-kick is off. As guest, the ClientAction setting picks between local block, asking the host,
 * logging only or leaving the room. A kick from the window can also list the player. Outcomes are
 * read from the screen toasts, the player list columns, the log and the list file.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CyvaLix.Blacklist;
using Xunit;

namespace CyvaLix.Tests
{
    public class EnforcementTests
    {
        private const string Bob = "76561198000000002";

        private static void List(string id, string name)
        {
            BlacklistEntry e;
            // Every entry added here gets the same fixed note; the returned entry is not needed.
            BlacklistStore.Add(id, name, "测试", out e);
        }

        [Fact]
        public void AsHostAListedPlayerWhoJoinsIsKickedAndTheDepartureReported()
        {
            using (Game game = new Game().Start())
            {
                List(Bob, "Bob");
                // The 2.5 second wait gives the detection and kick time to run in game time before
                // the screen and player list are read.
                string output = game.Run("room r1 host", "join 3 " + Bob + " Bob", "wait 2.5", "screen", "players");
                Assert.Contains("发现黑名单玩家 Bob", output);
                Assert.Contains("[Game] kicking Bob", output);
                Assert.Contains("actor=3 昵称=Bob id=" + Bob + " 主机=否 在房间=否", output);
                Assert.Contains("Bob 已被踢出大厅", output);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AnIgnoredKickIsRetriedUpToTheMaximumThenBlockedLocallyWhenSet(bool fallback)
        {
            string cfg = "[Blacklist]\nKickRetrySeconds = 1\nKickMaxRetries = 3\nFallbackLocalBlock = " + (fallback ? "true" : "false") + "\n";
            using (Game game = new Game(cfg).Start())
            {
                List(Bob, "Bob");
                // "deaf 4" makes actor 4 ignore kicks; with a retry every 1 second and a maximum
                // of 3, five seconds is enough for all three attempts and the final decision.
                string output = game.Run("room r1 host", "join 4 " + Bob + " Bob", "deaf 4", "wait 5", "players", "screen");
                // Exactly three kick lines: the first attempt plus retries must stop at
                // KickMaxRetries, not go on for the whole wait.
                Assert.Equal(3, Regex.Matches(output, @"\[Game\] kicking Bob").Count);
                Assert.Contains("重试踢出 Bob（第 3 次）", output);
                Assert.Contains("Bob 无视了踢出（疑似作弊菜单拦截）" + (fallback ? "，已在本地屏蔽" : ""), output);
                // With the fallback on, the player list shows the player as both muted and hidden
                // while still in the room; with it off, both flags stay off.
                Assert.Contains("actor=4 昵称=Bob id=" + Bob + " 主机=否 在房间=是 静音=" + (fallback ? "是 隐藏=是" : "否 隐藏=否"), output);
            }
        }

        [Fact]
        public void WithHostAutoKickOffTheHostIsOnlyTold()
        {
            using (Game game = new Game("[Blacklist]\nHostAutoKick = false\n").Start())
            {
                List(Bob, "Bob");
                string output = game.Run("room r1 host", "join 2 " + Bob + " Bob", "wait 1.5", "screen", "players");
                // The toast gives the host the reason no kick happened and points to the manual
                // kick in the window.
                Assert.Contains("发现黑名单玩家 Bob（主机自动踢出已关闭，可在黑名单窗口手动踢出）", output);
                Assert.DoesNotContain("kicking", output);
                Assert.Contains("actor=2 昵称=Bob id=" + Bob + " 主机=否 在房间=是 静音=否 隐藏=否", output);
            }
        }

        [Theory]
        [InlineData("LocalBlock", "，已在本地屏蔽", "静音=是 隐藏=否")]
        [InlineData("AskHost", "，主机未装 Summit Watch，已本地屏蔽", "静音=是 隐藏=否")]
        [InlineData("LogOnly", "（当前为仅提示模式）", "静音=否 隐藏=否")]
        public void AsGuestTheClientActionDecides(string action, string toast, string state)
        {
            // LocalHide is turned off so that the hide column stays off in every case and only the
            // mute column depends on ClientAction.
            using (Game game = new Game("[Blacklist]\nClientAction = " + action + "\nLocalHide = false\n").Start())
            {
                List(Bob, "Bob");
                string output = game.Run("room r2 guest", "join 3 " + Bob + " Bob", "wait 1.5", "screen", "players");
                Assert.Contains("发现黑名单玩家 Bob" + toast, output);
                // LocalBlock and AskHost both end in a mute here because no host-side plugin
                // answers, and LogOnly changes nothing; a guest never kicks.
                Assert.Contains("actor=3 昵称=Bob id=" + Bob + " 主机=否 在房间=是 " + state, output);
                Assert.DoesNotContain("kicking", output);
            }
        }

        [Fact]
        public void AsGuestLeaveRoomLeavesOnceForSeveralListedPlayersAndAgainInTheNextRoom()
        {
            // The blacklist starts disabled and is turned on through the window button, so
            // detection runs only after the click, with two listed players already present.
            using (Game game = new Game("[Blacklist]\nEnabled = false\nClientAction = LeaveRoom\n").Start())
            {
                List(Bob, "Bob");
                List("76561198000000004", "Eve");
                string output = game.Run("room r2 guest", "join 3 " + Bob + " Bob", "join 4 76561198000000004 Eve",
                    "key F8", "click 启用黑名单", "wait 1.5", "screen");
                Assert.Contains("[Photon] left room r2", output);
                Assert.Contains("发现黑名单玩家 Bob，正在离开大厅…", output);
                // Once the first listed player makes the guest leave, the second must not cause
                // another leave or toast in the same room.
                Assert.DoesNotContain("发现黑名单玩家 Eve，正在离开大厅…", output);

                // Rejoining a new room with the same listed player leaves again, so the
                // once-per-room state is reset on each room.
                output = game.Run("room r3 guest", "join 3 " + Bob + " Bob", "wait 1.5");
                Assert.Contains("[Photon] left room r3", output);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void APlayerTheHostKicksIsListedWhenAutoBlacklistIsOn(bool auto)
        {
            using (Game game = new Game("[Blacklist]\nAutoBlacklistOnHostKick = " + (auto ? "true" : "false") + "\n").Start())
            {
                string output = game.Run("room r1 host", "join 2 " + Bob + " Bob", "key F8", "click 踢出", "wait 0.5", "players");
                Assert.Contains("actor=2 昵称=Bob id=" + Bob + " 主机=否 在房间=否", output);
                // The auto note appears only when the setting is on, checked both in memory and in
                // the saved list file below.
                Assert.Equal(auto, BlacklistStore.Entries.Any(e => e.id == "steam:" + Bob && e.note == "主机踢出自动拉黑"));
                Assert.Equal(auto, File.ReadAllText(game.ListPath).Contains("主机踢出自动拉黑"));
            }
        }
    }
}
