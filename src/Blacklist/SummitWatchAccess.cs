/*
 * Reaches into the SummitWatch mod purely through reflection. It looks up types and members by
 * name once and returns null, false or nothing whenever a lookup or call fails. From SummitWatch's
 * Records dictionary it builds LobbyPlayer rows and maps actor numbers back to record objects for
 * profile, kick and kick-request calls. It also forwards lines to SummitWatch's evidence log,
 * opens and widens its panel, and swaps its fonts. Ui holds the plugin's own lazily built IMGUI
 * styles and textures.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace CyvaLix.Blacklist
{
    /// <summary>只读表格一行：actor 编号 + 昵称 + 平台 ID。</summary>
    public sealed class LobbyPlayer
    {
        /// <summary>
        /// Photon actor number. It starts as the Records key and is replaced by the record's own
        /// Actor field when that field can be read.
        /// </summary>
        public int Actor;
        public string Name;
        public string UserId;
        public bool IsHost;
        public bool IsLocal;
        /// <summary>
        /// The raw SummitWatch record object. FillRecord sets it, together with HasRecord, only
        /// when all of its reads finish without an exception.
        /// </summary>
        public object Record;
        public bool HasRecord;
    }

    /// <summary>
    /// SummitWatch 的反射访问层。SummitWatch 没有公开可引用的契约 —— 它的内部类型都是 private，
    /// 类名也会随版本变，这里全部按名字加载、任一步失败就返回 null，绝不拿固定类型引用。
    /// </summary>
    internal static class SwAccess
    {
        /// <summary>
        /// Handles cached by Init. Any of them stays null when SummitWatch lacks that member, and
        /// each accessor checks its own handle before use.
        /// </summary>
        private static Type _watchType;
        private static PropertyInfo _instanceProp;
        private static FieldInfo _recordsField;
        private static FieldInfo _profileField;
        private static PropertyInfo _hostHasModProp;
        private static PropertyInfo _myRoleProp;
        private static PropertyInfo _panelOpenProp;
        private static PropertyInfo _modeProp;
        private static MethodInfo _kickMethod;
        private static MethodInfo _requestKickMethod;
        private static MethodInfo _profileOpen;
        private static MethodInfo _profileClose;
        private static MethodInfo _evidenceLine;
        private static Type _stylesType;
        private static FieldInfo[] _stylesFields;
        private static FieldInfo _panelField;
        private static FieldInfo _panelRectField;

        /// <summary>
        /// Set before the lookup runs, so the reflection is attempted only once per session, even
        /// if it throws.
        /// </summary>
        private static bool _initialized;
        // 面板的最小宽度。
        public const float PanelMinWidth = 980f;

        /// <summary>
        /// After the first call, the result only says whether the Watch type was found. A missing
        /// member shows up as its own null handle, not in Init's return value.
        /// </summary>
        public static bool Init()
        {
            if (_initialized)
                return _watchType != null;
            _initialized = true;
            try
            {
                _watchType = AccessTools.TypeByName("SummitWatch.Watch");
                if (_watchType == null)
                    return false;
                // AccessTools returns null for a member it cannot find instead of throwing, so a
                // missing member leaves a gap rather than aborting the remaining lookups.
                _instanceProp = AccessTools.Property(_watchType, "Instance");
                _recordsField = AccessTools.Field(_watchType, "Records");
                _profileField = AccessTools.Field(_watchType, "Profile");
                _hostHasModProp = AccessTools.Property(_watchType, "HostHasMod");
                _myRoleProp = AccessTools.Property(_watchType, "MyRole");
                _panelOpenProp = AccessTools.Property(_watchType, "PanelOpen");
                _modeProp = AccessTools.Property(_watchType, "Mode");
                _kickMethod = AccessTools.Method(_watchType, "Kick");
                _requestKickMethod = AccessTools.Method(_watchType, "RequestKick");

                _recordType = AccessTools.TypeByName("SummitWatch.PlayerRecord");
                if (_recordType != null)
                {
                    _recordActor = AccessTools.Field(_recordType, "Actor");
                    _recordName = AccessTools.Field(_recordType, "Name");
                    _recordUserId = AccessTools.Field(_recordType, "UserId");
                }

                var profType = AccessTools.TypeByName("SummitWatch.ProfileWindow");
                if (profType != null)
                {
                    _profileOpen = AccessTools.Method(profType, "Open");
                    _profileClose = AccessTools.Method(profType, "Close");
                }

                var evType = AccessTools.TypeByName("SummitWatch.EvidenceLog");
                if (evType != null)
                    _evidenceLine = AccessTools.Method(evType, "Line");

                // The _rect field is looked up on the declared type of _panel; EnsurePanelWidth
                // reads and writes it through these two handles.
                _panelField = AccessTools.Field(_watchType, "_panel");
                if (_panelField != null)
                    _panelRectField = AccessTools.Field(_panelField.FieldType, "_rect");

                return true;
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("初始化 SummitWatch 反射访问失败: " + e);
                return false;
            }
        }

        public static object Instance
        {
            get
            {
                if (!Init() || _instanceProp == null)
                    return null;
                try
                {
                    // Instance is a static property, hence the null target.
                    return _instanceProp.GetValue(null, null);
                }
                catch
                {
                    return null;
                }
            }
        }

        public static bool PanelOpen
        {
            get
            {
                if (!Init() || _panelOpenProp == null)
                    return false;
                try
                {
                    return (bool)_panelOpenProp.GetValue(null, null);
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>打开 / 关闭 SummitWatch 面板：优先设置 Mode，否则设置 PanelOpen。</summary>
        public static void SetPanelOpen(bool open)
        {
            if (!Init())
                return;
            try
            {
                if (_modeProp != null)
                {
                    // GetSetMethod(true) also returns a non-public setter.
                    var setter = _modeProp.GetSetMethod(true);
                    if (setter != null)
                    {
                        // Mode is an enum parsed by name: open maps to Full and closed to Off. If
                        // those names are absent, Enum.Parse throws and the catch ends the call
                        // without reaching the PanelOpen branch.
                        var value = Enum.Parse(_modeProp.PropertyType, open ? "Full" : "Off");
                        setter.Invoke(null, new[] { value });
                        return;
                    }
                }

                // 兜底：没有 Mode 就只动面板自身的标志。
                if (_panelOpenProp != null)
                {
                    var setter = _panelOpenProp.GetSetMethod(true);
                    if (setter != null)
                        setter.Invoke(null, new object[] { open });
                }
            }
            catch
            {
            }
        }

        /// <summary>主机是否装有 SummitWatch。</summary>
        public static bool HostHasMod
        {
            get
            {
                var inst = Instance;
                if (inst == null || _hostHasModProp == null)
                    return false;
                try
                {
                    return (bool)_hostHasModProp.GetValue(inst, null);
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>本机在 SummitWatch 中的角色，读取失败为 null。</summary>
        public static object MyRole
        {
            get
            {
                var inst = Instance;
                if (inst == null || _myRoleProp == null)
                    return null;
                try
                {
                    return _myRoleProp.GetValue(inst, null);
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>把 SummitWatch 自带的字体切换为 CJK 字体。</summary>
        public static void ApplySummitWatchFonts(Font font)
        {
            if (font == null || !Init())
                return;
            try
            {
                // The list of GUIStyle fields is built on the first call that finds the Styles
                // type and is reused afterwards. While the type is missing, the lookup is retried
                // on each call.
                if (_stylesType == null)
                {
                    _stylesType = AccessTools.TypeByName("SummitWatch.Styles");
                    if (_stylesType != null)
                    {
                        // 枚举 Styles 的所有 GUIStyle 静态字段，逐个替换字体。
                        var guiStylesFields = new List<FieldInfo>();
                        foreach (var f in _stylesType.GetFields(BindingFlags.Public | BindingFlags.NonPublic |
                                                               BindingFlags.Static))
                        {
                            if (f.FieldType == typeof(GUIStyle))
                                guiStylesFields.Add(f);
                        }

                        _stylesFields = guiStylesFields.ToArray();
                    }
                }

                if (_stylesFields != null)
                {
                    foreach (var f in _stylesFields)
                    {
                        var s = f.GetValue(null) as GUIStyle;
                        // GUIStyle is a reference type, so setting the font on the field's value
                        // changes the style SummitWatch draws with. The comparison skips styles
                        // that already use this font.
                        if (s != null && s.font != font)
                            s.font = font;
                    }
                }

                // 修正 Mini 覆盖层样式。
                FixMiniOverlayStyles();
            }
            catch
            {
            }
        }

        /// <summary>把 SummitWatch 面板宽度撑到至少 minWidth（不超过屏幕宽度减 40）。</summary>
        public static void EnsurePanelWidth(float minWidth)
        {
            if (!Init() || _panelField == null || _panelRectField == null)
                return;
            try
            {
                var inst = Instance;
                var panel = inst != null ? _panelField.GetValue(inst) : null;
                if (panel == null)
                    return;
                var rect = (Rect)_panelRectField.GetValue(panel);
                // Example: on a 1280-pixel screen maxWidth is 1240, so a request for 980 widens a
                // 900-wide panel to 980. On an 800-pixel screen the target drops to 760. Below 360
                // pixels the 320 floor applies. A panel already wider than the target is left
                // unchanged.
                var maxWidth = Mathf.Max(320f, Screen.width - 40f);
                var target = Mathf.Min(minWidth, maxWidth);
                if (rect.width < target)
                {
                    // Rect is a struct, so the changed copy must be written back with SetValue for
                    // the panel to use it.
                    rect.width = target;
                    _panelRectField.SetValue(panel, rect);
                }
            }
            catch
            {
            }
        }

        /// <summary>Mini 仪表样式：取消裁剪，昵称字号不超过 13。</summary>
        private static void FixMiniOverlayStyles()
        {
            try
            {
                // Unlike the handles cached in Init, these lookups run again on every call.
                var watchType = AccessTools.TypeByName("SummitWatch.Watch");
                var getter = watchType != null ? AccessTools.PropertyGetter(watchType, "Instance") : null;
                var inst = getter != null ? getter.Invoke(null, null) : null;
                var miniField = watchType != null ? AccessTools.Field(watchType, "_mini") : null;
                var mini = inst != null && miniField != null ? miniField.GetValue(inst) : null;
                if (mini == null)
                    return;

                foreach (var name in new[] { "_name", "_value" })
                {
                    var f = AccessTools.Field(mini.GetType(), name);
                    var s = f != null ? f.GetValue(mini) as GUIStyle : null;
                    if (s == null)
                        continue;
                    // Overflow lets text draw past the style's rect instead of being cut off. Only
                    // the name style is capped at 13; smaller sizes, including 0 for the font's
                    // default, are left alone.
                    s.clipping = TextClipping.Overflow;
                    if (name == "_name" && s.fontSize > 13)
                        s.fontSize = 13;
                }
            }
            catch
            {
            }
        }

        public static void EvidenceLine(string text)
        {
            // Returns silently when the EvidenceLog type or its Line method was not found.
            if (!Init() || _evidenceLine == null)
                return;
            try
            {
                _evidenceLine.Invoke(null, new object[] { text });
            }
            catch
            {
            }
        }

        /// <summary>
        /// 去掉昵称里的 &lt;color=…&gt; 等富文本标签。
        /// </summary>
        public static string SanitizeName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return "Unknown";
            var sb = new StringBuilder(name.Length);
            var i = 0;
            // A '<' followed later by a '>' drops everything through that '>', while a '<' with no
            // closing '>' is kept as text. Example: "<color=red>Bob</color> " becomes "Bob", and
            // "<b></b>" leaves nothing, so "Unknown" is returned.
            while (i < name.Length)
            {
                var c = name[i];
                if (c == '<')
                {
                    var close = name.IndexOf('>', i + 1);
                    if (close > i)
                    {
                        i = close + 1;
                        continue;
                    }
                }

                sb.Append(c);
                i++;
            }

            var clean = sb.ToString().Trim();
            return clean.Length > 0 ? clean : "Unknown";
        }

        // ---------- 进房表格的数据 ----------

        private static Dictionary<int, object> RecordMap()
        {
            // Copies the live SummitWatch dictionary into a new one on each call and keeps only
            // int keys with non-null values, so callers never iterate SummitWatch's own
            // collection. An empty map is returned when anything is missing or fails.
            var inst = Instance;
            var result = new Dictionary<int, object>();
            if (inst == null || _recordsField == null)
                return result;
            try
            {
                var dict = _recordsField.GetValue(inst) as IDictionary;
                if (dict != null)
                    foreach (DictionaryEntry e in dict)
                        if (e.Key is int a && e.Value != null)
                            result[a] = e.Value;
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("读取 SummitWatch.Records 失败: " + e);
            }

            return result;
        }

        private static FieldInfo _recordActor, _recordName, _recordUserId;
        private static Type _recordType;

        private static void FillRecord(object record, LobbyPlayer p)
        {
            // Without the PlayerRecord type, the row keeps its defaults and HasRecord stays false.
            if (record == null || _recordType == null)
                return;
            try
            {
                if (_recordActor != null)
                    p.Actor = (int)_recordActor.GetValue(record);
                // An empty name or user ID in the record leaves the row's existing value, which
                // SnapshotRecords starts as an empty string.
                if (_recordName != null)
                {
                    var n = _recordName.GetValue(record) as string;
                    if (!string.IsNullOrEmpty(n))
                        p.Name = n;
                }

                if (_recordUserId != null)
                {
                    var u = _recordUserId.GetValue(record) as string;
                    if (!string.IsNullOrEmpty(u))
                        p.UserId = u;
                }

                // Reached only if every read above succeeded. A failed cast leaves earlier fields
                // already set but HasRecord false.
                p.Record = record;
                p.HasRecord = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// SummitWatch.Records 的快照，每条记录一行。
        /// </summary>
        public static List<LobbyPlayer> SnapshotRecords()
        {
            var list = new List<LobbyPlayer>();
            if (!Init())
                return list;
            // Row order follows the dictionary's enumeration, not actor order.
            foreach (var kv in RecordMap())
            {
                var p = new LobbyPlayer { Actor = kv.Key, Name = "", UserId = "" };
                FillRecord(kv.Value, p);
                list.Add(p);
            }

            return list;
        }

        public static object RecordOf(int actor)
        {
            if (!Init())
                return null;
            object r;
            // Builds the whole record map on each lookup and returns null for an actor that
            // SummitWatch has no record for.
            return RecordMap().TryGetValue(actor, out r) ? r : null;
        }

        public static void OpenProfile(int actor)
        {
            var inst = Instance;
            if (inst == null || _profileField == null || _profileOpen == null)
                return;
            try
            {
                // Open is an instance method of the window object held in the Profile field, so
                // that object is the call target.
                var profile = _profileField.GetValue(inst);
                _profileOpen.Invoke(profile, new object[] { actor });
            }
            catch
            {
            }
        }

        public static void InvokeKick(int actor)
        {
            var inst = Instance;
            // SummitWatch's Kick takes the record object rather than the actor number, so an actor
            // without a record is ignored.
            var rec = RecordOf(actor);
            if (inst == null || rec == null || _kickMethod == null)
                return;
            try
            {
                _kickMethod.Invoke(inst, new[] { rec });
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("调用 SummitWatch.Kick 失败: " + e);
            }
        }

        /// <summary>请求剔除（调用 SummitWatch.RequestKick）。</summary>
        public static void InvokeRequestKick(int actor)
        {
            var inst = Instance;
            // Same record lookup as InvokeKick. A failed call is logged as a warning rather than
            // thrown.
            var rec = RecordOf(actor);
            if (inst == null || rec == null || _requestKickMethod == null)
                return;
            try
            {
                _requestKickMethod.Invoke(inst, new[] { rec });
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("调用 SummitWatch.RequestKick 失败: " + e);
            }
        }
    }

    /// <summary>
    /// 插件自己的 IMGUI 样式。
    /// </summary>
    internal static class Ui
    {
        /// <summary>
        /// All null until Ensure runs; Window doubles as the built-once flag.
        /// </summary>
        public static GUIStyle Window, Label, Small, Header, Button, Toggle, TextField, Toast;

        /// <summary>
        /// Reads GUI.skin, which Unity only allows during OnGUI, so this must be called from an
        /// OnGUI pass before any style is used.
        /// </summary>
        public static void Ensure()
        {
            if (Window != null)
                return;

            var bg = Tex(new Color(0.06f, 0.07f, 0.10f, 0.97f));
            Window = new GUIStyle(GUI.skin.window) { fontSize = 16, fontStyle = FontStyle.Bold };
            Window.padding = new RectOffset(12, 12, 30, 10);
            Window.normal.background = bg;
            Window.onNormal.background = bg;
            Window.normal.textColor = Color.white;
            Window.onNormal.textColor = Color.white;

            Label = new GUIStyle(GUI.skin.label) { fontSize = 14, richText = false };
            Label.normal.textColor = new Color(0.96f, 0.96f, 0.96f);
            // Header copies Label, so it inherits Label's size and colour and only adds bold.
            Header = new GUIStyle(Label) { fontStyle = FontStyle.Bold };
            Small = new GUIStyle(GUI.skin.label) { fontSize = 12, wordWrap = true, richText = false, clipping = TextClipping.Clip };
            Small.normal.textColor = new Color(0.78f, 0.82f, 0.90f);

            var btnBg = Tex(new Color(0.20f, 0.25f, 0.34f));
            var btnHover = Tex(new Color(0.30f, 0.37f, 0.50f));
            var btnDown = Tex(new Color(0.14f, 0.18f, 0.25f));
            Button = new GUIStyle(GUI.skin.button) { fontSize = 13 };
            Button.normal.background = btnBg;
            Button.hover.background = btnHover;
            Button.active.background = btnDown;
            Button.normal.textColor = Color.white;
            Button.hover.textColor = Color.white;
            Button.active.textColor = Color.white;

            Toggle = new GUIStyle(GUI.skin.toggle) { fontSize = 13 };
            Toggle.normal.textColor = Color.white;
            Toggle.onNormal.textColor = Color.white;
            TextField = new GUIStyle(GUI.skin.textField) { fontSize = 13 };

            Toast = new GUIStyle(GUI.skin.box) { fontSize = 14, fontStyle = FontStyle.Bold, alignment = TextAnchor.UpperLeft, wordWrap = true };
            Toast.padding = new RectOffset(12, 12, 8, 8);
            Toast.normal.background = Tex(new Color(0.12f, 0.07f, 0.06f, 0.96f));
            Toast.normal.textColor = new Color(1f, 0.72f, 0.5f);

            // When FontHelper.Cjk is null, every style keeps the skin's default font.
            var f = FontHelper.Cjk;
            if (f != null)
            {
                Window.font = f;
                Label.font = f;
                Header.font = f;
                Small.font = f;
                Button.font = f;
                Toggle.font = f;
                TextField.font = f;
                Toast.font = f;
            }
        }

        public static Texture2D White
        {
            get
            {
                // Built on first use and reused afterwards.
                if (_white == null)
                    _white = Tex(Color.white);
                return _white;
            }
        }

        private static Texture2D _white;

        private static Texture2D Tex(Color c)
        {
            var t = new Texture2D(1, 1);
            // HideAndDontSave keeps the texture out of the scene and out of asset unloading, so
            // the style backgrounds survive scene changes. Apply uploads the single pixel.
            t.hideFlags = HideFlags.HideAndDontSave;
            t.SetPixel(0, 0, c);
            t.Apply();
            return t;
        }
    }
}
