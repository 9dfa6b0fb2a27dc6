/*
 * Drives the blacklist window through the Game harness by typing into its two fields, clicking
 * buttons by their labels and reading the screen, the clipboard, the config and the list file.
 */
using System.IO;
using System.Linq;
using CyvaLix.Blacklist;
using Xunit;

namespace CyvaLix.Tests
{
    public class WindowTests
    {
        [Fact]
        public void AnEntryAddedByHandCanBeCopiedSubmittedAndRemoved()
        {
            using (Game game = new Game().Start())
            {
                // Field 1 is the name and field 2 the id; epic:carol is stored with platform epic,
                // which the row shows as Epic.
                string output = game.Run("room r1 host", "key F8", "type 1 Carol", "type 2 epic:carol", "click 添加", "screen");
                Assert.Contains("已添加黑名单: Carol", output);
                Assert.Contains("Carol | Epic | epic:carol |", output);
                Assert.Contains("{1:} | ID(平台): | {2:}", output);
                Assert.Contains("{\"id\":\"epic:carol\",\"name\":\"Carol\",\"platform\":\"epic\"", File.ReadAllText(game.ListPath));

                Assert.Contains("剪贴板: epic:carol", game.Run("click 复制ID", "clipboard"));
                // Submitting opens the submit page and puts a report line with the id and its
                // platform on the clipboard.
                output = game.Run("click 投稿", "clipboard");
                Assert.Contains("[Application.OpenURL] https://blacklist-site.example/CyvaLix/admin.html#submit", output);
                Assert.Contains("剪贴板: 被举报人 ID: epic:carol（Epic）", output);

                output = game.Run("click 移除", "screen");
                Assert.Contains("个人黑名单（0）", output);
                // Removing also empties BlacklistStore.Entries, not only the drawn list.
                Assert.Empty(BlacklistStore.Entries);
            }
        }

        [Fact]
        public void AddIsDisabledWhenEmptyAndRefusesAnIdThatIsNeitherDigitsNorPlatformColonId()
        {
            using (Game game = new Game().Start())
            {
                // With both fields empty the Add button can't be clicked, so the click finds no
                // target.
                Assert.Contains("（没有可点击的“添加”）", game.Run("key F8", "click 添加"));
                // 12ab mixes letters into a bare id, and :abc has nothing before the colon; both
                // are refused and nothing is stored.
                foreach (string bad in new[] { "12ab", ":abc" })
                {
                    string output = game.Run("type 1 Carol", "type 2 " + bad, "click 添加", "screen");
                    Assert.Contains("ID 格式错误：应为 17 位数字 SteamID64，或 platform:id（如 epic:abc）", output);
                    Assert.Empty(BlacklistStore.Entries);
                }
                // A digits-only id that is not 17 digits long is still accepted, and it is stored
                // under the unknown platform as unknown:123.
                game.Run("type 2 123", "click 添加");
                Assert.Equal("unknown:123", BlacklistStore.Entries.Single().id);
                // The id field is not retyped, and the second entry's stored id is empty, so a
                // successful add clears the id field and a name alone is enough.
                game.Run("type 1 Zed", "click 添加");
                Assert.Equal(2, BlacklistStore.Entries.Count);
                Assert.Equal("", BlacklistStore.Entries[1].id);
            }
        }

        [Fact]
        public void KickCanBeClickedOnlyByTheHostAndNeverOnTheHostsRow()
        {
            using (Game game = new Game().Start())
            {
                // As host, Bob's row has a clickable Kick.
                string output = game.Run("room r1 host", "join 2 76561198000000002 Bob", "key F8", "screen");
                Assert.Contains("Bob | 76561198000000002 | [资料] | [加入黑名单] | [踢出] | [屏蔽]", output);

                // After entering r2 as a guest, Kick is disabled on every row, including the
                // host's row marked 主机.
                output = game.Run("room r2 guest", "join 3 76561198000000003 Trudy", "screen");
                Assert.Contains("Host | 76561190000000001 | 主机 | [资料] | [加入黑名单] | [踢出](disabled) | [屏蔽]", output);
                Assert.Contains("Trudy | 76561198000000003 | [资料] | [加入黑名单] | [踢出](disabled) | [屏蔽]", output);
                Assert.Contains("（没有可点击的“踢出”）", game.Run("click 踢出"));
            }
        }

        [Fact]
        public void ThePanelKeyTogglesActionCycleReloadAndToastsFollowTheSettings()
        {
            using (Game game = new Game("[General]\nBlacklistPanelKey = F9\n").Start())
            {
                // The panel key is moved to F9, so F8 must no longer open the window.
                Assert.DoesNotContain("黑名单管理", game.Run("key F8", "screen"));
                string output = game.Run("key F9", "click 复制身份ID", "screen", "clipboard");
                Assert.Contains("== 峰会监视 · 黑名单管理  （按 F9 关闭） ==", output);
                Assert.Contains("已复制: steam:76561198000000001", output);
                Assert.Contains("剪贴板: steam:76561198000000001", output);

                // Each action click moves to the next option, from 本地屏蔽 through 离开大厅 to 请求主机踢出
                // (AskHost); the third click turns HostAutoKick off, and both changes are written
                // to the config file at once.
                output = game.Run("click 非主机时：本地屏蔽", "click 非主机时：离开大厅", "click 主机自动踢出", "screen");
                Assert.Contains("[非主机时：请求主机踢出]", output);
                string cfg = File.ReadAllText(game.CfgPath);
                Assert.Contains("ClientAction = AskHost", cfg);
                Assert.Contains("HostAutoKick = false", cfg);

                // The list file is rewritten outside the plugin, 重载名单 reads it again, and the
                // 17-digit id is shown as Steam.
                File.WriteAllText(game.ListPath, "{\"entries\":[{\"id\":\"76561198000000008\",\"name\":\"Hand\"}]}");
                Assert.Contains("Hand | Steam | 76561198000000008", game.Run("click 重载名单", "screen"));

                // Toasts are switched off, and the 6.5 s wait lets the earlier toast expire, so
                // the last screen dump must show no 黑名单： toast.
                output = game.Run("click 弹出提示", "click 复制身份ID", "wait 6.5", "click 复制身份ID", "screen");
                Assert.Contains("ToastsEnabled = false", File.ReadAllText(game.CfgPath));
                Assert.DoesNotContain("黑名单：", output.Substring(output.LastIndexOf("> screen")));
            }
        }
    }
}
