// Example of the add-in's start, doing Revit's part only: it makes the stand-in host with a small
// model, starts the add-in (PIT_AppContainer) as Revit does, runs the host's idle loop so that the
// start obtains the UIApplication, and runs one call through the utilities the start created.
// RevitUtilsMgd holds a WPF Brush field, so it cannot load under Mono: run this on a machine with
// .NET Framework (AddinStartExample.exe); under Mono it compiles only.
using System;
using System.IO;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using PitISRevitInterfaceAddin;

namespace AddinStartExample
{
    public static class Program
    {
        public static int Main()
        {
            // The host: an application with one saved project holding two levels, open in the UI.
            string dir = Path.Combine(Path.GetTempPath(), "AddinStartExample");
            Directory.CreateDirectory(dir);
            Application app = new Application();
            Document doc = new Document(app, Path.Combine(dir, "Example.rvt"));
            Level ground = doc.Add(new Level { Elevation = 0.0 });
            ground.SetName("EG");
            Level first = doc.Add(new Level { Elevation = 10.0 });
            first.SetName("OG1");
            doc.Save();
            UIApplication uiApp = new UIApplication(app);
            uiApp.ActivateDocument(doc);

            // Revit starts the add-in; the add-in's start finishes on the first idle pass.
            uiApp.StartAddIn(new PIT_AppContainer(), new AddInId(Guid.NewGuid(), "PitISRevitInterfaceAddin"));
            uiApp.DoIdle();
            if (PIT_AppContainer.sm_RvtUtils == null || PIT_AppContainer.sm_BridgeMgdEnd == null)
            {
                Console.WriteLine("The add-in's start did not create the utilities and the bridge.");
                return 1;
            }

            // The model description XML, written beside the model.
            string cModelPath = dir;
            bool bOk = PIT_AppContainer.sm_RvtUtils.GetCurrentDigitalModel(ref cModelPath);
            Console.WriteLine("Revit " + PIT_AppContainer.sm_RvtUtils.GetRevitVersion() + ", GetCurrentDigitalModel: " + bOk + ", " + cModelPath + (File.Exists(cModelPath) ? " (written)" : " (not written)"));

            uiApp.ShutdownAddIns();
            return bOk ? 0 : 1;
        }
    }
}
