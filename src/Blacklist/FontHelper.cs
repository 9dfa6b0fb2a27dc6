/*
 * Lazily creates one dynamic OS font from a list of system font names so that Chinese text
 * renders, and caches it in a static field for every later read.
 */
using UnityEngine;

namespace CyvaLix.Blacklist
{
    /// <summary>
    /// 中文界面字体：优先使用系统字体（微软雅黑/黑体/Arial Unicode MS/Arial），
    /// 保证中文能正常显示。首次访问时创建，缓存到静态字段。
    /// </summary>
    internal static class FontHelper
    {
        private static Font _cjk;

        public static Font Cjk
        {
            get
            {
                if (_cjk == null)
                {
                    try
                    {
                        // Unity uses the first font in the list that is installed, at size 14.
                        _cjk = Font.CreateDynamicFontFromOSFont(new[] { "Microsoft YaHei", "微软雅黑", "SimHei", "Arial Unicode MS", "Arial" }, 14);
                    }
                    catch
                    {
                        // If creation throws, the current GUI skin's font is used instead, or null
                        // when there is no skin. A null result leaves the cache empty, so the next
                        // read tries again.
                        _cjk = GUI.skin != null ? GUI.skin.font : null;
                    }
                }
                return _cjk;
            }
        }
    }
}
