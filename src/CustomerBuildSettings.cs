/*
 * Fixes at compile time which DentalApps value this build targets.
 */
using DentalConfig;

namespace DentalDB
{
    public sealed class CustomerBuildSettings
    {
				public const DentalApps CurrentApp = DentalApps.RaltaVia;
    }
}
