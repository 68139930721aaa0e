using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PlatformUtilsMgd
{

    /// <summary>
    /// AreaIntersectPreprocessor for use with Autodesk Revit .NET API
    /// This preprocessor should be hooked into the transaction 
    /// instance as a class to handle the multiple area warning that 
    /// is generated when 2 areas are within the same enclosed region.
    /// 
    /// Use FailureHandlingOptions.SetFailuresPreprocessor to set these failures
    /// </summary>
    public class AreaIntersectsPreprocessor : IFailuresPreprocessor
    {
        /// <summary>
        /// Called by Revit while the transaction commits; each listed failure is handled or its
        /// warning deleted, and Continue is always returned so the commit goes on.
        /// </summary>
        public FailureProcessingResult PreprocessFailures(FailuresAccessor a)
        {
            IList<FailureMessageAccessor> failures = a.GetFailureMessages();
            List<ElementId> eToDelete_rooms = new List<ElementId>();
            List<ElementId> eToDelete_others = new List<ElementId>();

            // The document is fetched only once a same-region failure appears; it stays null
            // otherwise, and the deletion step below then does nothing.
            Document doc = null;
            foreach (FailureMessageAccessor f in failures)
            {
                FailureDefinitionId id = f.GetFailureDefinitionId();
                // Delete any rooms that are in the same region
                if (BuiltInFailures.RoomFailures.RoomsInSameRegionAreas == id)
                {
                    if (doc == null)
                        doc = a.GetDocument();

                    List<ElementId> good_elements = f.GetFailingElementIds().ToList<ElementId>();
                    // Integer division already floors, so this is simply Count / 2: with 3 failing
                    // ids the index is 1, with 2 it is 1, with 1 it is 0.
                    int index = int.Parse(Math.Floor((double)(good_elements.Count / 2)).ToString());
                    // The middle id goes into the rooms list, which is never passed to
                    // DeleteElements, so that element survives; the list also keeps it out of the
                    // deletion candidates below.
                    eToDelete_rooms.Add(good_elements[index]);
                    good_elements.RemoveAt(index);

                    foreach (var id_failing in good_elements)
                    {
                        var element = doc.GetElement(id_failing);
                        // Exact type comparison, not "is": a subclass of these types not listed
                        // here is not deleted.
                        bool _isValid = element.GetType().Equals(typeof(SpatialElement))
                            || element.GetType().Equals(typeof(Autodesk.Revit.DB.Architecture.Room))
                            || element.GetType().Equals(typeof(Autodesk.Revit.DB.Area))
                            || element.GetType().Equals(typeof(Autodesk.Revit.DB.Mechanical.Space));
                        // The Contains checks stop an id that appears in several failures from
                        // being queued twice.
                        if (!eToDelete_rooms.Contains(id_failing) && !eToDelete_others.Contains(id_failing) && _isValid)
                            eToDelete_others.Add(id_failing);
                    }
                    // This failure type is not really a failure. 
                    // The 2 rooms are in the same enclosed boundary, so one of them can be blank
                    // and all functionality still exists. So we just remove this failure and handle 
                    // it in code after this API execution context
                    a.DeleteWarning(f);
                }
                // Area boundary lines overlap
                else if (BuiltInFailures.OverlapFailures.AreaBoundaryLinesOverlap == id)
                {
                    a.DeleteWarning(f);
                }
                // Room separation lines overlap
                else if (BuiltInFailures.OverlapFailures.RoomSeparationLinesOverlap == id)
                {
                    a.DeleteWarning(f);
                }
                // Space separation lines overlap
                else if (BuiltInFailures.OverlapFailures.SpaceSeparationLinesOverlap == id)
                {
                    a.DeleteWarning(f);
                }
                // Wall and area boundary lines overlap
                else if (BuiltInFailures.OverlapFailures.WallAreaBoundaryOverlap == id)
                {
                    a.DeleteWarning(f);
                }
                // Wall and room separation lines overlap
                else if (BuiltInFailures.OverlapFailures.WallRoomSeparationOverlap == id)
                {
                    a.DeleteWarning(f);
                }
                // Wall and space separation lines overlap
                else if (BuiltInFailures.OverlapFailures.WallSpaceSeparationOverlap == id)
                {
                    a.DeleteWarning(f);
                }
                // Overlapping Lines
                else if (BuiltInFailures.OverlapFailures.CurvesOverlap == id)
                {
                    a.DeleteWarning(f);
                }
                // Area not placed in enclosed space
                else if (BuiltInFailures.RoomFailures.AreaUnplaceWarning == id)
                {
                    a.DeleteWarning(f);
                }
                // Room not placed in enclosed space
                else if (BuiltInFailures.RoomFailures.RoomUnplaceWarning == id)
                {
                    a.DeleteWarning(f);
                }
            }

            // Delete any stuff
            if ((doc != null) && (eToDelete_others.Count > 0))
            {
                // Deleting elements can raise new warnings, so all warnings are cleared
                // afterwards; this also drops warnings not matched above.
                a.DeleteElements(eToDelete_others);
                a.DeleteAllWarnings();
            }
            return FailureProcessingResult.Continue;
        }
    }
}
