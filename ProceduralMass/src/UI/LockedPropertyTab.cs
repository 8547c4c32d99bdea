using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.Reflection;
using System.Drawing;
using ProceduralMass.Common;
using System.Collections.Generic;

namespace ProceduralMass.UI
{
    /// <summary>
    /// A tab containing locked properties of an object in property grid.
    /// </summary>
    public class LockedPropertyTab : PropertyTab
    {
        #region Private implementations

        /// <summary>
        /// Shows a lockable property as a bool that reports its lock state and not its value, read
        /// and written through the component's own GetLocked and SetLocked.
        /// </summary>
        private class LockedPropertyDescriptor : PropertyDescriptor
        {
            protected Type ObjectType;
            protected PropertyInfo Property;

            protected MethodInfo GetLockedMethod;
            protected MethodInfo SetLockedMethod;
            /// <summary>
            /// Initializes a new instance of the <see cref="LockedPropertyDescriptor"/> class.
            /// </summary>
            /// <param name="property">Information of the property being displayed.</param>
            internal LockedPropertyDescriptor(Type objectType, PropertyInfo property)
                : base(property.Name, null)
            {
                this.ObjectType = objectType;
                this.Property = property;
                // Looked up by name on the declaring type. If that type has no public GetLocked or
                // SetLocked, the field stays null and the first read or write throws.
                GetLockedMethod = objectType.GetMethod("GetLocked");
                SetLockedMethod = objectType.GetMethod("SetLocked");
            }

            /// <summary>
            /// Returns whether resetting an object changes its value.
            /// </summary>
            /// <param name="component">The component to test for reset capability.</param>
            /// <returns>Always true.</returns>
            public override bool CanResetValue(object component)
            {
                // Reset always clears the lock (see ResetValue), so a reset is always offered.
                return true;
            }

            /// <summary>
            /// Gets the type of the component this property is bound to.
            /// </summary>
            public override Type ComponentType
            {
                get
                {
                    return ObjectType;
                }
            }

            /// <summary>
            /// Gets the value of this property for the specified object.
            /// </summary>
            /// <param name="component">The object to return the value of this property for.</param>
            /// <returns>The value of this property for the specified object.</returns>
            public override object GetValue(object component)
            {
                if (component == null)
                    return null;
                // GetLocked receives the property name, not its value, so every lockable property
                // of a component shares one lock table keyed by name.
                return GetLockedMethod.Invoke(component, new object[] { Property.Name });
            }

            /// <summary>
            /// Gets a value indicating whether this property is read-only.
            /// </summary>
            /// <returns>true if the property is read-only; otherwise, false.</returns>
            public override bool IsReadOnly
            {
                get
                {
                    return false;
                }
            }

            /// <summary>
            /// Gets the type of this property.
            /// </summary>
            /// <returns>The type of the presentation of locked propery</returns>
            public override Type PropertyType
            {
                get
                {
                    return typeof(bool);
                }
            }

            /// <summary>
            /// Resets the value for this property of the specified component.
            /// </summary>
            /// <param name="component">The component with the property value that is to be reset to the default value.</param>
            public override void ResetValue(object component)
            {
                if (component == null)
                    return;
                SetLockedMethod.Invoke(component, new object[] { Property.Name, false });
            }

            /// <summary>
            /// Sets the value of the component to a different value.
            /// </summary>
            /// <param name="component">The component with the property value that is to be set.</param>
            /// <param name="value">The new value.</param>
            public override void SetValue(object component, object value)
            {
                if (component == null)
                    return;
                SetLockedMethod.Invoke(component, new object[] { Property.Name, value });
            }

            /// <summary>
            /// Determines a value indicating whether the value of this property needs to be persisted.
            /// </summary>
            /// <param name="component">The component with the property to be examined for persistence.</param>
            /// <returns>true if the property should be persisted; otherwise, false.</returns>
            public override bool ShouldSerializeValue(object component)
            {
                // Lock flags are never persisted through the designer.
                return false;
            }

            /// <summary>
            /// Extended the attribute of corresponding property descriptor. This prevent category from being overridden incorrectly.
            /// </summary>
            public override AttributeCollection Attributes
            {
                // The base descriptor is built with no attributes. The category and description
                // are copied from the real property so each lock entry is grouped and labelled
                // like the value it locks.
                get
                {
                    AttributeCollection atts = base.Attributes;
                    List<Attribute> attList = new List<Attribute>(atts.Count);
                    foreach (Attribute att in atts)
                        attList.Add(att);

                    string category = null, description = null;

                    object[] customAttributes = Property.GetCustomAttributes(true);
                    for (int i = 0; i < customAttributes.Length; i++)
                    {
                        // If the same attribute type appears more than once, the last one found
                        // wins.
                        if (customAttributes[i] is CategoryAttribute)
                            category = (customAttributes[i] as CategoryAttribute).Category;
                        if (customAttributes[i] is DescriptionAttribute)
                            description = (customAttributes[i] as DescriptionAttribute).Description;
                    }

                    if (category != null)
                        attList.Add(new CategoryAttribute(category));
                    if (description != null)
                        attList.Add(new DescriptionAttribute(description));

                    return new AttributeCollection(attList.ToArray());
                }
            }

        }

        #endregion

        #region Initialization

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// If the time is right, the components will be disposed
        /// </summary>
        /// <param name="disposing">Whether or not the disposal can be performed</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initialize the visual elements and bind codes.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        /// <summary>
        /// The constructor of locked property tab
        /// </summary>
        public LockedPropertyTab()
        {
            InitializeComponent();
        }

        #endregion

        /// <summary>
        /// Get the properties of an object and display the locked ones
        /// </summary>
        /// <param name="component">The object being selected and focused</param>
        /// <param name="attributes">Provided attributes of focused object</param>
        /// <returns>A collection available for property grid binding</returns>
        public override PropertyDescriptorCollection GetProperties(object component, Attribute[] attributes)
        {
            // Objects that do not implement IPropertyLockable get an empty read-only collection,
            // which leaves the tab blank.
            if (component == null || (!(component is IPropertyLockable)))
                return new PropertyDescriptorCollection(null, true);

            List<PropertyDescriptor> properties = new List<PropertyDescriptor>();

            // Only the runtime type's own public properties are scanned; nested objects are not
            // traversed.
            AddTypeProperties(component, component.GetType(), properties);
            
            return new PropertyDescriptorCollection(properties.ToArray());
        }

        /// <summary>
        /// Collect all properties of the object being examined recursively.
        /// </summary>
        /// <param name="component">the object being examined</param>
        /// <param name="type">Type information of the object being examined</param>
        /// <param name="properties">A contianer to store accepted properties</param>
        private static void AddTypeProperties(object component, Type type, List<PropertyDescriptor> properties)
        {
            // The untyped collection types are skipped outright.
            if (type == typeof(System.Collections.ArrayList) ||
                type == typeof(System.Collections.Hashtable) ||
                type == typeof(System.Collections.SortedList))
                return;

            PropertyInfo[] objectProperties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);

            foreach (PropertyInfo objectProperty in objectProperties)
            {
                // A property is listed only if it has both a public getter and a public setter,
                // because a lock only makes sense on a value the user can edit.
                if (objectProperty.GetGetMethod() == null || (!objectProperty.GetGetMethod().IsPublic) ||
                    objectProperty.GetSetMethod() == null || (!objectProperty.GetSetMethod().IsPublic))
                    continue;

                // Reference types other than string are skipped.
                if (!objectProperty.PropertyType.IsValueType && objectProperty.PropertyType != typeof(string))
                    continue;

                bool keep = true;
                bool isExpandable = false;
                bool isLockable = false;
                object[] atts = objectProperty.GetCustomAttributes(true);

                for (int i = 0; i < atts.Length; i++)
                {
                    // A hidden property is dropped even if it is lockable; the break ends the
                    // attribute scan at once.
                    if (atts[i] is BrowsableAttribute && (!(atts[i] as BrowsableAttribute).Browsable))
                    {
                        keep = false;
                        break;
                    }
                    if (atts[i] is TypeConverterAttribute)
                    {
                        TypeConverterAttribute att = atts[i] as TypeConverterAttribute;
                        // Type.GetType returns null when the converter cannot be resolved from its
                        // name, which would make this line throw. An expandable converter makes
                        // the loop stop, so any Lockable attribute that comes after it is never
                        // read.
                        if (Type.GetType(att.ConverterTypeName).IsSubclassOf(typeof(ExpandableObjectConverter)))
                        {
                            isExpandable = true;
                            break;
                        }
                    }
                    if (atts[i] is LockableAttribute && (atts[i] as LockableAttribute).Lockable)
                    {
                        isLockable = true;
                    }
                }
                // A property is listed only if it is visible, not expandable, and marked
                // Lockable(true).
                if (keep && (!isExpandable) && isLockable)
                {
                    properties.Add(new LockedPropertyDescriptor(type, objectProperty));
                }
            }
        }

        public override string TabName
        {
            get
            {
                return "Locked";
            }
        }

        /// <summary>
        /// An image indicating what kind of properties are there.
        /// </summary>
        public override System.Drawing.Bitmap Bitmap
        {
            get
            {
                return Properties.Resources.Locked;
            }
        }


    }
}
