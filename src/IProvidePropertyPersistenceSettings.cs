using System.Collections.Generic;

namespace Infragistics
{
    /// <summary>
    /// Implemented by controls whose properties the application persists: it tells which properties
    /// to leave out and which to take first, and is told when loading has finished.
    /// </summary>
    public interface IProvidePropertyPersistenceSettings
    {
        /// <summary>
        /// Gets the names of the properties that are not persisted.
        /// </summary>
        List<string> PropertiesToIgnore { get; }

        /// <summary>
        /// Gets the names of the properties that are persisted before all others.
        /// </summary>
        List<string> PriorityProperties { get; }

        /// <summary>
        /// Invoked when loading of persisted properties has finished.
        /// </summary>
        void FinishedLoadingPersistence();
    }
}
