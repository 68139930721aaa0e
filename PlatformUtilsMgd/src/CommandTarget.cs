namespace PlatformUtilsMgd
{
    /// <summary>
    /// Mapping between Revit Button ID and Autodesk Button ID
    /// In Revit it's possible to have multiple buttons with the same name but different ID's
    /// eg. item_AdAppCore_0 and item_AdAppCore_12345
    /// In Autodesk it's not possible to have two buttons with the same name
    /// Because of this we need to "store" the mapping to know which Revit button maps to which Autodesk button
    /// </summary>
    class CommandTarget
    {
        // Revit API uses type Autodesk.Windows.RibbonButton when getting RevitCommandId's from RibbonPanel's
        // But when you attempt to convert the Autodesk.Windows.RibbonButton to a Autodesk.Windows.RibbonItem
        // it fails. It appears only the ID or Text properties are copied, not the full object
        public object m_RevitButton;

        /// <summary>
        /// Autodesk also uses a different type then Revit, Autodesk.Windows.RibbonItem
        /// This is the only way I can see how to get to one from the other
        /// Getting the RevitCommandId 
        /// </summary>
        public object m_AdButton;

        /// <summary>
        /// Private so that every instance is built with both buttons.
        /// </summary>
        private CommandTarget() { }

        public CommandTarget(object pi_RevitButton, object pi_AdButton)
        {
            m_RevitButton = pi_RevitButton;
            m_AdButton = pi_AdButton;
        }
    }    
}
