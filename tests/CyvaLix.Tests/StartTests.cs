/*
 * Checks that Start binds the config, creates the list file and both singletons and applies
 * Harmony patches, and that Stop saves the list and removes every patch.
 */
using System.IO;
using System.Linq;
using CyvaLix.Blacklist;
using HarmonyLib;
using Xunit;

namespace CyvaLix.Tests
{
    public class StartTests
    {
        /// <summary>
        /// True while any method patched through Harmony lists this plugin's GUID among its owners,
        /// so it shows patches exist after Start and are all gone after Stop.
        /// </summary>
        private static bool Patched()
        {
            return Harmony.GetAllPatchedMethods().Any(m => Harmony.GetPatchInfo(m).Owners.Contains(Plugin.GuidValue));
        }

        [Fact]
        public void StartBindsTheSettingsCreatesTheListAndTheManagerAndStopSavesAndUnpatches()
        {
            using (Game game = new Game("[Blacklist]\nKickMaxRetries = 7\n").Start())
            {
                Assert.Equal(7, BlacklistConfig.KickMaxRetries.Value);
                string cfg = File.ReadAllText(game.CfgPath);
                // The config file keeps the user's value and gains defaults such as HostAutoKick
                // for keys it did not contain.
                Assert.Contains("KickMaxRetries = 7", cfg);
                Assert.Contains("HostAutoKick = true", cfg);
                Assert.True(File.Exists(game.ListPath));
                Assert.True(BlacklistManager.Instance != null);
                Assert.True(SessionLogger.Instance != null);
                Assert.Contains("v1.0.7 已加载", game.Log);
                Assert.Contains("未找到 SummitWatch / PeakSentinel 程序集，汉化补丁未安装", game.Log);
                Assert.True(Patched());

                // The list file is deleted before Stop, so finding it again afterwards proves that
                // Stop writes the list back.
                File.Delete(game.ListPath);
                game.Stop();
                Assert.True(File.Exists(game.ListPath));
                Assert.False(Patched());
            }
        }
    }
}
