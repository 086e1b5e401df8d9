/*
 * Hands out one notification list per importer id. Each list is made on the first request for its
 * id by that id's factory and kept for all later calls. The lock makes lookup and creation one
 * step, so concurrent first requests for an id get the same list. An id without a factory throws
 * ArgumentException.
 */
using System;
using System.Collections.Generic;

namespace DentalDB.Import.Common
{
    /// <summary>
    /// The notification lists of the importers, by importer id ("ScanImport01" to "ScanImport04",
    /// "ScanImportDP", "DentalShareImport").
    /// </summary>
    public static class ImportManager
    {
        /// <summary>
        /// Lists made so far; filled only by GetNotificationController and never emptied here.
        /// </summary>
        private static readonly Dictionary<string, IImportNotificationController> _controllers = new Dictionary<string, IImportNotificationController>();
        /// <summary>
        /// Keys compare case-sensitively, so "scanimport01" counts as unknown and throws.
        /// </summary>
        private static readonly Dictionary<string, Func<IImportNotificationController>> _factories = new Dictionary<string, Func<IImportNotificationController>>
        {
            { "ScanImport01", () => new ScanImport01.IteroNotificationController() },
            { "ScanImport02", () => new ScanImport02.ThreeMNotificationController() },
            { "ScanImport03", () => new ScanImport03.TriosNotificationController() },
            { "ScanImport04", () => new ScanImport04.E4DNotificationController() },
            { "ScanImportDP", () => new ScanImportDP.DentalProjectNotificationController() },
            { "DentalShareImport", () => new Controllers.DentalShareNotificationController() }
        };

        public static IImportNotificationController GetNotificationController(string importerId)
        {
            lock (_controllers)
            {
                IImportNotificationController controller;
                if (!_controllers.TryGetValue(importerId, out controller))
                {
                    Func<IImportNotificationController> factory;
                    if (!_factories.TryGetValue(importerId, out factory))
                    {
                        throw new ArgumentException("Unknown importer " + importerId, "importerId");
                    }
                    // Runs under the lock, so each factory runs at most once per id; a factory
                    // that throws leaves nothing stored, and the next call tries again.
                    controller = factory();
                    _controllers[importerId] = controller;
                }
                return controller;
            }
        }
    }
}
