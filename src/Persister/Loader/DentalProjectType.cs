using System;

namespace DentalDB.Persister.Loader
{
    /// <summary>
    /// Kinds of dental project: a standard project carries its own material configuration, a
    /// reduced ("Lite") one is written for the recipient's configuration and holds no lab data.
    /// </summary>
    [Flags]
    public enum DentalProjectType
    {
        None = 0,
        Standard = 1,
        Lite = 2,
        All = Standard | Lite
    }
}
