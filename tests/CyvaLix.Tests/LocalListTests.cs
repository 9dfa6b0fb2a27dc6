/*
 * Checks the local blacklist store: entries added from the window are saved under a canonical id
 * and read back after a restart. Steam ids match with or without their "steam:" prefix or padding,
 * while other platform prefixes stay separate. Adding a known id updates that entry. Name-only
 * entries match by name ignoring case, but only while MatchByName is on. A hand-edited list file
 * with extra text still loads.
 */
using System.IO;
using CyvaLix.Blacklist;
using Xunit;

namespace CyvaLix.Tests
{
    public class LocalListTests
    {
        private static bool Listed(string id, string name)
        {
            BlacklistEntry e;
            return BlacklistStore.IsListed(id, name, out e);
        }

        [Fact]
        public void APlayerAddedFromTheWindowIsFiledByCanonicalIdAndReadBackAtTheNextStart()
        {
            using (Game game = new Game().Start())
            {
                BlacklistEntry e;
                // The name holds a bracket, and the restart count of 2 shows that such a name
                // survives the save and reload.
                BlacklistStore.Add("76561198000000003", "Carl]", "", out e);
                game.Run("room r1 host", "join 2 76561198000000002 Bob", "key F8", "click 加入黑名单");
                // A bare Steam id from the window is stored as "steam:" plus the id, with the
                // platform and a fixed manual note.
                Assert.Contains("{\"id\":\"steam:76561198000000002\",\"name\":\"Bob\",\"platform\":\"steam\",\"note\":\"面板手动加入\"", File.ReadAllText(game.ListPath));

                game.Restart();
                Assert.Contains("黑名单加载完成：2 条记录。", game.Log);
                // The API is asked with the bare id and an empty name and still finds the entry
                // loaded from the file.
                Assert.Contains("API.IsLocalBanned(76561198000000002, ) = True", game.Run("api 76561198000000002"));
            }
        }

        [Fact]
        public void IdsMatchInCanonicalFormAndAnAddOfTheSamePlayerUpdatesTheEntry()
        {
            using (Game game = new Game().Start())
            {
                BlacklistEntry e;
                Assert.True(BlacklistStore.Add("76561198000000002", "Bob", "", out e));
                // Add returns true for a new entry; a non-Steam prefix such as eos is kept as
                // given, so "epic:abc" below is a different id.
                Assert.True(BlacklistStore.Add("eos:abc", "", "", out e));
                Assert.True(Listed("steam:76561198000000002", null));
                Assert.True(Listed(" 76561198000000002 ", null));
                Assert.True(Listed("eos:abc", null));
                Assert.False(Listed("epic:abc", null));

                // The same player under the prefixed form is found, so Add returns false and
                // overwrites name and note instead of adding a third entry.
                Assert.False(BlacklistStore.Add("steam:76561198000000002", "Bobby", "again", out e));
                Assert.Equal(2, BlacklistStore.Entries.Count);
                Assert.Equal("Bobby", e.name);
                Assert.Equal("again", e.note);

                // A different id whose name only differs in case from an existing name is still a
                // new entry, and the first one stays listed.
                Assert.True(BlacklistStore.Add("76561198000000004", "BOBBY", "", out e));
                Assert.True(Listed("76561198000000002", null));
            }
        }

        [Fact]
        public void NameOnlyEntriesMatchByNameIgnoringCaseOnlyWhileMatchByNameIsOn()
        {
            using (Game game = new Game().Start())
            {
                BlacklistEntry e;
                BlacklistStore.Add("", "Carol", "", out e);
                BlacklistStore.Add("76561198000000005", "Dave", "", out e);
                Assert.True(Listed("76561198000000009", "CAROL"));
                // Dave's entry has an id, so a matching name with another id does not list the
                // player; only entries without an id match by name.
                Assert.False(Listed("76561198000000009", "Dave"));

                BlacklistConfig.MatchByName.Value = false;
                Assert.False(Listed("76561198000000009", "Carol"));
                // Changing the setting in code also rewrites the config file.
                Assert.Contains("MatchByName = false", File.ReadAllText(game.CfgPath));
            }
        }

        [Fact]
        public void AListFileWithStrayTextUnknownKeysAndNumbersStillLoads()
        {
            using (Game game = new Game())
            {
                File.WriteAllText(game.ListPath, "// hand-edited\n{ \"version\": 2, \"owner\": {\"x\": 1},\n \"entries\": [ junk\n"
                    + "  {\"id\":\"76561198000000003\", \"level\": 5, \"name\":\"Tr\\\"udy\\u0021\", \"note\":\"a\\nb\"},\n"
                    + "  {\"name\":\"Zed\"} ]}");
                game.Start();
                Assert.Equal(2, BlacklistStore.Entries.Count);
                Assert.Equal("Tr\"udy!", BlacklistStore.Entries[0].name);
                Assert.Equal("a\nb", BlacklistStore.Entries[0].note);
                Assert.True(Listed("steam:76561198000000003", null));
                // The entry with only a name is kept and matched by name ignoring case, with an
                // empty id.
                Assert.True(Listed("", "zed"));
            }
        }
    }
}
