// Stand-in for the integration platform's plug-in base: the trace writer of the platform's add-on
// library (namespace BspAddon). It covers what the plug-in and the base class call: BSPTrace.TextTrace
// and its message levels. Lines go through System.Diagnostics.Trace, so a host can attach a listener.

using System;
using System.Diagnostics;

namespace BspAddon
{
    /// <summary>Message levels of a trace line, passed to TextTrace as int.</summary>
    public enum MsgLvl
    {
        MSG_ERROR = 1,
        MSG_INFORM = 2,
        MSG_VERBOSE = 3
    }

    public static class BSPTrace
    {
        /// <summary>Writes one line: local timestamp, level, message.</summary>
        public static void TextTrace(string message, int level)
        {
            string levelName = Enum.IsDefined(typeof(MsgLvl), level) ? ((MsgLvl)level).ToString() : "LEVEL " + level;
            Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, levelName, message));
        }
    }
}
