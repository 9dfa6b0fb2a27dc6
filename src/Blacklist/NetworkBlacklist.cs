/*
 * Keeps an in-memory copy of a ban list published online, together with its pardons and admin ids,
 * and answers ban, pardon and admin lookups from it. PreloadCache fills this copy synchronously
 * from a local cache file. RefreshAsync then downloads on a thread-pool thread, trying a built-in
 * address first and then the configured one, and falls back to the cache file when both fail.
 * Parse is a small hand-written scanner for the expected JSON shape: it builds new collections and
 * swaps them in under the Gate lock, which the lookup methods also take.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;
using System.Threading;
using BepInEx;

namespace CyvaLix.Blacklist
{
    /// <summary>
    /// 云端共享黑名单。
    /// 插件定时拉取公开名单（GET），命中即视为封禁。
    /// 字段：封禁条目 entries、管理员 admins、赦免观察 pardons。
    /// 封禁与赦免都完全来自云端，本地只是缓存。
    /// 任何网络/解析失败都保持上一次成功的结果（fail-open，绝不误封）。
    /// </summary>
    internal static class NetworkBlacklist
    {
        /// <summary>封禁条目（云端下发）。</summary>
        public static readonly List<NetEntry> Entries = new List<NetEntry>();

        /// <summary>赦免观察（云端下发）。strikes 取自历史次数。</summary>
        public static readonly List<Pardon> Pardons = new List<Pardon>();

        /// <summary>管理员 SteamID 集合（大小写不敏感，云端下发 admins）。</summary>
        public static readonly HashSet<string> Admins =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>最近一次成功刷新的时间。</summary>
        public static DateTime LastRefresh = DateTime.MinValue;

        /// <summary>最近一次刷新的错误信息（成功时为空）。</summary>
        public static string LastError = "";

        /// <summary>最近一次刷新的结果摘要（"成功"/失败原因，供诊断输出）。</summary>
        public static string LastResult = "";

        /// <summary>名单状态：
        ///   Ready == true 名单可用；
        ///   Offline == true 当前使用的是本地缓存；
        ///   Ready == false 尚未完成首次读取（放行）。</summary>
        public static bool Ready;
        /// <summary>
        /// Set true by a cache load and set false only by a successful download.
        /// </summary>
        public static bool Offline;

        /// <summary>
        /// Guards Entries, Pardons and Admins. Parse replaces them under this lock, and the lookup
        /// methods read them under it.
        /// </summary>
        private static readonly object Gate = new object();
        /// <summary>
        /// Is 1 while a refresh is queued or running. It is set through Interlocked so that two
        /// callers can't both start a refresh.
        /// </summary>
        private static int _busy;

        /// <summary>
        /// 本地缓存文件，位于 BepInEx/config/summitwatch-netcache.json。
        /// 启动时立刻读取（同步，无网络 IO）并完成一次初始解析；
        /// 后续后台线程如果下载失败，就改用缓存。
        /// </summary>
        private static string CachePath
        {
            get { return System.IO.Path.Combine(BepInEx.Paths.ConfigPath, "summitwatch-netcache.json"); }
        }

        /// <summary>
        /// 同步预读网络名单缓存，不触发任何网络 IO；插件启动时最先调用。
        /// 保证在首次网络拉取完成前，缓存中的封禁就能立刻生效。
        /// </summary>
        public static void PreloadCache()
        {
            try
            {
                // A missing or empty file leaves Ready unchanged, so at startup the lookups keep
                // answering "not banned" until a refresh finishes.
                if (System.IO.File.Exists(CachePath))
                {
                    string cached = System.IO.File.ReadAllText(CachePath, Encoding.UTF8);
                    if (!string.IsNullOrEmpty(cached))
                    {
                        Parse(cached);
                        Offline = true;
                        Ready = true;
                        Plugin.Log.LogInfo("已加载网络名单本地缓存: 封禁 "
                            + Entries.Count + " 条。");
                    }
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("预读网络名单缓存失败: " + ex.Message);
            }
        }

        /// <summary>异步拉取一次（不阻塞主线程，自动防重入）。</summary>
        public static void RefreshAsync()
        {
            if (!BlacklistConfig.EnableNetwork.Value) return;
            // Exchange returns the old value. If that value was already 1, another refresh is in
            // progress and this call returns. The flag is cleared in the finally at the end of the
            // work item. When the network is disabled, the method returns before the flag is
            // touched.
            if (Interlocked.Exchange(ref _busy, 1) == 1) return;
            // 拉取顺序：内置 URL -> 配置中的 URL，任一可用即可。
            string url = BlacklistConfig.NetworkUrl.Value;
            ThreadPool.QueueUserWorkItem(delegate
            {
                string got = null;
                string used = "";
                string[] urls = new string[] {
                    "https://api.cloudlist.example/blacklist",
                    url
                };
                // Addresses are tried in order, and blank ones are skipped. The first response
                // that is non-empty and contains a quoted id key is used. A failed download only
                // records LastError and moves on to the next address.
                foreach (string u in urls)
                {
                    if (string.IsNullOrWhiteSpace(u)) continue;
                    try
                    {
                        using (var wc = new TimeoutWebClient())
                        {
                            wc.Encoding = Encoding.UTF8;
                            string body = wc.DownloadString(u);
                            // A valid list with no entries and no pardons may contain no quoted id
                            // key at all. Such a response is then handled like a failed download.
                            if (!string.IsNullOrEmpty(body) && body.Contains("\"id\""))
                            {
                                got = body;
                                used = u;
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LastError = ex.Message;
                        Plugin.Log.LogWarning("网络黑名单下载失败 [" + u + "]: " + ex.Message);
                    }
                }
                try
                {
                    if (!string.IsNullOrEmpty(got))
                    {
                        Parse(got);
                        // A download with neither entries nor pardons still replaces the in-memory
                        // lists but is not written to the file, so the cache keeps the last
                        // non-empty list.
                        if (Entries.Count > 0 || Pardons.Count > 0)
                        {
                            // Written as UTF-8 without a byte-order mark.
                            try { System.IO.File.WriteAllText(CachePath, got, new UTF8Encoding(false)); }
                            catch (Exception ex) { Plugin.Log.LogWarning("写入网络名单缓存失败: " + ex.Message); }
                        }
                        Offline = false;
                        LastResult = "网络黑名单同步成功：封禁 "
                            + Entries.Count + " 条，赦免观察 "
                            + Pardons.Count + " 条（来源 " + used + "）";
                        Plugin.Log.LogInfo("网络黑名单来源: " + used);
                    }
                    else
                    {
                        // Fallback: the cache file is parsed again. If the file is missing or
                        // empty, the in-memory lists stay as they were.
                        string cached = null;
                        try
                        {
                            if (System.IO.File.Exists(CachePath))
                                cached = System.IO.File.ReadAllText(CachePath, Encoding.UTF8);
                        }
                        catch (Exception ex) { Plugin.Log.LogWarning("读取网络名单缓存失败: " + ex.Message); }
                        if (!string.IsNullOrEmpty(cached))
                        {
                            Parse(cached);
                            Offline = true;
                            LastResult = "网络同步失败，已使用本地缓存（封禁 " + Entries.Count + " 条）";
                            Plugin.Log.LogWarning("网络不可用，已使用本地缓存的网络黑名单。");
                        }
                        else
                        {
                            // LastError holds the message from the last address whose download
                            // threw. If no download threw during this attempt, that message can
                            // come from an earlier refresh.
                            LastResult = "网络同步失败且无本地缓存：" + (LastError ?? "未知错误");
                            Plugin.Log.LogWarning("网络不可用且无缓存，本次未更新网络黑名单。");
                        }
                    }
                    // Ready becomes true after any attempt, even one that loaded nothing. From
                    // then on, lookups run against whatever lists are held, which may be empty.
                    LastRefresh = DateTime.Now;
                    Ready = true;
                }
                finally
                {
                    // Clearing the flag in finally lets the next refresh start even if the block
                    // above throws.
                    Interlocked.Exchange(ref _busy, 0);
                }
            });
        }

        /// <summary>
        /// Returns the text between the first '[' after the first quoted key and its matching ']'.
        /// Example: "admins":["a","b"] gives "a","b". Brackets inside quoted strings are not
        /// counted. It returns null if the key, the '[' or the closing ']' is missing. length is
        /// always 0.
        /// </summary>
        private static string ExtractArray(string text, string key, out int length)
        {
            length = 0;
            // The key is found by a plain ordinal text search anywhere in the text, not by
            // following the JSON structure.
            int ki = text.IndexOf("\"" + key + "\"", StringComparison.Ordinal);
            if (ki < 0) return null;
            int arrStart = text.IndexOf('[', ki);
            if (arrStart < 0) return null;
            int depth = 0, arrEnd = -1;
            bool quoted = false;
            // Scanning starts on the '[' itself, so depth is 1 after it, and the ']' that brings
            // depth back to 0 closes the array. For "admins":["a",["b"]] the depth goes 1, 2, 1, 0
            // and the body is "a",["b"].
            for (int i = arrStart; i < text.Length; i++)
            {
                char c = text[i];
                // Inside quotes, a backslash skips the next character, so an escaped quote doesn't
                // end the string.
                if (quoted) { if (c == '\\') i++; else if (c == '"') quoted = false; }
                else if (c == '"') quoted = true;
                else if (c == '[') depth++;
                else if (c == ']') { depth--; if (depth == 0) { arrEnd = i; break; } }
            }
            if (arrEnd < 0) return null;
            return text.Substring(arrStart + 1, arrEnd - arrStart - 1);
        }

        /// <summary>
        /// Passes the text between each pair of double quotes in the array body to onValue, in
        /// order. For ["a", "b"] it calls onValue with a and then with b. Unquoted items such as
        /// numbers are skipped, and a last quote without a partner ends the scan.
        /// </summary>
        private static void ParseArrayValues(string text, string key, Action<string> onValue)
        {
            string arrBody = ExtractArray(text, key, out _);
            if (arrBody == null) return;
            int p = 0;
            while (true)
            {
                int q1 = arrBody.IndexOf('"', p);
                if (q1 < 0) break;
                int q2 = arrBody.IndexOf('"', q1 + 1);
                if (q2 < 0) break;
                onValue(arrBody.Substring(q1 + 1, q2 - q1 - 1));
                p = q2 + 1;
            }
        }

        /// <summary>
        /// Calls onObject with the inner text of each top-level {...} in the array, braces removed.
        /// Braces inside quoted strings are not counted. An unclosed final object ends the scan.
        /// </summary>
        private static void ParseArrayObjects(string text, string key, Action<string> onObject)
        {
            string arrBody = ExtractArray(text, key, out _);
            if (arrBody == null) return;
            int p = 0;
            while (true)
            {
                // For [{"id":"x"},{"id":"y"}] the first call receives "id":"x" and the second
                // receives "id":"y". Text between objects, such as commas, is skipped by the
                // search for the next '{'.
                int os = arrBody.IndexOf('{', p);
                if (os < 0) break;
                int d = 0, oe = -1;
                bool quoted = false;
                for (int i = os; i < arrBody.Length; i++)
                {
                    char c = arrBody[i];
                    if (quoted) { if (c == '\\') i++; else if (c == '"') quoted = false; }
                    else if (c == '"') quoted = true;
                    else if (c == '{') d++;
                    else if (c == '}') { d--; if (d == 0) { oe = i; break; } }
                }
                if (oe < 0) break;
                onObject(arrBody.Substring(os + 1, oe - os - 1));
                p = oe + 1;
            }
        }

        /// <summary>
        /// 解析云端名单。当前格式：
        ///   {
        ///     "entries": [ { "id":"...", "name":"...", "reason":"...", "added":"...", "platform":"..." } ],
        ///     "admins": [ "sid", ... ],
        ///     "pardons": [ { "id":"...", "until":"...", "strikes":N, ... }, ... ]
        ///   }
        /// 管理员以扁平 ID 数组下发，一个 SteamID 一行。
        /// </summary>
        private static void Parse(string text)
        {
            // All three collections are built outside the lock first, then swapped in below. A
            // missing key gives an empty collection, so a text without "admins" empties the admin
            // set.
            var newEntries = new List<NetEntry>();
            var newPardons = new List<Pardon>();
            var newAdmins = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // 管理员：扁平 ID 数组，一个 SteamID 一行
            ParseArrayValues(text, "admins", s => newAdmins.Add(s));

            // 封禁条目 "entries":[{...}]
            ParseArrayObjects(text, "entries", obj =>
            {
                // Missing fields become empty strings through ReadStr, and an entry is kept even
                // when its id is empty.
                newEntries.Add(new NetEntry
                {
                    id = ReadStr(obj, "id"),
                    name = ReadStr(obj, "name"),
                    reason = ReadStr(obj, "reason"),
                    added = ReadStr(obj, "added"),
                    platform = ReadStr(obj, "platform"),
                });
            });

            // 赦免观察：[{ "id":"...", "until":"...", "strikes":N, ... }]
            ParseArrayObjects(text, "pardons", obj =>
            {
                // strikes is 0 when the field is missing. Only id and until are read by the pardon
                // check.
                newPardons.Add(new Pardon
                {
                    id = ReadStr(obj, "id"),
                    until = ReadStr(obj, "until"),
                    strikes = ReadInt(obj, "strikes"),
                });
            });

            // A reader that takes Gate sees either all of the old lists or all of the new ones,
            // never a mix.
            lock (Gate)
            {
                Entries.Clear();
                Entries.AddRange(newEntries);
                Pardons.Clear();
                Pardons.AddRange(newPardons);
                Admins.Clear();
                foreach (var a in newAdmins)
                    Admins.Add(a);
            }
            Plugin.Log.LogInfo(string.Format(
                "网络黑名单已同步：封禁 {0} 条，赦免观察 {1} 条，管理员 {2} 人。",
                newEntries.Count, newPardons.Count, newAdmins.Count));
        }

        /// <summary>网络名单 id 匹配（统一平台前缀，忽略大小写）；已赦免则放行。</summary>
        public static bool IsNetworkBanned(string steamId)
        {
            // If the network is disabled or no list has been loaded yet, the answer is always not
            // banned. The given id and each entry id are compared ignoring case, after both pass
            // through PlayerIdentity.CanonicalId and Trim.
            if (!IsEnabled || string.IsNullOrEmpty(steamId)) return false;
            string normalized = PlayerIdentity.CanonicalId(steamId).Trim();
            lock (Gate)
            {
                // A live pardon wins over any matching entry. Pardons are matched in canonical form
                // too.
                if (IsPardonedLocked(steamId)) return false;
                // Linear scan over all entries, converting each entry id with CanonicalId on every
                // call.
                foreach (NetEntry e in Entries)
                {
                    if (string.Equals(PlayerIdentity.CanonicalId(e.id).Trim(),
                            normalized, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }
            return false;
        }

        /// <summary>是否处于云端赦免（赦免观察）——已过期则不再用于豁免。</summary>
        public static bool IsPardoned(string steamId)
        {
            if (!IsEnabled || string.IsNullOrEmpty(steamId)) return false;
            lock (Gate) { return IsPardonedLocked(steamId); }
        }

        /// <summary>SteamID 是否为云端管理员（大小写不敏感）。</summary>
        public static bool IsAdmin(string steamId)
        {
            // Unlike the ban and pardon checks, this does not require IsEnabled. The id is only
            // trimmed, not passed through CanonicalId, before the case-insensitive lookup.
            if (string.IsNullOrEmpty(steamId)) return false;
            lock (Gate) { return Admins.Contains(steamId.Trim()); }
        }

        /// <summary>
        /// The caller must hold Gate. Looks for a pardon with the same canonical id whose until
        /// time is still in the future. A matching pardon that has expired or can't be parsed is
        /// skipped and the search goes on, so a later valid pardon for the same id still counts.
        /// </summary>
        private static bool IsPardonedLocked(string steamId)
        {
            foreach (Pardon p in Pardons)
            {
                if (!string.Equals(PlayerIdentity.CanonicalId(p.id.Trim()), PlayerIdentity.CanonicalId(steamId.Trim()), StringComparison.OrdinalIgnoreCase))
                    continue;
                DateTime until;
                // An unparseable or past "until" gives no exemption. It is parsed with the
                // invariant culture, as the list writes it, and compared to local time.
                if (DateTime.TryParse(p.until, CultureInfo.InvariantCulture, DateTimeStyles.None, out until) && DateTime.Now < until)
                    return true; // 赦免宽限期内，不拉黑
            }
            return false;
        }

        public static bool IsEnabled
        {
            // Ready is set by PreloadCache or after the first refresh attempt. Until then, every
            // ban and pardon check answers false.
            get { return BlacklistConfig.EnableNetwork.Value && Ready; }
        }

        /// <summary>
        /// WebClient has no timeout setting of its own, so the request it creates is given one
        /// here. The default of 8000 ms limits each address to about eight seconds.
        /// </summary>
        private sealed class TimeoutWebClient : WebClient
        {
            protected override WebRequest GetWebRequest(Uri uri)
            {
                WebRequest r = base.GetWebRequest(uri);
                r.Timeout = TimeoutMs;
                return r;
            }
            public int TimeoutMs { get; set; }
            public TimeoutWebClient() { TimeoutMs = 8000; }
        }

        /// <summary>
        /// Reads a string value. It finds the quoted key, skips spaces and tabs after the next
        /// colon, and returns empty unless an opening quote follows. Escapes are handled minimally:
        /// \" gives a quote, \n gives a newline, and any other escaped character is kept as itself,
        /// so \t becomes t. For "name": "a\"b" the result is a"b.
        /// </summary>
        private static string ReadStr(string obj, string key)
        {
            int ki = obj.IndexOf("\"" + key + "\"", StringComparison.Ordinal);
            if (ki < 0) return "";
            int colon = obj.IndexOf(':', ki) + 1;
            while (colon < obj.Length && (obj[colon] == ' ' || obj[colon] == '\t')) colon++;
            if (colon >= obj.Length || obj[colon] != '"') return "";
            var sb = new StringBuilder();
            int i = colon + 1;
            while (i < obj.Length)
            {
                char c = obj[i];
                if (c == '\\' && i + 1 < obj.Length)
                {
                    char n = obj[i + 1];
                    if (n == '"') sb.Append('"');
                    else if (n == 'n') sb.Append('\n');
                    else sb.Append(n);
                    i += 2;
                }
                else if (c == '"') break;
                else { sb.Append(c); i++; }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reads an integer. After the colon and any spaces or tabs, it takes a run of minus signs
        /// and digits, so "strikes": 3 gives 3. A missing key, a quoted number, an overflowing
        /// number or any text that int.TryParse rejects gives 0.
        /// </summary>
        private static int ReadInt(string obj, string key)
        {
            int ki = obj.IndexOf("\"" + key + "\"", StringComparison.Ordinal);
            if (ki < 0) return 0;
            int colon = obj.IndexOf(':', ki) + 1;
            while (colon < obj.Length && (obj[colon] == ' ' || obj[colon] == '\t')) colon++;
            int start = colon;
            while (colon < obj.Length && (obj[colon] == '-' || char.IsDigit(obj[colon]))) colon++;
            int n;
            int.TryParse(obj.Substring(start, colon - start), out n);
            return n;
        }
    }
}
