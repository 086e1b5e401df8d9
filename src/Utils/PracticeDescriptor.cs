/*
 * Extends a type's property list with four address parts taken from the child properties of
 * PracticeAddress. They are added under dotted names, so they appear as top-level entries
 * alongside the original properties. A new collection is built on every call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace DentalDB.Utils
{
    public class PracticeDescriptor : CustomTypeDescriptor
    {
        public PracticeDescriptor(ICustomTypeDescriptor parent)
            : base(parent) { }

        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            PropertyDescriptorCollection properties =
                base.GetProperties(attributes);

            PropertyDescriptor addressProperty = properties["PracticeAddress"];

            PropertyDescriptorCollection addressProperties =
                addressProperty.GetChildProperties();

            // Four extra slots follow the copied originals, which keep their positions. With 6
            // base properties, Country, Zip, City and Street land at indices 6 to 9.
            PropertyDescriptor[] newProperties = new PropertyDescriptor[properties.Count + 4];

            properties.CopyTo(newProperties, 0);

            // Each entry pairs the parent PracticeAddress descriptor with one of its child
            // descriptors under a dotted name.
            newProperties[properties.Count] = new SubPropertyDescriptor(
                addressProperty, addressProperties["Country"], "PracticeAddress.Country");

            newProperties[properties.Count + 1] = new SubPropertyDescriptor(
                addressProperty, addressProperties["Zip"], "PracticeAddress.Zip");

            newProperties[properties.Count + 2] = new SubPropertyDescriptor(
                addressProperty, addressProperties["City"], "PracticeAddress.City");

            newProperties[properties.Count + 3] = new SubPropertyDescriptor(
                addressProperty, addressProperties["Street"], "PracticeAddress.Street");

            return new PropertyDescriptorCollection(newProperties);
        }
    }
}
