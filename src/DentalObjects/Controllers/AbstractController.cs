using System.Collections.Generic;
using System.ComponentModel;

namespace DentalDB.DentalObjects.Controllers
{
    /// <summary>
    /// Base of the controllers: property-change notification and the messages of the
    /// <see cref="Mediator"/> that the controller registered for.
    /// </summary>
    public abstract class AbstractController : INotifyPropertyChanged
    {
        /// <summary>
        /// The views this controller passes selections on to.
        /// </summary>
        protected readonly List<object> _registeredViews = new List<object>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Called by the mediator for each message this controller registered for.
        /// </summary>
        public virtual void MessageNotification(string message, object args)
        {
        }
    }
}
