using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DentalConfig;

namespace DentalDB.DataAccess.Model.Treatment
{
    /// <summary>
    /// Neighbouring tooth works joined by connectors, in arch order. Its id is the tooth ids
    /// joined by ':' (e.g. "13:12:11"); two bridges of the same teeth are equal.
    /// </summary>
    public class ToothBridge : IEnumerable<ToothWork>
    {
        private readonly List<ToothWork> _teeth;

        public ToothBridge(IEnumerable<ToothWork> teeth)
        {
            _teeth = teeth.ToList();
        }

        public string BridgeId
        {
            get { return string.Join(":", ToothIdList); }
        }

        /// <summary>
        /// The tooth ids at the time of the call.
        /// </summary>
        public IEnumerable<string> ToothIdList
        {
            get { return _teeth.Select(t => t.ToothId).ToList(); }
        }

        public ToothWork GetToothWork(string toothId)
        {
            return _teeth.FirstOrDefault(t => t.ToothId == toothId);
        }

        /// <summary>
        /// Puts the tooth work in the place of the bridge's tooth work of the same tooth.
        /// </summary>
        public void ReplaceToothWork(ToothWork toothWork)
        {
            int index = _teeth.FindIndex(t => t.ToothId == toothWork.ToothId);
            if (index >= 0)
            {
                _teeth[index] = toothWork;
            }
        }

        /// <summary>
        /// Every tooth of the bridge has that material.
        /// </summary>
        public bool IsMaterialSet(string materialShortName)
        {
            return _teeth.All(t => t.MaterialString == materialShortName);
        }

        /// <summary>
        /// The work type of every tooth of the bridge allows that material.
        /// </summary>
        public bool IsMaterialSupported(string materialShortName)
        {
            return _teeth.All(t => t.WorkType != null && t.WorkType.GetWorkDefinition(materialShortName) != null);
        }

        /// <summary>
        /// The teeth in the configured notation, joined by '-' (shortForm: only the first and last).
        /// </summary>
        public string GetBridgeIdLocalized(bool shortForm)
        {
            IEnumerable<ToothWork> teeth = shortForm && _teeth.Count > 2 ? new[] { _teeth.First(), _teeth.Last() } : (IEnumerable<ToothWork>)_teeth;
            return string.Join("-", teeth.Select(t => t.GetToothIdLocalized()));
        }

        public IEnumerator<ToothWork> GetEnumerator()
        {
            return _teeth.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override bool Equals(object obj)
        {
            ToothBridge other = obj as ToothBridge;
            return other != null && other.BridgeId == BridgeId;
        }

        public override int GetHashCode()
        {
            return BridgeId.GetHashCode();
        }
    }
}
