using DentalConfig;

namespace DentalDB
{
    /// <summary>
    /// DentalDB's settings. Every property can be set by the settings files (an element of its name).
    /// </summary>
    public class ApplicationSettingsDB : ApplicationSettingsProviderBase
    {
    }
}
