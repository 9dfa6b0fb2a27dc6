/*
 * Checks the plugin's guard against harmful RPCs from other players by driving a Game through text
 * commands and reading its screen, player list, log and the blacklist store. As host, a blocked
 * sender is listed, kicked and flagged for others. As guest, the sender is only listed, at most
 * once every fifteen seconds. A config switch turns the guard off, only bans relayed by the master
 * client are accepted, and a mod marker is shared. A forced end of the run is undone, and calls
 * that do not target the local player still go through. In each "rpc" command the first number is
 * the sender and the last is the target actor, as the player lists show.
 */
using System.Linq;
using CyvaLix.Blacklist;
using Photon.Pun;
using Xunit;

namespace CyvaLix.Tests
{
    public class AntiGriefTests
    {
        /// <summary>
        /// Entries are stored under a "steam:" prefix, so the bare id is prefixed before matching;
        /// gives null when the sender was never listed.
        /// </summary>
        private static BlacklistEntry Entry(string id)
        {
            return BlacklistStore.Entries.FirstOrDefault(e => e.id == "steam:" + id);
        }

        [Fact]
        public void AsHostAMaliciousRpcIsBlockedAndItsSenderListedKickedAndBroadcast()
        {
            using (Game game = new Game().Start())
            {
                game.Run("room r1 host", "join 2 76561198000000002 Mallory");
                Photon.Realtime.Player mallory = PhotonNetwork.CurrentRoom.GetPlayer(2);
                // Actor 1 is the local host, so this RPC tries to kill the local player; the
                // player list below still shows the local character alive.
                string output = game.Run("rpc 2 RPCA_Die 1");
                Assert.Contains("[RpcBlock] 已在主机端拦截恶意 RPC: RPCA_Die (强制死亡)", output);
                Assert.Contains("[拉黑广播] 已设置拉黑属性给 Mallory", output);
                Assert.Contains("[RpcBlock] 已自动拉黑并踢出: Mallory actor=2", output);
                Assert.Equal("恶意击杀：强制他人死亡", Entry("76561198000000002").note);
                // The ban reason is written to the sender's own custom properties under swcn_kick,
                // and the same text is stored as the note of the local entry.
                Assert.Equal("恶意击杀：强制他人死亡", mallory.CustomProperties["swcn_kick"]);

                output = game.Run("players");
                Assert.Contains("actor=1(本机) 昵称=Player id=76561198000000001 主机=是 在房间=是 静音=否 隐藏=否 角色=alive", output);
                Assert.Contains("actor=2 昵称=Mallory id=76561198000000002 主机=否 在房间=否", output);

                // Players joined with "-" in place of an id. The later attack comes from actor 4,
                // and checking actor 3 proves that the flag lands only on the sender and not on
                // other players in the room.
                game.Run("join 3 - Ann", "join 4 - Zoe", "rpc 4 RPCA_Die 1");
                Assert.Null(PhotonNetwork.CurrentRoom.GetPlayer(3).CustomProperties["swcn_kick"]);
            }
        }

        [Fact]
        public void AsGuestTheSenderIsListedButNotKickedAndActedOnOncePerFifteenSeconds()
        {
            using (Game game = new Game().Start())
            {
                // Local player is actor 2 here, so the pass-out RPC from actor 3 targets it, and
                // as guest the only action is listing the sender.
                game.Run("room r2 guest", "join 3 76561198000000003 Trudy", "rpc 3 RPCA_PassOut 2");
                Assert.Equal("恶意击杀：强制他人昏迷", Entry("76561198000000003").note);
                // The entry is removed so that the next assertions can tell whether the guard acts
                // again, not whether an old entry remains.
                BlacklistStore.Remove(Entry("76561198000000003"));

                // 14 seconds after the first action the same sender is still inside its 15 second
                // window, so the new RPC leaves no entry.
                game.Run("wait 14", "rpc 3 RPC_PetrifyInstantly 2");
                Assert.Null(Entry("76561198000000003"));
                // 14 + 1.5 = 15.5 seconds have passed since the first action, beyond the window,
                // so the sender is listed again with the petrify note.
                string output = game.Run("wait 1.5", "rpc 3 RPC_PetrifyInstantly 2", "players");
                Assert.Equal("恶意石化：立即石化他人", Entry("76561198000000003").note);
                Assert.Contains("actor=2(本机) 昵称=Player id=76561198000000001 主机=否 在房间=是 静音=否 隐藏=否 角色=alive", output);
                Assert.Contains("actor=3 昵称=Trudy id=76561198000000003 主机=否 在房间=是", output);
                Assert.DoesNotContain("kicking", game.Log);
            }
        }

        [Fact]
        public void WithMaliciousRpcAutoKickOffTheRpcRunsUnlistedAndRpcDebugLogShowsTheEvents()
        {
            // Config text is given in INI form; with the auto-kick off the RPC must run and reach
            // the local player, and the debug switch makes each event and RPC visible.
            using (Game game = new Game("[AntiGrief]\nMaliciousRpcAutoKick = false\nRpcDebugLog = true\n").Start())
            {
                string output = game.Run("room r1 host", "join 2 76561198000000002 Mallory", "rpc 2 RPCA_Die 1", "players");
                // Photon event code 200 carries the RPC; the debug line shows the payload type and
                // RPC name, tagged as seen while hosting.
                Assert.Contains("[事件] code=200 sender=2", output);
                Assert.Contains("[AntiGrief][rpc-dbg] sender=2 type=Hashtable rpc=[RPCA_Die] (host)", output);
                Assert.Contains("actor=1(本机) 昵称=Player id=76561198000000001 主机=是 在房间=是 静音=否 隐藏=否 角色=dead", output);
                Assert.Empty(BlacklistStore.Entries);
            }
        }

        [Fact]
        public void AsGuestBansSyncedByTheMasterAreListedAndThoseOfOthersIgnored()
        {
            using (Game game = new Game().Start())
            {
                // Commands give the sender first and the target actor second. Neither the
                // swcn_kick property set by actor 3 nor event 220 from actor 3 comes from the
                // master, so both are ignored.
                game.Run("room r2 guest", "join 3 76561198000000003 Trudy", "prop 3 3 swcn_kick 作弊", "event220 3 76561198000000004 Eve 外挂");
                Assert.Empty(BlacklistStore.Entries);

                // The same two messages sent by actor 1, the master, are accepted: the property
                // lists its target and the event lists the id it names, each with the reason as
                // note.
                string output = game.Run("prop 1 3 swcn_kick 作弊", "event220 1 76561198000000004 Eve 外挂", "screen");
                Assert.Equal("作弊", Entry("76561198000000003").note);
                Assert.Equal("外挂", Entry("76561198000000004").note);
                Assert.Contains("主机已拉黑 Eve", output);
            }
        }

        [Fact]
        public void TheModMarkerIsSetOnJoiningAndShownForPlayersWhoCarryIt()
        {
            using (Game game = new Game().Start())
            {
                // Only actor 2 is given swcn_mod = 1, so only that row carries the marker in the
                // window opened with F8, while the local player gets the marker just by joining.
                string output = game.Run("room r1 host", "join 2 76561198000000002 Bob", "join 3 76561198000000003 Carl", "prop 2 2 swcn_mod 1", "key F8", "screen");
                Assert.Equal("1", PhotonNetwork.LocalPlayer.CustomProperties["swcn_mod"]);
                Assert.Contains("Bob  [已安装此模组] | 76561198000000002", output);
                Assert.Contains("Carl | 76561198000000003", output);
            }
        }

        [Fact]
        public void AForcedRunEndIsBlockedItsSenderListedAndKickedAndTheEndScreenRestored()
        {
            using (Game game = new Game().Start())
            {
                // The "scene" argument stands in for the RPC's payload; the guard must name the
                // cheater, kick and list them, close the end screen and release every player from
                // it.
                string output = game.Run("room r1 host", "join 3 76561198000000003 Trudy", "rpc 3 RPCEndGame_ForceWin scene", "players");
                Assert.Contains("[RpcBlock] cheater=Trudy", output);
                Assert.Contains("[RpcBlock] 已自动拉黑并踢出: Trudy actor=3", output);
                Assert.Contains("[RpcBlock] 已调用 EndScreen.Close", output);
                Assert.Contains("[RpcBlock] 已发送 ForceEveryPlayerDoneWithEndScreenRPC", output);
                Assert.Contains("本局: 进行中  结算画面: 关闭", output);
                Assert.Contains("actor=3 昵称=Trudy id=76561198000000003 主机=否 在房间=否", output);
                Assert.NotNull(Entry("76561198000000003"));
            }
        }

        [Fact]
        public void LocalCallsAndRpcsAimedAtOtherPlayersStillRun()
        {
            using (Game game = new Game().Start())
            {
                game.Run("room r1 host", "join 2 76561198000000002 Ann", "join 3 76561198000000003 Trudy");
                // A direct method call on the local character, not a network RPC, must not be
                // blocked, so the local role becomes zombie.
                PlayerHandler.GetPlayerCharacter(PhotonNetwork.LocalPlayer).RPCA_Zombify();
                // Target actor 2 is another player, not the local one, so the RPC runs on that
                // player and no host-side block is reported.
                string output = game.Run("rpc 3 RPCA_PassOut 2", "players");
                Assert.Contains("actor=1(本机) 昵称=Player id=76561198000000001 主机=是 在房间=是 静音=否 隐藏=否 角色=zombie", output);
                Assert.Contains("actor=2 昵称=Ann id=76561198000000002 主机=否 在房间=是 静音=否 隐藏=否 角色=passed out", output);
                Assert.DoesNotContain("已在主机端拦截", output);
            }
        }
    }
}
