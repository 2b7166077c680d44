/*
 * Merges duplicate IFC type objects that were exported for the same Revit element type. The
 * constructor indexes each product's type relation by entity label. FixElementTypes then groups
 * IFC elements by the Revit type id, looks up their cached relations and, where a group has two or
 * more distinct relations, keeps the first, moves the group's elements onto it and deletes the
 * other relations with their types, all inside one model transaction. Door and window types whose
 * properties differ from the first are left in place and only renamed. The cache is filled only in
 * the constructor, so relations added to the model later are not seen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Xbim.Common;
using Xbim.Ifc4.Interfaces;

namespace Flex.Desktop.Addin.Exporter
{
    internal class TypeFixer
    {
        private readonly Document _document;
        private readonly IModel _model;

        /// <summary>
        /// Keyed by product entity label; a product found in several type relations keeps only the
        /// first one met.
        /// </summary>
        private readonly Dictionary<int, IIfcRelDefinesByType> _elementTypeCache =
            new Dictionary<int, IIfcRelDefinesByType>();
        
        public TypeFixer(Document document, IModel model)
        {
            _document = document;
            _model = model;

            // cache element to type relationships
            foreach (var rel in _model.Instances
                .OfType<IIfcRelDefinesByType>()
                .Where(r => r.RelatingType is IIfcTypeProduct))
            {
                foreach (var element in rel.RelatedObjects.OfType<IIfcProduct>())
                {
                    // Without this check, Add would throw for a product that appears in a second
                    // relation.
                    if (!_elementTypeCache.ContainsKey(element.EntityLabel))
                    {
                        _elementTypeCache.Add(element.EntityLabel, rel);
                    }
                }
            }
        }

        /// <summary>
        /// Every change made by the loop and the later deletion is collected in one transaction and
        /// committed together.
        /// </summary>
        public void FixElementTypes()
        {
            var toDelete = new List<IIfcRelDefinesByType>();
            // Relations kept by some group; they are excluded from deletion even if another group
            // collected them.
            var survivors = new List<IIfcRelDefinesByType>();
            using (var txn = _model.BeginTransaction("Fixing element types"))
            {
                foreach (var tuple in GetIfcElementsGroupedByRevitTypes())
                {
                    var typeId = tuple.Item1;
                    var type = _document.GetElement(typeId) as ElementType;
                    var elements = tuple.Item2.ToList();

                    // Many elements share one relation, so Distinct collapses them; for example,
                    // ten elements split across two relations give a count of 2. Elements without
                    // a cached relation give null and are dropped.
                    var rels = elements.Select(GetIfcTypeRelation)
                        .Where(v => v != null).Distinct()
                        .ToList();

                    // only fix elements that point to more than 1 relationship 
                    if (rels.Count < 2)
                    {
                        continue;
                    }

                    // for element types we're actually checking geometry definition
                    // we need to make sure window and door overrides are not lost
                    rels = RemoveNonIdenticalDoorAndWindow(rels, out var nonIdentities); 
                    // These door or window types differ from the first, so they keep their own
                    // relation and elements and only get the Revit family-qualified name.
                    foreach (var nonIdentityType in nonIdentities)
                    {
                        FixName(nonIdentityType, type);
                    }

                    // check again whether there are more element types now
                    if (rels.Count < 2)
                    {
                        continue;
                    }

                    // revit has identical types with different IfcTypeObjects
                    // this will merge identical types into 1
                    elements = rels.SelectMany(r => r.RelatedObjects).OfType<IIfcElement>().Distinct().ToList();
                    // The first remaining relation survives and receives all elements. The other
                    // relations and their types are deleted, unless they survive in another group.
                    var rel = rels[0];
                    rels.RemoveAt(0);
                    survivors.Add(rel);

                    // fix name, we allow name overrides for types
                    FixName(rel.RelatingType, type);

                    if (rels.Count <= 0)
                    {
                        continue;
                    }

                    // add to delete
                    toDelete.AddRange(rels);

                    // set elements to type 
                    rel.RelatedObjects.Clear();
                    // The list was built from the original relations before any of them was
                    // changed, so clearing first still leaves every element of the group in it.
                    rel.RelatedObjects.AddRange(elements);
                }

                // Deletion waits until all groups are processed. Distinct is needed because one
                // relation can be collected by more than one group, and a relation that survives
                // in one group is kept even where another group collected it.
                toDelete.Distinct().Except(survivors).ToList().ForEach(
                    r =>
                    {
                        // The type is removed along with its relation so no orphaned type remains.
                        _model.Delete(r.RelatingType);
                        _model.Delete(r);
                    });

                txn.Commit();
            }
        }

        /// <summary>
        /// Sets the name to "family: type" only when the family name is non-blank and differs from
        /// the type name; for family "A" and type "B" the result is "A: B", otherwise the name is
        /// left unchanged.
        /// </summary>
        private static void FixName(IIfcTypeObject type, ElementType original)
        {
            if (string.IsNullOrWhiteSpace(original.FamilyName) || original.FamilyName == original.Name)
            {
                return;
            }

            type.Name = original.FamilyName + ": " + original.Name;
        }

        /// <summary>
        /// Relations without a type are dropped and the first remaining type is the reference.
        /// Other types of the same IFC kind that match it are returned with it, and those that do
        /// not match go to nonIdentities. Types of another kind end up in neither list. When the
        /// reference is none of the four door or window kinds, the input list comes back unchanged.
        /// </summary>
        private List<IIfcRelDefinesByType> RemoveNonIdenticalDoorAndWindow(List<IIfcRelDefinesByType> rels,
            out List<IIfcTypeObject> nonIdentities)
        {
            var relsWithType = rels.Where(r => r.RelatingType != null).ToList();
            var result = new List<IIfcRelDefinesByType>(relsWithType.Count);
            nonIdentities = new List<IIfcTypeObject>();

            if (relsWithType.Count == 0)
            {
                return result;
            }

            var first = relsWithType[0].RelatingType;
            result.Add(relsWithType[0]);
            relsWithType.RemoveAt(0);

            // Deduplicates by type label so a type reached through several relations is compared
            // only once.
            var map = new Dictionary<int, IIfcRelDefinesByType>(relsWithType.Count);
            relsWithType.ForEach(r =>
            {
                if (!map.ContainsKey(r.RelatingType.EntityLabel))
                {
                    map.Add(r.RelatingType.EntityLabel, r);
                }
            });
            // Lazy, so it is evaluated again inside each Process call.
            var types = map.Values.Select(v => v.RelatingType);
            // C# does not allow an out parameter to be used inside a local function, so a local
            // copy is captured instead.
            var localNonIdentities = nonIdentities;
            
            bool processed = false;

            // Does nothing unless the reference type is a T; otherwise it sorts every other T by
            // the comparer and records that a kind matched.
            void Process<T>(Func<T, T, bool> comparer) where T : IIfcTypeObject
            {
                if (!(first is T typeShape))
                {
                    return;
                }
            
                foreach (var type in types.OfType<T>())
                {
                    if (comparer(typeShape, type))
                    {
                        result.Add(map[type.EntityLabel]);
                    }
                    else
                    {
                        localNonIdentities.Add(type);
                    }
                }

                processed = true;
            }
            
            // only doors
            Process((IIfcDoorType t, IIfcDoorType type)
                => t.OperationType == type.OperationType &&
                   t.ParameterTakesPrecedence == type.ParameterTakesPrecedence &&
                   t.PredefinedType == type.PredefinedType &&
                   t.UserDefinedOperationType == type.UserDefinedOperationType);

            // only windows
            Process((IIfcWindowType t, IIfcWindowType type)
                => t.PartitioningType == type.PartitioningType &&
                   t.ParameterTakesPrecedence == type.ParameterTakesPrecedence &&
                   t.PredefinedType == type.PredefinedType &&
                   t.UserDefinedPartitioningType == type.UserDefinedPartitioningType);

            // doors and windows
            Process((IIfcDoorStyle t, IIfcDoorStyle style)
                => t.OperationType == style.OperationType &&
                   t.ParameterTakesPrecedence == style.ParameterTakesPrecedence &&
                   t.ConstructionType == style.ConstructionType &&
                   t.Sizeable == style.Sizeable);

            // The same check as for door styles, using the window style properties.
            Process((IIfcWindowStyle t, IIfcWindowStyle style)
                => t.OperationType == style.OperationType &&
                   t.ParameterTakesPrecedence == style.ParameterTakesPrecedence &&
                   t.ConstructionType == style.ConstructionType &&
                   t.Sizeable == style.Sizeable);

            // processed is false only when no Process call matched the reference type's kind.
            return processed ? result : rels;
        }

        /// <summary>
        /// Elements that ElementMap cannot resolve, or whose Revit element has no type, get
        /// InvalidElementId and are filtered out before grouping.
        /// </summary>
        private IEnumerable<Tuple<ElementId, IEnumerable<IIfcElement>>> GetIfcElementsGroupedByRevitTypes()
        {
            return _model.Instances.OfType<IIfcElement>().Select(e =>
                {
                    var element = ElementMap.TryGet(e);
                    if (element == null)
                    {
                        return Tuple.Create(ElementId.InvalidElementId, e);
                    }

                    var typeId = element.GetTypeId();
                    return typeId == ElementId.InvalidElementId
                        ? Tuple.Create(ElementId.InvalidElementId, e)
                        : Tuple.Create(typeId, e);
                })
                .Where(t => t.Item1 != ElementId.InvalidElementId)
                .GroupBy(t => t.Item1).Select(g =>
                    Tuple.Create(g.Key, g.Select(t => t.Item2)));
        }

        /// <summary>
        /// Returns null for a product that had no type relation when the constructor ran.
        /// </summary>
        private IIfcRelDefinesByType GetIfcTypeRelation(IIfcProduct element)
        {
            return _elementTypeCache.TryGetValue(element.EntityLabel, out var rel) ? rel : null;
        }
        
    }
}
