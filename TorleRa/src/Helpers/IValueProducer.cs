using System;
using System.Collections.Generic;

namespace TorleRa.Helpers
{
    /// <summary>
    /// Gives out the values that its bindings register and drop; disposing it ends the listening.
    /// </summary>
    public interface IValueProducer<out T> : IDisposable
    {
        IEnumerable<T> RegisteredValues { get; }

        /// <summary>
        /// Triggers when any binding is triggered
        /// </summary>
        event Action BindingTriggered;

        /// <summary>
        /// Triggers when any binding registers a new value
        /// </summary>
        event Action<T> RegisterValue;

        /// <summary>
        /// Triggers when a value is unregistered (never happens on static listeners)
        /// </summary>
        event Action<T> UnregisterValue;
    }
}
