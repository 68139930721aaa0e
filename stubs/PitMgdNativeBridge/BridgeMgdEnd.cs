// Stand-in for the FM application's end of the native bridge (PitMgdNativeBridge): the FM application
// cannot be had here, so this plain class takes its place. It records each command that the add-in
// hands it and answers true; it runs nothing.
using System.Collections.Generic;

namespace PitMgdNativeBridge
{
    public class BridgeMgdEnd
    {
        /// <summary>
        /// The commands handed to ExecuteCommand2, in order.
        /// </summary>
        public readonly List<string> Commands = new List<string>();

        /// <summary>
        /// pi_oCmdData is the ExternalCommandData of a ribbon command, or null for a detached one.
        /// </summary>
        public bool ExecuteCommand2(ref string po_cErrMsg, string pi_cCmd, object pi_oCmdData, bool pi_bFlag)
        {
            Commands.Add(pi_cCmd);
            return true;
        }
    }
}
