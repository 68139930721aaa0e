/*
 * Holds the description of one command item as a plain mutable object. It stores strings for
 * names, texts, tips and icon paths, along with an item type and size, boolean flags and two
 * untyped object references. Each value is exposed through a get/set property over a private
 * field. Nesting is built with AddSubCommand, which creates the child list on first use, so
 * SubCommands stays null until a child is added. The class holds data only; it does not read any
 * of its flags itself.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.ApplicationServices;

namespace PlatformUtilsMgd
{
	#region Supporting Classes
	//-------------------------------------------------------------------------------
	/// <summary>
	/// Pit Application Command class
	/// </summary>
	
	public class PitAppMgdCommand
	{
		/// <summary>
		/// Small is 0 and Large is 1, and the constructor defaults to Large.
		/// </summary>
		public enum ItemSize_e
		{
			kSizeSmall = 0,
			kSizeLarge = 1
		}
		public enum ItemType_e
		{
			/// <summary>
			/// Has no explicit value, so it takes 0, one below kItemPushButton; it is also the
			/// constructor default.
			/// </summary>
			kItemUnknown,
			kItemPushButton = 1,
			kItemSplitButton = 2,
			kItemToggleButton = 3,
			kItemRowPanel = 4,
			kItemRowBreak = 5
		}

		/// <summary>
		/// Sets every field to its starting value except m_cMenuName, which keeps the default null.
		/// </summary>
		public PitAppMgdCommand() 
		{
			m_alSubCommands = null;      
			// Starts at -1, outside any zero-based index, until a caller assigns CommandIndex.
			m_iCmdIdx = -1;
			m_Target = null;   
			m_cAppName = null;               
			m_cGroupName = null;             
			m_cCmdName = null;              
			m_cLocalizedCmdName = null;
			m_cCmdText = null;               
			m_cCmdTextShort = null;          
			m_cCmdCode = null;                 
			m_cToolTip = null;               
			m_cKeyTip = null;                 
			m_cCmdIconLargeFqnPath = null;   
			m_cCmdIconSmallFqnPath = null;   
			m_eItemType = ItemType_e.kItemUnknown;        
			m_eItemSize = ItemSize_e.kSizeLarge;        
			m_bSplitButtonSynchronized = false;
			m_bNativeAppCommand = false;
			// Commands start enabled and showing text, while the toggle and split-button
			// synchronization flags start off.
			m_bEnabled = true;
			m_bToggleOnAction = false;
			m_bShowText = true;
			m_ToggleOtherOnAction = null;
		}
	
		/// <summary>
		/// Appends with no null or duplicate check, so the same child can be added twice, and
		/// SubCommands keeps the order of the calls.
		/// </summary>
		public void AddSubCommand(PitAppMgdCommand pi_Cmd)
		{
			if (m_alSubCommands == null)
				m_alSubCommands = new List<PitAppMgdCommand>();
			m_alSubCommands.Add(pi_Cmd);
		}
		
		/// <summary>
		/// Returns the live list, not a copy, and returns null if AddSubCommand was never called,
		/// so callers must check for null before iterating.
		/// </summary>
		public List<PitAppMgdCommand> SubCommands
		{
			get { return m_alSubCommands; }
		}
		
		/// <summary>
		/// Stored as an untyped object; this class never reads or casts it, so its meaning comes
		/// from the code that assigns it.
		/// </summary>
		public object Target
		{
			get { return m_Target; }
			set { m_Target = value; }
		}
		
		public int CommandIndex
		{
			get { return m_iCmdIdx; }
			set { m_iCmdIdx = value; }
		}

		public string AppName
		{
			get { return m_cAppName; }
			set { m_cAppName = value; }
		}

		public string MenuName
		{
			get { return m_cMenuName; }
			set { m_cMenuName = value; }
		}
		
		public string GroupName
		{
			get { return m_cGroupName; }
			set { m_cGroupName = value; }
		}
		
		public string CommandName
		{
			get { return m_cCmdName; }
			set { m_cCmdName = value; }
		}
		
		public string LocalizedCommandName
		{
			get { return m_cLocalizedCmdName; }
			set { m_cLocalizedCmdName = value; }
		}
		
		public string CommandText
		{
			get { return m_cCmdText; }
			set { m_cCmdText = value; }
		}
		
		public string CommandTextShort
		{
			get { return m_cCmdTextShort; }
			set { m_cCmdTextShort = value; }
		}
		
		public string CommandCode
		{
			get { return m_cCmdCode; }
			set { m_cCmdCode = value; }
		}
		
		public string ToolTip
		{
			get { return m_cToolTip; }
			set { m_cToolTip = value; }
		}
		
		public string KeyTip
		{
			get { return m_cKeyTip; }
			set { m_cKeyTip = value; }
		}
		
		public string CommandIconLargeFqnPath
		{
			get { return m_cCmdIconLargeFqnPath; }
			set { m_cCmdIconLargeFqnPath = value; }
		}
		
		public string CommandIconSmallFqnPath
		{
			get { return m_cCmdIconSmallFqnPath; }
			set { m_cCmdIconSmallFqnPath = value; }
		}
		
		public ItemType_e ItemType
		{
			get { return m_eItemType; }
			set { m_eItemType = value; }
		}
		
		public ItemSize_e ItemSize
		{
			get { return m_eItemSize; }
			set { m_eItemSize = value; }
		}
		
		public bool SplitButtonSynchronized
		{
			get { return m_bSplitButtonSynchronized; }
			set { m_bSplitButtonSynchronized = value; }
		}
		
		public bool NativeAppCommand
		{
			get { return m_bNativeAppCommand; }
			set { m_bNativeAppCommand = value; }
		}
		
		public bool Enabled
		{
			get { return m_bEnabled; }
			set { m_bEnabled = value; }
		}
		
		public bool ToggleOnAction
		{
			get { return m_bToggleOnAction; }
			set { m_bToggleOnAction = value; }
		}

		public bool ShowText
		{
			get { return m_bShowText; }
			set { m_bShowText = value; }
		}

		/// <summary>
		/// Also stored as an untyped object with no type check, like Target.
		/// </summary>
		public object ToggleOtherOnAction
		{
			get { return m_ToggleOtherOnAction; }
			set { m_ToggleOtherOnAction = value; }
		}

		/// <summary>
		/// Backing fields for the properties above; each property reads and writes its field
		/// directly, with no validation.
		/// </summary>
		private List<PitAppMgdCommand> m_alSubCommands;
		private object m_Target;        
		private int m_iCmdIdx;
		private string m_cAppName;               
		private string m_cMenuName;               
		private string m_cGroupName;             
		private string m_cCmdName;              
		private string m_cLocalizedCmdName;
		private string m_cCmdText;               
		private string m_cCmdTextShort;          
		private string m_cCmdCode;                 
		private string m_cToolTip;               
		private string m_cKeyTip;                 
		private string m_cCmdIconLargeFqnPath;   
		private string m_cCmdIconSmallFqnPath;   
		private ItemType_e m_eItemType;        
		private ItemSize_e 	m_eItemSize;        
		private bool m_bSplitButtonSynchronized;
		private bool m_bNativeAppCommand;
		private bool m_bEnabled;
		private bool m_bToggleOnAction;
		private bool m_bShowText;
		private object m_ToggleOtherOnAction;
	}
	//-------------------------------------------------------------------------------
	#endregion
}
