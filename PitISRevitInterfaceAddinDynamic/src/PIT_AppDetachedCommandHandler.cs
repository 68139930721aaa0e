/*
 * Marks the command's UI element active, then runs the command through the shared bridge.
 */
using PitISRevitInterfaceAddin;

namespace PitISRevitInterfaceAddinDynamic
{
    public class PIT_AppDetachedCommandHandler
    {
        public bool Execute(string pi_cCmd)
        {
            PIT_AppContainer.sm_RvtUtils.SetActivatedUiElement(pi_cCmd);

            string cErrMsg = "";
            // Error text set by reference is dropped; callers get only the bool.
            return PIT_AppContainer.sm_BridgeMgdEnd.ExecuteCommand2(ref cErrMsg, pi_cCmd, null, false);
        }
    }
}
