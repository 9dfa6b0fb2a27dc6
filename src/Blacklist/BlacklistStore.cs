/*
 * Keeps the blacklist in memory as a BlacklistFile and persists it as a small JSON document,
 * written and read by hand-written code. Load reads the file, or creates an empty one. Add,
 * RemoveAt and Remove change the list under Gate and then call Save, which writes a temporary file
 * and swaps it in. IsListed answers the manager's lookups, matching canonical ids first and, when
 * MatchByName is on, the names of entries that have no id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using BepInEx;

namespace CyvaLix.Blacklist
{
    // Persisted as summitwatch-blacklist.json in the BepInEx config folder.
    [Serializable]
    public sealed class BlacklistFile
    {
        /// <summary>
        /// BuildJson writes the literal 1 rather than this field, and ParseFile never reads it.
        /// </summary>
        public int version = 1;
        public List<BlacklistEntry> entries = new List<BlacklistEntry>();
    }

    internal static class BlacklistStore
    {
        /// <summary>
        /// Serialises access to _data from any thread that calls the store.
        /// </summary>
        private static readonly object Gate = new object();
        private static BlacklistFile _data = new BlacklistFile();

        public static string FilePath { get; private set; } = "";

        public static IReadOnlyList<BlacklistEntry> Entries
        {
            // Returns the list itself. The lock covers only reading the reference, not later
            // enumeration.
            get { lock (Gate) { return _data.entries; } }
        }

        public static void Load()
        {
            try
            {
                FilePath = Path.Combine(Paths.ConfigPath, "summitwatch-blacklist.json");
                if (File.Exists(FilePath))
                    _data = ParseFile(File.ReadAllText(FilePath, new UTF8Encoding(false)));
                else
                {
                    _data = new BlacklistFile();
                    // When no file exists, an empty one is written immediately.
                    Save();
                }
                Plugin.Log.LogInfo("黑名单加载完成：" + _data.entries.Count + " 条记录。");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("加载黑名单失败: " + ex);
                // After any load failure, the store starts empty in memory.
                _data = new BlacklistFile();
            }
        }

        // Hand-rolled JSON serialiser for the blacklist file.
        private static string Escape(string s)
        {
            // Null and empty both become "", so every field is written as a string and never as
            // null.
            if (string.IsNullOrEmpty(s)) return "";
            StringBuilder sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < 32) sb.Append("\\u" + ((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        private static string BuildJson()
        {
            // Reserves about 128 characters per entry plus a fixed header, so appending rarely has
            // to grow the buffer.
            StringBuilder sb = new StringBuilder(256 + Math.Max(0, _data.entries.Count) * 128);
            sb.Append("{\n  \"version\": 1,\n  \"entries\": [");
            for (int i = 0; i < _data.entries.Count; i++)
            {
                BlacklistEntry e = _data.entries[i];
                sb.Append(i == 0 ? "\n    " : ",\n    ");
                sb.Append("{\"id\":\"").Append(Escape(e.id)).Append('"');
                sb.Append(",\"name\":\"").Append(Escape(e.name)).Append('"');
                // An entry without a stored platform has one derived from its id at write time.
                sb.Append(",\"platform\":\"").Append(Escape(string.IsNullOrEmpty(e.platform) ? PlayerIdentity.PlatformOf(e.id) : e.platform)).Append('"');
                sb.Append(",\"note\":\"").Append(Escape(e.note)).Append('"');
                sb.Append(",\"added\":\"").Append(Escape(e.added)).Append("\"}");
            }
            if (_data.entries.Count > 0) sb.Append('\n');
            sb.Append("  ]\n}\n");
            return sb.ToString();
        }

        private static void SkipWs(string s, ref int p)
        {
            while (p < s.Length && char.IsWhiteSpace(s[p])) p++;
        }

        private static string ReadJsonString(string s, ref int p)
        {
            // Returns "" without moving p when the current character is not an opening quote.
            if (p >= s.Length || s[p] != '"') return "";
            p++;
            StringBuilder sb = new StringBuilder();
            while (p < s.Length)
            {
                char c = s[p++];
                // p ends just past the closing quote. An unterminated string reads to the end of
                // the input.
                if (c == '"') break;
                if (c == '\\' && p < s.Length)
                {
                    char e = s[p++];
                    switch (e)
                    {
                        case '"': sb.Append('"'); break;
                        case '\\': sb.Append('\\'); break;
                        case '/': sb.Append('/'); break;
                        case 'n': sb.Append('\n'); break;
                        case 't': sb.Append('\t'); break;
                        case 'r': sb.Append('\r'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'u':
                            if (p + 3 < s.Length)
                            {
                                int code;
                                if (int.TryParse(s.Substring(p, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                                    sb.Append((char)code);
                                p += 4;
                            }
                            break;
                        // An unknown escape keeps the escaped character itself, so \q reads as q.
                        default: sb.Append(e); break;
                    }
                }
                else sb.Append(c);
            }
            return sb.ToString();
        }

        private static BlacklistFile ParseFile(string s)
        {
            BlacklistFile f = new BlacklistFile();
            if (string.IsNullOrEmpty(s)) return f;
            // The reader is lenient: only the first "entries" key is used, read from its '[' to
            // the first ']' between objects, so a ']' inside a quoted value doesn't end it. Every
            // other key is ignored.
            int at = s.IndexOf("\"entries\"", StringComparison.Ordinal);
            if (at < 0) return f;
            int br = s.IndexOf('[', at);
            int end = s.Length;
            if (br < 0) return f;

            int p = br + 1;
            while (p < end)
            {
                SkipWs(s, ref p);
                if (p >= end || s[p] == ']') break;
                // Stray characters between objects, such as commas, are skipped one at a time.
                if (s[p] != '{') { p++; continue; }
                p++;
                BlacklistEntry e = new BlacklistEntry();
                while (p < end)
                {
                    SkipWs(s, ref p);
                    if (p >= end) break;
                    if (s[p] == '}') { p++; break; }
                    // Characters that can't start a key are skipped. This also lets the loop step
                    // past unquoted values.
                    if (s[p] != '"') { p++; continue; }
                    string key = ReadJsonString(s, ref p);
                    SkipWs(s, ref p);
                    if (p < end && s[p] == ':') p++;
                    SkipWs(s, ref p);
                    // A value that is not a string reads as "" and is left in place; the loop
                    // above skips it one character at a time.
                    string val = (p < end && s[p] == '"') ? ReadJsonString(s, ref p) : "";
                    switch (key)
                    {
                        case "id": e.id = val; break;
                        case "name": e.name = val; break;
                        case "platform": e.platform = val; break;
                        case "note": e.note = val; break;
                        case "added": e.added = val; break;
                    }
                    SkipWs(s, ref p);
                    if (p < end && s[p] == ',') p++;
                }
                // The entry is added even if no known key was found, giving an entry with empty
                // fields.
                f.entries.Add(e);
            }
            return f;
        }

        public static void Save()
        {
            lock (Gate)
            {
                try
                {
                    // Save can run before Load, for example from Add, so the path is filled in
                    // here if it is still empty.
                    if (string.IsNullOrEmpty(FilePath)) FilePath = Path.Combine(Paths.ConfigPath, "summitwatch-blacklist.json");
                    string dir = Path.GetDirectoryName(FilePath);
                    if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                    string json = BuildJson();
                    // The JSON goes to a temporary file first, so a failed write leaves the
                    // existing file untouched.
                    string tmp = FilePath + ".tmp";
                    File.WriteAllText(tmp, json, new UTF8Encoding(false));
                    // A null backup path means File.Replace keeps no backup copy.
                    if (File.Exists(FilePath)) File.Replace(tmp, FilePath, null);
                    else File.Move(tmp, FilePath);
                }
                catch (Exception ex)
                {
                    Plugin.Log.LogWarning("保存黑名单失败: " + ex);
                }
            }
        }

        public static void Reload() { Load(); }

        // ------------------------------------------------------------------ mutation

        public static bool Add(string id, string name, string note, out BlacklistEntry entry)
        {
            bool created;
            lock (Gate)
            {
                // Ids and names are trimmed before matching and storing. The note is kept as
                // given.
                id = (id ?? "").Trim();
                name = (name ?? "").Trim();
                note = note ?? "";
                // Always file under the canonical form of the id.
                string canon = id.Length > 0 ? PlayerIdentity.CanonicalId(id) : "";
                string platform = canon.Length > 0 ? PlayerIdentity.PlatformOf(canon) : "";
                // Matches by canonical id first, then by case-insensitive name regardless of
                // MatchByName. A same-name entry found this way takes the new id when it has none.
                BlacklistEntry existing = FindLocked(canon, name);
                if (existing != null)
                {
                    // An existing entry gets the new id and platform only when an id was supplied.
                    // Its name and note change only when the new values are non-empty.
                    if (canon.Length > 0) { existing.id = canon; existing.platform = platform; }
                    if (!string.IsNullOrEmpty(name)) existing.name = name;
                    if (!string.IsNullOrEmpty(note)) existing.note = note;
                    entry = existing;
                    created = false;
                }
                else
                {
                    entry = new BlacklistEntry(canon, name, note);
                    if (!string.IsNullOrEmpty(platform)) entry.platform = platform;
                    _data.entries.Add(entry);
                    created = true;
                }
            }
            // Save takes Gate itself, so it runs after the lock above is released.
            Save();
            return created;
        }

        public static bool RemoveAt(int index)
        {
            lock (Gate)
            {
                // An index out of range returns false without saving.
                if (index < 0 || index >= _data.entries.Count) return false;
                _data.entries.RemoveAt(index);
            }
            Save();
            return true;
        }

        public static void Remove(BlacklistEntry e) { lock (Gate) { _data.entries.Remove(e); } Save(); }

        // ------------------------------------------------------------------ matching

        // Lock must be held by the caller.
        private static BlacklistEntry FindLocked(string id, string name)
        {
            // Id matches take priority. Each stored id is canonicalised before comparison, so
            // entries stored in another form still match.
            if (!string.IsNullOrEmpty(id))
                foreach (BlacklistEntry e in _data.entries)
                    if (string.Equals(PlayerIdentity.CanonicalId(e.id), id, StringComparison.Ordinal)) return e;
            // A name match counts only when the search or the entry has no id, so two different
            // non-empty ids never merge by name.
            if (!string.IsNullOrEmpty(name))
                foreach (BlacklistEntry e in _data.entries)
                    if (string.Equals(e.name, name, StringComparison.OrdinalIgnoreCase) && (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(e.id))) return e;
            return null;
        }

        // Ids are compared in canonical form (see PlayerIdentity.CanonicalId).
        // Name-only entries match by name.
        public static bool IsListed(string userId, string playerName, out BlacklistEntry match)
        {
            lock (Gate)
            {
                userId = (userId ?? "").Trim();
                playerName = (playerName ?? "").Trim();
                // The id is canonicalised the same way as in Add and FindLocked, so any form of
                // the same id matches.
                string canon = userId.Length > 0 ? PlayerIdentity.CanonicalId(userId) : "";
                if (canon.Length > 0)
                    foreach (BlacklistEntry e in _data.entries)
                        if (string.Equals(PlayerIdentity.CanonicalId(e.id), canon, StringComparison.Ordinal))
                        {
                            match = e;
                            return true;
                        }

                // Name matching is skipped entirely when MatchByName is off or the player name is
                // blank after trimming.
                if (BlacklistConfig.MatchByName.Value && playerName.Length > 0)
                    foreach (BlacklistEntry e in _data.entries)
                    {
                        if (!string.IsNullOrEmpty(e.id)) continue; // an id-keyed entry must match by id
                        if (string.Equals(e.name, playerName, StringComparison.OrdinalIgnoreCase))
                        {
                            match = e;
                            return true;
                        }
                    }
            }
            match = null;
            return false;
        }
    }
}
