using DentalDB.DataAccess.Model;

namespace DentalDB.ViewModels
{
    /// <summary>
    /// A material-configuration choice asks to close its view: whether a configuration was chosen,
    /// and which.
    /// </summary>
    public delegate void RequestCloseViewHandler(bool selectionDone, WorkParamsInfo wpInfo);
}
