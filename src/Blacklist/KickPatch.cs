/*
 * Uses Harmony to hook the game's static PlayerHandler.Kick(int) so that players kicked while this
 * client is host are added to the personal blacklist. Apply looks the method up by reflection and
 * attaches AfterKick as a postfix, logging and giving up if the type or overload cannot be found.
 * AfterKick checks the config switches, host status and room state, then looks up the kicked
 * player and adds them unless they are already listed.
 */
using System;
using System.Reflection;
using HarmonyLib;
using Photon.Realtime;

namespace CyvaLix.Blacklist
{
    /// <summary>
    /// 在原版 <c>PlayerHandler.Kick(int)</c> 之后挂 Postfix：
    /// 本机作为主机踢出的玩家会自动写进本地个人黑名单。
    /// </summary>
    internal static class KickPatch
    {
        public static void Apply(Harmony harmony)
        {
            try
            {
                Type playerHandler = AccessTools.TypeByName("PlayerHandler");
                if (playerHandler == null)
                {
                    Plugin.Log.LogWarning("KickPatch: 未找到 PlayerHandler，自动拉黑不生效。");
                    return;
                }

                MethodInfo target = null;
                // Searches static methods of any visibility for a "Kick" with exactly one int
                // parameter. Other overloads are ignored.
                foreach (MethodInfo m in playerHandler.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                {
                    if (m.Name != "Kick") continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 1 && ps[0].ParameterType == typeof(int)) { target = m; break; }
                }
                if (target == null)
                {
                    Plugin.Log.LogWarning("KickPatch: 未找到 PlayerHandler.Kick(int)。");
                    return;
                }

                // Harmony binds the postfix's actorNumber parameter by name, which relies on the
                // original method's parameter having that name.
                harmony.Patch(target, postfix: new HarmonyMethod(typeof(KickPatch), nameof(AfterKick)));
                Plugin.Log.LogInfo("KickPatch 已安装：主机踢出玩家将自动加入本地黑名单。");
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("KickPatch 安装失败: " + e);
            }
        }

        /// <summary>PlayerHandler.Kick 的 Postfix：本机为主机时把被踢玩家加入本地黑名单。</summary>
        private static void AfterKick(int actorNumber)
        {
            try
            {
                // Nothing is recorded when the blacklist or the auto-blacklist option is off, when
                // this client is not the host, or when there is no current room.
                if (!BlacklistConfig.Enabled.Value) return;
                if (!BlacklistConfig.AutoBlacklistOnHostKick.Value) return;
                if (!Photon.Pun.PhotonNetwork.IsMasterClient) return;   // 非主机踢不了人，无需记录
                if (!Photon.Pun.PhotonNetwork.InRoom || Photon.Pun.PhotonNetwork.CurrentRoom == null) return;

                // The postfix runs after Kick has returned. If the room no longer reports the
                // player at that point, nothing is recorded.
                Player p = Photon.Pun.PhotonNetwork.CurrentRoom.GetPlayer(actorNumber, false);
                if (p == null || p.IsLocal) return;

                string nick = SwAccess.SanitizeName(p.NickName);

                // 若该玩家已在名单里就不重复添加。
                string uid = p.UserId ?? "";
                // The player is skipped when both the ID and the name are empty, or when either
                // already matches an existing entry.
                if (string.IsNullOrEmpty(uid) && string.IsNullOrEmpty(nick)) return;
                if (BlacklistStore.IsListed(uid, nick, out _)) return;

                BlacklistStore.Add(uid, nick, "主机踢出自动拉黑", out _);
                Plugin.Log.LogInfo("[黑名单] 主机踢出 " + nick + "，已自动加入本地黑名单。");

                // The toast is shown only if a manager instance exists. The entry has already been
                // added either way.
                var mgr = BlacklistManager.Instance;
                if (mgr != null) mgr.ShowToast("已自动把被踢出玩家 " + nick + " 加入本地黑名单。");
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("KickPatch.AfterKick: " + e.Message);
            }
        }
    }
}
