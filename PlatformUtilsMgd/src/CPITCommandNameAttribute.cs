using System;

namespace PlatformUtilsMgd
{
    /// <summary>
    /// Attribute used to set the command name for a Plugin command.
    /// This way it is easy to see what command to use for this plugin-command.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = false)]
    public class CPITCommandNameAttribute : System.Attribute
    {
        private string mStr_commandName;

        public CPITCommandNameAttribute(string _strCommandName)
        {
            this.mStr_commandName = _strCommandName;
        }

        public string CommandName
        {
            get
            {
                return this.mStr_commandName;
            }
        }
    }
}
