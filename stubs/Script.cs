// Stand-in for ScriptHookVDotNet's GTA.Script, not the real API; World.RunFrame raises Tick.
using System;
using System.Threading;

namespace GTA
{
    public abstract class Script
    {
        public event EventHandler Tick;
        // Raised by the host when it aborts or reloads the script; nothing here does.
#pragma warning disable 67
        public event EventHandler Aborted;
#pragma warning restore 67

        // Blocks the calling script for that many milliseconds.
        public static void Wait(int ms)
        {
            Thread.Sleep(ms);
        }

        internal void RaiseTick()
        {
            EventHandler tick = Tick;
            if (tick != null)
            {
                tick(this, EventArgs.Empty);
            }
        }
    }
}
