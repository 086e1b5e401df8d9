/*
 * Presents a nested property as a flat property of the outer object. Reads and writes first use
 * the parent descriptor to get the intermediate object, then apply the child descriptor to it.
 */
using System;
using System.ComponentModel;

namespace DentalDB.Utils
{
    /// <summary>
    /// A property of a property (such as "PracticeAddress.City") offered as a property of the
    /// outer object, so that binding, sorting and grouping can use it by that name.
    /// </summary>
    public class SubPropertyDescriptor : PropertyDescriptor
    {
        private readonly PropertyDescriptor _parent;
        private readonly PropertyDescriptor _child;

        public SubPropertyDescriptor(PropertyDescriptor parent, PropertyDescriptor child, string name)
            : base(name, null)
        {
            _parent = parent;
            _child = child;
        }

        /// <summary>
        /// Reports the outer type, because callers pass the outer object as the component.
        /// </summary>
        public override Type ComponentType
        {
            get { return _parent.ComponentType; }
        }

        public override bool IsReadOnly
        {
            get { return _child.IsReadOnly; }
        }

        public override Type PropertyType
        {
            get { return _child.PropertyType; }
        }

        public override object GetValue(object component)
        {
            object value = _parent.GetValue(component);
            // A null intermediate gives null rather than calling the child on null: with no
            // PracticeAddress, "PracticeAddress.City" reads as null.
            return value == null ? null : _child.GetValue(value);
        }

        public override void SetValue(object component, object value)
        {
            object target = _parent.GetValue(component);
            // With no intermediate object the write is dropped and no change is raised.
            if (target != null)
            {
                _child.SetValue(target, value);
                OnValueChanged(component, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Reset is never offered, so ResetValue does nothing.
        /// </summary>
        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override void ResetValue(object component)
        {
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }
    }
}
