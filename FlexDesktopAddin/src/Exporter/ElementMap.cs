/*
 * Keeps static lookups between exported IFC entities and Revit elements, for one IFC model at a
 * time. Initialize works inside a model transaction: it builds a GUID-to-product map, renaming
 * duplicate GlobalIds, then pairs each non-feature IFC element with the Revit element whose id it
 * carries in its Name or Tag. Each pairing is confirmed by GUID, or by tag for hosted family
 * instances. The TryGet overloads read these maps in either direction and need Initialize to have
 * run; Clear drops the model so the next Initialize rebuilds.
 */
using Autodesk.Revit.DB;
using Flex.Desktop.Addin.Utilities;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xbim.Common;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.MeasureResource;
using Xbim.Ifc4.UtilityResource;
using REID = Autodesk.Revit.DB.ElementId;

namespace Flex.Desktop.Addin.Exporter
{
    /// <summary>
    /// Lookup for already exported elements
    /// </summary>
    internal class ElementMap
    {
        /// <summary>
        /// Takes the trailing number after a colon, with spaces allowed, at the end of a name:
        /// 'Basic Wall:Generic:12345' gives 12345.
        /// </summary>
        private static readonly Regex idExpr = new Regex(":[\\s]*(?<id>[0-9]+)[\\s]*$", RegexOptions.Compiled);
        /// <summary>
        /// Accepts a Tag only when it is all digits, such as '12345'.
        /// </summary>
        private static readonly Regex tagExpr = new Regex("^(?<id>[0-9]+)$", RegexOptions.Compiled);

        /// <summary>
        /// Holds the model the maps were built for; Initialize returns early when called again with
        /// the same model.
        /// </summary>
        private static IModel _forModel;
        /// <summary>
        /// Maps a Revit id to the first IFC element matched to it.
        /// </summary>
        private static Dictionary<REID, IIfcElement> _elementMap;
        /// <summary>
        /// Maps an IFC entity label to a Revit element. It is filled together with _elementMap, so
        /// both directions hold the same pairs.
        /// </summary>
        private static Dictionary<int, Element> _elementMapReverse;

        /// <summary>
        /// Maps a GlobalId string to an IFC product. Keys stay unique, and ReplaceGuid updates them
        /// when GUIDs move.
        /// </summary>
        private static Dictionary<string, IIfcRoot> _guidsMap;


        public static void Initialize(Document document, IModel model)
        {
            if (_forModel == model)
            {
                return; // initialized already
            }

            _forModel = model;
            _elementMap = new Dictionary<REID, IIfcElement>();
            _elementMapReverse = new Dictionary<int, Element>();

            _guidsMap = new Dictionary<string, IIfcRoot>();

            // Runs in a transaction because the GUID map and matching may rewrite GlobalIds.
            using (var txn = model.BeginTransaction("Product map"))
            {
                CreateGuidMap(model);

                // Feature elements are excluded here, so they never enter the element maps.
                model.Instances.OfType<IIfcElement>().Where(p => !(p is IIfcFeatureElement)).ToList().ForEach(e =>
                {
                    Element re = GetElement(e, document);
                    if (re != null)
                    {
                        // When two IFC elements carry the same Revit id, only the first one
                        // enumerated is mapped in both directions.
                        if (!_elementMap.ContainsKey(re.Id)) // keep the first mapped element
                        {
                            _elementMap.Add(re.Id, e);
                            _elementMapReverse.Add(e.EntityLabel, re);
                        }
                    }
                });

                txn.Commit();
            }
        }

        /// <summary>
        /// Resolves by GUID first, using a level's alternate GUID or any other element's IfcGUID(),
        /// then falls back to the element id. The result is null unless the entity found is an
        /// IIfcProduct.
        /// </summary>
        public static IIfcProduct TryGet(Element element)
        {
            IIfcRoot el;
            if (element is Level l)
            {
                el = TryGet<IIfcRoot>(global::Autodesk.Revit.DB.IFC.ExporterIFCUtils.CreateAlternateGUID(l));
            }
            else
            {
                el = TryGet<IIfcRoot>(element.IfcGUID());
            }

            if (el == null)
            {
                el = TryGet(element.Id);
            }
            
            return el as IIfcProduct;
        }

        public static IIfcElement TryGet(REID id)
        {
            if (_elementMap.TryGetValue(id, out IIfcElement element))
            {
                return element;
            }
            else
            {
                return null;
            }
        }

        public static Element TryGet(IIfcElement element)
        {
            if (_elementMapReverse.TryGetValue(element.EntityLabel, out Element re))
            {
                return re;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Get revit element corresponding to IFC element (null when not exists)
        /// </summary>
        private static Element GetElement(IIfcElement element, Document document)
        {
            // The Name is tried first; the Tag is used only when the Name yields no number.
            var match = idExpr.Match(element.Name ?? "")?.Groups["id"]?.Value;
            if (string.IsNullOrWhiteSpace(match))
            {
                if (element.Tag != null)
                {
                    match = tagExpr.Match(element.Tag ?? "")?.Groups["id"]?.Value;
                }
            }

            if (string.IsNullOrWhiteSpace(match))
            {
                // not found
                return null;
            }
            
            // The regex allows digits only; a number beyond the int range is no element id.
            if (!int.TryParse(match, out int value))
            {
                return null;
            }
            var id = new REID(value);

            var revitElement = document.GetElement(id);
            if (revitElement == null)
            {
                // not found
                return null;
            }

            // exact type and guid matches
            var guid = element.GlobalId.ToString();
            // Confirmation runs in order: GlobalId against IfcGUID(), then against the IFC_GUID
            // parameter, then against a level's alternate GUID, and the first equal one wins. A
            // number that names an element but matches none of these falls through to the tag
            // rule.
            var revitGuid = revitElement.IfcGUID();
            if (guid == revitGuid)
            {
                return revitElement;
            }

            // guid from the IfcGUID parameter matches
            var cobieGuid = revitElement.get_Parameter(BuiltInParameter.IFC_GUID)?.AsString();
            if (!string.IsNullOrWhiteSpace(cobieGuid) && (guid == cobieGuid))
            {
                return revitElement;
            }

            // try to match levels
            if (revitElement is Level level)
            {
                var levelGuid = global::Autodesk.Revit.DB.IFC.ExporterIFCUtils.CreateAlternateGUID(level);
                if (!string.IsNullOrWhiteSpace(levelGuid) && guid == levelGuid)
                {
                    return revitElement;
                }
            }

            // Feature elements stop here and are never matched by tag.
            if (element is IIfcFeatureElement)
            {
                return null; // do not try any more for feature elements
            }

            // try to match hosted family instances by tag
            if (revitElement is FamilyInstance fi)
            {
                if (!(element is IIfcFeatureElement))
                {
                    var identifier = (IfcIdentifier)match;
                    // The tag rule needs the Tag to equal the extracted digits and the instance to
                    // have a host but no host face. The IFC element then takes the Revit GUID, so
                    // later GUID lookups find it.
                    if (element.Tag == identifier && fi.Host != null && fi.HostFace == null)
                    {
                        ReplaceGuid(element, revitGuid);
                        return revitElement;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Keeps GUIDs unique in the map. If another root already holds newGuid, that root gets a
        /// fresh random GUID and newGuid is pointed at root. Root's old GUID leaves the map.
        /// </summary>
        private static void ReplaceGuid(IIfcRoot root, string newGuid)
        {
            if (root.GlobalId == newGuid)
            {
                return;
            }

            if (_guidsMap.TryGetValue(newGuid, out IIfcRoot other))
            {
                other.GlobalId = System.Guid.NewGuid();
                _guidsMap.Add(other.GlobalId, other);
                _guidsMap[newGuid] = root;
            }
            else
            {
                _guidsMap.Add(newGuid, root);
            }
            _guidsMap.Remove(root.GlobalId);
            root.GlobalId = newGuid;
        }

        /// <summary>
        /// Returns null when the GUID is unknown or its entity is not a T. Only products are put in
        /// the map, so other roots are never found.
        /// </summary>
        public static T TryGet<T>(string ifcGuid) where T: IIfcRoot
        {
            if (_guidsMap.TryGetValue(ifcGuid, out IIfcRoot e))
            {
                if (e is T te)
                {
                    return te;
                }
            }
            return default(T);
        }

        private static Dictionary<string, IIfcRoot> CreateGuidMap(IModel model)
        {
            // Every product gets a map entry. A repeated GlobalId is replaced with a random one,
            // so the first product keeps the original GUID and a later copy is keyed under its new
            // GUID.
            foreach (var root in model.Instances.OfType<IIfcProduct>())
            {
                var guid = root.GlobalId.ToString();
                if (_guidsMap.ContainsKey(guid))
                {
                    root.GlobalId = System.Guid.NewGuid();
                    guid = root.GlobalId.ToString();
                }
                _guidsMap.Add(guid, root);
            }

            return _guidsMap;
        }

        /// <summary>
        /// The null-conditional clears allow Clear before any Initialize. Resetting _forModel
        /// forces the next Initialize to rebuild, even for the same model.
        /// </summary>
        public static void Clear()
        {
            _forModel = null;
            _elementMap?.Clear();
            _guidsMap?.Clear();
            _elementMapReverse?.Clear();
        }
    }
}
