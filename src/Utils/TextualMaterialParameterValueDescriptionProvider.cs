/*
 * Gives the property grid or data binding a view of Category objects with two extra flattened
 * properties, Category.ShortName and Category.Description. The provider wraps the parent provider
 * and hands out one cached descriptor. That descriptor appends entries built from the Category
 * property's own child properties.
 */
using DentalDB.Base.WorkParameters.Model.Materials;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace DentalDB.Utils
{
    public class TextualMaterialParameterValueDescriptionProvider : TypeDescriptionProvider
    {
        ICustomTypeDescriptor td;

        public TextualMaterialParameterValueDescriptionProvider()
            : this(TypeDescriptor.GetProvider(typeof(Category)))
        { }

        public TextualMaterialParameterValueDescriptionProvider(TypeDescriptionProvider parent) : base(parent) { }

        public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
        {
            // The descriptor is built on the first call and reused afterwards, whatever objectType
            // or instance later calls pass in.
            if (td == null)
            {
                td = base.GetTypeDescriptor(objectType, instance);
                td = new TextualMaterialParameterValueDescriptor(td);
            }
            return td;
        }
    }

    public class TextualMaterialParameterValueDescriptor : CustomTypeDescriptor
    {

        public TextualMaterialParameterValueDescriptor(ICustomTypeDescriptor parent) : base(parent) { }

        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            PropertyDescriptorCollection properties = base.GetProperties(attributes);

            // The object's property list is read through this descriptor, which then pulls
            // ShortName and Description from the child properties of the member named Category.
            var category = properties["Category"];

            var categoryProps = category.GetChildProperties();

            // The original properties are kept in their order and two slots are added at the end.
            // For example, with 5 properties the array has 7 entries, and the new ones go at
            // indices 5 and 6.
            var newArray = new PropertyDescriptor[properties.Count + 2];

            properties.CopyTo(newArray, 0);

            newArray[properties.Count] = new SubPropertyDescriptor(category, categoryProps["ShortName"], "Category.ShortName");
            newArray[properties.Count + 1] = new SubPropertyDescriptor(category, categoryProps["Description"], "Category.Description");

            return new PropertyDescriptorCollection(newArray);
        }


    }
}
