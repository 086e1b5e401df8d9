/*
 * Declares the seven routed commands of the DentalShare import; each is a static RoutedUICommand
 * whose text and name both equal its field name and whose owner is this class, and the
 * notification controller both returns them from its indexer and binds handlers to them.
 */
using System.Windows.Input;

namespace DentalDB.DentalShareCommands
{
    public class DentalShareCommands
    {
        /// <summary>
        /// These are shared static instances, so binding and invoking code must use these exact
        /// objects.
        /// </summary>
        public static RoutedUICommand OpenProjectDentalShare = new RoutedUICommand("OpenProjectDentalShare", "OpenProjectDentalShare", typeof(DentalShareCommands));
        public static RoutedUICommand RemoveProjectDentalShare = new RoutedUICommand("RemoveProjectDentalShare", "RemoveProjectDentalShare", typeof(DentalShareCommands));
        public static RoutedUICommand OverrideProjectDentalShare = new RoutedUICommand("OverrideProjectDentalShare", "OverrideProjectDentalShare", typeof(DentalShareCommands));
        public static RoutedUICommand KeepProjectDentalShare = new RoutedUICommand("KeepProjectDentalShare", "KeepProjectDentalShare", typeof(DentalShareCommands));
        public static RoutedUICommand ResolveConflictDentalShare = new RoutedUICommand("ResolveConflictDentalShare", "ResolveConflictDentalShare", typeof(DentalShareCommands));
        public static RoutedUICommand OpenInExplorerDentalShare = new RoutedUICommand("OpenInExplorerDentalShare", "OpenInExplorerDentalShare", typeof(DentalShareCommands));
        public static RoutedUICommand ShowChangesDentalShare = new RoutedUICommand("ShowChangesDentalShare", "ShowChangesDentalShare", typeof(DentalShareCommands));
    }
}
