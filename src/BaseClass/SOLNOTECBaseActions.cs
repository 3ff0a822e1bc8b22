using System;

namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// Callbacks and link state shared by device drivers; onAdd and onUpdate are handed the
    /// device that was added or changed.
    /// </summary>
    public abstract class SOLNOTECBaseActions : IDisposable
    {
        public Action<string> onConsole { get; set; } = null;
        public Action<string, Exception> onException { get; set; } = null;
        public Action<string> onError { get; set; } = null;
        public Action<SOLNOTECSensorDevice> onAdd { get; set; } = null;
        public Action<SOLNOTECSensorDevice> onUpdate { get; set; } = null;
        public Action onInvalidToken { get; set; } = null;

        public bool isLinked { get; protected set; } = false;
        public bool isOnline { get; protected set; } = false;

        public virtual void Dispose()
        {
        }
    }
}
