/*
 * Translates the English interface text of the SummitWatch and PeakSentinel mods into Chinese in
 * two ways. Apply installs Harmony prefixes on Unity's IMGUI drawing overloads (GUI and
 * GUILayout), which rewrite the string or GUIContent argument through L10n.T before Unity draws
 * it. ScanSentinelWindow handles uGUI text. It locates canvas roots whose TMP_Text or UI.Text
 * content looks like Sentinel's, then caches the text components under them and rewrites each text
 * through DoTranslate with a per-frame cache. DoTranslate adds fixed sentence and suffix
 * replacements for strings the dictionary misses. Shared static state covers the detected
 * assemblies, the root list, the component cache and its timers, and the per-frame cache; all of
 * it is read and written without locking except the caller cache.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace CyvaLix.I18n
{
    /// <summary>
    /// 汉化 PeakSentinel 的 UI。
    ///
    /// Summit Watch 的 UI 是 uGUI 的 TMP_Text；
    /// PeakSentinel 的 UI 是 IMGUI（GUI.Label/GUI.Button/GUI.Toggle/GUI.Window/GUILayout.*）
    /// → 在这些方法的 string / GUIContent 参数上添加 prefix 翻译文本。
    /// </summary>
    internal static class GuiTranslatePatches
    {
        // SW/PS assemblies, detected at Apply time.
        private static Assembly _swAssembly;
        private static Assembly _sentinelAssembly;

        // 诊断日志开关（环境变量 SWCN_DIAG=1 或 BepInEx/config/SWCN_DIAG 文件）
        public static bool Diag = InitDiag();

        /// <summary>
        /// Runs once, from the static field initializer of Diag, so creating or deleting the flag
        /// file later has no effect until the process restarts.
        /// </summary>
        private static bool InitDiag()
        {
            try
            {
                // Only the exact value "1" enables diagnostics; any other value falls through to
                // the file check.
                if (Environment.GetEnvironmentVariable("SWCN_DIAG") == "1") return true;
                // Only whether the file exists matters; its contents are never read. Any exception
                // from the environment or file lookup disables diagnostics rather than failing
                // type initialization.
                string cfgFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BepInEx", "config", "SWCN_DIAG");
                return File.Exists(cfgFile);
            }
            catch { return false; }
        }

        private static int _diagCalls;
        private static int _diagHits;
        private static int _gsDrawCalls;
        private static int _prefixStringCalled;
        private static int _prefixContentCalled;

        /// <summary>安装 IMGUI 汉化补丁。</summary>
        public static void Apply(Harmony harmony)
        {
            try
            {
                // Assemblies are matched by simple name and only among those already loaded when
                // Apply runs; a mod loaded later stays null here.
                foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    string name = asm.GetName().Name;
                    if (name == "SummitWatch") _swAssembly = asm;
                    if (name == "PeakSentinel") _sentinelAssembly = asm;
                }
                // Patching is skipped only when neither assembly is present; with either one
                // found, every overload below is patched.
                if (_swAssembly == null && _sentinelAssembly == null)
                {
                    Plugin.Log.LogWarning("未找到 SummitWatch / PeakSentinel 程序集，汉化补丁未安装。");
                    return;
                }

                // These local aliases only shorten the exact parameter lists below; each array
                // must match one real Unity overload for AccessTools.Method to resolve it.
                Type gui = typeof(GUI);
                Type gl = typeof(GUILayout);
                Type style = typeof(GUIStyle);
                Type opts = typeof(GUILayoutOption[]);
                Type rect = typeof(Rect);
                Type str = typeof(string);
                Type guic = typeof(GUIContent);
                Type intT = typeof(int);
                Type winFn = typeof(GUI.WindowFunction);
                Type boolT = typeof(bool);

                // PeakSentinel 使用 GUILayout.Button 绘制 Tab 按钮和 Feedback 按钮（IMGUI）。
                Patch(harmony, gl, "Label", new Type[] { str, style, opts });             // GUILayout.Label("v", GUIStyle, GUILayoutOption[])
                // Every overload patched here is a global Unity method, so the prefix rewrites
                // text for every IMGUI caller in the game, not only the two mods.
                Patch(harmony, gl, "Label", new Type[] { str, opts });                     // GUILayout.Label("v", GUILayoutOption[])
                Patch(harmony, gl, "Button", new Type[] { str, style, opts });             // GUILayout.Button("v", GUIStyle, GUILayoutOption[])
                Patch(harmony, gl, "Button", new Type[] { str, opts });                    // GUILayout.Button("v", GUILayoutOption[])（Tab 页 Button）
                Patch(harmony, gl, "Toggle", new Type[] { boolT, str, style, opts });      // GUILayout.Toggle(true, "v", GUIStyle, GUILayoutOption[])
                Patch(harmony, gl, "Toggle", new Type[] { boolT, str, opts });             // GUILayout.Toggle(true, "v", GUILayoutOption[])（Tab Toggle）
                Patch(harmony, gui, "Toggle", new Type[] { rect, boolT, str, style });     // GUI.Toggle(Rect, bool, "v", GUIStyle)
                Patch(harmony, gui, "Toggle", new Type[] { rect, boolT, str });            // GUI.Toggle(Rect, bool, "v")
                // GUILayout.Window(int, Rect, WindowFunction, string, GUIStyle, GUILayoutOption[]) in this build.
                Patch(harmony, gl, "Window", new Type[] { intT, rect, winFn, str, style, opts });
                // If harmony.Patch throws for any overload, the exception reaches the catch at the
                // end of Apply and all later overloads in this list stay unpatched.
                Patch(harmony, gui, "Window", new Type[] { intT, rect, winFn, str, style });
                Patch(harmony, gui, "Window", new Type[] { intT, rect, winFn, str });
                Patch(harmony, gui, "Box", new Type[] { rect, str, style });
                Patch(harmony, gui, "Label", new Type[] { rect, str, style });
                Patch(harmony, gui, "Label", new Type[] { rect, str });
                // The GUIContent overloads go through PatchContent because their text sits inside
                // an object rather than in a string parameter named text.
                PatchContent(harmony, gl, "Label", new Type[] { guic, style, opts });
                PatchContent(harmony, gl, "Label", new Type[] { guic, opts });
                PatchContent(harmony, gl, "Button", new Type[] { guic, style, opts });
                PatchContent(harmony, gl, "Button", new Type[] { guic, opts });
                PatchContent(harmony, gl, "Toggle", new Type[] { boolT, guic, style, opts });
                PatchContent(harmony, gl, "Toggle", new Type[] { boolT, guic, opts });
                PatchContent(harmony, gui, "Label", new Type[] { rect, guic, style });
                PatchContent(harmony, gui, "Label", new Type[] { rect, guic });
                PatchContent(harmony, gui, "Button", new Type[] { rect, guic, style });
                PatchContent(harmony, gui, "Button", new Type[] { rect, guic });
                PatchContent(harmony, gui, "Toggle", new Type[] { rect, boolT, guic, style });
                PatchContent(harmony, gui, "Toggle", new Type[] { rect, boolT, guic });
                PatchContent(harmony, gui, "Window", new Type[] { intT, rect, winFn, guic, style });
                PatchContent(harmony, gui, "Box", new Type[] { rect, guic, style });
                // GUI.Button(rect, string), GUI.RepeatButton(rect, string, GUIStyle) and GUI.RepeatButton(rect, GUIContent, GUIStyle).
                Patch(harmony, gui, "Button", new Type[] { rect, str });
                Patch(harmony, gui, "RepeatButton", new Type[] { rect, str, style });
                Patch(harmony, gui, "RepeatButton", new Type[] { rect, str });
                PatchContent(harmony, gui, "RepeatButton", new Type[] { rect, guic, style });
                PatchContent(harmony, gui, "RepeatButton", new Type[] { rect, guic });
                Plugin.Log.LogInfo("[汉化] PeakSentinel uGUI 翻译采用窗口子树扫描模式（无 setter 补丁开销）。");

                Plugin.Log.LogInfo("Summit Watch 界面汉化补丁已安装（面板/资料/迷你悬浮窗/提示/弹窗）。");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("汉化补丁应用失败: " + ex);
            }
        }

        private static void Patch(Harmony harmony, Type type, string name, Type[] args)
        {
            // A null result means this Unity build lacks that exact signature; the overload is
            // logged and skipped so the other patches still install.
            MethodInfo mi = AccessTools.Method(type, name, args);
            if (mi == null)
            {
                Plugin.Log.LogWarning("找不到待汉化的 IMGUI 方法: " + type.Name + "." + name);
                return;
            }
            // Harmony binds Prefix's ref string text to the target parameter named text, so every
            // overload patched through here must name its string parameter text.
            harmony.Patch(mi,
                prefix: new HarmonyMethod(typeof(GuiTranslatePatches), nameof(Prefix)));
            if (Diag) Plugin.Log.LogInfo("[DIAG] 已补丁目标: " + mi.DeclaringType.FullName + "." + mi.Name + " token=0x" + mi.MetadataToken.ToString("X"));
        }

        // GUIContent overloads share names with the string overloads; pass
        // explicit arg types to Method so AccessTools resolves them.
        private static void PatchContent(Harmony harmony, Type type, string name, Type[] args)
        {
            // Same resolution as Patch, but without the diagnostic log after a successful patch.
            MethodInfo mi = AccessTools.Method(type, name, args);
            if (mi == null)
            {
                Plugin.Log.LogWarning("找不到待汉化的 IMGUI(GUIContent) 方法: " + type.Name + "." + name);
                return;
            }
            // PrefixContent reads the arguments through __args, so it works whatever the
            // GUIContent parameter is called.
            harmony.Patch(mi,
                prefix: new HarmonyMethod(typeof(GuiTranslatePatches), nameof(PrefixContent)));
        }

        /// <summary>
        /// Patches every public static method of the given type that takes a string or GUIContent.
        /// A method with both gets PrefixContent, and one with only a string gets Prefix, which
        /// still needs a parameter named text.
        /// </summary>
        private static void BrutePatchAll(Harmony harmony, Type type)
        {
            int patched = 0;
            int skipped = 0;
            foreach (MethodInfo mi in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                ParameterInfo[] pi = mi.GetParameters();
                bool hasStr = false;
                bool hasGuiContent = false;
                foreach (var p in pi)
                {
                    if (p.ParameterType == typeof(string)) hasStr = true;
                    if (p.ParameterType == typeof(GUIContent)) hasGuiContent = true;
                }
                // Methods with neither parameter type are counted as skipped; failures inside
                // harmony.Patch are swallowed and counted in neither total.
                if (!hasStr && !hasGuiContent) { skipped++; continue; }
                try
                {
                    // 含 GUIContent 参数的方法用 PrefixContent，否则用 Prefix。
                    if (hasGuiContent)
                    {
                        harmony.Patch(mi,
                            prefix: new HarmonyMethod(typeof(GuiTranslatePatches), nameof(PrefixContent)));
                    }
                    else
                    {
                        harmony.Patch(mi,
                            prefix: new HarmonyMethod(typeof(GuiTranslatePatches), nameof(Prefix)));
                    }
                    patched++;
                }
                catch { }
            }
            Plugin.Log.LogInfo("[汉化] 暴力补丁 " + type.Name + ": 成功 " + patched + " 个方法, 跳过 " + skipped);
        }

        /// <summary>
        /// Maps raw text to its translation for the current frame only; it is cleared whenever
        /// Time.frameCount changes.
        /// </summary>
        private static readonly Dictionary<string, string> _frameCache = new Dictionary<string, string>();
        private static int _lastFrame = -1;

        /// <summary>
        /// Caches DoTranslate results within one frame, so a label drawn many times in a frame is
        /// translated once. For example, 600 distinct strings in a frame fill the cache with the
        /// first 500; the other 100 are recomputed on each request.
        /// </summary>
        private static string TranslateCached(string raw)
        {
            int frame = Time.frameCount;
            if (frame != _lastFrame)
            {
                _frameCache.Clear();
                _lastFrame = frame;
            }
            string cached;
            if (_frameCache.TryGetValue(raw, out cached)) return cached;
            string result = DoTranslate(raw);
            // The 500-entry cap bounds memory for one frame; strings seen after the cap is reached
            // are still translated, just not stored.
            if (_frameCache.Count < 500) _frameCache[raw] = result;
            return result;
        }

        /// <summary>
        /// 提取从 "→" 开始的效果后缀并翻译。
        /// 没有后缀时返回空串。
        /// </summary>
        private static string SuffixOf(string v)
        {
            // Without an arrow the suffix is empty, so the prefix rewrites further down add only a
            // trailing space. Example: "If on: the builder is logged; Block: ... → protects only
            // you" yields "→ 仅保护你".
            int arrow = v.IndexOf("→");
            if (arrow < 0) return "";
            return v.Substring(arrow)
                .Replace("→ protects only you", "→ 仅保护你")
                .Replace("→ protects everyone", "→ 保护所有人")
                .Replace("→ does nothing now: you are not the host", "→ 当前不生效：你不是主机")
                .Replace("(as host: protects everyone)", "（作为主机：保护所有人）")
                .Replace("→ only writes to the log", "→ 仅记录到日志");
        }

        /// <summary>
        /// Returns the value unchanged when it already contains CJK characters. Otherwise it strips
        /// rich-text tags, collapses whitespace, looks the text up with L10n.T, falls back to
        /// sentence replacements for known Sentinel patterns, and finally applies the short phrase
        /// replacements to every result.
        /// </summary>
        private static string DoTranslate(string value)
        {
            // Null and empty strings are returned as they are, so callers never see null turned
            // into empty.
            if (string.IsNullOrEmpty(value)) return value;
            // 已含 CJK 则跳过翻译
            for (int ci = 0; ci < value.Length; ci++)
            {
                char cc = value[ci];
                // U+4E00 to U+9FFF is the CJK Unified Ideographs block; one such character marks
                // the text as already translated, which stops repeated scans from reprocessing
                // their own output.
                if (cc >= 0x4E00 && cc <= 0x9FFF) return value;
            }

            // The tag stripping below changes only the lookup key and working copy. Any tags in
            // the original are lost from the returned text even when nothing matches, e.g.
            // "<b>Log</b>" with no dictionary entry comes back as "Log".
            string core = value;
            if (core.IndexOf('<') >= 0)
                core = _tagRegex.Replace(core, "");
            bool hasWhitespace = false;
            for (int w = 0; w < core.Length; w++)
            {
                char ch = core[w];
                // The costly regex is used only for newlines, tabs, carriage returns or two spaces
                // in a row. "Show  notices\n" becomes "Show notices", while "Show notices" is left
                // to skip the regex.
                if (ch == '\n' || ch == '\r' || ch == '\t' || (ch == ' ' && w + 1 < core.Length && core[w + 1] == ' '))
                { hasWhitespace = true; break; }
            }
            if (hasWhitespace)
                core = System.Text.RegularExpressions.Regex.Replace(core, @"\s+", " ").Trim();
            // An unchanged result from L10n.T is taken as a dictionary miss, which opens the
            // pattern fallback below.
            string inner = L10n.T(core);

            // 字典未命中时，只对已识别的模式做逐段替换
            if (inner == core && (core.Contains("If on:") || core.Contains("→") ||
                core.StartsWith("Glitched:") || core.StartsWith("Any%:") ||
                core.Contains("self-check:") ||
                core.Contains("another mod patches")))
            {
                // The replacements run in a fixed order. Full sentences with semicolons come
                // first, then the colon variants, then the arrow suffixes and stand-alone lines.
                // The prefix rewrites at the end only fire if the text still begins with the
                // English prefix after all of those.
                string s = core;
                // === 长段匹配（原地替换含效果部分）===
                if (s.StartsWith("If on: the attacker"))
                    s = s.Replace("If on: the attacker is logged; Block: the command does nothing on your side, others are safe only with their own Sentinel",
                        "开启后：攻击者被记录；拦截：该指令在你这边无效，其他人需要自己的哨兵才安全");
                if (s.StartsWith("If on: the player is logged"))
                    s = s.Replace("If on: the player is logged; Block: the forced action does not happen on your side",
                        "开启后：该玩家被记录；拦截：强制动作在你这边不发生");
                if (s.StartsWith("If on: the non-host is logged"))
                    s = s.Replace("If on: the non-host is logged; Block: the event does not happen on your side, others need their own Sentinel",
                        "开启后：非主机被记录；拦截：该事件在你这边不发生，其他人需要自己的哨兵");
                if (s.StartsWith("If on: the spawner is logged"))
                    s = s.Replace("If on: the spawner is logged; Block: not created on your side: as host they are removed for everyone",
                        "开启后：生成者被记录；拦截：在你这边不生成；作为主机会为所有人移除");
                // === 各开关说明段 ===
                s = s.Replace("If on: cheat item spawns and forged pickups are refused, the item is never created",
                    "开启后：作弊物品生成和伪造拾取物将被拒绝，物品不会被创建");
                // Each Replace is a no-op when its sentence is absent, so one string can pick up
                // several of these in sequence.
                s = s.Replace("If on: your own spawner keeps working", "开启后：你自己的生成器继续工作");
                s = s.Replace("If on: an item forced into your hands is removed from your inventory",
                    "开启后：强制塞给你的物品会从背包移除");
                s = s.Replace("If on: every enabled check also runs on your own commands, spawns, flight, stamina, effects, markers and name",
                    "开启后：所有启用的检测也会运行在你自己的指令、生成、飞行、体力、效果、标记和名称上");
                s = s.Replace("If on: the attacker is logged: Block: the command does nothing on your side, others are safe only with their own Sentinel",
                    "开启后：攻击者被记录；拦截：该指令在你这边无效，其他人需要自己的哨兵才安全");
                s = s.Replace("If on: the player is logged: Block: the forced action does not happen on your side",
                    "开启后：该玩家被记录；拦截：强制动作在你这边不发生");
                s = s.Replace("If on: the non-host is logged: Block: the event does not happen on your side, others need their own Sentinel",
                    "开启后：非主机被记录；拦截：该事件在你这边不发生，其他人需要自己的哨兵");
                s = s.Replace("If on: off: you are revived and the reviver is only logged",
                    "开启后/关闭：你被复活，复活者仅被记录");
                s = s.Replace("If on: the spawner is logged: Block: not created on your side: as host they are removed for everyone",
                    "开启后：生成者被记录；拦截：在你这边不生成；作为主机会为所有人移除");
                s = s.Replace("If on: flyers are logged: Snap back: the flyer is teleported back and knocked down for everyone",
                    "开启后：飞行者被记录；拉回：飞行者被传送回原位并对所有人击倒");
                s = s.Replace("If on: players whose stamina never goes down are logged",
                    "开启后：体力不下降的玩家被记录");
                s = s.Replace("If on: protection or stamina effects with no source are logged",
                    "开启后：无来源的保护或体力效果被记录");
                s = s.Replace("If on: players with a fake name or someone else's Steam ID are logged",
                    "开启后：使用假名称或他人 Steam ID 的玩家被记录");
                s = s.Replace("If on: Cherry, Atlas and PEAK-MX users are logged: Kick: they are kicked from the room",
                    "开启后：Cherry、Atlas 和 PEAK-MX 用户被记录；踢出：他们被踢出房间");
                s = s.Replace("If on: a player flying around and knocking you away is snapped back to where they really are, on your side: also the Resync button in Players (on your own row it resyncs you for everyone)",
                    "开启后：在你这边飞来飞去把你推开的玩家会被拉回真实位置；玩家页的重新同步按钮也会生效");
                s = s.Replace("If on: if someone takes the host from you, you take it back at once: Kick the thief: they are kicked",
                    "开启后：如果有人从你手里抢走主机，你立即夺回；踢出抢夺者：他们会被踢出");
                s = s.Replace("If on: kicks from others do not knock or push you: with the right box honest kicks still work",
                    "开启后：其他人的踢出不会让你倒地或推你；勾选右侧时正常踢出仍有效");
                s = s.Replace("If on: anyone kicked while kicks are off in the run is stood back up (the push still lands)",
                    "开启后：本局踢出关闭时被踢的人会被扶起（推挤仍然生效）");
                s = s.Replace("If on: also stands up players kicked honestly while kicks are on",
                    "开启后：即使踢出开启也扶起正常被踢的玩家");
                s = s.Replace("If on: the protection of everyone also works while you are not the host",
                    "开启后：即使你不是主机，保护所有人也生效");
                s = s.Replace("If on: a pick-up while you are awake is refused and dropped for everyone: carrying you when you are passed out still works",
                    "开启后：你清醒时被背起会被拒绝并对所有人放下；你昏迷时被背仍然有效");
                s = s.Replace("If on: a sacrifice with a ritual dagger is refused, you stay alive: the others still get the dagger's buff",
                    "开启后：仪式匕首献祭会被拒绝，你存活；其他人仍获得匕首增益");
                // "→ protects only you" 等独立后缀
                s = s.Replace("→ protects only you", "→ 仅保护你");
                // These run before the prefix rewrites, so by the time SuffixOf is called the
                // arrow suffix is often already Chinese and its own replacements change nothing.
                s = s.Replace("→ protects everyone", "→ 保护所有人");
                s = s.Replace("→ does nothing now: you are not the host", "→ 当前不生效：你不是主机");
                s = s.Replace("(as host: protects everyone)", "（作为主机：保护所有人）");
                s = s.Replace("(as host: protects everyone", "（作为主机：保护所有人");
                s = s.Replace("→ only writes to the log", "→ 仅记录到日志");

                // 独立的长行
                s = s.Replace("Taking control of another player's character", "接管其他玩家的角色");
                // Both the ASCII apostrophe and the typographic apostrophe variants are listed
                // because the replacement is an exact ordinal match.
                s = s.Replace("Taking control of another player’s character", "接管其他玩家的角色");
                s = s.Replace("Building with someone else's item or build spam (flags...)", "使用他人物品建造或刷屏建造（仅标记）");
                s = s.Replace("Building with someone else’s item or build spam (flags...)", "使用他人物品建造或刷屏建造（仅标记）");
                s = s.Replace("Network flood: too many commands or spawns per second (lag and crash cheats)", "网络洪水：每秒过多指令或生成（卡顿和崩溃作弊）");
                s = s.Replace("Mute them", "静音他们");

                // 剩余未整段替换的说明：按前缀整体改写并保留效果后缀
                if (s.StartsWith("If on: the spawner is logged;"))
                    s = "开启后：生成者被记录；拦截：在你这边不生成；作为主机会为所有人移除 " + SuffixOf(s);
                // Each rewrite keeps only the arrow suffix from the original. Any text between the
                // matched prefix and the arrow is replaced by the fixed Chinese sentence, e.g. "If
                // on: the builder is logged; Block: X → protects everyone" becomes the builder
                // sentence, a space and "→ 保护所有人".
                if (s.StartsWith("If on: the player is logged; Block: the object"))
                    s = "开启后：该玩家被记录；拦截：物体在你这边不被破坏 " + SuffixOf(s);
                if (s.StartsWith("If on: the player is logged; Block: the takeover"))
                    s = "开启后：该玩家被记录；拦截：接管在你这边被忽略 " + SuffixOf(s);
                if (s.StartsWith("If on: the builder is logged;"))
                    s = "开启后：建造者被记录；拦截：建造在你这边不显示 " + SuffixOf(s);
                if (s.StartsWith("If on: the flooder is logged;"))
                    s = "开启后：洪水发送者被记录；静音：本次会话中他们发送的一切都被忽略，包括语音 " + SuffixOf(s);
                if (s.StartsWith("If on: flyers are logged;"))
                    s = "开启后：飞行者被记录；拉回：飞行者被传送回原位并对所有人击倒 " + SuffixOf(s);
                if (s.StartsWith("If on: protection or stamina effects"))
                    s = "开启后：无来源的保护或体力效果被记录 " + SuffixOf(s);
                if (s.StartsWith("If on: Cherry, Atlas and PEAK-MX"))
                    s = "开启后：Cherry、Atlas 和 PEAK-MX 用户被记录；踢出：他们被踢出房间 " + SuffixOf(s);
                if (s.StartsWith("If on: a player flying around"))
                    s = "开启后：在你这边飞来飞去把你推开的玩家会被拉回真实位置；玩家页的重新同步按钮也会生效 " + SuffixOf(s);
                if (s.StartsWith("If on: if someone takes the host"))
                    s = "开启后：如果有人从你手里抢走主机，你立即夺回；踢出抢夺者：他们会被踢出 " + SuffixOf(s);
                if (s.StartsWith("If on: kicks from others"))
                    s = "开启后：其他人的踢出不会让你倒地或推你；勾选右侧时正常踢出仍有效 " + SuffixOf(s);
                if (s.StartsWith("If on: a pick-up while you are awake"))
                    s = "开启后：你清醒时被背起会被拒绝并对所有人放下；你昏迷时被背仍然有效 " + SuffixOf(s);
                if (s.StartsWith("If on: a sacrifice with a ritual dagger"))
                    s = "开启后：仪式匕首献祭会被拒绝，你存活；其他人仍获得匕首增益 " + SuffixOf(s);

                // === Glitched/Any% 段的长段匹配 ===
                if (s.StartsWith("Glitched: flight and speed checks"))
                    s = "Glitched：关闭你自己的飞行和速度检测（普通和快速飞行、仙人掌投掷），关闭摔伤检测（滑翔休息取消摔伤）。运气、完整性、体力、日志和报告保持开启。";
                // Glitched and Any% descriptions are replaced wholesale once their opening words
                // match, so the rest of the English sentence is not checked.
                if (s.StartsWith("Any%: like Glitched"))
                    s = "Any%：类似 Glitched（大炮漏洞、出界），关闭你自己的飞行、速度和摔伤检测。运气、完整性、体力、日志和报告保持开启。";
                s = s.Replace("Banned players (kicked on join while you host):", "封禁玩家（你当主机时进房即踢出）：");
                s = s.Replace("Peak Sentinel (Peak Sentinel)", "Peak 哨兵（Peak 哨兵）");
                s = s.Replace("Tools that help speedrun moderators check a run. Everything is off until you tick it. Chests and map items are rolled by the host, so luck works only while you are the host.", "帮助速通审核员检查一局的工具。所有项默认关闭，勾选后才生效。宝箱和地图物品由主机决定，所以运气只在你当主机时生效。");
                s = s.Replace("NMG: every check on. Cactus Grapple and the Shroomalloon combo with a balloon bunch are allowed here, report a false flight alarm if one shows.", "NMG：所有检测开启。仙人掌抓钩和蘑菇球加气球束组合在此允许，如果误报飞行警报请报告。");
                s = s.Replace("self-check: speedrun check: another mod patches randomness:", "自检：速通检测：另一个模组补丁了随机数：");
                s = s.Replace("another mod patches randomness:", "另一个模组补丁了随机数：");
                s = s.Replace("(your own action, only a warning; nothing was blocked)", "（你自己的操作，仅警告：未拦截任何内容）");
                s = s.Replace("(your own action, only a warning: nothing was blocked)", "（你自己的操作，仅警告：未拦截任何内容）");
                s = s.Replace("Alerts in this attempt:", "本次尝试的警报：");
                // Whatever survived the fallback becomes the result, even if nothing was replaced.
                inner = s;
            }

            // These phrase replacements apply to every result, including dictionary hits and
            // fallback output, so leftover English fragments inside longer text are also
            // converted.
            var r = inner.Replace("protects only you", "仅保护你")
                .Replace("protects everyone", "保护所有人")
                .Replace("not needed while you are the host", "你是主机时无需此项")
                .Replace("only writes to the log", "仅记录到日志");
            r = r.Replace("you are the host: the lobby is protected by your Peak Sentinel", "你是主机：大厅已由你的 Peak 哨兵保护")
                .Replace("got the airport 'Passport'", "获得机场通行证")
                .Replace("got the airport ‘Passport’", "获得机场通行证")
                .Replace("self-check: is a PEAK-MX cheat user", "自检：是 PEAK-MX 作弊用户")
                .Replace("(your own action, only a warning: nothing was blocked)", "（你自己的操作，仅警告：未拦截任何内容）")
                .Replace("(your own action, only a warning; nothing was blocked)", "（你自己的操作，仅警告：未拦截任何内容）");
            // When nothing matched anywhere the returned string may still differ from the input,
            // because of the tag stripping and whitespace collapsing above.
            return r;
        }

        // --- Sentinel 窗口 uGUI 翻译（子树扫描）---

        private static PropertyInfo _tmpTextProp;
        /// <summary>
        /// Resolved by name on first scan so the code runs whether or not TextMeshPro or uGUI Text
        /// is loaded; null means that type is absent.
        /// </summary>
        private static Type _tmpType;
        private static Type _uiTextType;
        private static PropertyInfo _uiTextProp;
        /// <summary>
        /// Text components under the current roots, rebuilt at most every two seconds or right
        /// after roots are rediscovered; null forces a rebuild.
        /// </summary>
        private static Component[] _cachedComps;
        /// <summary>
        /// Unscaled-time deadlines, so pausing the game or changing the time scale does not stall
        /// discovery or cache rebuilds.
        /// </summary>
        private static float _nextDiscovery;
        private static float _nextCacheRebuild;
        private static Type _canvasType;
        /// <summary>
        /// Limits exception logging to the first failure for the whole session, since the scan may
        /// run every frame.
        /// </summary>
        private static bool _loggedError = false;

        /// <summary>
        /// 逐帧扫描子树，翻译 Sentinel 根节点下的 TMP / Text 文本。
        /// 每 5 秒重新搜索一次根节点，每 2 秒重建一次组件缓存。
        /// </summary>
        public static void ScanSentinelWindow()
        {
            // Each call checks the localization switch and lazily resolves the text types. It then
            // prunes dead roots, rediscovers roots when none remain or five seconds have passed,
            // and returns early unless some root is active in the hierarchy. Only after that does
            // it rewrite every cached component whose text changes.
            try
            {
                // Checked on each call, so turning localization off stops further rewrites, though
                // texts already rewritten stay in Chinese.
                if (!CyvaLix.Blacklist.BlacklistConfig.LocalizationEnabled.Value) return;
                // 通过反射获取 TMP_Text 或 UnityEngine.UI.Text
                if (_tmpType == null)
                {
                    _tmpType = AccessTools.TypeByName("TMPro.TMP_Text");
                    _uiTextType = AccessTools.TypeByName("UnityEngine.UI.Text");
                    if (_tmpType != null) _tmpTextProp = _tmpType.GetProperty("text");
                    if (_uiTextType != null) _uiTextProp = _uiTextType.GetProperty("text");
                    // With neither text type available the method returns here on every call,
                    // since _tmpType stays null and this block reruns.
                    if (_tmpType == null && _uiTextType == null) return;
                }
                // 移除已销毁的根节点
                PruneDestroyedRoots();
                // Only discover roots periodically or when we have none.
                if (_roots.Count == 0 || Time.unscaledTime >= _nextDiscovery)
                {
                    // The deadline is set before discovery, so an empty result still waits five
                    // seconds unless the root list is empty, which retries on the next call.
                    _nextDiscovery = Time.unscaledTime + 5f;
                    DiscoverRoots();
                    if (_roots.Count == 0) return;
                    // New roots may contain different components, so the cache is dropped and
                    // rebuilt below.
                    _cachedComps = null; // force rebuild
                }

                // Inactive windows are skipped entirely, which avoids reading text from hidden
                // panels each frame.
                bool anyActive = false;
                foreach (var r in _roots)
                {
                    if (r != null && r.gameObject.activeInHierarchy) { anyActive = true; break; }
                }
                if (!anyActive) return;

                if (_cachedComps == null)
                {
                    RebuildComponentCache();
                }
                else if (Time.unscaledTime >= _nextCacheRebuild)
                {
                    RebuildComponentCache();
                }

                // An empty cache means the roots hold no text components; nothing is written.
                if (_cachedComps == null || _cachedComps.Length == 0) return;

                for (int q = 0; q < _cachedComps.Length; q++)
                {
                    Component tmp = _cachedComps[q];
                    if (tmp == null) continue;
                    // 使用正确的属性进行翻译（TMP.text 或 Text.text）
                    PropertyInfo prop = (_uiTextType != null && _uiTextType.IsInstanceOfType(tmp))
                        ? _uiTextProp : _tmpTextProp;
                    // The UI.Text property is chosen only for UI.Text instances; everything else
                    // is assumed to be TMP_Text, which matches how the cache was filled.
                    if (prop == null) continue;
                    // Reading through reflection on each component each call; Unity's overloaded
                    // null check above has already skipped destroyed components.
                    string val = (string)prop.GetValue(tmp, null);
                    // Texts already containing CJK are skipped here as well, so translated labels
                    // are not sent to the cache again.
                    if (string.IsNullOrEmpty(val) || HasCjk(val)) continue;
                    // The setter runs only when the translation differs, which avoids marking
                    // unchanged text components dirty every frame.
                    string outVal = TranslateCached(val);
                    if (outVal != val)
                        prop.SetValue(tmp, outVal, null);
                }
            }
            catch (Exception ex)
            {
                // Only the first exception is logged; later ones in the same session are swallowed
                // silently.
                if (!_loggedError)
                {
                    _loggedError = true;
                    Plugin.Log.LogWarning("[汉化] ScanSentinelWindow 异常: " + ex);
                }
            }
        }

        /// <summary>
        /// Uses the same CJK Unified Ideographs range as DoTranslate, so both agree on what counts
        /// as already translated.
        /// </summary>
        private static bool HasCjk(string s)
        {
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c >= 0x4E00 && c <= 0x9FFF) return true;
            }
            return false;
        }

        private static void PruneDestroyedRoots()
        {
            // Iterates backwards so RemoveAt does not shift an unvisited entry into the current
            // index.
            for (int i = _roots.Count - 1; i >= 0; i--)
            {
                // Unity overloads == so a destroyed Transform compares equal to null and is
                // removed here.
                if (_roots[i] == null || _roots[i].gameObject == null)
                    _roots.RemoveAt(i);
            }
        }

        /// <summary>
        /// 扫描所有 TMP_Text/Text 实例，按对象名或文本内容找出 Sentinel 界面，
        /// 并记录其最外层 canvas 根节点。
        /// </summary>
        private static void DiscoverRoots()
        {
            // Discovery replaces the whole root list rather than merging, so a window that no
            // longer matches drops out.
            _roots.Clear();
            if (_canvasType == null)
                _canvasType = AccessTools.TypeByName("UnityEngine.Canvas");

            // Neither text type is known yet when this is reached before ScanSentinelWindow's lazy
            // setup, so there is nothing to search.
            if (_tmpType == null && _uiTextType == null) return;
            Array all = null;
            // Try TMP_Text first, fall back to UnityEngine.UI.Text if none found.
            if (_tmpType != null) all = UnityEngine.Object.FindObjectsOfType(_tmpType);
            if (all == null || all.Length == 0)
            {
                if (_uiTextType != null) all = UnityEngine.Object.FindObjectsOfType(_uiTextType);
            }
            if (all == null) return;

            foreach (object obj in all)
            {
                Component c = obj as Component;
                if (c == null) continue;
                GameObject go = c.gameObject;
                if (go == null) continue;
                // Objects without a valid scene, such as prefab assets returned by the search, are
                // skipped so they never become roots.
                if (!go.scene.IsValid()) continue; // skip prefab templates
                // Name match OR text content match.
                bool match = (go.name ?? "").IndexOf("Sentinel", StringComparison.OrdinalIgnoreCase) >= 0;
                // Falls back to reading the text only when the object name does not contain
                // "Sentinel", which avoids a reflection read for name matches.
                if (!match)
                {
                    PropertyInfo prop = (_uiTextType != null && _uiTextType.IsInstanceOfType(c))
                        ? _uiTextProp : _tmpTextProp;
                    string text = prop != null ? (string)prop.GetValue(c, null) : null;
                    match = !string.IsNullOrEmpty(text) && ContainsSentinelText(text);
                }
                if (match)
                {
                    // All matches inside one window climb to the same outermost canvas, and the
                    // Contains check keeps one entry per root.
                    Transform root = ClimbToWindowRoot(c.transform);
                    if (root != null && !_roots.Contains(root))
                        _roots.Add(root);
                }
            }

            // Logged only when at least one root was found; an empty discovery is silent.
            if (_roots.Count > 0)
                Plugin.Log.LogInfo("[汉化] 已定位 Sentinel 根节点 " + _roots.Count + " 个: "
                    + string.Join(", ", _roots.ConvertAll(r => r.name).ToArray()));
        }

        private static bool ContainsSentinelText(string t)
        {
            // Any text containing "Sentinel" in any letter case matches through the last clause.
            // The longer phrases catch Sentinel texts that never mention the name.
            return t.IndexOf("If on:", StringComparison.Ordinal) >= 0
                || t.IndexOf("protects only you", StringComparison.Ordinal) >= 0
                || t.IndexOf("protects everyone", StringComparison.Ordinal) >= 0
                || t.IndexOf("only writes to the log", StringComparison.Ordinal) >= 0
                || t.IndexOf("not needed while you are the host", StringComparison.Ordinal) >= 0
                || t.IndexOf("the lobby is protected by your Peak Sentinel", StringComparison.Ordinal) >= 0
                || t.IndexOf("got the airport", StringComparison.Ordinal) >= 0
                || t.IndexOf("PEAK-MX cheat user", StringComparison.Ordinal) >= 0
                || t.IndexOf("Network flood", StringComparison.Ordinal) >= 0
                || t.IndexOf("flyers are logged", StringComparison.Ordinal) >= 0
                || t.IndexOf("Banned players", StringComparison.Ordinal) >= 0
                || t.IndexOf("another mod patches", StringComparison.Ordinal) >= 0
                || t.IndexOf("Sentinel", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// The list shared by discovery, pruning, the activity check and cache rebuilds; entries
        /// are the outermost canvas transforms found for matching texts.
        /// </summary>
        private static readonly List<Transform> _roots = new List<Transform>();

        /// <summary>
        /// Walk up from a matching TMP_Text to the outermost Canvas root.
        /// Falls back to the original transform if no Canvas ancestor is found.
        /// </summary>
        private static Transform ClimbToWindowRoot(Transform from)
        {
            // Walks to the top of the hierarchy and keeps overwriting lastCanvas. For Text under
            // Panel under InnerCanvas under OuterCanvas, it returns OuterCanvas.
            Transform t = from;
            Transform lastCanvas = null;
            while (t != null)
            {
                if (_canvasType != null && t.GetComponent(_canvasType) != null)
                    lastCanvas = t;
                if (t.parent == null) break;
                t = t.parent;
            }
            // With no Canvas type or no canvas ancestor, the matching text's own transform becomes
            // the root, so only that object and its children are scanned.
            return lastCanvas != null ? lastCanvas : from;
        }

        /// <summary>
        /// Rebuild the cached component array from the current roots.
        /// </summary>
        private static void RebuildComponentCache()
        {
            // Both text types are collected under every root, so mixed TMP and UI.Text windows are
            // covered once roots are known.
            List<Component> all = new List<Component>();
            foreach (Transform root in _roots)
            {
                if (root == null) continue;
                // Passing true includes inactive children, so text under a hidden tab is already
                // cached when it becomes visible.
                if (_tmpType != null) all.AddRange(root.GetComponentsInChildren(_tmpType, true));
                if (_uiTextType != null) all.AddRange(root.GetComponentsInChildren(_uiTextType, true));
            }
            _cachedComps = all.ToArray();
            // The next rebuild is scheduled two seconds after this one, whichever path triggered
            // it.
            _nextCacheRebuild = Time.unscaledTime + 2f;
        }

        /// <summary>
        /// Harmony passes every argument of the patched overload in __args. The first GUIContent
        /// found has its text replaced in place, and since GUIContent is a reference type the
        /// caller's object keeps the translated text after the call.
        /// </summary>
        private static void PrefixContent(object[] __args)
        {
            if (!CyvaLix.Blacklist.BlacklistConfig.LocalizationEnabled.Value) return;
            GUIContent content = null;
            // Scanning by type rather than position lets one prefix serve overloads where the
            // GUIContent sits at index 0, 1, 2 or 3.
            if (__args != null)
            {
                for (int i = 0; i < __args.Length; i++)
                {
                    GUIContent gc = __args[i] as GUIContent;
                    if (gc != null) { content = gc; break; }
                }
            }
            // A missing GUIContent or an empty label leaves the call untouched.
            if (content == null || string.IsNullOrEmpty(content.text)) return;
            string orig = content.text;
            // Diagnostic logging is limited to text that looks like Sentinel UI by exact known
            // strings or a few keywords, and only a 40-character snippet is written.
            if (Diag)
            {
                if (IsKnownSentinelText(orig) || orig.Contains("Peak Sentinel") || orig.Contains("finding") || orig.Contains("cheat") || orig.Contains("lobby") || orig.Contains("kicked") || orig.Contains("Log") || orig.Contains("Items") || orig.Contains("Bans"))
                    Plugin.Log.LogInfo("[DIAG-C] text=" + TextSnippet(orig));
            }
            // Unlike the uGUI path this uses the dictionary lookup directly, with no tag
            // stripping, whitespace collapsing or pattern fallback.
            var t = L10n.T(orig);
            if (t != orig) content.text = t;
        }

        /// <summary>
        /// Harmony binds the ref parameter to the target's argument named text, so the reassignment
        /// changes what Unity draws. Any exception is swallowed so a translation failure never
        /// breaks the drawing call.
        /// </summary>
        private static void Prefix(ref string text)
        {
            try
            {
                // The empty check comes before the config read so the common empty-label case
                // costs nothing more.
                if (text == null || text.Length == 0) return;
                if (!CyvaLix.Blacklist.BlacklistConfig.LocalizationEnabled.Value) return;
                string t = L10n.T(text);
                if (t != text) text = t;
            }
            catch { }
        }

        /// <summary>
        /// Used only as a diagnostic filter. It recognises Sentinel texts by a few case-insensitive
        /// prefixes and an exact, case-sensitive list of labels.
        /// </summary>
        private static bool IsKnownSentinelText(string text)
        {
            if (string.IsNullOrEmpty(text)) return false;
            // The trailing space in "Peak Sentinel " requires something after the name, so the
            // bare title alone does not match this clause.
            if (text.StartsWith("Peak Sentinel ", StringComparison.OrdinalIgnoreCase)) return true;
            if (text.StartsWith("Window key:", StringComparison.OrdinalIgnoreCase)) return true;
            if (text.StartsWith("Stored findings:", StringComparison.OrdinalIgnoreCase)) return true;
            if (text.StartsWith("No alerts", StringComparison.OrdinalIgnoreCase)) return true;
            switch (text)
            {
                case "cheat or blocked":
                case "Other protection":
                case "suspicion, may be wrong":
                case "fix applied":
                case "no body yet":
                case "info, nothing wrong":
                case "no findings yet":
                case "no issues":
                case "Show notices":
                case "keep at most":
                case "Follow newest":
                case "Search nick or text...":
                case "Banned players (kicked on join while you host)":
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns "&lt;null&gt;" for null; newlines become spaces so each log entry stays on one
        /// line, and texts over 40 characters are cut to their first 40.
        /// </summary>
        private static string TextSnippet(string s)
        {
            if (s == null) return "<null>";
            s = s.Replace('\n', ' ').Replace('\r', ' ');
            return s.Length <= 40 ? s : s.Substring(0, 40);
        }

        /// <summary>
        /// Matches any angle-bracket span with at least one character inside, such as
        /// "&lt;color=red&gt;" or "&lt;/b&gt;". A lone "&lt;" without a closing "&gt;" is left in
        /// place.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex _tagRegex = new System.Text.RegularExpressions.Regex(
            @"<[^>]+>", System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>
        /// 判断当前 IMGUI 调用是否来自 SummitWatch 或 PeakSentinel 程序集。
        /// Walks up to 20 stack frames, skipping Unity GUI, this assembly and Harmony,
        /// and caches the verdict by the first remaining caller method.
        /// </summary>
        private static bool FromModAssembly()
        {
            // StackTrace(1) already omits this method's frame, and the loop starting at 1 skips
            // one more.
            var st = new StackTrace(1, false);
            MethodBase top = null;
            bool verdict = false;
            // At most 19 frames are examined, so a mod caller deeper than that yields false.
            for (int i = 1; i < Math.Min(st.FrameCount, 20); i++)
            {
                MethodBase mb = st.GetFrame(i).GetMethod();
                Type dt = mb != null ? mb.DeclaringType : null;
                Assembly asm = dt != null ? dt.Assembly : null;
                // Skip Unity GUI, our own assembly and Harmony.
                if (asm == typeof(GUI).Assembly || asm == typeof(GUILayout).Assembly ||
                    asm == Assembly.GetExecutingAssembly()) continue;
                // Harmony's assembly is matched by its simple name "0Harmony", since its wrapper
                // frames sit between Unity and the caller.
                if (asm != null && asm.GetName().Name == "0Harmony") continue;
                // top is the first frame outside Unity GUI, this assembly and Harmony, and it
                // becomes the cache key even when it belongs to neither mod.
                if (top == null) top = mb;
                // The scan stops at the first frame from either mod; a frame that is a mod's own
                // frame is also top in that case.
                if (asm == _swAssembly || asm == _sentinelAssembly) { verdict = true; break; }
            }
            // When every examined frame was skipped there is no key to cache, and the call counts
            // as not from a mod.
            if (top == null) return false;
            byte cached;
            // A cached entry wins over the verdict just computed, so the first answer for a given
            // top method is reused for the rest of the session.
            if (CallerCache.TryGetValue(top, out cached))
                return cached == 1;
            CallerCache[top] = (byte)(verdict ? 1 : 0);
            return verdict;
        }

        /// <summary>
        /// ConcurrentDictionary keeps concurrent lookups and inserts consistent; values are 1 for a
        /// mod caller and 0 otherwise.
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<MethodBase, byte> CallerCache =
            new System.Collections.Concurrent.ConcurrentDictionary<MethodBase, byte>();
    }
}
