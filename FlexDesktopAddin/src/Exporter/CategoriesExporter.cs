/*
 * Classifies every IFC element in the model by the name of its Revit category. All references
 * point to one "Revit Categories" classification, and each distinct category name gets one
 * classification reference and one association relationship. Elements for which ElementMap.TryGet
 * yields null stay unclassified. Everything is created in one transaction that is committed at the
 * end.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Xbim.Common;
using Create = Xbim.Ifc4.Interfaces.Create;

namespace Flex.Desktop.Addin.Exporter
{
    internal class CategoriesExporter
    {
        public static void Export(Document document, IModel model)
        {
           
            var create = new Xbim.Ifc4.Interfaces.Create(model);
            // Keyed by category name, so each category's relationship is built once and then
            // reused. For example, three walls in the same category end up as three related
            // objects of a single relationship.
            var categoryRelations = new Dictionary<string, Xbim.Ifc4.Interfaces.IIfcRelAssociatesClassification>();
            using (var txn = model.BeginTransaction("Flex Export Categories"))
            {
                var classification = create.Classification(cl => { cl.Name = "Revit Categories"; });
                foreach (var element in model.Instances.OfType<Xbim.Ifc4.Interfaces.IIfcElement>())
                {
                    var revitElement = ElementMap.TryGet(element);
                    if (revitElement != null)
                    {
                        // The category name serves as the relationship name, the reference name
                        // and the reference identification.
                        var categoryName = revitElement.Category.Name;
                        if (!categoryRelations.TryGetValue(categoryName, out var rel))
                        {
                            rel = create.RelAssociatesClassification(r =>
                            {
                                r.Name = categoryName;
                                r.RelatingClassification = create.ClassificationReference(cr =>
                                {
                                    cr.Name = categoryName;
                                    cr.Identification = categoryName;
                                    cr.ReferencedSource = classification;
                                });
                            });
                            categoryRelations.Add(categoryName, rel);
                        }

                        rel.RelatedObjects.Add(element);
                    }
                }
                txn.Commit();
            }
        }
    }
}
