/*
 * Links exported IFC objects to classification references built from Revit parameter values. The
 * constructor indexes existing classification relations by upper-cased identification. It also
 * maps each object's entity label to the label of its IFC type. ExportClassificationReferences
 * then works inside one transaction: it folds duplicate relations for each identification into the
 * indexed one, then reads the chosen parameters from each mapped Revit element, and from that
 * element's Revit type once per type. For every non-blank value, the IFC element or type joins the
 * matching relation. ElementMap must already be initialized for the model, because elements are
 * resolved through it.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using Xbim.Common;
using Xbim.Ifc4.Interfaces;

namespace Flex.Desktop.Addin.Exporter
{
    internal class ClassificationExporter
    {
        private readonly IModel _model;
        private readonly Document _document;
        /// <summary>
        /// Factory for new IFC entities in _model; here it is only called inside the export
        /// transaction.
        /// </summary>
        private readonly Create _create;

        /// <summary>
        /// Maps an upper-cased identification to the relation holding it. It is filled first from
        /// the model in the constructor and then by GetReferenceRelation, so one identification
        /// maps to one relation whatever its casing; for example, 'ab12' and 'AB12' share one
        /// entry.
        /// </summary>
        private readonly Dictionary<string, IIfcRelAssociatesClassification> _cache
            = new Dictionary<string, IIfcRelAssociatesClassification>();

        /// <summary>
        /// Maps a parameter element id to its definition. A null result is stored too, so an id
        /// that is not a ParameterElement is looked up in the document only once.
        /// </summary>
        private readonly Dictionary<int, Definition> _definitionsCache
            = new Dictionary<int, Definition>();

        /// <summary>
        /// Maps the entity label of an IFC object to the entity label of its IFC type. When an
        /// object appears in several type relations, the first one enumerated wins.
        /// </summary>
        private readonly Dictionary<int, int> _typeCache
            = new Dictionary<int, int>();

        public ClassificationExporter(IModel model, Document document)
        {
            this._model = model;
            this._document = document;
            this._create = new Create(model);

            // The first relation found for each identification becomes the indexed one. Later
            // duplicates stay in the model until ExportClassificationReferences merges them.
            model
                .Instances
                .Where<IIfcRelAssociatesClassification>(r => r.RelatingClassification is IIfcClassificationReference cr && cr.Identification.HasValue)
                .ToList()
                .ForEach(r =>
                {
                    // Upper-casing here matches the key that GetReferenceRelation builds, so
                    // identification lookups ignore case.
                    var ident = ((IIfcClassificationReference)r.RelatingClassification).Identification.ToString().ToUpperInvariant();
                    if (!string.IsNullOrWhiteSpace(ident) && !_cache.ContainsKey(ident))
                    {
                        _cache.Add(ident, r);
                    }
                });

            // Prepare cache of object to type relations
            model.Instances.OfType<IIfcRelDefinesByType>().ToList().ForEach(r =>
            {
                // A relation without a type cannot supply a type label, so it is skipped.
                if (r.RelatingType == null)
                {
                    return;
                }
                foreach (var o in r.RelatedObjects)
                {
                    if (!_typeCache.ContainsKey(o.EntityLabel))
                    {
                        _typeCache.Add(o.EntityLabel, r.RelatingType.EntityLabel);
                    }
                }
            });
        }

        /// <summary>
        /// Parameters are applied in list order, and an element with several non-blank values joins
        /// several relations. A null or empty list leaves the model untouched and opens no
        /// transaction.
        /// </summary>
        public void ExportClassificationReferences(List<ViewModels.ParameterViewModel> parameters)
        {
            if (parameters == null || parameters.Count == 0)
            {
                return;
            }

            // Holds the Revit type ids already handled, so a shared type has its parameters read
            // and associated once, however many elements use it.
            var checkedTypes = new HashSet<int>();

            using (var t = _model.BeginTransaction("Classification export"))
            { 
                // Merge pass: every relation whose identification is indexed, but which is not the
                // indexed relation itself, hands over its related objects and is deleted. For
                // example, two relations for 'A1' with objects {x} and {y} end as one relation
                // holding {x, y}.
                _model
                    .Instances
                    .Where<IIfcRelAssociatesClassification>(r => r.RelatingClassification is IIfcClassificationReference cr && cr.Identification.HasValue)
                    .ToList()
                    .ForEach(r =>
                    {
                        var ident = ((IIfcClassificationReference)r.RelatingClassification).Identification.ToString().ToUpperInvariant();
                        if (_cache.TryGetValue(ident, out IIfcRelAssociatesClassification other))
                        {
                            if (other.EntityLabel == r.EntityLabel) // itself? we are preparing list when this already obiously exists
                            {
                                return; // keep it in that case
                            }
                            else
                            {
                                // merge into the cached one and delete this one
                                if (!other.RelatingClassification?.Equals(r.RelatingClassification) ?? false)
                                {
                                    _model.Delete(r.RelatingClassification);
                                }
                                // Objects are moved over before r is deleted, so they keep their
                                // classification.
                                other.RelatedObjects.AddRange(r.RelatedObjects);
                                _model.Delete(r);
                            }
                        }
                    });

                foreach (var element in _model.Instances.OfType<IIfcElement>())
                {
                    // IFC elements without a mapped Revit element get no classification from
                    // parameters.
                    var rElement = ElementMap.TryGet(element);
                    if (rElement != null)
                    {
                        var typeId = rElement.GetTypeId();
                        parameters.ForEach(p =>
                        {
                            var value = GetValue(p.ParameterId, rElement);
                            if (value != null)
                            { 
                                AssociateClassification(element, value);
                            }
                        });

                        // checkedTypes.Add returns false for a type seen before, which skips this
                        // block. A type is marked as checked even when this element has no cached
                        // IFC type.
                        if (typeId != ElementId.InvalidElementId && checkedTypes.Add(typeId.IntegerValue))
                        {
                            // The IFC type is found through this element's own type relation,
                            // cached in the constructor; if the element has none, its type stays
                            // unclassified.
                            if (_typeCache.TryGetValue(element.EntityLabel, out int typeLabel))
                            {
                                var type = _model.Instances[typeLabel] as IIfcTypeObject;
                                Element rType = _document.GetElement(typeId);
                                parameters.ForEach(p =>
                                {
                                    var value = GetValue(p.ParameterId, rType);
                                    if (value != null)
                                    {
                                        AssociateClassification(type, value);
                                    }
                                });
                            }
                        }
                    }
                }
                t.Commit();
            }
        }

        /// <summary>
        /// Returns the parameter's text, or null when the element lacks the parameter or its text
        /// is blank. Negative ids are built-in parameters and are cast straight to
        /// BuiltInParameter; other ids are resolved to a parameter definition through
        /// GetDefinition.
        /// </summary>
        private string GetValue(ElementId parameterId, Element element)
        {
            if (parameterId.IntegerValue < 0)
            {
                // buildin
                var bip = (BuiltInParameter)parameterId.IntegerValue;
                var parameter = element.get_Parameter(bip);
                if (parameter == null)
                {
                    return null;
                }
                // String parameters give their stored text; other storage types give the formatted
                // display string, which may carry units rather than a raw number.
                var val = parameter.StorageType == StorageType.String
                      ? parameter.AsString()
                      : parameter.AsValueString();

                if (string.IsNullOrWhiteSpace(val))
                {
                    return null;
                }
                return val;
            }

            Definition definition = GetDefinition(parameterId);
            if (definition == null)
            {
                return null;
            }

            Parameter p = element.get_Parameter(definition);
            if (p == null)
            {
                return null;
            }
            var v = p.StorageType == StorageType.String
                  ? p.AsString()
                  : p.AsValueString();
            if (string.IsNullOrWhiteSpace(v))
            {
                return null;
            }

            return v;
        }

        /// <summary>
        /// Adds obj only once: the Contains check stops a repeated call with the same object and
        /// identifier from adding it to the relation twice.
        /// </summary>
        private void AssociateClassification(IIfcObjectDefinition obj, string identifier)
        {
            var reference = GetReferenceRelation(identifier);
            if (!reference.RelatedObjects.Contains(obj))
                reference.RelatedObjects.Add(obj);
        }


        private Definition GetDefinition(ElementId id)
        {
            if (_definitionsCache.TryGetValue(id.IntegerValue, out Definition definition))
            {
                return definition;
            }

            // An id that does not name a ParameterElement yields null, and that null is cached so
            // the document is not asked again.
            var pe = _document.GetElement(id) as ParameterElement;
            if (pe == null)
            {
                _definitionsCache.Add(id.IntegerValue, null);
                return null;
            }

            definition = pe.GetDefinition();
            _definitionsCache.Add(id.IntegerValue, definition);
            return definition;
        }

        /// <summary>
        /// Gets the classification association for the identifier, creating it when it does not exist yet.
        /// </summary>
        /// <param name="identifier"></param>
        private IIfcRelAssociatesClassification GetReferenceRelation(string identifier)
        {
            var key = identifier.ToUpperInvariant(); // only one way to ideantify classification

            if (_cache.TryGetValue(key, out IIfcRelAssociatesClassification association))
            {
                return association;
            }

            // A new relation gets a new reference whose Identification keeps the caller's casing.
            // Because the cache key is upper-cased, later identifiers that differ only in case
            // reuse this relation.
            association = _create.RelAssociatesClassification(r =>               
            {
                r.RelatingClassification = _create.ClassificationReference(c =>
                {
                    c.Identification = identifier;
                });
            });

            _cache.Add(key, association);

            return association;
        }
    }
}
