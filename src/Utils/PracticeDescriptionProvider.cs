using DentalDB.DataAccess.Model;
using System;
using System.ComponentModel;

namespace DentalDB.Utils
{
    public class PracticeDescriptionProvider : TypeDescriptionProvider
    {
        /// <summary>
        /// This wraps the provider registered for Practice at construction time, so the default
        /// reflected metadata is extended rather than replaced.
        /// </summary>
        public PracticeDescriptionProvider()
            : this(TypeDescriptor.GetProvider(typeof(Practice))) { }

        public PracticeDescriptionProvider(TypeDescriptionProvider parent)
            : base(parent) { }

        // Override the base GetTypeDescriptor method
        public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
        {
            // The descriptor is built on the first call and then reused for every later objectType
            // and instance.
            if (td == null)
            {
                // The base call will use reflection to get information about 
                // the object
                td = base.GetTypeDescriptor(objectType, instance);
                td = new PracticeDescriptor(td);
            }
            return td;
        }

        // The custom type description
        private ICustomTypeDescriptor td;
    }
}
