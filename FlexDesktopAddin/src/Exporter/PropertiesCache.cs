/*
 * Each lookup builds a PropertyKey from the name, the value (or, for references, the target's
 * entity label), the kind and the unit's entity label, and checks one dictionary for it. On a miss
 * the property is created in the model given to the constructor and stored under that key, so
 * later equal requests return the same entity. The cache lasts as long as the instance.
 */
using System;
using System.Collections.Generic;
using Xbim.Common;
using Xbim.Ifc4.Interfaces;

namespace Flex.Desktop.Addin.Exporter
{
    /// <summary>
    /// Reuses property entities that have the same name, value, kind and unit, so an identical
    /// property is written once and shared.
    /// </summary>
    internal class PropertiesCache
    {
        /// <summary>
        /// Value-based key over four fields, so two keys built from equal inputs hit the same
        /// dictionary entry.
        /// </summary>
        private struct PropertyKey
        {
            private readonly string PropertyName;
            private readonly object Value;
            private readonly PropertyType Type;
            private readonly int UnitLabel;

            public PropertyKey(string propertyName, object value, PropertyType type, IIfcUnit unit)
            {
                this.PropertyName = propertyName;
                this.Value = value;
                // -1 stands for no unit.
                this.UnitLabel = unit != null ? unit.EntityLabel : -1;
                this.Type = type;
            }

            public override int GetHashCode()
            {
                // Standard 17/31 hash mixing; the multiplications may overflow, which in C#'s
                // default unchecked context wraps and stays a valid hash.
                int hash = 17;
                hash = hash * 31 + PropertyName.GetHashCode();
                // Name and value must be non-null, because both hashing and equality dereference
                // them.
                hash = hash * 31 + Value.GetHashCode();
                hash = hash * 31 + Type.GetHashCode();
                hash = hash * 31 + UnitLabel.GetHashCode();
                return hash;
            }

            public override bool Equals(object obj)
            {
                if (!(obj is PropertyKey))
                {
                    return false;
                }
                var pkObj = (PropertyKey)obj;
                // Comparing value types keeps equal-looking values of different types as distinct
                // keys.
                return Type.Equals(pkObj.Type)
                    && PropertyName.Equals(pkObj.PropertyName)
                    && Value.GetType().Equals(pkObj.Value.GetType())
                    && UnitLabel.Equals(pkObj.UnitLabel)
                    && Value.Equals(pkObj.Value);
            }   
        }
        

        private IModel _model;
        private Create _create;
        /// <summary>
        /// Holds both kinds of property; the kind in the key keeps a single value and a reference
        /// with the same name and label apart.
        /// </summary>
        private Dictionary<PropertyKey, IIfcProperty> _cache = new Dictionary<PropertyKey, IIfcProperty>();

        /// <summary>
        /// The kind is part of the key, so the cast on a cache hit always meets the type that was
        /// stored.
        /// </summary>
        private enum PropertyType
        {
            SINGLE_VALUE,
            REFERENCE
        }
        public PropertiesCache(IModel model)
        {
            _model = model;
            _create = new Create(model);
        }

        /// <summary>
        /// A null name or value makes the key's hashing throw before anything is created.
        /// </summary>
        public IIfcPropertySingleValue GetOrCreateSingle(string name, IIfcValue value, IIfcUnit unit = null)
        {
            var key = new PropertyKey(name, value, PropertyType.SINGLE_VALUE, unit);
            if (_cache.TryGetValue(key, out IIfcProperty prop)){
                return prop as IIfcPropertySingleValue;
            }
            else
            {
                var property = _create.PropertySingleValue(propertySingleValue =>
                {
                    propertySingleValue.Name = name;
                    propertySingleValue.NominalValue = value;
                    propertySingleValue.Unit = unit;
                });
                // The returned entity is shared by every caller with an equal key, so editing it
                // changes the property for all of them.
                _cache.Add(key, property);
                return property;
            }
        }

        public IIfcPropertyReferenceValue GetOrCreateReference(string name, IIfcObjectReferenceSelect reference)
        {
            // A reference is keyed by its name and the target's entity label, so the same target
            // entity reuses the property.
            var key = new PropertyKey(name, reference.EntityLabel, PropertyType.REFERENCE, null);
            if (_cache.TryGetValue(key, out IIfcProperty prop))
            {
                return prop as IIfcPropertyReferenceValue;
            }
            else
            {
                var property = _create.PropertyReferenceValue(propertyReferenceValue =>
                {
                    propertyReferenceValue.Name = name;
                    propertyReferenceValue.PropertyReference = reference;
                });
                // A null reference throws when its EntityLabel is read, so only non-null targets
                // reach the cache.
                _cache.Add(key, property);
                return property;
            }
        }
    }
}
