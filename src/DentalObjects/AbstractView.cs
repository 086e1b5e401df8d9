using System.ComponentModel;

namespace DentalDB.DentalObjects
{
    /// <summary>
    /// A view that is told of changes of the model it shows.
    /// </summary>
    public interface AbstractView
    {
        void ModelPropertyChange(object o, PropertyChangedEventArgs evt);
    }
}
