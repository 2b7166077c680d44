/*
 * Turns the document's Revit phases into a chain of IFC tasks, then assigns each mapped IFC
 * element to the task for the phase it was created in. Tasks are created in the order
 * document.Phases yields them, each linked by a sequence relation to the one before, so phases A,
 * B, C give A→B and B→C. Everything runs in one model transaction, and ElementMap must already be
 * initialized for the model.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using Xbim.Common;
using Xbim.Ifc4.Interfaces;

namespace Flex.Desktop.Addin.Exporter
{
    internal class PhasesExporter
    {
        public static void ExportPhases(Document document, IModel model)
        {
            using (var txn = model.BeginTransaction("Phases export"))
            {
                var create = new Create(model);
                // Maps a Revit phase id to the assignment relation of that phase's task; the
                // second pass adds elements to these relations.
                var map = new Dictionary<ElementId, IIfcRelAssignsToProcess>();
                var phaseList = new List<IIfcProcess>();

                foreach (Phase rPhase in document.Phases)
                {
                    var phase = create.Task(p => p.Name = rPhase.Name);

                    var lastPhase = phaseList.LastOrDefault();
                    if (lastPhase != null)
                    {
                        create.RelSequence(s =>
                        {
                            s.RelatedProcess = phase;
                            s.RelatingProcess = lastPhase;
                        });
                    }
                    phaseList.Add(phase);
                    var assignment = create.RelAssignsToProcess(r => r.RelatingProcess = phase);
                    map.Add(rPhase.Id, assignment);
                }

                foreach (var element in model.Instances.OfType<IIfcElement>())
                {
                    var revitElement = ElementMap.TryGet(element);
                    if (revitElement != null)
                    {
                        var idCrPhase = revitElement.CreatedPhaseId;
                        // Elements without a created phase, or whose phase has no task, stay
                        // unassigned.
                        if (idCrPhase != ElementId.InvalidElementId && map.TryGetValue(idCrPhase, out IIfcRelAssignsToProcess association))
                        {
                            association.RelatedObjects.Add(element);
                        }
                    }
                }

                txn.Commit();
            }
        }
    }
}
