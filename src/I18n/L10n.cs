/*
 * Translates English interface and log text into Chinese when it is shown. T is the entry point.
 * It checks a bounded cache, and on a miss Translate tries the whole-string table first. Failing
 * that, it walks the ordered regex rules built in the static constructor and keeps the first rule
 * whose evaluator returns a non-null string. Many evaluators call T again on the pieces they
 * capture, so a long sentence is translated by combining the translations of its parts. Small
 * helpers map fixed English fragments (verbs, durations, refusal phrases) to Chinese. Text that
 * nothing matches comes back unchanged, so it still shows in English.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace CyvaLix.I18n
{
    /// <summary>
    /// Every member is static. Exact, DetectorNames and Rules are filled during type initialization
    /// and are only read afterwards. Cache is the one collection that changes later, and T takes a
    /// lock on it for each read and write.
    /// </summary>
    internal static class L10n
    {
        /// <summary>
        /// Whole-string table, checked before any regex rule; the detector-name rule and the
        /// percent-and-name rule also read it directly. Lookups use the default string comparer,
        /// which is ordinal and case-sensitive. Each capitalization or apostrophe style that can
        /// appear in the source text therefore needs its own key, as with the ON/on/OFF/off pairs
        /// and the straight versus curly apostrophe pairs. A key listed twice makes the collection
        /// initializer throw, which fails type initialization so every later call to T throws as
        /// well.
        /// </summary>
        private static readonly Dictionary<string, string> Exact = new Dictionary<string, string>
        {
            {"Not in a lobby.", "当前不在大厅中。"},
            {"Kicking: OFF", "踢出：关"},
            {"Kicking: on", "踢出：开"},
            {"Host rule: no kicking", "主机规则：禁止踢出"},
            {"Evidence log: path hidden", "证据日志：路径已隐藏"},
            {"Hide path", "隐藏路径"},
            {"Show path", "显示路径"},
            {"No other scouts yet", "暂无其他登山者"},
            {"You're the host: you set who is trusted (in a player's profile) and can kick.", "你是主机：可在玩家资料中设定信任，也能踢出玩家。"},
            {"No other scouts in this lobby yet.", "大厅中暂时没有其他登山者。"},
            {"Click a name for their profile.", "点击玩家名称可查看详细资料。"},
            {"Trusted by the host (still logged)", "主机信任的玩家（仍会记录）"},
            {"Warn lobby", "警告全厅"},
            {"Mute", "静音"},
            {"Unmute", "取消静音"},
            {"IGNORED KICK", "踢出被无视"},
            {"CONFIRMED", "已确认"},
            {"CONFIRMED cheating", "已确认作弊"},
            {"Watch", "观察"},
            {"Likely", "可疑"},
            {"Very likely", "非常可疑"},
            {"Clean", "正常"},
            {"Proof", "实证"},
            {"Strong", "强"},
            {"Medium", "中"},
            {"Weak", "弱"},
            {"unknown", "未知"},
            {"Copy ID", "复制ID"},
            {"Copy report", "复制举报文本"},
            {"HOST", "主机"},
            {"Kick", "踢出"},
            {"Ignore", "忽略"},
            {"Request kick", "请求踢出"},
            {"Click again to kick", "再次点击确认踢出"},
            {"Role:", "角色："},
            {"Saved for when you host:", "保存（你当主机时生效）："},
            {"Not trusted", "不受信任"},
            {"Trusted", "受信任"},
            {"Shield bypass", "护盾豁免"},
            {"Not trusted (the host doesn't have Summit Watch)", "不受信任（主机未安装峰会监视）"},
            {"no id yet", "暂无ID"},
            {"Evidence by detector", "各检测器证据"},
            {"No current evidence.", "暂无证据。"},
            {"None.", "无。"},
            {"Dead", "已死亡"},
            {"Passed out", "已昏迷"},
            {"Alive", "存活"},
            {"No scout right now", "当前无角色"},
            {"empty hands", "空手"},
            {"distance unknown", "距离未知"},
            {"they left", "对方已离开"},
            {"nobody can kick the host", "任何人都无法踢出主机"},
            {"already kicked", "已经执行过踢出"},
            {"the host doesn't have Summit Watch", "主机未安装峰会监视"},
            {"only the host and shield-bypass players can kick", "只有主机和护盾豁免玩家可以踢出"},
            {"only the host can kick trusted players", "只有主机能踢出受信任玩家"},
            {"no evidence", "无证据"},
            {"requested", "应请求踢出"},
            {"Puppeteer", "操纵他人"},
            {"Force spam", "连续推搡"},
            {"Foreign revive", "违规复活他人"},
            {"Self-warp", "自我传送"},
            {"Item from nothing", "凭空生成物品"},
            {"Flight", "飞行"},
            {"Noclip", "穿墙"},
            {"Endless stamina", "无限体力"},
            {"Teleport", "瞬移"},
            {"No hunger", "无饥饿"},
            {"Speed", "超速"},
            {"Impossible landing", "异常落地"},
            {"Replayed clip", "重复录音"},
            {"Earrape", "爆音"},
            {"Not speech", "无人声"},
            {"Nonstop audio", "音频不停"},
            {"Kick without being host", "非主机踢人"},
            {"Timer change without being host", "非主机改时间"},
            {"Immune to cold/heat", "免疫冷热"},
            {"Super jump", "超级跳"},
            {"Spawn request to host", "向主机请求生成"},
            {"Impossible item", "不可能的物品"},
            {"Out-of-biome item", "跨生态区物品"},
            {"Unnatural item", "异常物品"},
            {"Item flood", "物品洪流"},
            {"Forced mute", "强制静音"},
            {"Forced run end", "强制结束本局"},
            {"Fling", "甩飞"},
            {"Ignored a kick", "无视踢出"},
            {"Impossible push", "异常推搡"},
            {"Defy gravity", "反重力"},
            {"Defying gravity", "反重力漂浮"},
            {"Walking on air", "空中行走"},
            {"Grounded in air", "空中落地判定异常"},
            {"Flight lock", "飞行锁定"},
            {"Unkicked", "反踢出"},
            {"Mod-friendly: ON", "模组友好：开"},
            {"Mod-friendly: on", "模组友好：开"},
            {"Mod-friendly: off", "模组友好：关"},
            {"Mod-friendly: OFF", "模组友好：关"},
            {"Ground flyers: ON", "地面飞人：开"},
            {"Ground flyers: on", "地面飞人：开"},
            {"Ground flyers: OFF", "地面飞人：关"},
            {"Ground flyers: off", "地面飞人：关"},
            {"Host rule: ground flyers", "主机规则：地面飞人"},
            {"Host rule: kicking", "主机规则：踢出"},
            {"Host rule: the host", "主机规则：主机"},
            {"FLIGHT LOCK", "飞行锁定"},
            {"Unlock", "解锁"},
            {"Unkick", "反踢出"},
            {"Fake ID", "伪造身份"},
            {"Stole the host", "抢夺主机"},
            {"Explosion spam", "爆炸刷屏"},
            {"Someone else's explosive", "他人爆炸物"},
            {"Cheat menu", "作弊菜单"},
            {"Summit Watch config", "峰会监视配置"},
            {"Changes save by themselves and work right away. R puts one setting back.", "改动会自动保存并立即生效；按 R 可将单项恢复默认。"},
            {"Search", "搜索"},
            {"Nothing matches.", "无匹配项。"},
            {"Detector on", "检测器启用"},
            {"Weight (one hit)", "权重（单次命中）"},
            {"Cap (most it adds alone)", "上限（单项最高贡献）"},
            {"On", "启用"},
            {"ON", "开"},
            {"OFF", "关"},
            {"All", "全部"},
            {"Detectors", "检测器"},
            {"Thresholds", "阈值"},
            {"Protection", "防护"},
            {"Cleanup", "清理"},
            {"Host & kicks", "主机与踢出"},
            {"General", "通用"},
            {"Click again", "再次点击确认"},
            {"X", "×"},
            {"Overlay", "悬浮窗"},
            {"Shield", "护盾"},
            {"Flood guard", "物品洪流"},
            {"Spawn cleanup", "生成清理"},
            {"Blacklist", "黑名单"},
            {"Lag guard", "卡顿防护"},
            {"Toasts enabled", "通知提醒"},
            {"Half life seconds", "证据半衰期（秒）"},
            {"Mod friendly", "模组友好"},
            {"Show log path", "显示日志路径"},
            {"Calibration mode", "校准模式"},
            {"Fix nametags", "修复名牌"},
            {"Ghost nametags", "幽灵名牌"},
            {"Verify ids", "校验身份 ID"},
            {"Cheat menu tags", "作弊菜单标签"},
            {"Mods seen", "已见模组"},
            {"Mod floor", "可信度下限"},
            {"Extra cheat tags", "额外作弊标签"},
            {"Corner", "位置"},
            {"Opacity", "不透明度"},
            {"Max lines", "最大行数"},
            {"Auto kick confirmed", "自动踢出已确认作弊者"},
            {"Show kick requests", "显示踢出请求"},
            {"Flight lock flags", "飞行锁定次数"},
            {"Flight lock minutes", "飞行锁定时长（分钟）"},
            {"Ground flyers", "空中飞行者"},
            {"Kick impostors", "踢出身份冒充者"},
            {"Take back host", "夺回主机"},
            {"Kick host thieves", "踢出抢主机者"},
            {"Approve mod kicks", "模组踢出需审批"},
            {"No kicking", "禁止踢出"},
            {"Auto kick rejoin spam", "自动踢出反复进出者"},
            {"Rejoin limit", "进出次数上限"},
            {"Rejoin window seconds", "进出统计窗口（秒）"},
            {"Contain ignored kicks", "隔离无视踢出者"},
            {"Host rescue", "主机拉回甩飞者"},
            {"Fix others view", "修复他人视角"},
            {"Refuse knockdowns", "拒绝被击倒"},
            {"Anti fling", "反甩飞"},
            {"Anti fling seconds", "反甩飞时长（秒）"},
            {"Fling rescue", "甩飞救援"},
            {"Fling rescue sideways", "甩飞救援横向阈值"},
            {"Fling rescue upward", "甩飞救援向上阈值"},
            {"Fling rescue lookback", "救援回溯秒数"},
            {"Flight seconds", "滞空时长（秒）"},
            {"Speed limit", "速度上限"},
            {"Teleport distance", "瞬移距离"},
            {"Noclip thickness", "穿墙厚度"},
            {"Stamina window", "体力窗口（秒）"},
            {"Hunger window", "饥饿窗口（秒）"},
            {"Landing fall", "摔伤高度"},
            {"Super jump rise", "超级跳高度"},
            {"Threshold", "数量阈值"},
            {"Window seconds", "统计窗口（秒）"},
            {"Host delete", "主机删除"},
            {"Hide for me", "仅在本机隐藏"},
            {"Level", "清理级别"},
            {"From inventory", "从背包移除"},
            {"Add confirmed kicks", "已确认作弊者自动拉黑"},
            {"Pile trigger", "堆积触发数"},
            {"Pile keep", "堆积保留数"},
            {"Explosions per second", "每秒爆炸上限"},
            {"Everything", "全部"},
            {"Top left", "左上"},
            {"Top right", "右上"},
            {"Bottom left", "左下"},
            {"Bottom right", "右下"},
            {"Private corner alert when someone reaches Likely or Confirmed.", "有人升至“可疑”或“已确认”时在角落弹出私人提醒。"},
            {"Evidence counts half as much after this many seconds.", "证据经过这么多秒后权重减半。"},
            {"Pause everything Summit Watch does to your own game (shield, anti-fling, lag guard, hiding items, blocking players who ignored a kick) so it can't clash with your other mods. Detection, the %, warnings and host actions keep working. Panel button.", "暂停峰会监视对你本机的所有改动（护盾、反甩飞、卡顿防护、隐藏物品、隔离无视踢出者），避免与其他模组冲突。检测、可信度百分比、警告和主机动作仍正常工作。面板按钮。"},
            {"Show the evidence log's folder at the bottom of the panel. Off by default: the path can include your Windows username.", "在面板底部显示证据日志所在文件夹。默认关闭：路径可能包含你的 Windows 用户名。"},
            {"Write every received movement update to a CSV next to the evidence log, for tuning thresholds.", "将收到的每条移动数据写入证据日志旁的 CSV，用于调校阈值。"},
            {"Correct nametags over every player, however big the lobby (PEAK runs out of nametags and shows the wrong ones).", "修正所有玩家头顶名牌，即使大厅人数很多（PEAK 名牌数量不足时会显示错误名牌）。"},
            {"Show a dead player's nametag over their ghost while they spectate.", "死亡玩家观战期间，在其幽灵上方显示名牌。"},
            {"Catch borrowed ids: a player using the id of someone already here (PEAK doesn't verify ids, so they can be copied). They get Fake ID proof and no trust role counts for them. Works across crossplay platforms.", "识别借用身份：使用大厅内已有玩家 ID 的人（PEAK 不校验 ID，ID 可被复制）。其将获得“伪造身份”实证，且任何信任角色对其均不生效。跨跨平台联机生效。"},
            {"Spot cheat menus that tag their users so they can find each other (Atlas, Cherry): a player whose own game carries the tag gets Cheat menu proof. Other unknown player tags are written to the evidence log.", "识别互相标记以组队的作弊菜单（Atlas、Cherry）：客户端携带该标签的玩家将获得“作弊菜单”实证。其他未知玩家标签会写入证据日志。"},
            {"Name the mods other players run when their game gives them away on the network (calls to methods PEAK doesn't have, player tags, room settings), from a list of known Thunderstore mods. Shown in the panel and profile, each with how likely it is a cheat. Mods that only change things on their own screen can't be seen.", "当其他玩家的客户端在网络层面暴露时（调用 PEAK 不存在的方法、玩家标签、房间设置），根据已知 Thunderstore 模组清单识别其运行的模组。显示在面板和资料中，并标注各自的作弊可能性。仅改动本机画面的模组无法被识别。"},
            {"A player's % can't drop below how likely their worst mod is a cheat (Cube-X 90%: always at least 90%), for the whole lobby: it doesn't fade like evidence. Never makes anyone CONFIRMED. Needs ModsSeen.", "玩家的可信度不会低于其最差模组的作弊概率（Cube-X 90%：始终至少 90%），对整个大厅生效：不像证据那样随时间衰减。绝不会因此把任何人标为“已确认”。需开启“已见模组”。"},
            {"More cheat-menu tags to treat as proof, as Key=Menu, comma-separated (e.g. found as \"Player property: X carries ...\" in the evidence log). Only add a key you know a cheat menu sets: other mods tag players too.", "额外按实证处理的作弊菜单标签，格式 键=菜单名，逗号分隔（例如在证据日志中看到 \"Player property: X carries ...\"）。只添加你确知为某作弊菜单设置的键：其他模组也会给玩家打标签。"},
            {"Where the mini overlay sits.", "迷你悬浮窗的位置。"},
            {"Mini overlay background opacity, 0-1.", "迷你悬浮窗背景不透明度，0–1。"},
            {"Most scouts listed in the mini overlay (highest % first).", "迷你悬浮窗最多列出的登山者数量（按可信度从高到低）。"},
            {"When you host: kick anyone (not trusted) the moment they're CONFIRMED cheating.", "你当主机时：一旦某人被“已确认”作弊（不受信任），立即踢出。"},
            {"When you're host or shield bypass: show trusted players' kick requests with Kick / Ignore.", "你是主机或护盾豁免者时：显示受信任玩家的踢出请求，可选择踢出 / 忽略。"},
            {"When you host: a not-trusted player caught flying FlightLockFlags times within FlightLockMinutes (or CONFIRMED) is pulled down on every takeoff, no more detection needed. Ends after FlightLockMinutes with no new flying flags, or with Unlock in their profile.", "你当主机时：不受信任的玩家在飞行锁定时长内累计达到飞行锁定次数（或被“已确认”），此后每次起飞都会被强制拉回，无需再次检测。时长内无新的飞行标记即自动解除，也可在其资料中点“解锁”。"},
            {"Flying flags (Flight, Defying gravity, Walking on air) that lock someone.", "计为飞行的标记（飞行、反重力漂浮、空中行走）。"},
            {"Window for the flags, and how long a lock lasts without new ones.", "标记统计窗口，以及无新标记时锁定持续的时长。"},
            {"When you host: a not-trusted player caught flying (hovering, or walking on air) is teleported back to where they last stood. Toggle it in the panel.", "你当主机时：检测到不受信任玩家飞行（悬停或空中行走）时，将其传送回最后站立的位置。可在面板中开关。"},
            {"When you host: kick anyone using an id that someone already here has (impersonation).", "你当主机时：踢出使用大厅内已有玩家 ID 的人（身份冒充）。"},
            {"If someone takes the host role from you while you're still here, take it back.", "你仍在大厅时若有人夺走主机身份，自动夺回。"},
            {"After taking the host back, kick the player who stole it.", "夺回主机后，踢出抢夺主机的玩家。"},
            {"When you host: a shield-bypass player's kick becomes a Kick / Ignore prompt for you instead of happening at once, so a moderator gone rogue can't kick anyone without your click.", "你当主机时：护盾豁免玩家的踢出会变为“踢出 / 忽略”提示由你确认，而不是立即执行，避免失控的管理员未经你点击就踢人。"},
            {"When you host: Summit Watch players in your lobby refuse in-game kicks from everyone but you and your shield-bypass players (players without Summit Watch can still be kicked). Toggle it in the panel.", "你当主机时：大厅内安装峰会监视的玩家会拒绝除你和护盾豁免玩家之外的所有人的游戏内踢出（未安装峰会监视的玩家仍可被踢出）。可在面板中开关。"},
            {"Someone (not trusted) who joins and leaves more than RejoinLimit times within RejoinWindowSeconds is kicked the next time they join. Done by the host's game; shield-bypass players' Summit Watch asks the host's.", "不受信任的玩家在进出统计窗口内进出超过进出次数上限，下次加入时被踢出。由主机游戏执行；护盾豁免玩家的峰会监视会请求主机执行。"},
            {"Join/leaves allowed inside the window; one more and they're kicked when they come back.", "窗口内允许的进出次数；超出后再次加入即被踢出。"},
            {"Time window for RejoinLimit, in seconds.", "进出次数统计窗口时长，单位秒。"},
            {"A player who ignores a kick (cheat menu) is treated as gone: muted, their commands ignored, their new items removed.", "无视踢出的玩家（作弊菜单）按已离开处理：静音、忽略其指令、移除其新生成的物品。"},
            {"When you host: any (not trusted) player flung at an impossible speed is pulled back to where they last stood, even if they don't have Summit Watch. Skipped when their own Summit Watch already rescued them.", "你当主机时：以不可能速度被甩飞的（不受信任）玩家会被拉回最后站立的位置，即使对方未安装峰会监视。若其自身峰会监视已救援过则跳过。"},
            {"Your game refuses kill, knock-out, teleport, petrify and stick commands aimed at your scout from other players' games (anyone but you and the host), ragdolls with nothing to cause them, bursts of shoves, and the force-win command the game never sends.", "你的游戏拒绝来自其他玩家游戏（你和主机除外）的击杀、击晕、传送、石化和定身指令，无来源的失控翻滚、连续推搡，以及游戏绝不会发送的强制胜利指令。"},
            {"After refusing a kill, knock-out, stick or ragdoll, tell the other games you're fine (the message your own game sends after a revive, wake-up, unstick or getting up).", "拒绝击杀、击晕、定身或翻滚后，向其他游戏发送你状态正常的消息（即你自己游戏在复活、唤醒、解除定身或起身时发送的消息）。"},
            {"Refuse being ragdolled from another player's game unless it's a real kick or a thrown/breaking item of theirs hit you. Creatures, traps, hooks and explosions still knock you down (your own game does those).", "拒绝来自其他玩家游戏的失控翻滚，除非是真实踢击或其投掷/碎裂物品击中了你。生物、陷阱、抓钩和爆炸仍会击倒你（这些由你自己的游戏产生）。"},
            {"When a player's body is flinging (jittering back and forth tens of metres), it stops colliding with yours.", "当玩家身体甩飞（数十米来回抖动）时，停止其身体与你的碰撞。"},
            {"How long after the last fling their body stays unable to touch yours.", "最后一次甩飞后，其身体保持无法接触你的时长。"},
            {"Last resort: if you're flung anyway (right after another player touched you), teleport back to where you last stood safely.", "最后手段：若仍被甩飞（在其他玩家触碰你之后），传送回最后安全站立的位置。"},
            {"Sideways speed (m/s) that counts as being flung. Falling never counts.", "计为甩飞的横向速度（米/秒）。下落不计入。"},
            {"Upward speed (m/s) that counts as being flung.", "计为甩飞的向上速度（米/秒）。"},
            {"Where a rescue sends you: 0 = the last place you stood before the fling began; e.g. 5 = where you stood 5 s before it.", "救援传送的目标位置：0 = 甩飞开始前最后站立处；例如 5 = 甩飞前 5 秒所在位置。"},
            {"Seconds airborne without falling before Flight counts.", "计为飞行所需的持续滞空秒数（期间未下落）。"},
            {"Grounded horizontal speed (m/s) above which Speed counts. Tune from calibration data.", "计为超速的地面水平速度（米/秒）以上。可根据校准数据调整。"},
            {"Metres moved between two updates that counts as a teleport.", "两次更新之间移动多少米计为瞬移。"},
            {"Metres of solid terrain a move must pass through to count as noclip.", "移动必须穿透多少米实体地形才计为穿墙。"},
            {"Seconds of sprinting or climbing with no stamina drop before Endless stamina counts.", "冲刺或攀爬期间体力不下降持续多少秒才计为无限体力。"},
            {"Seconds in a run with no hunger rise before No hunger counts.", "一局中饥饿值不增长持续多少秒才计为无饥饿。"},
            {"Fall height (m) that should always hurt.", "必定造成摔伤的坠落高度（米）。"},
            {"Height (m) a jump from flat ground must rise to count as a super jump. Tune from calibration data.", "从平地起跳必须上升多少米才计为超级跳。可根据校准数据调整。"},
            {"Remove mass-spawned items (one source dumping a pile) before the lobby crashes.", "在大厅崩溃前移除大量刷出的物品（单一来源堆积成山）。"},
            {"Unexplained items from one source, still in the world, that count as a flood.", "来自同一来源、仍存在于世界中的未解释物品数量，达到即计为物品洪流。"},
            {"Time window for the threshold.", "数量阈值的统计时间窗口。"},
            {"When you're host: delete flood items for everyone and drop that player's further spawn requests.", "你当主机时：为所有人删除洪流物品，并丢弃该玩家后续的生成请求。"},
            {"When you're not host: switch flood items off on your screen only (no model, physics or sound).", "你不是主机时：仅在你的屏幕上关闭洪流物品（无模型、物理或音效）。"},
            {"Delete items Summit Watch judges as illegally spawned. Host: gone for everyone. Otherwise: gone from your screen.", "删除峰会监视判定为非法生成的物品。主机：对所有人移除；否则：仅从你的屏幕移除。"},
            {"Everything: any item flagged as spawned. Strong: only items that never appear naturally / later-biome items, and (as host) refuse unexplained spawn requests. Proof: only CONFIRMED impossible items. Floods are always removed.", "全部：任何被标记为生成的物品。强：仅从不自然出现的物品 / 后续生态区物品，且（作为主机）拒绝未解释的生成请求。实证：仅“已确认”的不可能物品。洪流物品始终移除。"},
            {"When you're host: also take an illegally spawned item out of the cheater's inventory/hands.", "你当主机时：同时从作弊者的背包/手中拿走非法生成的物品。"},
            {"Your saved blacklist (BepInEx/config/summitwatch.bans.txt). As host, blacklisted players are kicked when they join; elsewhere you're warned and they're treated as gone on your screen.", "你保存的黑名单（BepInEx/config/summitwatch.bans.txt）。作为主机：被拉黑玩家进房即踢出；其他情况下会警告你，并在你的屏幕上视为其已离开。"},
            {"When you host and kick someone who is CONFIRMED cheating, put them on your blacklist automatically.", "你当主机踢出“已确认”作弊者时，自动将其加入黑名单。"},
            {"Keep your game smooth when the flood guard doesn't catch a pile: spawned piles keep only their nearest items active and explosions are capped per second. Your screen only.", "洪流防护未拦住堆积物时保持游戏流畅：刷出的堆积物仅保留最近的物品激活，爆炸按每秒数量上限截断。仅作用于你的屏幕。"},
            {"Spawned items of one type within 50 m of you before the pile cap kicks in.", "距离你 50 米内、同一类型的刷出物品数量，达到后启用堆积上限。"},
            {"How many of a capped pile (the nearest) stay active on your screen.", "被上限截断的堆积物中（最近的）保留多少个在你的屏幕上激活。"},
            {"Most explosions your game plays per second; the rest of a burst is skipped on your screen.", "你的游戏每秒最多播放的爆炸数；一串爆炸中超出部分在你的屏幕上跳过。"},
            {"Clear lag", "清理卡顿"},
            {"Config: open", "配置：已打开"},
            {"Config", "配置"},
            {"Kicked this session", "本局已踢出"},
            {"Unkicking lets them back in; they have to rejoin themselves.", "反踢出会让其重新进入；需对方自行重连。"},
            {"IN PRISON", "已关押"},
            {"FAKE ID", "伪造身份"},
            {"BLACKLISTED", "已拉黑"},
            {"Ban", "封禁"},
            {"Unknown scout", "未知登山者"},
            {"on your blacklist", "在你的黑名单中"},
            {"set off someone else's dynamite", "引爆了他人的炸药"},
            {"using someone else's id", "使用他人的 ID"},
            {"stole the host", "抢夺了主机身份"},
            {"only the host and shield-bypass players can unkick", "只有主机和护盾豁免玩家可以反踢出"},
            {"only the host can unkick trusted players", "只有主机能反踢出受信任玩家"},
            {"removed for everyone", "已为所有人移除"},
            {"hidden on your screen", "已在你的屏幕上隐藏"},
            {"switched off on your screen", "已在你的屏幕上关闭"},
            {"left alone (guard actions off)", "未处理（防护动作已关闭）"},
            {"left alone", "未处理"},
            {"no piles found", "未发现堆积物"},
            {"1 piled-up item", "1 个堆积物品"},
            {"1 spawned object", "1 个生成物体"},
            {"memory freed", "已释放内存"},
            {"an unknown mod", "未知模组"},
            {"an unlisted mod", "未列入清单的模组"},
            {"unlisted mod", "未列入清单的模组"},
            {"Peak Sentinel", "Peak 哨兵"},
            {"PeakSentinel", "PeakSentinel"},
            {"BLOCKED", "已拦截"},
            {"KICKED", "已踢出"},
            {"BANNED", "已封禁"},
            {"Banned", "已封禁"},
            {"Blocked", "已拦截"},
            {"Kicked", "已踢出"},
            {"< Back", "< 返回"},
            {"no findings yet", "暂无发现"},
            {"no issues", "无问题"},
            {"no body yet", "暂无角色"},
            {"trusted", "受信任"},
            {"muted", "已静音"},
            {"by you", "由你"},
            {"no longer trusted", "不再受信任"},
            {"General cheat detection", "通用作弊检测"},
            {"Banned players (kicked on join while you host)", "封禁玩家（你当主机时进房即踢出）"},
            {"Infinite stamina: sprinting or climbing while stamina does not go down, cannot be blocked", "无限体力：冲刺或攀爬时体力不下降，无法拦截"},
            {"trusted: Sentinel does not block, undo or kick anything they do", "受信任：哨兵不会拦截、撤销或踢出其任何操作"},
            {"kicked with the Kick button", "通过踢出按钮踢出"},
            {"was banned by you", "已被你封禁"},
            {"kicked you, the kick was ignored", "踢了你，已被忽略"},
            {"blocked in your game only (you are not the host): ", "仅在你的游戏中拦截（你不是主机）："},
            {"(your own action, only a warning: nothing was blocked)", "（你自己的操作，仅警告：未拦截任何内容）"},
            {"(heuristic, may be wrong)", "（启发式判断，可能有误）"},
            {"(heuristic: detection and snap back may be wrong)", "（启发式：检测和拉回可能有误）"},
            {"(other anticheats may see this as suspicious)", "（其他反作弊可能视为可疑）"},
            {"(trusted by you, allowed)", "（你已信任，放行）"},
            {"protect only you", "仅保护你自己"},
            {"does nothing now: you are not the host", "当前不生效：你不是主机"},
            {"(as host: protects everyone)", "（作为主机：保护所有人）"},
            {"Infinite stamina", "无限体力"},
            {"cheat or blocked", "作弊或已拦截"},
            {"No alerts", "无警报"},
            {"== Map ==", "== 地图 =="},
            {"== Integrity ==", "== 完整性 =="},
            {"== Sentinel findings about you since the attempt started ==", "== 本次尝试以来哨兵对你的发现 =="},
            {"== How to check the journal ==", "== 如何查看日志 =="},
            {"Loot luck", "掉落运气"},
            {"== Chest rolls this run (item, chance in that roll) ==", "== 本局宝箱投掷记录（物品，该次投掷概率）=="},
            {"no rolls", "无投掷记录"},
            {"Not in a lobby", "当前不在大厅中"},
            {"Log", "日志"},
            {"Items", "物品"},
            {"Cheats", "作弊"},
            {"Other", "其他"},
            {"Players", "玩家"},
            {"Bans", "封禁"},
            {"Speedrun", "速通"},
            {"keep at most", "最多保留"},
            {"Export", "导出"},
            {"suspicion, may be wrong", "可疑，可能误判"},
            {"fix applied", "已修复"},
            {"info, nothing wrong", "信息，无异常"},
            {"Show notices", "显示通知"},
            {"Follow newest", "跟随最新"},
            {"Search nick or text...", "搜索昵称或文本..."},
            {"Clear", "清空"},
            {"Item spawn blocker", "物品生成拦截器"},
            {"Block cheat item spawns (spawners, forged pickups and inventories)", "拦截作弊物品生成（生成器、伪造拾取物和背包）"},
            {"Allow my own spawns (host)", "允许我自己的生成（主机）"},
            {"Refuse items forced into my hands (when not host)", "拒绝强制塞到我手里的物品（非主机时）"},
            {"protects only you", "仅保护你"},
            {"Block", "拦截"},
            {"If on: cheat item spawns and forged pickups are refused, the item is never created", "开启后：作弊物品生成和伪造拾取物将被拒绝，物品不会被创建"},
            {"If on: your own spawner keeps working", "开启后：你自己的生成器继续工作"},
            {"If on: an item forced into your hands is removed from your inventory", "开启后：强制塞给你的物品会从背包移除"},
            {"Check myself too, like any other player (only warnings, nothing of mine is blocked)", "也检测我自己，像其他玩家一样（仅警告，不拦截我的行为）"},
            {"If on: every enabled check also runs on your own commands, spawns, flight, stamina, effects, markers and name", "开启后：所有启用的检测也会运行在你自己的指令、生成、飞行、体力、效果、标记和名称上"},
            {"Kills, knock-outs, curses, teleports, flings and pushes of other players", "其他玩家的击杀、击晕、诅咒、传送、甩飞和推挤"},
            {"If on: the attacker is logged: Block: the command does nothing on your side, others are safe only with their own Sentinel", "开启后：攻击者被记录；拦截：该指令在你这边无效，其他人需要自己的哨兵才安全"},
            {"Forcing another player to jump, crouch, let go, drop items, emote or change statuses", "强制其他玩家跳跃、蹲下、松手、丢物品、做表情或改变状态"},
            {"If on: the player is logged: Block: the forced action does not happen on your side", "开启后：该玩家被记录；拦截：强制动作在你这边不发生"},
            {"Host-only events sent by a non-host (end game, revive, fog, bridges...)", "非主机发送的仅主机事件（结束游戏、复活、雾、桥...）"},
            {"If on: the non-host is logged: Block: the event does not happen on your side, others need their own Sentinel", "开启后：非主机被记录；拦截：该事件在你这边不发生，其他人需要自己的哨兵"},
            {"Block revives of me with no source (a cheat revives you)", "拦截无来源的复活（作弊复活）"},
            {"If on: off: you are revived and the reviver is only logged", "开启后/关闭：你被复活，复活者仅被记录"},
            {"Bees, tornados, zombies, Scoutmaster and Bing Bong spawned by a non-host", "非主机生成的蜜蜂、龙卷风、僵尸、侦察队长和叮当"},
            {"If on: the spawner is logged: Block: not created on your side: as host they are removed for everyone", "开启后：生成者被记录；拦截：在你这边不生成；作为主机会为所有人移除"},
            {"Destroying objects that belong to another player", "破坏属于其他玩家的物体"},
            {"Other protection", "其他保护"},
            {"Fix players whose body goes crazy only on my side (desync after joining)", "修复加入后仅在我这边身体异常的玩家（不同步）"},
            {"Take the host back if another player takes it (when I am host)", "如果其他玩家抢主机则夺回（我当主机时）"},
            {"Kick the thief", "踢出抢夺者"},
            {"Protect me: ignore vanilla kicks from other players (no ragdoll, no push)", "保护我：忽略其他玩家的原版踢出（不倒地、不被推）"},
            {"Off when kicks are on in the run", "局内开启踢出时关闭"},
            {"Protect everyone when I am host: stand up anyone kicked while kicks are off in this run", "我当主机时保护所有人：本局踢出关闭时被踢的人会被扶起"},
            {"Protect everyone even when kicks are on in this run (honest kicks too)", "即使本局踢出开启也保护所有人（包括正常踢出）"},
            {"Protect everyone also when I am a client (other anticheats may see this as suspicious)", "我当客户端时也保护所有人（其他反作弊可能视为可疑）"},
            {"Protect me: nobody can pick me up onto their back unless I am knocked out", "保护我：除非我倒地，否则没人能把我背起来"},
            {"Protect me: no ritual dagger can kill me", "保护我：仪式匕首无法杀死我"},
            {"protects everyone", "保护所有人"},
            {"Blocking and kick work only while you are the host", "拦截和踢出仅在你当主机时生效"},
            {"Resync all", "全部重新同步"},
            {"not in a room", "不在房间中"},
            {"Banned players (kicked on join while you host):", "封禁玩家（你当主机时进房即踢出）："},
            {"Copy list", "复制列表"},
            {"Add from clipboard", "从剪贴板添加"},
            {"ban date unknown", "封禁日期未知"},
            {"Unban", "解除封禁"},
            {"This run: no chests yet", "本局：暂无宝箱"},
            {"Reset run", "重置本局"},
            {"Today: no chests yet", "今日：暂无宝箱"},
            {"Reset today", "重置今日"},
            {"No alerts in this attempt", "本次尝试无警报"},
            {"0 chests, 0 items", "0 宝箱，0 物品"},
            {"0 runs, 0 chests, 0 items (all runs since midnight while the game is open)", "0 局，0 宝箱，0 物品（自午夜起游戏开启期间的所有局）"},
            {"Map: scene Title, biomes", "地图：场景 Title，生物群系"},
            {"Category:", "类别："},
            {"Export run report", "导出本局报告"},
            {"Flying: staying in the air without gravity (heuristic: detection and snap back may be wrong)", "飞行：无重力滞空（启发式：检测和拉回可能误判）"},
            {"Snap back (host)", "拉回（主机）"},
            {"Infinite stamina: sprinting or climbing while stamina does not go down, cannot be blocked (heuristic: may be wrong)", "无限体力：奔跑或攀爬时体力不下降，无法拦截（启发式：可能误判）"},
            {"Protection or stamina effect with no source (milk, golden Bing Bong...), cannot be blocked (heuristic: may be wrong)", "无来源的保护或体力效果（牛奶、金色叮当...），无法拦截（启发式：可能误判）"},
            {"Name or Steam ID spoofing, renaming mid-game (heuristic: may be wrong)", "名称或 Steam ID 伪造、游戏中改名（启发式：可能误判）"},
            {"Cherry, Atlas and PEAK-MX markers", "Cherry、Atlas 和 PEAK-MX 标记"},
            {"Kick (host)", "踢出（主机）"},
            {"Loot luck: log chests and map items with the game's odds, show the mushroom table", "战利品运气：按游戏概率记录宝箱和地图物品，显示蘑菇表"},
            {"Overlay in the top right corner (clover luck, version, attempt, run ID, integrity)", "右上角悬浮窗（四叶草运气、版本、尝试次数、本局ID、完整性）"},
            {"Check game integrity: patches on randomness, foreign code, game, loot table and movement codes, game speed", "检查游戏完整性：随机数补丁、外部代码、游戏、掉落表和移动代码、游戏速度"},
            {"Check myself: flight, speed, stamina and fall damage checks on my own character", "检测我自己：对我自己的角色检测飞行、速度、体力和摔伤"},
            {"Speedrun journal: attempts, chests and alerts in a daily file chained by hashes", "速通日志：每天一个哈希链文件记录尝试、宝箱和警报"},
            {"If on: a player flying around and knocking you away is snapped back to where they really are, on your side: also the Resync button in Players (on your own row it resyncs you for everyone)", "开启后：在你这边飞来飞去把你推开的玩家会被拉回真实位置；玩家页的重新同步按钮也会生效"},
            {"If on: if someone takes the host from you, you take it back at once: Kick the thief: they are kicked", "开启后：如果有人从你手里抢走主机，你立即夺回；踢出抢夺者：他们会被踢出"},
            {"If on: kicks from others do not knock or push you: with the right box honest kicks still work", "开启后：其他人的踢出不会让你倒地或推你；勾选右侧时正常踢出仍有效"},
            {"If on: a pick-up while you are awake is refused and dropped for everyone: carrying you when you are passed out still works", "开启后：你清醒时被背起会被拒绝并对所有人放下；你昏迷时被背仍然有效"},
            {"If on: a sacrifice with a ritual dagger is refused, you stay alive: the others still get the dagger's buff", "开启后：仪式匕首献祭会被拒绝，你存活；其他人仍获得匕首增益"},
            {"Taking control of another player's character", "接管其他玩家的角色"},
            {"Building with someone else's item or build spam (flags...)", "使用他人物品建造或刷屏建造（仅标记）"},
            {"Network flood: too many commands or spawns per second (lag and crash cheats)", "网络洪水：每秒过多指令或生成（卡顿和崩溃作弊）"},
            {"Mute them", "静音他们"},
            {"If on: the spawner is logged; Block: not created on your side: as host they are removed for everyone", "开启后：生成者被记录；拦截：在你这边不生成；作为主机会为所有人移除"},
            {"If on: the player is logged; Block: the object is not destroyed on your side", "开启后：该玩家被记录；拦截：物体在你这边不被破坏"},
            {"If on: the player is logged; Block: the takeover is ignored on your side", "开启后：该玩家被记录；拦截：接管在你这边被忽略"},
            {"If on: the builder is logged; Block: the build does not appear on your side", "开启后：建造者被记录；拦截：建造在你这边不显示"},
            {"If on: the flooder is logged; Mute them: everything they send is ignored on your side for this session, voice included", "开启后：洪水发送者被记录；静音：本次会话中他们发送的一切都被忽略，包括语音"},
            {"If on: flyers are logged; Snap back: the flyer is teleported back and knocked down for everyone", "开启后：飞行者被记录；拉回：飞行者被传送回原位并对所有人击倒"},
            {"If on: protection or stamina effects with no source are logged", "开启后：无来源的保护或体力效果被记录"},
            {"If on: Cherry, Atlas and PEAK-MX users are logged; Kick: they are kicked from the room", "开启后：Cherry、Atlas 和 PEAK-MX 用户被记录；踢出：他们被踢出房间"},
            {"Peak Sentinel (Peak Sentinel)", "Peak 哨兵（Peak 哨兵）"},
            {"Tools that help speedrun moderators check a run. Everything is off until you tick it. Chests and map items are rolled by the host, so luck works only while you are the host.", "帮助速通审核员检查一局的工具。所有项默认关闭，勾选后才生效。宝箱和地图物品由主机决定，所以运气只在你当主机时生效。"},
            {"NMG: every check on. Cactus Grapple and the Shroomalloon combo with a balloon bunch are allowed here, report a false flight alarm if one shows.", "NMG：所有检测开启。仙人掌抓钩和蘑菇球加气球束组合在此允许，如果误报飞行警报请报告。"},
            {"Taking control of another player’s character", "接管其他玩家的角色"},
            {"Building with someone else’s item or build spam (flags...)", "使用他人物品建造或刷屏建造（仅标记）"},
            {"If on: a sacrifice with a ritual dagger is refused, you stay alive: the others still get the dagger’s buff", "开启后：仪式匕首献祭会被拒绝，你存活；其他人仍获得匕首增益"},
            {"Keep at most", "最多保留"},
            {"Lobby protected: you are the host", "大厅已保护：你是主机"},
            {"→ protects only you", "→ 仅保护你"},
            {"→ protects everyone", "→ 保护所有人"},
            {"→ does nothing now: you are not the host", "→ 当前不生效：你不是主机"},
            {"→ not needed while you are the host", "→ 你是主机时无需此项"},
            {"Window key: {0}", "窗口快捷键：{0}"},
            {"Press a key... (Esc cancels)", "按下按键…（Esc 取消）"},
            {"Confirm ban?", "确认封禁？"},
            {"Confirm kick?", "确认踢出？"},
            {"Confirm bring?", "确认背起？"},
            {"Not host! Fix?", "非主机！修复？"},
            {"nobody matches the search", "没有匹配结果"},
            {"Voice volume", "语音音量"},
            {"Code from outside the game and BepInEx: none", "游戏与 BepInEx 之外无外部代码"},
            {"Other mods patching randomness: none", "其他模组未修改随机数"},
            {"Other mods patching randomness:", "其他模组修改随机数："},
            {"You are not the host: the host rolls the chests, only the host's Sentinel can log them.", "你不是主机：宝箱由主机投掷，只有主机的哨兵能记录它们。"}
        };

        /// <summary>
        /// Names accepted by the detector-name rule, for lines shaped "Name: reason" or "Name
        /// (PROOF): reason". That rule indexes Exact with the captured name, so any name added here
        /// also needs an Exact key. Without one the lookup throws, Translate swallows the
        /// exception, and the line falls through to later rules with the name left in English.
        /// </summary>
        private static readonly HashSet<string> DetectorNames = new HashSet<string>
        {
            "Puppeteer", "Force spam", "Foreign revive", "Self-warp", "Item from nothing", "Flight",
            "Noclip", "Endless stamina", "Teleport", "No hunger", "Speed", "Impossible landing",
            "Replayed clip", "Earrape", "Not speech", "Nonstop audio", "Kick without being host",
            "Timer change without being host", "Immune to cold/heat", "Super jump",
            "Spawn request to host", "Impossible item", "Out-of-biome item", "Unnatural item",
            "Item flood", "Forced mute", "Forced run end", "Fling", "Ignored a kick",
            "Impossible push", "Defy gravity", "Defying gravity", "Walking on air", "Grounded in air",
            "Flight lock", "Unkicked", "Fake ID", "Stole the host", "Explosion spam",
            "Someone else's explosive", "Cheat menu"
        };

        /// <summary>
        /// Pairs one pattern with the evaluator that builds its replacement. An evaluator may
        /// return null to decline a match it cannot handle, and Translate then moves on to the next
        /// rule in the list.
        /// </summary>
        private sealed class Rule
        {
            public readonly Regex Rx;
            public readonly MatchEvaluator Ev;

            public Rule(string pattern, MatchEvaluator ev)
            {
                // Compiled makes construction slower and matching faster. Each pattern is built
                // once in the static constructor and then matched on every uncached call to T.
                Rx = new Regex(pattern, RegexOptions.Compiled | RegexOptions.CultureInvariant);
                Ev = ev;
            }
        }

        /// <summary>
        /// Translate tries these in insertion order, and the first rule that matches and returns
        /// non-null wins. A specific pattern therefore has to be added before any broader pattern
        /// that would also match its text; several comments below name such pairs.
        /// </summary>
        private static readonly List<Rule> Rules = new List<Rule>();
        /// <summary>
        /// Maps source text to its finished result. Results that came back unchanged are stored
        /// too, so a repeated miss also skips the whole rule scan.
        /// </summary>
        private static readonly Dictionary<string, string> Cache = new Dictionary<string, string>();
        /// <summary>
        /// Once the cache holds this many entries, no more are added and none are evicted. Text
        /// first seen after that point is translated again on every call, with the same result each
        /// time, while the earlier entries keep being served.
        /// </summary>
        private const int CacheCap = 4000;

        /// <summary>
        /// Registers every pattern rule in the order Translate will try them. Evaluators that call
        /// T pass only a captured group or a piece of one, which is always shorter than the text
        /// being matched. That is why nested translation always comes to an end.
        /// </summary>
        static L10n()
        {
            // The close-key form comes first. In the next rule the lazy group would also accept
            // it, capturing "KEY to close" and copying that English into the title. These title
            // patterns expect exactly two spaces before the parenthesis.
            Add(@"^Summit Watch  \((.+?) to close\)$", m => "峰会监视（按 " + m.Groups[1].Value + " 关闭）");
            Add(@"^Summit Watch  \((.+?)\)$", m => "峰会监视（" + m.Groups[1].Value + "）");
            Add(@"^Summit Watch  · mod-friendly  \((.+?)\)$", m => "峰会监视  · 模组友好  （" + m.Groups[1].Value + "）");
            // "+12 more" keeps only the digits and puts them into a fixed Chinese phrase. Any text
            // around it stops the match because of the anchors.
            Add(@"^\+(\d+) more$", m => "另有 " + m.Groups[1].Value + " 人");
            // Score badge: the literal CONFIRMED or a percentage, optionally followed by " · "
            // tags. Example: "72% · trusted · flight lock" keeps "72%" as the head and replaces
            // the two known tags, giving the head plus two translated tags. A tag not listed in
            // the replacements stays in English.
            Add(@"^(CONFIRMED|\d+%)( · .+)?$", m =>
            {
                // Only the literal CONFIRMED is replaced; a percentage head such as "72%" is
                // copied as written.
                string head = m.Groups[1].Value == "CONFIRMED" ? "已确认" : m.Groups[1].Value;
                // Group 2 is optional and fails when there are no tags, so the tail becomes an
                // empty string rather than null before the replacements run on it.
                string tail = m.Groups[2].Success ? m.Groups[2].Value : "";
                // These are plain substring replacements, applied in this order across the whole
                // tail. A tag is translated wherever that exact text appears, even at the start of
                // a longer tag that begins the same way.
                tail = tail.Replace(" · trusted", " · 受信任")
                    .Replace(" · bypass", " · 护盾豁免")
                    .Replace(" · ignored kick", " · 无视踢出")
                    .Replace(" · flight lock", " · 飞行锁定");
                return head + tail;
            });
            // A leading "> " marks one role line. It is replaced by a check mark, and the role
            // name goes through T, which finds an Exact entry for each of the three names the
            // pattern allows.
            Add(@"^> (Not trusted|Trusted|Shield bypass)$", m => "✓ " + T(m.Groups[1].Value));
            // Only the fixed title prefix is handled here. The rest of the sentence goes through T
            // by itself, so any message the table or the other rules already know can follow the
            // prefix and still be translated.
            Add(@"^Summit Watch: (.+)$", m => "峰会监视：" + T(m.Groups[1].Value));
            // The "to answer" form must come before the general parenthesis form below. Otherwise
            // "(.+)" there would also match, and "KEY to answer" would be sent to T and left in
            // English. The two names and the key text are copied unchanged.
            Add(@"^(.+?) asks to kick (.+?) \((.+?) to answer\)$",
                m => m.Groups[1].Value + " 请求踢出 " + m.Groups[2].Value + "（按 " + m.Groups[3].Value + " 回应）");
            Add(@"^(.+?) asks to kick (.+?) \((.+)\)$",
                m => m.Groups[1].Value + " 请求踢出 " + m.Groups[2].Value + "（" + T(m.Groups[3].Value) + "）");
            // The same two-step ordering as the "asks to kick" pair above, applied to the "wants
            // to kick" wording.
            Add(@"^(.+?) wants to kick (.+?) \((.+?) to answer\)$",
                m => m.Groups[1].Value + " 想要踢出 " + m.Groups[2].Value + "（按 " + m.Groups[3].Value + " 回应）");
            Add(@"^(.+?) wants to kick (.+?) \((.+)\)$",
                m => m.Groups[1].Value + " 想要踢出 " + m.Groups[2].Value + "（" + T(m.Groups[3].Value) + "）");
            // Catch-all for any line ending in three spaces and a "(KEY to answer)" prompt. The
            // leading part is copied as it is, not translated, and only the prompt changes.
            Add(@"^(.*)   \((.+?) to answer\)$",
                m => m.Groups[1].Value + "   （按 " + m.Groups[2].Value + " 回应）");
            Add(@"^Profile: (.+)$", m => "玩家资料：" + m.Groups[1].Value);
            Add(@"^Host: (.+), no Summit Watch: nobody is trusted and kicking is off\.$",
                m => "主机：" + m.Groups[1].Value + "（未安装峰会监视）：无人受信任，踢出功能关闭。");
            // The host name is copied as written, and the role word in group 2 goes through T to
            // reach its Exact entry. The period and the two spaces in the pattern must match the
            // source text exactly.
            Add(@"^Host: (.+) \(Summit Watch\)\.  Your role: (.+)\.$",
                m => "主机：" + m.Groups[1].Value + "（已安装峰会监视）。你的角色：" + T(m.Groups[2].Value) + "。");
            // Profile summary line. The middle value goes to TranslateDuration rather than T, so
            // "12.5m" becomes 12.5 with the Chinese minutes unit, and any value in another shape
            // is kept as is. This rule sits before the status-line rule, which would also match a
            // line beginning "Alive" and pass "watching 12.5m" to T untranslated.
            Add(@"^(.+?)   ·   watching (.+?)   ·   (\d+) offenses$",
                m => T(m.Groups[1].Value) + "   ·   已监视 " + TranslateDuration(m.Groups[2].Value) + "   ·   " + m.Groups[3].Value + " 条违规");
            // Status line for a scout. The first field must be one of the four listed states. The
            // other two fields each go through T, so pieces like "12 m away" or "holding rope"
            // reach their own rules further down.
            Add(@"^(Dead|Passed out|Alive|No scout right now)   ·   (.+?)   ·   (.+)$",
                m => T(m.Groups[1].Value) + "   ·   " + T(m.Groups[2].Value) + "   ·   " + T(m.Groups[3].Value));
            // Log lines stamped hh:mm:ss keep the time as written and translate the message after
            // " · ". For example, "12:03:44 · Kick: no evidence" sends "Kick: no evidence" to T.
            Add(@"^(\d{2}:\d{2}:\d{2}) · (.+)$", m => m.Groups[1].Value + " · " + T(m.Groups[2].Value));
            Add(@"^Evidence log: (.+)$", m => "证据日志：" + m.Groups[1].Value);
            // Date-stamped lines use yyyy-MM-dd followed by exactly two spaces; the date is kept
            // and the rest is translated.
            Add(@"^(\d{4}-\d{2}-\d{2})  (.+)$", m => m.Groups[1].Value + "  " + T(m.Groups[2].Value));
            Add(@"^Role here: (.+) \(set by the host\)$",
                m => "当前大厅角色：" + T(m.Groups[1].Value) + "（由主机设定）");
            // Only the two fixed English sentences inside the explanation are replaced. The rest
            // of the captured text, including any wording that differs from those two sentences,
            // is copied unchanged and not sent through T.
            Add(@"^Held at 59%: (.+)$",
                m => "停留在 59%：" + m.Groups[1].Value
                    .Replace("only one kind of evidence so far.", "目前只有一类证据。")
                    .Replace("A second, independent signal is needed to reach Likely.", "需要第二个独立信号才能升至“可疑”。"));
            Add(@"^CONFIRMED: (.+)$", m => "已确认：" + T(m.Groups[1].Value));
            // Handles "59%: reason". The badge rule above does not take these lines, because it
            // allows only the end of the text or " · " right after the percent sign.
            Add(@"^(\d+)%: (.+)$", m => m.Groups[1].Value + "%：" + T(m.Groups[2].Value));
            // Indented detail line with four leading spaces. Example: "    airborne 6 s without
            // falling; ran 9 m/s on the ground" has no whole-text translation, so it is split at
            // "; ". Each half then meets its own rule, and the halves are rejoined with a
            // full-width semicolon, keeping the four spaces in front.
            Add(@"^    (.+)$", m =>
            {
                string s = m.Groups[1].Value;
                string direct = T(s);
                // The test for whether anything translated the text is just inequality. A phrase
                // whose translation equals itself is also split and retried piece by piece, which
                // leaves it as it was.
                return direct != s ? "    " + direct : "    " + TranslateReasons(s);
            });
            // Detector findings such as "Speed: ran 9 m/s on the ground" or "Flight (PROOF):
            // airborne 6 s without falling". The lazy name group stops at the first ": ", or at "
            // (PROOF): " when that marker is present, so the name is everything before it.
            Add(@"^(.+?)( \(PROOF\))?: (.+)$", m =>
            {
                string name = m.Groups[1].Value;
                // Returning null, not the original text, is what lets later rules still try lines
                // like "Kick: no evidence" or "Id: 123", whose prefixes are not detector names.
                if (!DetectorNames.Contains(name))
                    return null;
                string proof = m.Groups[2].Success ? "（实证）" : "";
                // Each name currently in DetectorNames has an Exact key, so this lookup finds one.
                // The reason after the colon goes through T, which lets it reach the specific
                // message rules below.
                return Exact[name] + proof + "：" + T(m.Groups[3].Value);
            });
            Add(@"^Id: (.+)$", m => "平台ID：" + m.Groups[1].Value);
            Add(@"^Actor (\d+)$", m => "房间编号 " + m.Groups[1].Value);
            Add(@"^Kick: (.+)$", m => "踢出：" + T(m.Groups[1].Value));
            Add(@"^Request kick: (.+)$", m => "请求踢出：" + T(m.Groups[1].Value));
            Add(@"^you can ask again in (\d+) s$",
                m => "你还需等待 " + m.Groups[1].Value + " 秒才能再次请求");
            Add(@"^(\d+) settings, (\d+) changed$",
                m => m.Groups[1].Value + " 项设置，" + m.Groups[2].Value + " 项已更改");
            // Only "all" and "these" are accepted, and each selects a different Chinese word
            // placed inside the same sentence.
            Add(@"^Set (all|these) to default$",
                m => "恢复" + (m.Groups[1].Value == "all" ? "全部" : "当前") + "为默认");
            Add(@"^by (.+), (.+)$", m => "由 " + m.Groups[1].Value + "，" + T(m.Groups[2].Value));
            // The two-character marker in front, "v " or "> ", is copied as written, and the count
            // in parentheses is carried over.
            Add(@"^(v |> )Your blacklist \((\d+)\)$",
                m => m.Groups[1].Value + "你的黑名单（" + m.Groups[2].Value + "）");
            // The floor percentage is copied, and the list after the colon goes through T as a
            // whole.
            Add(@"^Mods \(keeps them at (\d+)%\+\): (.+)$",
                m => "模组（最低保持 " + m.Groups[1].Value + "%+）：" + T(m.Groups[2].Value));
            Add(@"^Mods: (.+)$", m => "模组：" + T(m.Groups[1].Value));
            // The Chinese sentence reverses the order of the two groups, putting the mod text
            // before the percentage. The mod text is copied untranslated.
            Add(@"^Can't drop below (\d+)% while they run (.+) \(it doesn't fade like evidence\)\.$",
                m => "其运行 " + m.Groups[2].Value + " 时可信度不会低于 " + m.Groups[1].Value + "%（该值不像证据那样衰减）。");
            Add(@"^Mods seen \((\d+), worst (\d+)% likely a cheat; from what their game sends\)$",
                m => "已见模组（" + m.Groups[1].Value + " 个，最高 " + m.Groups[2].Value + "% 疑似作弊；来自其客户端发送的信息）");
            Add(@"^Unkick: (.+)$", m => "反踢出：" + T(m.Groups[1].Value));
            // "Name runs X (90% likely a cheat)": the player and the mod text are copied
            // unchanged, and only the surrounding phrase is translated.
            Add(@"^(.+) runs (.+) \((\d+)% likely a cheat\)$",
                m => m.Groups[1].Value + " 运行 " + m.Groups[2].Value + "（" + m.Groups[3].Value + "% 疑似作弊）");
            // Lists shortened with "(+N more)" are handled before the bare "one of" rule below.
            // That rule would also match them and copy the English suffix inside its group.
            Add(@"^one of (.+) \(\+(\d+) more\)$",
                m => m.Groups[1].Value + " 之一（另有 " + m.Groups[2].Value + " 个）");
            // Requires the "; sent" part, so it does not overlap the "runs ... likely a cheat"
            // rule above. The first group goes through T and the sent signal text is copied.
            Add(@"^(.+) \((\d+)% likely a cheat; sent (.+)\)$",
                m => T(m.Groups[1].Value) + "（" + m.Groups[2].Value + "% 疑似作弊；信号 " + m.Groups[3].Value + "）");
            Add(@"^one of (.+)$", m => m.Groups[1].Value + " 之一");
            // The summary after the prefix goes to TranslateReasons, which splits it at "; ",
            // translates each piece and rejoins them.
            Add(@"^Cleared lag: (.+)$", m => "已清理卡顿：" + TranslateReasons(m.Groups[1].Value));
            // Plural counts only. The wordings for one item ("1 piled-up item", "1 spawned
            // object") are Exact entries and are found before any rule runs.
            Add(@"^(\d+) piled-up items$", m => m.Groups[1].Value + " 个堆积物品");
            Add(@"^(\d+) spawned objects$", m => m.Groups[1].Value + " 个生成物体");
            // The plural and singular English forms both map to the same Chinese sentence, with
            // the count copied over.
            Add(@"^saved messages of (\d+) suspected cheaters cleared$",
                m => "已清除 " + m.Groups[1].Value + " 名疑似作弊者的缓存消息");
            Add(@"^saved messages of (\d+) suspected cheater cleared$",
                m => "已清除 " + m.Groups[1].Value + " 名疑似作弊者的缓存消息");
            // The two-item form comes first. The single-item rule below would also match it, take
            // "A and B" as one name and pass that to T whole.
            Add(@"^(.+) and (.+) (removed for everyone|switched off on your screen)$",
                m => T(m.Groups[1].Value) + " 和 " + T(m.Groups[2].Value) + " " + T(m.Groups[3].Value));
            Add(@"^(.+) (removed for everyone|switched off on your screen)$",
                m => T(m.Groups[1].Value) + " " + T(m.Groups[2].Value));
            // The menu name and the quoted tag text are copied exactly as sent. Only the
            // explanation around them is translated.
            Add(@"^is running the (.+) cheat menu \(it tags its users with ""(.+)"" so they can find each other\)$",
                m => "正在运行 " + m.Groups[1].Value + " 作弊菜单（它用标签 “" + m.Groups[2].Value + "” 标记用户以便互相识别）");
            Add(@"^is the owner of the (.+) cheat menu \(their game carries its ""(.+)"" tag\)$",
                m => "是 " + m.Groups[1].Value + " 作弊菜单的拥有者（其客户端携带 “" + m.Groups[2].Value + "” 标签）");
            Add(@"^set off the same dynamite (\d+) times \(a stick explodes once\)$",
                m => "同一根炸药引爆了 " + m.Groups[1].Value + " 次（一根炸药只会爆炸一次）");
            Add(@"^made (.+) explode \(sent RocketExplodeRPC on a scout they don't control\)$",
                m => "让 " + m.Groups[1].Value + " 爆炸（向不受其控制的登山者发送了 RocketExplodeRPC）");
            Add(@"^made someone else's (.+) explode$",
                m => "引爆了他人的 " + m.Groups[1].Value);
            Add(@"^is using the same id as someone already here \((.+)\): a borrowed identity$",
                m => "正在使用与大厅内某人相同的 ID（" + m.Groups[1].Value + "）：身份借用");
            Add(@"^(.+) has a fake id: roles ignored$",
                m => m.Groups[1].Value + " 使用伪造 ID：角色身份不予采信");
            Add(@"^took the host role while the host \((.+)\) was still here$",
                m => "在主机（" + m.Groups[1].Value + "）仍在大厅时夺取了主机身份");
            Add(@"^(.+) stole the host from (.+)$",
                m => m.Groups[1].Value + " 从 " + m.Groups[2].Value + " 手中抢走了主机");
            Add(@"^banned by you at (\d+)%$",
                m => "由你在 " + m.Groups[1].Value + "% 可信度时封禁");
            Add(@"^(.+) is on your blacklist: treated as gone on your screen$",
                m => m.Groups[1].Value + " 在你的黑名单中：已在你的屏幕上视为离开");
            Add(@"^(.+) is on your blacklist: kicked$",
                m => m.Groups[1].Value + " 在你的黑名单中：已踢出");
            // This comes before the plain "X is on your blacklist" rule, which would also match
            // this text and copy "the host, X," as if it were a name.
            Add(@"^the host, (.+), is on your blacklist$",
                m => "主机 " + m.Groups[1].Value + " 在你的黑名单中");
            Add(@"^(.+) is on your blacklist$", m => m.Groups[1].Value + " 已在你的黑名单中");
            Add(@"^(.+) is off your blacklist$", m => m.Groups[1].Value + " 已从你的黑名单移除");
            Add(@"^(.+) is using the (.+) cheat menu$",
                m => m.Groups[1].Value + " 正在使用 " + m.Groups[2].Value + " 作弊菜单");
            Add(@"^TNT from (.+)$", m => "来自 " + m.Groups[1].Value + " 的炸药");
            Add(@"^(.+) is setting off explosions$", m => m.Groups[1].Value + " 正在连续引爆炸药");
            Add(@"^(.+) blocks being pulled down: kick them$",
                m => m.Groups[1].Value + " 抗拒被拉回地面：建议踢出");
            Add(@"^(.+) was flying: pulled back down$",
                m => m.Groups[1].Value + " 曾在空中飞行：已强制拉回地面");
            Add(@"^kick of (.+) sent to the host for approval$",
                m => "对 " + m.Groups[1].Value + " 的踢出已发送给主机审批");
            // The "(host)" form first; otherwise the next rule would match and copy "Name (host)"
            // as the name, leaving the English marker in place.
            Add(@"^(.+?) \(host\) teleported you (\d+) m$",
                m => m.Groups[1].Value + "（主机）传送了你 " + m.Groups[2].Value + " 米");
            Add(@"^(.+) teleported you (\d+) m$",
                m => m.Groups[1].Value + " 传送了你 " + m.Groups[2].Value + " 米");
            Add(@"^sank through the air at a steady (\S+) m/s instead of falling$",
                m => "以稳定 " + m.Groups[1].Value + " 米/秒的速度在空中下沉，而非下落");
            Add(@"^All offenses \((\d+), newest first\)$",
                m => "全部违规（" + m.Groups[1].Value + " 条，最新在前）");
            // Handles "72%  Flight", with two spaces. The name is looked up in Exact directly
            // rather than through T, so only a whole-string table entry translates it, and any
            // other name is copied unchanged.
            Add(@"^(\d+)%  (.+)$", m =>
            {
                string name = Exact.ContainsKey(m.Groups[2].Value) ? Exact[m.Groups[2].Value] : m.Groups[2].Value;
                return m.Groups[1].Value + "%  " + name;
            });
            // A leading space, a percentage, two spaces and an "xN" count. The letter x becomes
            // the multiplication sign and both numbers are copied.
            Add(@"^ (\d+)%  x(\d+)$", m => " " + m.Groups[1].Value + "%  ×" + m.Groups[2].Value);
            Add(@"^(.+) CONFIRMED cheating$", m => m.Groups[1].Value + " 已确认作弊");
            Add(@"^(.+) is (\d+)% likely griefing$",
                m => m.Groups[1].Value + " 有 " + m.Groups[2].Value + "% 概率恶意捣乱");
            Add(@"^you're no longer trusted in this lobby$", m => "你在本大厅中已不再受信任");
            Add(@"^you're now (.+) in this lobby$", m => "你在本大厅中的角色已变为" + T(m.Groups[1].Value));
            Add(@"^kick request for (.+) sent to the host and moderators$",
                m => "已向主机和管理员发送对 " + m.Groups[1].Value + " 的踢出请求");
            // Each of these three kick messages may end in " (Nx)". Group 4 holds N, and the count
            // phrase is added only when that suffix was present. They come before the bare "kicked
            // X" rule, which would match all of them. Example: "kicked Sam with an impossible kick
            // (force 45.5, the game's strongest is about 30) (3x)" gives Sam, 45.5 and a count of
            // 3.
            Add(@"^kicked (.+) with an impossible kick \(force (\d+(?:\.\d+)?), the game's strongest is about 30\)( \((\d+)x\))?$",
                m => "以不可能的踢击力度踢了 " + m.Groups[1].Value + "（力度 " + m.Groups[2].Value + "，游戏内最高约 30）"
                    + (m.Groups[4].Success ? "（" + m.Groups[4].Value + " 次）" : ""));
            Add(@"^kicked (.+) down for (\d+(?:\.\d+)?) s \(a kick lasts 1 s\)( \((\d+)x\))?$",
                m => "把 " + m.Groups[1].Value + " 踢倒长达 " + m.Groups[2].Value + " 秒（正常踢击只持续 1 秒）"
                    + (m.Groups[4].Success ? "（" + m.Groups[4].Value + " 次）" : ""));
            Add(@"^kicked (.+) from (\d+(?:\.\d+)?) m away \(a kick reaches 1 m\)( \((\d+)x\))?$",
                m => "在 " + m.Groups[2].Value + " 米外踢了 " + m.Groups[1].Value + "（踢击射程仅 1 米）"
                    + (m.Groups[4].Success ? "（" + m.Groups[4].Value + " 次）" : ""));
            // Bare form, tried only after the three detailed kick messages above have failed to
            // match.
            Add(@"^kicked (.+)$", m => "已踢出 " + m.Groups[1].Value);
            Add(@"^(.+) was kicked by (.+)$",
                m => m.Groups[1].Value + " 已被 " + m.Groups[2].Value + " 踢出");
            Add(@"^(.+) ignored the kick: Summit Watch is treating them as gone$",
                m => m.Groups[1].Value + " 无视了踢出指令：峰会监视已将其视为离开");
            Add(@"^(.+) ignored the kick$", m => m.Groups[1].Value + " 无视了踢出指令");
            // The greedy name group backtracks to the last " from ", so group 2 runs from that
            // point to the end. TranslateRefused turns a known phrase into its Chinese verb
            // phrase, and an unknown one is appended in English. Example: "blocked Sam from
            // killing you" gives Sam plus the phrase for killing you.
            Add(@"^blocked (.+) (from .+)$",
                m => "已阻止 " + m.Groups[1].Value + TranslateRefused(m.Groups[2].Value));
            // Checked before the general flooding rule. That rule would also match, with its lazy
            // item group stopping at the first ": " and sending "blocked" through T.
            Add(@"^(.+) is flooding spawn requests \((.+)\): blocked$",
                m => m.Groups[1].Value + " 在疯狂请求生成物品（" + m.Groups[2].Value + "）：已拦截");
            Add(@"^(.+) is flooding (.+?): (.+)$",
                m => m.Groups[1].Value + " 在大量刷出 " + m.Groups[2].Value + "：" + T(m.Groups[3].Value));
            Add(@"^(.+) is flinging: their body can't touch you now$",
                m => m.Groups[1].Value + " 正在甩飞玩家：其身体已无法接触到你");
            // Group 2 is a role word such as Trusted or Shield bypass; it goes through T to reach
            // its Exact entry, and the player name is copied.
            Add(@"^saved: (.+) is (.+) when you host$",
                m => "已保存：你当主机时 " + m.Groups[1].Value + " 的角色为" + T(m.Groups[2].Value));
            Add(@"^(.+) kept rejoining: kicked automatically$",
                m => m.Groups[1].Value + " 反复进出大厅，已被自动踢出");
            Add(@"^(.+) demoted: removed (\d+) items they spawned$",
                m => m.Groups[1].Value + " 已被降级：移除了其刷出的 " + m.Groups[2].Value + " 个物品");
            Add(@"^flung by (.+): sent you back to the last place you stood$",
                m => "被 " + m.Groups[1].Value + " 甩飞：已将你送回最后站立的位置");
            Add(@"^you were flown around: sent you back to the last place you stood$",
                m => "你被带着乱飞：已将你送回最后站立的位置");
            Add(@"^you were dragged through solid rock: sent you back to the last place you stood$",
                m => "你被拖穿过实体岩石：已将你送回最后站立的位置");
            Add(@"^the host turned kicking back on$", m => "主机已重新开启踢出功能");
            Add(@"^the host turned kicking off: kicks on you are refused$",
                m => "主机已关闭踢出功能：针对你的踢击将被拒绝");
            // The lower-case and upper-case starts are separate rules because matching is
            // case-sensitive; both give the same sentence.
            Add(@"^mod-friendly: Summit Watch won't touch your game \(still watching\)$",
                m => "已开启模组友好模式：不会改动你的游戏（仍在监视）");
            Add(@"^Mod-friendly: Summit Watch won't touch your game \(still watching\)$",
                m => "已开启模组友好模式：不会改动你的游戏（仍在监视）");
            // The two fixed notices come before the general mod-friendly prefix rule below. That
            // rule only drops the prefix and leaves the rest in English.
            Add(@"^mod-friendly: protection back on$", m => "保护功能已恢复");
            Add(@"^mod-friendly: protection off$", m => "保护功能已关闭");
            // Any other notice with this prefix loses the prefix and keeps its remainder
            // untranslated.
            Add(@"^mod-friendly: (.+)$", m => m.Groups[1].Value);
            // The plus sign in the key text is escaped. The mod-friendly title comes before the
            // general title rule, whose group would also accept "mod-friendly" and copy it in
            // English.
            Add(@"^Summit Watch · mod-friendly \(Ctrl\+0\)$", m => "峰会监视 · 模组友好（Ctrl+0）");
            Add(@"^Summit Watch · (.+) \(Ctrl\+0\)$", m => "峰会监视 · " + m.Groups[1].Value + "（Ctrl+0）");
            // Must come before the next rule, whose "(.+)" would take "X's body" as the name.
            Add(@"^(.+)'s body moved impossibly fast next to you: it can't touch you now$",
                m => m.Groups[1].Value + " 的身体在你身边异常快速移动：已暂时阻止其与你交互");
            Add(@"^(.+) moved impossibly fast next to you: it can't touch you now$",
                m => m.Groups[1].Value + " 在你身边异常快速移动：已暂时阻止其与你交互");
            Add(@"^(.+) is flight-locked: pulled down on every takeoff$",
                m => m.Groups[1].Value + " 已被飞行锁定：每次起飞都会被强制拉回");
            Add(@"^(.+) unlocked by you$", m => m.Groups[1].Value + " 已由你解除锁定");
            Add(@"^(.+) was flung, but we never saw them stand anywhere$",
                m => m.Groups[1].Value + " 被甩飞了，但未检测到其站立位置");
            Add(@"^(.+) was flung, pulled them back to where they stood$",
                m => m.Groups[1].Value + " 被甩飞：已送回其原站立位置");
            Add(@"^(.+) was flung: pulled them back$", m => m.Groups[1].Value + " 被甩飞：已送回");
            Add(@"^(.+) is flinging: their body can't touch you now$",
                m => m.Groups[1].Value + " 正在甩人：已暂时隔离其身体与你的交互");
            Add(@"^(.+) unkicked: they can rejoin$", m => m.Groups[1].Value + " 反踢出：其可重新加入");
            Add(@"^(.+) was unkicked by (.+)$",
                m => m.Groups[1].Value + " 已由 " + m.Groups[2].Value + " 取消踢出");
            Add(@"^(.+) kept rejoining: kicked automatically$",
                m => m.Groups[1].Value + " 反复加入：已自动踢出");
            Add(@"^blocked\s+(.+?)\s*from kicking you$", m => "已阻止 " + m.Groups[1].Value + " 踢你");
            Add(@"^(.+)'s body moved impossibly fast next to you$",
                m => m.Groups[1].Value + " 的身体在你身边异常快速移动：已暂时阻止其与你交互");
            Add(@"^Flight lock: pulled down on every takeoff \(caught flying repeatedly\)\.$",
                m => "飞行锁定：每次起飞都会被强制拉回（已多次检测到飞行）。");
            // The final period is optional, so the sentence is accepted with or without it and
            // gets the same result.
            Add(@"^pulled down on every takeoff \(caught flying repeatedly\)\.?$",
                m => "每次起飞都会被强制拉回（已多次检测到飞行）。");
            Add(@"^(.+) was caught flying again; pulled down on every takeoff from now on$",
                m => m.Groups[1].Value + " 再次检测到飞行：此后每次起飞都会被强制拉回");
            Add(@"^kicked (.+) with an impossible kick \(force ([\d.]+), the game's strongest is about 30\)$",
                m => "已踢 " + m.Groups[1].Value + "（异常踢出力度 " + m.Groups[2].Value + "，游戏内最高约 30）");
            Add(@"^shoved (.+) with an impossible force \(([\d.]+), the game never pushes harder than (.+)\)$",
                m => "以不可能的力度推搡 " + m.Groups[1].Value + "（力度 " + m.Groups[2].Value + "，游戏上限为 " + m.Groups[3].Value + "）");
            // The height accepts an optional decimal part, for example "2.5 m up", and the number
            // is copied exactly as written.
            Add(@"^walked or stood in mid-air: their game says they're on the ground, (\d+(?:\.\d+)?) m up$",
                m => "在空中行走或站立：其客户端称在地面，实际悬空 " + m.Groups[1].Value + " 米");
            Add(@"^floated in the air without falling \((\d+(?:\.\d+)?) s off the ground\)$",
                m => "悬浮在空中未下落（离地 " + m.Groups[1].Value + " 秒）");
            // A more lenient form of the rule above. It also accepts "falling" and "ground" cut
            // short and a missing closing parenthesis, and gives the same Chinese sentence.
            Add(@"^floated in the air without fail(?:ing)? \((\d+(?:\.\d+)?) s off the grou(?:nd)?\)?$",
                m => "悬浮在空中未下落（离地 " + m.Groups[1].Value + " 秒）");
            Add(@"^(?:Defying gravity|Defy gravity|Walking on air|Grounded in air): (.+)$",
                m => T(m.Groups[1].Value));
            Add(@"^kept rising in the air \((\d+(?:\.\d+)?) m/s up, (\d+(?:\.\d+)?) s off the ground\)$",
                m => "持续向上升空（上升 " + m.Groups[1].Value + " 米/秒，离地 " + m.Groups[2].Value + " 秒）");
            Add(@"^jumped (\d+(?:\.\d+)?) m high from flat ground$",
                m => "从平地跳起 " + m.Groups[1].Value + " 米高");
            Add(@"^ran (\d+(?:\.\d+)?) m/s on the ground$",
                m => "在地面以 " + m.Groups[1].Value + " 米/秒奔跑");
            Add(@"^(.+) moved impossibly fast next to you: it can't touch you now$",
                m => m.Groups[1].Value + " 在你身边异常快速移动：现在它打不到你");
            Add(@"^(.+) moved impossibly fast: it can't touch you now$",
                m => m.Groups[1].Value + " 异常快速移动：现在它打不到你");
            Add(@"^moved impossibly fast next to you: it can't touch you now$",
                m => "有人在你身边异常快速移动：现在它打不到你");
            // Only the five listed effects match. Verbs turns each into its Chinese verb, and
            // group 3, the command name that was sent, is copied unchanged.
            Add(@"^made (.+) (die|pass out|turn to stone|get stuck in place|teleport) \(sent (.+) on a scout they don't control\)$",
                m => "操纵 " + m.Groups[1].Value + Verbs(m.Groups[2].Value) + "（对不受其控制的登山者发送 " + m.Groups[3].Value + "）");
            Add(@"^tried to mute (.+) for everyone \(sent (.+), which the game never sends\)$",
                m => "试图让所有人静音 " + m.Groups[1].Value + "（发送了游戏绝不会发送的 " + m.Groups[2].Value + " 指令）");
            Add(@"^forced the run to end, which deletes everyone's save \(sent (.+), a developer command\)$",
                m => "强制结束本局，会删除所有人的存档（发送了开发者指令 " + m.Groups[1].Value + "）");
            Add(@"^teleported themselves (\S+) m with no warp item$",
                m => "没有传送道具却传送了自己 " + m.Groups[1].Value + " 米");
            Add(@"^revived (.+) without an effigy or respawn chest$",
                m => "没有替身像或复活箱就复活了 " + m.Groups[1].Value);
            // HandPhrase chooses between the two hand wordings the pattern allows and places the
            // result before the item name.
            Add(@"^asked the host to spawn a (.+) (in their hand|into their hands)$",
                m => "要求主机" + HandPhrase(m.Groups[2].Value) + "生成一个 " + m.Groups[1].Value);
            // The item description may itself be an Exact key, for example a detector finding
            // name, so it goes through T before the explanation is added.
            Add(@"^(.+), an item that never appears naturally$",
                m => T(m.Groups[1].Value) + "，这是游戏中绝不会自然出现的物品");
            Add(@"^(.+), which only appears in a later biome$",
                m => T(m.Groups[1].Value) + "，该物品只会在后续生态区出现");
            // A tolerant pattern. It accepts an optional leading "a" and space, "never", "doesn't"
            // or "doesnt", and appear, appears, spawn or spawns. All of these variants produce the
            // same sentence.
            Add(@"^a? ?(.+?) went straight into their hands, which this game (?:never|doesn'?t) (?:appears?|spawns?) naturally$",
                m => "一个 " + m.Groups[1].Value + " 直接出现在手中（这是游戏中绝不会自然出现的物品）");
            // AppearPhrase maps the three location phrases, and the fixed "from nowhere" ending is
            // added after them as a separate Chinese phrase.
            Add(@"^a (.+) (went straight into their hands|appeared right in front of them|appeared next to them) from nowhere$",
                m => "一个 " + m.Groups[1].Value + AppearPhrase(m.Groups[2].Value) + "，凭空出现");
            // This evaluator writes an adverb prefix of its own before AppearPhrase's result. That
            // is why AppearPhrase returns only the verb for the bare "out of nothing" but the full
            // phrase for "appeared out of nothing".
            Add(@"^spawned a (.+) (straight into their hands|right in front of them|out of nothing)$",
                m => "凭空" + AppearPhrase(m.Groups[2].Value) + "一个 " + m.Groups[1].Value);
            // Passes "appeared " plus the captured phrase, so AppearPhrase receives its "appeared
            // ..." keys. Example: "a rope appeared next to them" sends "appeared next to them".
            Add(@"^a (.+) appeared (went straight into their hands|right in front of them|next to them|out of nothing)$",
                m => "一个 " + m.Groups[1].Value + AppearPhrase("appeared " + m.Groups[2].Value));
            Add(@"^tried to kick (.+) without being host$", m => "不是主机却试图踢出 " + m.Groups[1].Value);
            Add(@"^changed the run timer without being host$", m => "不是主机却修改本局计时器");
            Add(@"^blasted clipping-loud audio for (\S+) s$",
                m => "持续 " + m.Groups[1].Value + " 秒播放削波爆音");
            Add(@"^(\S+) s of audio with no speech rhythm$",
                m => m.Groups[1].Value + " 秒音频没有任何人声节奏");
            // Group 1 is any token without spaces for the clip length, and group 2 is the repeat
            // count; both are copied.
            Add(@"^played the same (\S+) s clip again \((\d+)x\)$",
                m => "重复播放同一段 " + m.Groups[1].Value + " 秒的录音（第 " + m.Groups[2].Value + " 次）");
            Add(@"^mic never paused for (\S+) s$", m => "麦克风连续 " + m.Groups[1].Value + " 秒没有停顿");
            Add(@"^airborne (\S+) s without falling$", m => "已滞空 " + m.Groups[1].Value + " 秒且没有下落");
            // The Chinese sentence reorders the groups, putting the time window first, then the
            // count, then the item text.
            Add(@"^flooded the area with (\d+) (.+) in (\S+) s$",
                m => "在 " + m.Groups[3].Value + " 秒内刷出 " + m.Groups[1].Value + " 个 " + m.Groups[2].Value + "，淹没了区域");
            Add(@"^jittered back and forth (\S+) m, (\d+) times in (\S+) s \(fling cheat\)$",
                m => "在 " + m.Groups[3].Value + " 秒内来回抖动 " + m.Groups[1].Value + " 米、共 " + m.Groups[2].Value + " 次（甩飞作弊）");
            Add(@"^shoved (.+) (\d+) times in (\S+) s$",
                m => "在 " + m.Groups[3].Value + " 秒内连续推搡 " + m.Groups[1].Value + " " + m.Groups[2].Value + " 次");
            Add(@"^hunger didn't rise for (\S+) min$", m => "饥饿值连续 " + m.Groups[1].Value + " 分钟没有增长");
            Add(@"^landed a (\S+) m fall unhurt$", m => "从 " + m.Groups[1].Value + " 米高处坠落却毫发无伤");
            Add(@"^moved through solid terrain \((\S+) m\)$", m => "穿过了实体地形（厚 " + m.Groups[1].Value + " 米）");
            Add(@"^ran (\S+) m/s on the ground$", m => "在地面以 " + m.Groups[1].Value + " 米/秒奔跑");
            // Group 2 always succeeds because "(.*)" may match nothing. TranslateMoreSuffix
            // therefore runs even for an empty suffix and returns it unchanged. A " (+N more since
            // the last one)" suffix is rewritten, and any other suffix stays in English.
            Add(@"^jumped (\S+) m in one update(.*)$",
                m => "单次更新内跳跃位移 " + m.Groups[1].Value + " 米"
                    + (m.Groups[2].Success ? TranslateMoreSuffix(m.Groups[2].Value) : ""));
            Add(@"^jumped (\S+) m high from flat ground$", m => "从平地跳起 " + m.Groups[1].Value + " 米高");
            Add(@"^stamina never dropped during (\S+) s of sprinting or climbing$",
                m => "冲刺或攀爬 " + m.Groups[1].Value + " 秒期间体力从未下降");
            // The pattern allows only cold/hot and freezing/overheating. That is what lets
            // TempStatus and TempArg treat anything other than "hot" or "overheating" as the other
            // value.
            Add(@"^(cold|hot) never rose while (\d+) scouts nearby were (freezing|overheating)$",
                m => "附近有 " + m.Groups[2].Value + " 名登山者" + TempArg(m.Groups[3].Value) + "时，其" + TempStatus(m.Groups[1].Value) + "从未增长");
            Add(@"^stayed in the lobby after the host kicked them \(a cheat menu blocks the kick\)$",
                m => "主机踢出后仍留在大厅（作弊菜单拦截了踢出）");
            Add(@"^knocked (.+) down for (\d+) s \(the game never does more than (\d+)\)$",
                m => "把 " + m.Groups[1].Value + " 击倒长达 " + m.Groups[2].Value + " 秒（游戏正常上限为 " + m.Groups[3].Value + " 秒）");
            Add(@"^shoved (.+) with an impossible force \((\d+), the game never pushes harder than (\d+)\)$",
                m => "以不可能的力度推搡 " + m.Groups[1].Value + "（力度 " + m.Groups[2].Value + "，游戏上限为 " + m.Groups[3].Value + "）");
            Add(@"^joined and left more than (\d+) times in (\d+) s$",
                m => "在 " + m.Groups[2].Value + " 秒内加入并离开超过 " + m.Groups[1].Value + " 次");
            // Generic " (Nx)" suffix: the text before it goes through T and the count is added
            // back. Messages that handle their own count, such as the kick and replayed-clip ones,
            // are registered earlier and take precedence.
            Add(@"^(.+) \((\d+)x\)$", m => T(m.Groups[1].Value) + "（" + m.Groups[2].Value + " 次）");
            Add(@"^(\d+) m away$", m => "距离 " + m.Groups[1].Value + " 米");
            Add(@"^holding (.+)$", m => "手持：" + m.Groups[1].Value);
            // "12.5s ago" keeps the number as written. The minutes form below accepts only whole
            // numbers. Its "m" has no space before it and is followed by "ago", which keeps it
            // apart from the distance form "12 m away".
            Add(@"^(\d+(?:\.\d+)?)s ago$", m => m.Groups[1].Value + " 秒前");
            Add(@"^(\d+)m ago$", m => m.Groups[1].Value + " 分钟前");
            Add(@"^(\d+(?:\.\d+)?)h ago$", m => m.Groups[1].Value + " 小时前");
            Add(@"^Lobby protected: host (.+) runs Peak Sentinel$",
                m => "大厅受保护：主机 " + m.Groups[1].Value + " 运行 Peak 哨兵");
            Add(@"^Sentinel (.+)$", m => "哨兵 " + m.Groups[1].Value);
            Add(@"^(\d+) alerts$", m => m.Groups[1].Value + " 条警报");
            Add(@"^No alerts in this attempt$", m => "本次尝试无警报");
            Add(@"^(.+) was banned by you$", m => m.Groups[1].Value + " 已被你封禁");
            Add(@"^(.+) kicked you, the kick was ignored$", m => m.Groups[1].Value + " 踢了你，已被忽略");
            Add(@"^(.+) is flying: (.+)$", m => m.Groups[1].Value + " 正在飞行：" + m.Groups[2].Value);
            Add(@"^blocked in your game only \(you are not the host\): (.+)$",
                m => "仅在你的游戏中拦截（你不是主机）：" + m.Groups[1].Value);
            Add(@"^Peak Sentinel (\d+\.\d+\.\d+)$", m => "Peak 哨兵 " + m.Groups[1].Value);
            Add(@"^Window key: (.+)$", m => "窗口快捷键：" + m.Groups[1].Value);
            Add(@"^Stored findings: (\d+) / (\d+)$",
                m => "已存储发现：" + m.Groups[1].Value + " / " + m.Groups[2].Value);
            Add(@"^Banned players \(kicked on join while you host\): (\d+)$",
                m => "封禁玩家（你当主机时进房即踢出）：" + m.Groups[1].Value);
            // These "If on:" sentences also exist as Exact keys. Each rule here catches the same
            // sentence when more text follows it, and that extra text is appended after the
            // translation without change.
            Add(@"^If on: the spawner is logged; Block: not created on your side: as host they are removed for everyone(.*)$",
                m => "开启后：生成者被记录；拦截：在你这边不生成；作为主机会为所有人移除" + m.Groups[1].Value);
            Add(@"^If on: the player is logged; Block: the object is not destroyed on your side(.*)$",
                m => "开启后：该玩家被记录；拦截：物体在你这边不被破坏" + m.Groups[1].Value);
            Add(@"^If on: the player is logged; Block: the takeover is ignored on your side(.*)$",
                m => "开启后：该玩家被记录；拦截：接管在你这边被忽略" + m.Groups[1].Value);
            Add(@"^If on: the builder is logged; Block: the build does not appear on your side(.*)$",
                m => "开启后：建造者被记录；拦截：建造在你这边不显示" + m.Groups[1].Value);
            Add(@"^If on: the flooder is logged; Mute them: everything they send is ignored on your side for this session, voice included(.*)$",
                m => "开启后：洪水发送者被记录；静音：本次会话中他们发送的一切都被忽略，包括语音" + m.Groups[1].Value);
            Add(@"^If on: flyers are logged; Snap back: the flyer is teleported back and knocked down for everyone(.*)$",
                m => "开启后：飞行者被记录；拉回：飞行者被传送回原位并对所有人击倒" + m.Groups[1].Value);
            Add(@"^If on: protection or stamina effects with no source are logged(.*)$",
                m => "开启后：无来源的保护或体力效果被记录" + m.Groups[1].Value);
            Add(@"^If on: Cherry, Atlas and PEAK-MX users are logged; Kick: they are kicked from the room(.*)$",
                m => "开启后：Cherry、Atlas 和 PEAK-MX 用户被记录；踢出：他们被踢出房间" + m.Groups[1].Value);
            Add(@"^If on: a player flying around and knocking you away is snapped back to where they really are, on your side: also the Resync button in Players \(on your own row it resyncs you for everyone\)(.*)$",
                m => "开启后：在你这边飞来飞去把你推开的玩家会被拉回真实位置；玩家页的重新同步按钮也会生效" + m.Groups[1].Value);
            Add(@"^If on: if someone takes the host from you, you take it back at once: Kick the thief: they are kicked(.*)$",
                m => "开启后：如果有人从你手里抢走主机，你立即夺回；踢出抢夺者：他们会被踢出" + m.Groups[1].Value);
            Add(@"^If on: kicks from others do not knock or push you: with the right box honest kicks still work(.*)$",
                m => "开启后：其他人的踢出不会让你倒地或推你；勾选右侧时正常踢出仍有效" + m.Groups[1].Value);
            Add(@"^If on: a pick-up while you are awake is refused and dropped for everyone: carrying you when you are passed out still works(.*)$",
                m => "开启后：你清醒时被背起会被拒绝并对所有人放下；你昏迷时被背仍然有效" + m.Groups[1].Value);
            // The "." in "dagger.s" matches any one character, so both the straight and curly
            // apostrophe spellings are accepted.
            Add(@"^If on: a sacrifice with a ritual dagger is refused, you stay alive: the others still get the dagger.s buff(.*)$",
                m => "开启后：仪式匕首献祭会被拒绝，你存活；其他人仍获得匕首增益" + m.Groups[1].Value);
            Add(@"^Alerts in this attempt:$", m => "本次尝试的警报：");
            Add(@"^self-check: speedrun check: another mod patches randomness: (.+)$",
                m => "自检：速通检测：另一个模组补丁了随机数：" + m.Groups[1].Value);
            Add(@"^another mod patches randomness: (.+)$",
                m => "另一个模组补丁了随机数：" + m.Groups[1].Value);
            // The semicolon and colon spellings of this note are two rules with the same result;
            // the unanchored rule below covers the note when it appears inside a longer line.
            Add(@"^\(your own action, only a warning; nothing was blocked\)$",
                m => "（你自己的操作，仅警告：未拦截任何内容）");
            Add(@"^\(your own action, only a warning: nothing was blocked\)$",
                m => "（你自己的操作，仅警告：未拦截任何内容）");
            // From here several patterns lack "^" or "$", so they match when the phrase appears
            // anywhere in the text; Translate keeps the text around it.
            Add(@"Lobby protected: host (.+?) runs Peak Sentinel",
                m => "大厅已保护：主机 " + m.Groups[1].Value + " 运行 Peak 哨兵");
            // Unanchored: the phrase can sit anywhere in a longer line, and only the matched span
            // is replaced.
            Add(@"you are the host: the lobby is protected by your Peak Sentinel",
                m => "你是主机：大厅已由你的 Peak 哨兵保护");
            // Character classes accept straight or curly quotes around the quoted word, on either
            // side.
            Add(@"got the airport [‘']Passport[’']", m => "获得机场通行证");
            Add(@"self-check: is a PEAK-MX cheat user", m => "自检：是 PEAK-MX 作弊用户");
            // "[;:]" accepts either separator. Because the pattern is unanchored, the note is
            // translated even when it follows other text on the same line.
            Add(@"\(your own action, only a warning[;:] nothing was blocked\)",
                m => "（你自己的操作，仅警告：未拦截任何内容）");
            // Anchored only at the end, so any text before "Map: scene" is kept and only the part
            // from there to the end is replaced. The biome list after "biomes" is copied
            // unchanged.
            Add(@"Map: scene (.+?), biomes(.*)$",
                m => "地图：场景 " + m.Groups[1].Value + "，生物群系" + m.Groups[2].Value);
            Add(@"^(\d+) alerts$", m => m.Groups[1].Value + " 条警报");
            // Replaces only the opening "unbanned (" and keeps everything after it as it was,
            // including the ASCII closing parenthesis.
            Add(@"^unbanned \(", m => "已解除封禁（");
            Add(@"^Game (.+?), scene (.+)$",
                m => "游戏 " + m.Groups[1].Value + "，场景 " + m.Groups[2].Value);
            // The trailing two spaces and ">" are kept, while the label before them goes through
            // T.
            Add(@"^(.+)  >$", m => T(m.Groups[1].Value) + "  >");
            // Setting label with its default value. The lazy group stops at the first two spaces
            // followed by "(default: ", and the label goes through T.
            Add(@"^(.+?)  \(default: (.+)\)$", m =>
            {
                string def = m.Groups[2].Value;
                // Lower-case "off" and "on" are mapped here because the Exact table holds only the
                // "On", "ON" and "OFF" forms. Any other default value goes through T.
                string shown = def == "off" ? "关" : def == "on" ? "开" : T(def);
                return T(m.Groups[1].Value) + "  （默认：" + shown + "）";
            });
        }

        /// <summary>
        /// Appends to the list, so the call order in the static constructor is the match order.
        /// </summary>
        private static void Add(string pattern, MatchEvaluator ev)
        {
            Rules.Add(new Rule(pattern, ev));
        }

        /// <summary>
        /// Public entry point. Null and empty strings are returned as they are and never cached; a
        /// null key would make the dictionary throw. The lock is released while Translate runs, so
        /// two threads asking for the same new text may both translate it, each storing the same
        /// result.
        /// </summary>
        public static string T(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            lock (Cache)
            {
                string cached;
                if (Cache.TryGetValue(text, out cached))
                    return cached;
            }
            string result = Translate(text);
            lock (Cache)
            {
                // The indexer is used rather than Add, so the second of two concurrent
                // translations of the same text overwrites the entry instead of throwing.
                if (Cache.Count < CacheCap)
                    Cache[text] = result;
            }
            return result;
        }

        /// <summary>
        /// Tries the Exact table first, then each rule in order. An evaluator that throws, for
        /// example on a failed dictionary lookup, is treated like a non-match and the scan
        /// continues with the next rule.
        /// </summary>
        private static string Translate(string text)
        {
            string e;
            // An Exact hit wins over every rule, so a string with its own table entry is never
            // reshaped by a pattern.
            if (Exact.TryGetValue(text, out e))
                return e;
            foreach (var rule in Rules)
            {
                // Match searches anywhere in the text, so the anchors in each pattern decide
                // whether a rule must cover the whole string or can replace only a part of it.
                var m = rule.Rx.Match(text);
                if (!m.Success)
                    continue;
                try
                {
                    // Evaluators that call T add cache entries for the sub-phrases they translate,
                    // besides the entry T adds for the whole text.
                    string r = rule.Ev(m);
                    // A null result means the rule declined, as the detector-name rule does for
                    // unknown names. Matching then continues with the next rule. Text around a
                    // match of an unanchored pattern is kept as it is.
                    if (r != null)
                        return text.Substring(0, m.Index) + r + text.Substring(m.Index + m.Length);
                }
                catch
                {
                }
            }
            // No rule produced a result. The English text is returned, and T caches it like any
            // other result.
            return text;
        }

        /// <summary>
        /// Translates a compound reason text piece by piece; it is used for the indented detail
        /// lines and the cleared-lag summary.
        /// </summary>
        private static string TranslateReasons(string text)
        {
            // Splits only on the exact two-character separator "; ", so a semicolon without a
            // following space stays inside its piece. Empty pieces pass through T as empty
            // strings.
            string[] parts = text.Split(new[] { "; " }, StringSplitOptions.None);
            for (int i = 0; i < parts.Length; i++)
                parts[i] = T(parts[i]);
            // Pieces are joined with a full-width semicolon and no space. A text without the
            // separator comes back as its single translated piece.
            return string.Join("；", parts);
        }

        private static string TranslateDuration(string d)
        {
            // Accepts a number with an optional decimal part followed directly by one unit letter:
            // s, m or h. Example: "90s" gives 90 with the seconds unit and "1.5h" gives 1.5 with
            // the hours unit. "2 min" does not match and is returned as it is.
            var m = Regex.Match(d, @"^(\d+(?:\.\d+)?)(s|m|h)$");
            if (!m.Success)
                return d;
            // Anything that is neither s nor m must be h here, because the pattern admits only
            // those three letters.
            string unit = m.Groups[2].Value == "s" ? " 秒"
                : m.Groups[2].Value == "m" ? " 分钟" : " 小时";
            return m.Groups[1].Value + unit;
        }

        private static string TranslateMoreSuffix(string s)
        {
            // Only the exact form " (+N more since the last one)", leading space included, is
            // rewritten. An empty or different suffix is returned unchanged and so stays in
            // English.
            var m = Regex.Match(s, @"^ \(\+(\d+) more since the last one\)$");
            if (!m.Success)
                return s;
            return "（另有 " + m.Groups[1].Value + " 次未逐一报告）";
        }

        /// <summary>
        /// Its inputs are the five verbs the calling pattern allows, each mapped to a Chinese verb
        /// phrase. Anything else would fall to the default branch and be appended in English.
        /// </summary>
        private static string Verbs(string v)
        {
            switch (v)
            {
                case "die":
                    return "死亡";
                case "pass out":
                    return "昏迷";
                case "turn to stone":
                    return "被石化";
                case "get stuck in place":
                    return "被定在原地";
                case "teleport":
                    return "被传送";
                default:
                    return v;
            }
        }

        private static string TempStatus(string s)
        {
            // Called with the first group of the temperature rule, which is limited to "cold" or
            // "hot"; any value other than "hot" gets the cold wording.
            return s == "hot" ? "炎热值" : "寒冷值";
        }

        private static string TempArg(string s)
        {
            // Called with the third group of the same rule; any value other than "overheating"
            // gets the freezing wording.
            return s == "overheating" ? "中暑" : "受冻";
        }

        private static string HandPhrase(string s)
        {
            // The two hand phrases get slightly different Chinese wordings. Any other input is
            // returned in English, which the calling pattern does not allow.
            switch (s)
            {
                case "in their hand":
                    return "在手上";
                case "into their hands":
                    return "在手中";
                default:
                    return s;
            }
        }

        private static string AppearPhrase(string s)
        {
            // The keys come in two groups: bare phrases from the "spawned a ..." rule, and
            // "appeared ..." phrases built by the rules that add that prefix. "out of nothing"
            // maps to a shorter verb because its caller already writes the adverb prefix, while
            // "appeared out of nothing" gets the full phrase because its caller writes none.
            switch (s)
            {
                case "went straight into their hands":
                case "appeared went straight into their hands":
                case "straight into their hands":
                    return "直接出现在手中";
                case "appeared right in front of them":
                case "right in front of them":
                    return "正好出现在面前";
                case "appeared next to them":
                case "next to them":
                    return "出现在身旁";
                case "appeared out of nothing":
                    return "凭空出现";
                case "out of nothing":
                    return "出现";
                default:
                    return s;
            }
        }

        /// <summary>
        /// Receives the "from ..." tail captured by the blocked-action rule. Known phrases get a
        /// fixed translation, and the muting phrase with any other name is handled in the default
        /// branch. Everything else is returned in English.
        /// </summary>
        private static string TranslateRefused(string r)
        {
            switch (r)
            {
                case "from killing you":
                    return "击杀你";
                case "from knocking you out":
                    return "使你昏迷";
                case "from teleporting you":
                    return "传送你";
                case "from teleporting you (a fake revive)":
                    return "用假复活传送你";
                case "from turning you to stone":
                    return "把你石化";
                case "from sticking you in place":
                    return "把你定在原地";
                case "from muting you for everyone":
                    return "让所有人静音你";
                case "from ending the run (it deletes the save)":
                    return "结束本局（会删除存档）";
                case "from flinging you":
                    return "甩飞你";
                case "from kicking you":
                    return "踢你";
                case "from ragdolling you":
                    return "让你失控翻滚";
                default:
                    // The name inside the muting phrase is copied unchanged. "from muting you for
                    // everyone" never reaches this point because its own case above takes it
                    // first.
                    var m = Regex.Match(r, @"^from muting (.+) for everyone$");
                    if (m.Success)
                        return "让所有人静音 " + m.Groups[1].Value;
                    return r;
            }
        }
    }
}
