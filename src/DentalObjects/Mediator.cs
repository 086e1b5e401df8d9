/*
 * Delivers named messages between controllers through one static table from message name to
 * registered controllers. Register adds a controller under each name it lists. NotifyColleagues
 * calls MessageNotification on each controller registered for that name, in registration order. A
 * message nobody registered for is dropped silently.
 */
using System.Collections.Generic;
using DentalDB.DentalObjects.Controllers;

namespace DentalDB.DentalObjects
{
    /// <summary>
    /// Passes messages (such as "selectPatient") from one controller to the controllers that
    /// registered for them.
    /// </summary>
    public static class Mediator
    {
        private static readonly Dictionary<string, List<AbstractController>> _colleagues = new Dictionary<string, List<AbstractController>>();

        public static void Register(AbstractController colleague, List<string> messages)
        {
            lock (_colleagues)
            {
                foreach (string message in messages)
                {
                    List<AbstractController> list;
                    if (!_colleagues.TryGetValue(message, out list))
                    {
                        // The first registration for a message creates its list. The Contains
                        // check keeps a controller that registers twice only once, so it hears
                        // each message once.
                        _colleagues[message] = list = new List<AbstractController>();
                    }
                    if (!list.Contains(colleague))
                    {
                        list.Add(colleague);
                    }
                }
            }
        }

        public static void NotifyColleagues(string message, object args)
        {
            List<AbstractController> list;
            lock (_colleagues)
            {
                if (!_colleagues.TryGetValue(message, out list))
                {
                    return;
                }
                // Handlers run on this copy after the lock is released. A handler that calls
                // Register can then change the shared list without breaking the loop, which would
                // throw if it enumerated a list that changed.
                list = new List<AbstractController>(list);
            }
            foreach (AbstractController colleague in list)
            {
                colleague.MessageNotification(message, args);
            }
        }
    }
}
