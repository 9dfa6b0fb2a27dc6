/*
 * The BepInEx entry point sets everything up in Awake and tears it down in OnDestroy. Awake binds
 * the logger and config, loads the local store, preloads and then refreshes the network list,
 * applies the patches, and creates a persistent host object for BlacklistManager.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using CyvaLix.Blacklist;
using CyvaLix.I18n;
using UnityEngine;

namespace CyvaLix
{
    /// <summary>
    /// 网络黑名单附属插件。
    /// </summary>
    [BepInPlugin(GuidValue, PluginName, VersionValue)]
    [BepInDependency("summitwatch", BepInDependency.DependencyFlags.SoftDependency)]
    public sealed class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also used as the Harmony id, so UnpatchSelf in OnDestroy removes only the patches
        /// registered under this value.
        /// </summary>
        public const string GuidValue = "summitwatch.cn.blacklist";
        public const string PluginName = "网络黑名单 / Network Blacklist";
        public const string VersionValue = "1.0.7";

        /// <summary>
        /// Static so other classes can log through it; it stays null until Awake runs.
        /// </summary>
        internal static ManualLogSource Log;
        private Harmony _harmony;
        private BlacklistManager _manager;

        private void Awake()
        {
            // Assigned first so every initialisation step below can already log.
            Log = Logger;

            BlacklistConfig.Init(Config);

            BlacklistStore.Load();
            NetworkBlacklist.PreloadCache();
            NetworkBlacklist.RefreshAsync();

            _harmony = new Harmony(GuidValue);
            GuiTranslatePatches.Apply(_harmony);
            KickPatch.Apply(_harmony);
            RpcBlockPatch.Apply(_harmony);
            AntiGriefDetector.Apply();

            GameObject host = new GameObject("CyvaLix");
            // HideAndDontSave keeps the object out of the hierarchy and out of saved scenes, and
            // DontDestroyOnLoad keeps BlacklistManager alive across scene loads.
            host.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(host);
            _manager = host.AddComponent<BlacklistManager>();

            SessionLogger.Install();

            Log.LogInfo("SummitWatch 汉化与黑名单附属 v" + VersionValue + " 已加载。");
            Log.LogInfo("黑名单文件: " + BlacklistStore.FilePath);
        }

        private void OnDestroy()
        {
            // Each step has its own empty catch, so a failed save or unapply still lets the
            // remaining teardown run.
            try { BlacklistStore.Save(); } catch { }
            try { AntiGriefDetector.Unapply(); } catch { }
            if (_harmony != null) _harmony.UnpatchSelf();
        }
    }
}
