// Stand-in for the PeakSentinel plugin (assembly PeakSentinel), which the blacklist plugin finds by
// name: its window is a uGUI Canvas of English texts (F9 shows and hides it). Its presence makes
// the blacklist plugin leave RPC detection and blocking to it. Not PeakSentinel's code; written
// from what the blacklist plugin looks for.
using BepInEx;
using UnityEngine;
using UnityEngine.UI;

namespace PeakSentinel
{
    [BepInPlugin("peaksentinel", "Peak Sentinel", "1.0.0")]
    public class Sentinel : BaseUnityPlugin
    {
        private GameObject _window;

        private void Awake()
        {
            _window = new GameObject("Canvas");
            _window.AddComponent<Canvas>();
            DontDestroyOnLoad(_window);
            AddText("SentinelTitle", "Peak Sentinel 1.0.0");
            AddText("Protection", "If on: the attacker is logged; Block: the command does nothing on your side, others are safe only with their own Sentinel → protects only you");
            AddText("HostState", "you are the host: the lobby is protected by your Peak Sentinel");
            AddText("Bans", "Banned players (kicked on join while you host):");
            Logger.LogInfo("Peak Sentinel loaded.");
        }

        private void AddText(string objectName, string text)
        {
            GameObject go = new GameObject(objectName);
            go.transform.SetParent(_window.transform);
            go.AddComponent<Text>().text = text;
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.F9)) _window.SetActive(!_window.activeSelf);
        }
    }
}
