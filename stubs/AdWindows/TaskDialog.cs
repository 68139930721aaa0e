// Stand-in for the Revit host (AdWindows): written from this repository's callers; not Autodesk code.
using System;
using System.Collections.Generic;

namespace Autodesk.Windows
{
    [Flags]
    public enum TaskDialogCommonButtons
    {
        None = 0,
        Ok = 1,
        Yes = 2,
        No = 4,
        Cancel = 8,
        Retry = 16,
        Close = 32
    }

    /// <summary>
    /// A task dialog. This host has no user: Show answers with the
    /// default button (DefaultButton when set, else the first common button; OK without buttons).
    /// Answers are the Windows dialog result ids (OK 1, Cancel 2, Retry 4, Yes 6, No 7, Close 8).
    /// </summary>
    public class TaskDialog
    {
        public TaskDialogCommonButtons CommonButtons { get; set; }
        public string MainInstruction { get; set; }
        public int DefaultButton { get; set; }

        public int Show()
        {
            if (DefaultButton != 0) return DefaultButton;
            if ((CommonButtons & TaskDialogCommonButtons.Ok) != 0) return 1;
            if ((CommonButtons & TaskDialogCommonButtons.Yes) != 0) return 6;
            if ((CommonButtons & TaskDialogCommonButtons.No) != 0) return 7;
            if ((CommonButtons & TaskDialogCommonButtons.Cancel) != 0) return 2;
            if ((CommonButtons & TaskDialogCommonButtons.Retry) != 0) return 4;
            if ((CommonButtons & TaskDialogCommonButtons.Close) != 0) return 8;
            return 1;
        }
    }
}
