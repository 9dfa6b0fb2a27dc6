/*
 * Checks the network blacklist: a list served by a local ListServer is downloaded, cached verbatim
 * and answered through the API. Pardons and admin tags are honoured, and banned players in a room
 * are kicked and copied to the local list. A failed or empty download falls back to the cache, and
 * the cache is read when offline at start. The parser accepts escapes, missing keys and numbers,
 * pardon dates do not depend on the current culture, the refresh interval has a minimum of one
 * minute, and EnableNetwork off disables all of it.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CyvaLix.Blacklist;
using Xunit;

namespace CyvaLix.Tests
{
    public class NetworkTests
    {
        private const string Banned = "76561198000000066";
        private const string Pardoned = "76561198000000077";
        /// <summary>
        /// Served body: one banned id, one id that is banned but pardoned with a future end and one
        /// strike, and an admin list holding the local player's id used by the Game.
        /// </summary>
        private const string Body = "{\"entries\":[{\"id\":\"" + Banned + "\",\"name\":\"Eve\",\"reason\":\"作弊\",\"added\":\"2026-01-01\"},"
            + "{\"id\":\"" + Pardoned + "\",\"name\":\"Pat\",\"reason\":\"误封\"}],"
            + "\"admins\":[\"76561198000000001\"],"
            + "\"pardons\":[{\"id\":\"" + Pardoned + "\",\"until\":\"2099-01-01\",\"strikes\":1}]}";

        [Fact]
        public void TheServedListIsSyncedAndEnforcedWithItsPardonAndAdminTagsAndAnsweredByTheApi()
        {
            using (ListServer server = new ListServer(Body))
            using (Game game = new Game("[Network]\nNetworkUrl = " + server.Url + "\n").Start())
            {
                game.WaitFor(() => NetworkBlacklist.LastResult.StartsWith("网络黑名单同步成功"));
                // The cache file must hold the served text unchanged, which the fallback test
                // relies on.
                Assert.Equal(Body, File.ReadAllText(game.CachePath));

                string api = game.Run("api " + Banned);
                Assert.Contains("API.IsNetworkBanned(" + Banned + ") = True", api);
                Assert.Contains("API.IsBannedAnywhere(" + Banned + ", ) = True", api);
                // Before any room, the banned id is only on the network list; the end of the test
                // shows it copied into the local list once enforced.
                Assert.Contains("API.IsLocalBanned(" + Banned + ", ) = False", api);
                Assert.Contains("API.IsOnline = True", api);
                Assert.Contains("API.GetNetworkEntries() = 2 条", api);
                api = game.Run("api " + Pardoned);
                Assert.Contains("API.IsPardoned(" + Pardoned + ") = True", api);
                // An active pardon hides the network ban, so the pardoned player stays in the room
                // below.
                Assert.Contains("API.IsNetworkBanned(" + Pardoned + ") = False", api);

                string output = game.Run("room r1 host", "join 2 " + Banned + " Eve", "join 3 " + Pardoned + " Pat", "key F8", "wait 1.5", "screen", "players");
                Assert.Contains("actor=2 昵称=Eve id=" + Banned + " 主机=否 在房间=否", output);
                Assert.Contains("actor=3 昵称=Pat id=" + Pardoned + " 主机=否 在房间=是", output);
                Assert.Contains("（已同步 2 条 · ", output);
                Assert.Contains("【你是网络名单管理员】", output);
                Assert.True(output.Contains(Pardoned + " | Pat | 限时赦免观察中 | 误封"), output);
                Assert.Contains("API.IsLocalBanned(" + Banned + ", ) = True", game.Run("api " + Banned));
            }
        }

        [Fact]
        public void AFailedSyncFallsBackToTheCacheAndAnEmptyBodyLeavesTheCacheAlone()
        {
            using (ListServer server = new ListServer(Body))
            using (Game game = new Game("[Network]\nNetworkUrl = " + server.Url + "\n").Start())
            {
                game.WaitFor(() => NetworkBlacklist.LastResult.StartsWith("网络黑名单同步成功"));
                // A body with no entries is treated as a failed sync, so the cache and the two
                // loaded bans must stay.
                server.Body = "{\"entries\":[],\"admins\":[],\"pardons\":[]}";
                // Waits for any download still running, so the click below starts a fresh sync
                // that reads the new body.
                Game.WaitForNoDownload();
                game.Run("key F8", "click 立即同步");
                game.WaitFor(() => NetworkBlacklist.LastResult.StartsWith("网络同步失败，已使用本地缓存（封禁 2 条）"));
                Assert.Equal(Body, File.ReadAllText(game.CachePath));

                server.Dispose();
                game.Restart();
                // After the server is gone, a restart loads the cache, so the list is both marked
                // offline and ready.
                Assert.True(NetworkBlacklist.Offline && NetworkBlacklist.Ready);
                Assert.Contains("已加载网络名单本地缓存: 封禁 2 条。", game.Log);
                Assert.Contains("（离线·已缓存 2 条 · ", game.Run("key F8", "screen"));

                game.WaitFor(() => NetworkBlacklist.LastResult.StartsWith("网络同步失败，已使用本地缓存"));
                File.Delete(game.CachePath);
                Game.WaitForNoDownload();
                game.Run("click 立即同步");
                // With no cache and a failed download, the entries already in memory are kept: two
                // bans remain and the banned id still matches.
                game.WaitFor(() => NetworkBlacklist.LastResult.StartsWith("网络同步失败且无本地缓存"));
                Assert.Equal(2, NetworkBlacklist.Entries.Count);
                Assert.True(NetworkBlacklist.IsNetworkBanned(Banned));
            }
        }

        [Fact]
        public void TheListIsParsedWithEscapesMissingKeysNumbersAndCanonicalIds()
        {
            using (Game game = new Game())
            {
                // Cache text written before Start is read as the network list: the second entry
                // has no name, the second pardon has a negative strike count and no until, and the
                // third has no strikes.
                File.WriteAllText(game.CachePath, "{\"entries\":[{\"id\":\"steam:" + Banned + "\",\"name\":\"E\\\"ve\\nX\",\"reason\": \"r\"},{\"id\":\"" + Pardoned + "\"}],"
                    + " \"admins\": [\"ADMIN1\", \"a2\"],"
                    + " \"pardons\": [{\"id\":\"" + Pardoned + "\", \"until\":\"2000-01-01\", \"strikes\": 3}, {\"id\":\"x\",\"strikes\":-2},"
                    + " {\"id\":\"steam:" + Banned + "\", \"until\":\"2099-01-01\"}]}");
                game.Start();
                NetEntry[] entries = NetworkBlacklist.Entries.ToArray();
                Assert.Equal("E\"ve\nX", entries[0].name);
                Assert.Equal("r", entries[0].reason);
                Assert.Equal("", entries[1].name);
                Assert.Equal(new[] { 3, -2, 0 }, NetworkBlacklist.Pardons.Select(p => p.strikes));
                Assert.Equal("", NetworkBlacklist.Pardons[1].until);
                // Admin ids match ignoring case.
                Assert.True(NetworkBlacklist.IsAdmin("admin1"));
                CultureInfo culture = CultureInfo.CurrentCulture;
                // The Thai culture uses a different calendar, so the pardon with a future until
                // still hiding the ban proves that dates are read independently of the current
                // culture.
                CultureInfo.CurrentCulture = new CultureInfo("th-TH");
                try { Assert.False(NetworkBlacklist.IsNetworkBanned(Banned)); }
                finally { CultureInfo.CurrentCulture = culture; }
                Assert.True(NetworkBlacklist.IsNetworkBanned("steam:" + Pardoned));
                // The pardon whose until is already past is not active, so that id is banned
                // again, also under the prefixed form.
                Assert.False(NetworkBlacklist.IsPardoned(Pardoned));
            }
        }

        [Fact]
        public void TheManagerSyncsAgainEveryRefreshMinutesOfAtLeastOne()
        {
            // RefreshMinutes 0 is raised to one minute; the default address fails, so each sync
            // attempt leaves one failure line in the log.
            using (Game game = new Game("[Network]\nRefreshMinutes = 0\n").Start())
            {
                const string failed = "网络黑名单下载失败 \\[http://127.0.0.1:1/";
                game.Run("wait 59");
                Game.WaitForNoDownload();
                int before = Regex.Matches(game.Log, failed).Count;
                // Between 59 and 61 seconds of game time exactly one more attempt is made,
                // matching a one-minute interval.
                game.Run("wait 2");
                Game.WaitForNoDownload();
                Assert.Equal(before + 1, Regex.Matches(game.Log, failed).Count);
            }
        }

        [Fact]
        public void WithEnableNetworkOffTheListIsNotUsedNorDownloaded()
        {
            using (Game game = new Game("[Network]\nEnableNetwork = false\n"))
            {
                // A valid cache is present, yet with the network off the ban is not used, the
                // banned player stays in the room and no download is tried.
                File.WriteAllText(game.CachePath, Body);
                game.Start();
                string output = game.Run("api " + Banned, "room r1 host", "join 2 " + Banned + " Eve", "key F8", "wait 1.5", "screen", "players");
                Assert.Contains("API.IsNetworkBanned(" + Banned + ") = False", output);
                Assert.Contains("（已关闭，仅使用个人名单）", output);
                Assert.Contains("actor=2 昵称=Eve id=" + Banned + " 主机=否 在房间=是", output);
                Assert.DoesNotContain("网络黑名单下载失败", game.Log);
            }
        }
    }
}
