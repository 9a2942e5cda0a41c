/*
 * Contract for a context that runs given actions and reports whether it is synchronized.
 */
using System;

namespace BX171
{
    public interface IContext
    {
        bool IsSynchronized { get; }

        void Invoke(Action action);

        void BeginInvoke(Action action);
    }
}
