/*
 * Holds the room actions that act on a Photon player: the host kick, local mute, local hide, and a
 * check of whether an actor is still in the room. Every action catches and logs its own
 * exceptions. The mute and hide actions return whether they changed anything, which lets a caller
 * tell a first application from one that was already in effect.
 */
using System;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace CyvaLix.Blacklist
{
    /// <summary>
    /// 游戏内的踢出 / 隔离动作。
    /// <para>
    /// ● <b>主机踢出（HostKick）</b>：断开目标的网络连接，并调用游戏自带的
    /// <c>PlayerHandler.Kick(actorNumber)</c>。
    /// </para>
    /// <para>
    /// ● <b>本地静音 / 隐藏（LocalMute / LocalHide）</b>：只影响本机，
    /// 不会断开他们的网络连接。
    /// </para>
    /// </summary>
    internal static class GameKick
    {
        /// <summary>
        /// 主机踢出玩家。双保险：先硬断网络连接，再走游戏自带 PlayerHandler.Kick。
        /// </summary>
        public static void HostKick(Player target)
        {
            if (target == null) return;
            // The local player and the host are never kicked.
            if (target.IsLocal || target.IsMasterClient) return;

            // The two kick steps sit in separate try blocks, so a failure in the connection close
            // does not stop the game's own kick.
            try
            {
                PhotonNetwork.CloseConnection(target);
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("PhotonNetwork.CloseConnection 失败: " + e.Message);
            }

            try
            {
                // This is the method KickPatch hooks, so kicks started here also reach its
                // postfix.
                PlayerHandler.Kick(target.ActorNumber);
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("PlayerHandler.Kick 失败: " + e.Message);
            }
        }

        /// <summary>
        /// 本地静音：把角色的 <c>data.isMuted</c> 置 true。返回是否生效。
        /// </summary>
        public static bool LocalMute(Player target)
        {
            try
            {
                var ch = PlayerHandler.GetPlayerCharacter(target);
                // Returns false when the character or its data is missing, or when the player is
                // already muted. Only a change from unmuted to muted counts as having taken
                // effect.
                if (ch != null && ch.data != null && !ch.data.isMuted)
                {
                    ch.data.isMuted = true;
                    return true;
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("本地静音失败: " + e.Message);
            }
            return false;
        }

        /// <summary>
        /// 本地隐藏：把玩家的物体隐藏。返回是否生效。
        /// </summary>
        public static bool LocalHide(Player target)
        {
            try
            {
                var player = PlayerHandler.GetPlayer(target);
                // Returns false if the object is already inactive, so hiding twice reports no
                // change.
                if (player != null && player.gameObject != null && player.gameObject.activeSelf)
                {
                    player.gameObject.SetActive(false);
                    return true;
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("本地隐藏失败: " + e.Message);
            }
            return false;
        }

        /// <summary>
        /// 从 Photon 判断该 ActorNumber 是否还在当前房间里（用来决定是否值得重试踢出）。
        /// </summary>
        public static bool StillInRoom(int actor)
        {
            try
            {
                // A missing room, a missing actor or any exception all give false.
                return PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom != null
                    && PhotonNetwork.CurrentRoom.GetPlayer(actor, false) != null;
            }
            catch { return false; }
        }
    }
}
