/*
 * Carries the tooth id and the new and old boolean state for a connector click, all set once in
 * the constructor.
 */
namespace DentalDB.Views.Interfaces
{
    public class ConnectorClickedArgs
    {
        public string ToothId { get; private set; }
        public bool  NewValue { get; private set; }
        public bool  OldValue { get; private set; }

        public ConnectorClickedArgs(string toothId, bool newValue, bool oldValue)
        {
            this.ToothId  = toothId;
            this.NewValue = newValue;
            this.OldValue = oldValue;
        }
    }
}
