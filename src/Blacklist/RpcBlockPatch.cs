/*
 * Blocks a fixed set of game RPCs when they come in from the network, then blacklists, kicks and
 * broadcasts the sender. Apply first checks for either of two other assemblies by name and does
 * nothing if one is loaded. Otherwise it hooks the PUN2 dispatch methods and adds a prefix to
 * every game method with a blocked name. The dispatch prefix and postfix set and clear a
 * thread-static flag and the sender's actor number. RpcPrefix reads these to tell remote calls
 * from local ones, and blocked force-win calls then trigger reflective calls on the end-screen
 * handler.
 */
using System;
using HarmonyLib;
using System.Reflection;
using UnityEngine;
using Photon.Pun;
using System.Collections.Generic;

namespace CyvaLix.Blacklist
{
    internal static class RpcBlockPatch
    {
        /// <summary>
        /// Matched by method name alone, case-sensitive, so every game method with one of these
        /// names is patched, whatever class declares it and whatever its overloads.
        /// </summary>
        private static readonly HashSet<string> BlockedRpcNames = new HashSet<string>(StringComparer.Ordinal)
        {
            "RPCEndGame_ForceWin",
            "RPCA_Die",
            "RPCA_SetDead",
            "RPCA_PassOut",
            "RPC_PetrifyInstantly",
            "RPCA_Zombify",
        };

        /// <summary>
        /// Expects a ready Harmony instance; each call repeats the assembly scan, so calling it
        /// twice would stack a second prefix on the same methods.
        /// </summary>
        public static void Apply(Harmony harmony)
        {
            try
            {
                // Reset so that each call detects the loaded assemblies again instead of reusing
                // the last result.
                _swInstalled = false;
                _sentinelInstalled = false;
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    string an = asm.GetName().Name;
                    if (an == "SummitWatch") _swInstalled = true;
                    if (an == "PeakSentinel") _sentinelInstalled = true;
                }
                // This check comes first, so when both assemblies are loaded only this message is
                // logged; in either case no patch at all is installed, neither dispatch nor RPC.
                if (_sentinelInstalled)
                {
                    Plugin.Log.LogInfo("[RpcBlock] 检测到 PeakSentinel，本机拦截交由 PeakSentinel 处理。");
                    return;
                }
                if (_swInstalled)
                {
                    Plugin.Log.LogInfo("[RpcBlock] 检测到 SummitWatch，本机拦截交由 SummitWatch 处理。");
                    return;
                }
                // Must come before the RPC prefixes do anything useful: without the dispatch hooks
                // _incomingRpc never becomes true and RpcPrefix lets every call through.
                PatchPhotonDispatch(harmony);

                int n = 0;
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    string an = asm.GetName().Name;
                    // Only the game's two script assemblies are scanned; methods with blocked
                    // names in any other assembly stay untouched.
                    if (an != "Assembly-CSharp" && an != "Assembly-CSharp-firstpass") continue;

                    Type[] types;
                    // A partial load still yields the types that did load, with null entries for
                    // the failed ones, which the null check below skips.
                    try { types = asm.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = e.Types; }
                    catch { continue; }
                    if (types == null) continue;

                    foreach (var type in types)
                    {
                        if (type == null) continue;
                        MethodInfo[] ms;
                        // DeclaredOnly keeps an inherited method from being found again through
                        // each derived type and patched once per subclass.
                        try { ms = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly); }
                        catch { continue; }
                        foreach (var method in ms)
                        {
                            if (!BlockedRpcNames.Contains(method.Name)) continue;
                            try
                            {
                                // A failure on one method is logged and the scan goes on; n counts
                                // only the patches that succeeded.
                                harmony.Patch(method,
                                    prefix: new HarmonyMethod(typeof(RpcBlockPatch), nameof(RpcPrefix)));
                                n++;
                                Plugin.Log.LogInfo("[RpcBlock] 已补丁 " + type.Name + "." + method.Name);
                            }
                            catch (Exception ex)
                            {
                                Plugin.Log.LogWarning("[RpcBlock] 补丁失败 " + type.Name + "." + method.Name + ": " + ex.Message);
                            }
                        }
                    }
                }
                Plugin.Log.LogInfo("[RpcBlock] 主机端 RPC 拦截已安装（" + n + " 个方法）。");
            }
            catch (Exception e)
            {
                // Patches applied before the failure stay in place; nothing is rolled back.
                Plugin.Log.LogWarning("[RpcBlock] Apply 失败: " + e);
            }
        }

        // 补丁 PUN2 的 RPC 分发方法：只在事件/RPC派发这段代码执行期间标记 _incomingRpc，
        // 不改派发逻辑本身，只用前后缀记录/复位。
        private static void PatchPhotonDispatch(Harmony harmony)
        {
            try
            {
                var pn = typeof(PhotonNetwork);
                // Public is not among the flags, so only non-public OnEvent and DispatchRpc
                // methods, including all their overloads, get hooked; a failed patch is dropped
                // without a log entry.
                foreach (var m in pn.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic))
                {
                    if (m.Name != "OnEvent" && m.Name != "DispatchRpc") continue;
                    try
                    {
                        harmony.Patch(m,
                            prefix: new HarmonyMethod(typeof(RpcBlockPatch), nameof(DispatchPrefix)),
                            postfix: new HarmonyMethod(typeof(RpcBlockPatch), nameof(DispatchPostfix)));
                        Plugin.Log.LogInfo("[RpcBlock] 已 patch PUN2 派发方法: " + m.Name);
                    }
                    catch { }
                }
            }
            catch (Exception e) { Plugin.Log.LogWarning("[RpcBlock] PatchPhotonDispatch 失败: " + e.Message); }
        }

        /// <summary>
        /// Thread-static so that a dispatch on one thread cannot mark calls made on another thread
        /// as remote.
        /// </summary>
        [ThreadStatic] private static bool _incomingRpc;
        // 当前正在派发的 RPC 发送方 actorNumber（-1 表示未知）。
        [ThreadStatic] private static int _incomingRpcSender = -1;

        /// <summary>
        /// Harmony passes the original's arguments here; if several are EventData the last one
        /// wins, and if none is, the stored sender keeps its current value.
        /// </summary>
        private static void DispatchPrefix(object[] __args)
        {
            _incomingRpc = true;
            // The event being dispatched names its sender, which finds the cheater when the target
            // view has no owner.
            foreach (object arg in __args) if (arg is ExitGames.Client.Photon.EventData ev) _incomingRpcSender = ev.Sender;
        }

        /// <summary>
        /// Clears both values once the dispatch returns, so game code that calls a blocked method
        /// afterwards is treated as local again.
        /// </summary>
        private static void DispatchPostfix() { _incomingRpc = false; _incomingRpcSender = -1; }

        /// <summary>
        /// Returns true to run the original method and false to skip it.
        /// </summary>
        private static bool RpcPrefix(MethodBase __originalMethod, object __instance)
        {
            try
            {
                if (!_incomingRpc) return true;
                if (!BlacklistConfig.MaliciousRpcAutoKick.Value) return true;

                string name = __originalMethod.Name;
                bool isGlobal = GlobalBlocked.Contains(name);
                // The instance may be the PhotonView itself or another component, in which case
                // PhotonView.Get looks up its view.
                var pv = __instance as PhotonView;
                if (pv == null)
                {
                    var comp = __instance as Component;
                    if (comp != null) pv = PhotonView.Get(comp);
                }
                // Names outside GlobalBlocked are blocked only when the target view belongs to
                // this client. For example, a remote RPCA_Die on another player's view runs, while
                // RPCEndGame_ForceWin is blocked on any view.
                bool isHostRpc = isGlobal || (pv != null && pv.IsMine);
                if (isHostRpc)
                {
                    // 只处理远程传入的 RPC（incomingRpc），本地调用不受影响。
                    string cnName;
                    // Falls back to the raw method name when no display name is mapped.
                    string disp = RpcNamesCn.TryGetValue(name, out cnName) ? cnName : name;
                    Plugin.Log.LogWarning("[RpcBlock] 已在主机端拦截恶意 RPC: " + name + " (" + disp + ")");
                    if (BlacklistManager.Instance != null)
                        BlacklistManager.Instance.ShowToast("已拦截恶意指令：" + disp);
                    // pv.Owner 为空或为本机时，用记录的发送方 actorNumber 反查玩家
                    if (PhotonNetwork.IsMasterClient && PhotonNetwork.CurrentRoom != null)
                    {
                        // For example, a force-win aimed at a host-owned view has the host as its
                        // owner; if the recorded sender is actor 3, player 3 is looked up instead.
                        var cheater = pv != null ? pv.Owner : null;
                        // Falls back to the recorded actor when the view has no owner or is this
                        // client's own, the target rather than the sender.
                        if ((cheater == null || cheater.IsLocal) && _incomingRpcSender > 0)
                            cheater = PhotonNetwork.CurrentRoom.GetPlayer(_incomingRpcSender);
                        Plugin.Log.LogWarning("[RpcBlock] cheater=" + (cheater != null ? PlayerIdentity.Describe(cheater) : "null") + " pv=" + (pv != null) + " sender=" + _incomingRpcSender);
                        // This client is never punished; if no remote player is found the call is
                        // still blocked but nobody is blacklisted or kicked.
                        if (cheater != null && !cheater.IsLocal)
                        {
                            string cName = SwAccess.SanitizeName(cheater.NickName);
                            // A missing UserId is stored as an empty string.
                            string cUid = cheater.UserId ?? "";
                            string reason = "拦截到恶意指令: " + disp;
                            // The entry is written before the kick, so it remains even if the kick
                            // throws.
                            BlacklistStore.Add(cUid, cName, reason, out _);
                            SessionLogger.LogPlayerAction(cheater, "触发了恶意指令 " + name + "（" + disp + "），已拉黑踢出");
                            Plugin.Log.LogWarning("[RpcBlock] 已自动拉黑并踢出: " + cName + " actor=" + cheater.ActorNumber
                                + " 平台=" + PlayerIdentity.PlatformOf(cUid)
                                + " ID=" + PlayerIdentity.CanonicalId(cUid));
                            // A failed kick is only logged; the broadcast and the restore below
                            // still run.
                            try { GameKick.HostKick(cheater); }
                            catch (Exception ex) { Plugin.Log.LogWarning("踢出失败: " + ex.Message); }
                            AntiGriefDetector.BroadcastBlacklistAdd(cUid, cName, reason);
                            // Runs after every kick for any blocked RPC, not only after a
                            // force-win.
                            try { RestoreOtherClients(); } catch (Exception ex2) { Plugin.Log.LogWarning("恢复其他客户端失败: " + ex2.Message); }
                        }
                    }
                    // Skips the original even when this client is not master, or when no sender
                    // could be identified.
                    return false; // 跳过，永不执行恶意 RPC
                }
            }
            catch (Exception ex)
            {
                // An exception falls through to return true, so the original method then runs.
                Plugin.Log.LogWarning("[RpcBlock] 异常: " + ex.Message);
            }
            return true;
        }

        // 强制结束本局会卡住结算画面，为了让其他玩家也能继续玩，这里：
        // 1) 对 PeakHandler 及其 EndScreen 调用「关闭/完成」类方法，防止客户端被卡住。
        // 2) 在本机调用 PeakHandler.ForceEveryPlayerDoneWithEndScreenRPC() 让全场跳过结算。
        private static void RestoreOtherClients()
        {
            try
            {
                // Tries the unqualified type name first, then the namespaced one.
                var t = AccessTools.TypeByName("PeakHandler");
                if (t == null) t = AccessTools.TypeByName("Peak.PeakHandler");
                if (t == null)
                {
                    Plugin.Log.LogWarning("[RpcBlock] 找不到 PeakHandler 类型");
                    return;
                }
                object inst = null;
                // 优先用静态单例属性/字段（Instance 等）；最后才用 FindObjectOfType。
                foreach (string instName in new string[] { "Instance", "instance", "_Instance", "singleton", "Self" })
                {
                    var prop = t.GetProperty(instName, AccessTools.all);
                    if (prop != null)
                    {
                        try { inst = prop.GetValue(null, null); if (inst != null) break; } catch { }
                    }
                    var fld = t.GetField(instName, AccessTools.all);
                    if (fld != null && fld.IsStatic)
                    {
                        try { inst = fld.GetValue(null); if (inst != null) break; } catch { }
                    }
                }
                if (inst == null)
                {
                    // Used only when no static member gave an instance; it is a scene search.
                    try { inst = UnityEngine.Object.FindObjectOfType(t); }
                    catch { }
                }
                if (inst == null)
                {
                    Plugin.Log.LogWarning("[RpcBlock] PeakHandler 实例为空");
                    return;
                }
                Plugin.Log.LogWarning("[RpcBlock] 找到 PeakHandler 实例: " + inst.GetType().FullName);

                // A missing field or a null value leaves endScreen null, and the end-screen step
                // is then skipped.
                var fEndScreen = t.GetField("endScreen", AccessTools.all);
                object endScreen = fEndScreen != null ? fEndScreen.GetValue(inst) : null;

                string[] closeNames = new string[] { "Close", "Skip", "Cancel", "ReturnToAirport",
                    "ReturnToLoop", "ForceClose", "Hide", "ExitEndScreen" };
                // Every parameterless method on the list that exists is invoked, in list order,
                // not just the first one found; each invocation's exceptions are ignored.
                foreach (string m in closeNames)
                {
                    var mtd = t.GetMethod(m, AccessTools.all);
                    if (mtd != null && mtd.GetParameters().Length == 0)
                    {
                        try { mtd.Invoke(inst, null); Plugin.Log.LogWarning("[RpcBlock] 已调用 PeakHandler." + m + " 恢复其他客户端"); }
                        catch { }
                    }
                }
                if (endScreen != null)
                {
                    Type et = endScreen.GetType();
                    // The same names are looked up on the end screen's runtime type, not on the
                    // field's declared type.
                    foreach (string m in closeNames)
                    {
                        var mtd = et.GetMethod(m, AccessTools.all);
                        if (mtd != null && mtd.GetParameters().Length == 0)
                        {
                            try { mtd.Invoke(endScreen, null); Plugin.Log.LogWarning("[RpcBlock] 已调用 EndScreen." + m); }
                            catch { }
                        }
                    }
                }

                // Invoked on the found instance with no arguments; if it takes parameters the call
                // throws and the error is ignored.
                var mf = t.GetMethod("ForceEveryPlayerDoneWithEndScreenRPC", AccessTools.all);
                if (mf != null)
                {
                    try { mf.Invoke(inst, null); Plugin.Log.LogWarning("[RpcBlock] 已发送 ForceEveryPlayerDoneWithEndScreenRPC"); }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("[RpcBlock] RestoreOtherClients 异常: " + ex.Message);
            }
        }

        /// <summary>
        /// Set by Apply on each call and read only there, to decide whether to skip installing the
        /// patches.
        /// </summary>
        private static bool _sentinelInstalled;
        private static bool _swInstalled;

        // 全局拦截的 RPC：只要是远程传入，无论目标 PhotonView 归属谁都会被拦截。
        private static readonly HashSet<string> GlobalBlocked = new HashSet<string>(StringComparer.Ordinal)
        {
            "RPCEndGame_ForceWin",
        };

        // RPC 方法名 → 用户可见的中文名，用于提示。找不到映射时回退显示原始方法名。
        private static readonly Dictionary<string, string> RpcNamesCn = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            { "RPCEndGame_ForceWin", "强制结束本局（删除存档）" },
            { "RPCA_Die", "强制死亡" },
            { "RPCA_SetDead", "强制死亡" },
            { "RPCA_PassOut", "强制昏迷" },
            { "RPC_PetrifyInstantly", "强制石化" },
            { "RPCA_Zombify", "僵尸化" },
        };
    }
}
