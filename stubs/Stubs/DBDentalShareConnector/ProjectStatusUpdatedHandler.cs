// Replacement for the maker's DBDentalShareConnector library (not to be had): a project's
// DentalShare status changed.
using System;

namespace DBDentalShareConnector
{
    public delegate void ProjectStatusUpdatedHandler(Guid projectGuid, string statusInfoId);
}
