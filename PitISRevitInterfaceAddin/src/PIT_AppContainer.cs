using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using PitMgdNativeBridge;
using PlatformUtilsMgd;

namespace PitISRevitInterfaceAddin
{
    /// <summary>
    /// The add-in's start. Revit hands OnStartup no UIApplication, so the start waits for the first
    /// Idling event, whose sender is the UIApplication, and there creates the platform utilities and
    /// the bridge to the FM application. From the start on, a pressed ribbon button's command code
    /// (its CommandParameter) becomes the activated UI element before the button's command runs.
    /// </summary>
    public class PIT_AppContainer : IExternalApplication
    {
        public static IPitPlatformUtilsMgd sm_RvtUtils = null;
        public static BridgeMgdEnd sm_BridgeMgdEnd = null;

        private UIControlledApplication m_App = null;

        public Result OnStartup(UIControlledApplication pi_App)
        {
            m_App = pi_App;
            m_App.Idling += onFirstIdling;
            Autodesk.Windows.ComponentManager.UIElementActivated += onUIElementActivated;
            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication pi_App)
        {
            pi_App.Idling -= onFirstIdling;
            Autodesk.Windows.ComponentManager.UIElementActivated -= onUIElementActivated;
            sm_RvtUtils = null;
            sm_BridgeMgdEnd = null;
            return Result.Succeeded;
        }

        private void onFirstIdling(object sender, IdlingEventArgs e)
        {
            m_App.Idling -= onFirstIdling;
            sm_RvtUtils = PlatformUtilsMgdFactory.GetPlatformUtilsMgd((UIApplication)sender);
            sm_BridgeMgdEnd = new BridgeMgdEnd();
        }

        private static void onUIElementActivated(object sender, Autodesk.Windows.UIElementActivatedEventArgs e)
        {
            string cCmd = (e.Item as Autodesk.Windows.RibbonButton)?.CommandParameter as string;
            if (cCmd != null && sm_RvtUtils != null)
            {
                sm_RvtUtils.SetActivatedUiElement(cCmd);
            }
        }
    }
}
