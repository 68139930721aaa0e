/*
 * Declares the members that the rest of the program uses to reach the Revit platform: command menu
 * and UI control, file and per-element metadata, path and version lookups, model commands,
 * transactions, parameter reads and selection-based property access. Many groups come as parallel
 * members that differ only in how an element is named (a long id, an ElementId or an Element) or
 * how a unit is given (a ForgeTypeId or an int). An int selection index, pi_iSel, links the
 * selection members to the property accessors.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.ExtensibleStorage;
using Microsoft.Win32;

namespace PlatformUtilsMgd
{
    public interface IPitPlatformUtilsMgd
    {
        /// <summary>
        /// There are two overloads. The second takes a plain object, so any argument compiles, and
        /// only the implementation decides what it accepts.
        /// </summary>
        bool Test();
        bool Test(object pi_oCmdData);

        /// <summary>
        /// Takes the whole command list at once and reports success as a single bool, so a partial
        /// failure can't be told apart from a full one through this signature.
        /// </summary>
        bool CreateCommandMenu(System.Collections.Generic.List<PitAppMgdCommand> pi_alCommands);
        bool FormatCommandMenu(string pi_cMenuName);

        /// <summary>
        /// The activated UI element is exchanged as a string. The enable, disable, toggle and
        /// remove members below also name a command by string and return nothing.
        /// </summary>
        string GetActivatedUiElement();
        void SetActivatedUiElement(string pi_cCmdElement);
        void EnableUiCommand(string pi_cCommand);
        void DisableUiCommand(string pi_cCommand);
        void ToggleUiCommand(string pi_cCommand);
        void RemoveUiCommand(string pi_cCommand);
        void CommandResultFeedback(bool pi_bSuccess);
        void EnqueueDetachedCommand(string pi_cCmd);

        IntPtr GetMainApplicationWindowHandle();

        /// <summary>
        /// File metadata is a single string: attach and delete report a bool, and get returns the
        /// string.
        /// </summary>
        bool AttachMetaDataToFile(string pi_cValue);
        bool DeleteMetaDataFromFile();
        string GetMetaDataFromFile();

        string GetCurrentAddinDataPath();
        string GetRevitVersion();
        string GetPitISRevitInterfaceVersion();
        string GetDataPathFromRegistry();
        string GetProgPathFromRegistry();
        string GetUserPathFromRegistry();
        string GetActiveAddinName();

        bool SaveCurrentFile();
        bool PrepareCurrentModel(string pi_cCommand);
        bool ReprepareCurrentModel(string pi_cCommand);
        bool InkCurrentModel(string pi_cCommand);
        bool FilterElements(string pi_cCommand);
        bool CreateAreaPlan(string pi_cCommand);
        /// <summary>
        /// args defaults to null, so an implementation receives null whenever a caller passes only
        /// the command and id.
        /// </summary>
        bool ExecuteCmdId(string pi_cCommand, int id, string[] args = null);
        bool ColorEntities(string title, string[] colorData, string[] legendData);
        void ShowNotImplementedMessageBox();

        double GetCurrentConversionFactor2Meter();
        /// <summary>
        /// The bool only signals success; the result path comes back through the ref parameter.
        /// Because it is ref, the caller must pass an assigned string.
        /// </summary>
        bool GetCurrentDigitalModel(ref string po_cModelOutputPath);

        /// <summary>
        /// StartTransaction is the only one of these three that returns a status; commit and
        /// rollback are void.
        /// </summary>
        bool StartTransaction(string pi_cName);
        void CommitTransaction();
        void RollbackTransaction();

        bool IsAnyDocumentOpened();
        bool IsFirstFMExchange();
        bool IgnoreDeleted();

        string GetDoc();
        Autodesk.Revit.UI.UIApplication GetUiApp();
        Autodesk.Revit.UI.UIDocument GetUiDoc();
        Autodesk.Revit.ApplicationServices.LanguageType GetLang();

        /// <summary>
        /// These are two lookups in opposite directions between ForgeTypeId values, from a
        /// parameter type to a unit type and back.
        /// </summary>
        Autodesk.Revit.DB.ForgeTypeId GetUnitTypeByParamType(Autodesk.Revit.DB.ForgeTypeId pi_eParamType);
        Autodesk.Revit.DB.ForgeTypeId GetParamTypeByUnitType(Autodesk.Revit.DB.ForgeTypeId pi_eUnitType);


        /// <summary>
        /// Each accessor comes as a BuiltInParameter version and a _ByName version that takes the
        /// parameter name. Every one carries pi_bFromFamilySymbol.
        /// </summary>
        Autodesk.Revit.DB.Parameter GetElemParam(Autodesk.Revit.DB.Element pi_rElem, Autodesk.Revit.DB.BuiltInParameter pi_eParam, bool pi_bFromFamilySymbol);
        Autodesk.Revit.DB.Parameter GetElemParam_ByName(Autodesk.Revit.DB.Element pi_rElem, string pi_cName, bool pi_bFromFamilySymbol);
        /// <summary>
        /// The real and int readers return nullable values, so a missing value can be reported as
        /// null rather than as 0. The overloads with pi_eForDUT add a ForgeTypeId unit.
        /// </summary>
        double? GetElemParamValueAsReal(Autodesk.Revit.DB.Element pi_rElem, Autodesk.Revit.DB.BuiltInParameter pi_eParam, bool pi_bFromFamilySymbol);
        double? GetElemParamValueAsReal_ByName(Autodesk.Revit.DB.Element pi_rElem, string pi_cName, bool pi_bFromFamilySymbol);
        double? GetElemParamValueAsReal(Autodesk.Revit.DB.Element pi_rElem, Autodesk.Revit.DB.BuiltInParameter pi_eParam, ForgeTypeId pi_eForDUT, bool pi_bFromFamilySymbol);
        double? GetElemParamValueAsReal_ByName(Autodesk.Revit.DB.Element pi_rElem, string pi_cName, ForgeTypeId pi_eForDUT, bool pi_bFromFamilySymbol);
        int? GetElemParamValueAsInt(Autodesk.Revit.DB.Element pi_rElem, Autodesk.Revit.DB.BuiltInParameter pi_eParam, bool pi_bFromFamilySymbol);
        int? GetElemParamValueAsInt_ByName(Autodesk.Revit.DB.Element pi_rElem, string pi_cName, bool pi_bFromFamilySymbol);
        int? GetElemParamValueAsInt(Autodesk.Revit.DB.Element pi_rElem, Autodesk.Revit.DB.BuiltInParameter pi_eParam, ForgeTypeId pi_eForDUT, bool pi_bFromFamilySymbol);
        int? GetElemParamValueAsInt_ByName(Autodesk.Revit.DB.Element pi_rElem, string pi_cName, ForgeTypeId pi_eForDUT, bool pi_bFromFamilySymbol);
        string GetElemParamValueAsString(Autodesk.Revit.DB.Element pi_rElem, Autodesk.Revit.DB.BuiltInParameter pi_eParam, bool pi_bFromFamilySymbol);
        string GetElemParamValueAsString_ByName(Autodesk.Revit.DB.Element pi_rElem, string pi_cName, bool pi_bFromFamilySymbol);
        string GetElemParamValueAsString(Autodesk.Revit.DB.Element pi_rElem, Autodesk.Revit.DB.BuiltInParameter pi_eParam, ForgeTypeId pi_eForDUT, bool pi_bFromFamilySymbol);
        string GetElemParamValueAsString_ByName(Autodesk.Revit.DB.Element pi_rElem, string pi_cName, ForgeTypeId pi_eForDUT, bool pi_bFromFamilySymbol);

        /// <summary>
        /// The long overload passes every descriptor field as a string, and pi_cEval appears in all
        /// of them. The setter takes pi_iSel as long, while the getters take int.
        /// </summary>
        String GetElementPropertyValue(int pi_iSel, string pi_cName, string pi_cApiName, string pi_cEval, ForgeTypeId pi_eForDut);
        String GetElementPropertyValue(int pi_iSel, string pi_cName, string pi_cApiName, string pi_cId, string pi_cGuid, string pi_cStorageType, string pi_cPropertyType, string pi_cBuiltInParameter, string pi_cEval, ForgeTypeId pi_eForDut);
        bool SetElementPropertyValue(long pi_iSel, string pi_cName, string pi_cApiName, string pi_cId, string pi_cGuid, string pi_cStorageType, string pi_cPropertyType, string pi_cBuiltInParameter, string pi_cEval, ForgeTypeId pi_eForDut, string pi_cValue);
        /// <summary>
        /// The _FromUnMgd twins repeat the same shapes but give the unit as an int instead of a
        /// ForgeTypeId. Their setter also takes pi_iSel as int.
        /// </summary>
        String GetElementPropertyValue_FromUnMgd(int pi_iSel, string pi_cName, string pi_cApiName, string pi_cEval, int pi_eForDut);
        String GetElementPropertyValue_FromUnMgd(int pi_iSel, string pi_cName, string pi_cApiName, string pi_cId, string pi_cGuid, string pi_cStorageType, string pi_cPropertyType, string pi_cBuiltInParameter, string pi_cEval, int pi_eForDut);
        bool SetElementPropertyValue_FromUnMgd(int pi_iSel, string pi_cName, string pi_cApiName, string pi_cId, string pi_cGuid, string pi_cStorageType, string pi_cPropertyType, string pi_cBuiltInParameter, string pi_cEval, int pi_eForDut, string pi_cValue);

        string GetElementCAD_Data(long pi_iElemId);

        /// <summary>
        /// Selected element ids come back as longs, the same type that GetElementCAD_Data and
        /// GetElementType take.
        /// </summary>
        System.Collections.Generic.List<long> GetCurrentlyUiSelectedElements();
        long GetElementIdOfCurrentlyViewedLevel();

        /// <summary>
        /// Highlighting takes int element ids, unlike the long ids used elsewhere. HiliteMore takes
        /// a list of ids with a single color and file name.
        /// </summary>
        bool Hilite(int pi_iElemId, int pi_iColor, string pi_cFileName);
        bool HiliteMore(List<int> pi_alElemIds, int pi_iColor, string pi_cFileName);

        AsyncCommandHandler GetAsyncCmdHandler();

        /// <summary>
        /// Per-element metadata has three entry points for each operation: a long id, an ElementId
        /// or an Element. Attach and delete return bool, and get returns the string.
        /// </summary>
        string GetMetaDataFromElement_Int(long pi_iElemId);
	    string GetMetaDataFromElement_ElemId(Autodesk.Revit.DB.ElementId pi_Id);
	    string GetMetaDataFromElement_Elem(Autodesk.Revit.DB.Element pi_E);

	    bool AttachMetaDataToElement_Int(long pi_iElemId, string pi_cVal);
	    bool AttachMetaDataToElement_ElemId(Autodesk.Revit.DB.ElementId pi_Id, string pi_cVal);
	    bool AttachMetaDataToElement_Elem(Autodesk.Revit.DB.Element pi_E, string pi_cVal);

	
	    bool DeleteMetaDataFromElement_Int(long pi_iElemId);
	    bool DeleteMetaDataFromElement_ElemId(Autodesk.Revit.DB.ElementId pi_Id);
	    /// <summary>
	    /// The show variants exist only for a long id and an ElementId, with no Element form.
	    /// </summary>
	    bool ShowMetaDataFromElement_Int(long pi_Id);
        bool ShowMetaDataFromElement_ElemId(Autodesk.Revit.DB.ElementId pi_Id);
	    bool DeleteMetaDataFromElement_Elem(Autodesk.Revit.DB.Element pi_E);

	    /// <summary>
	    /// SelectElements returns an int, and the members taking pi_iSel index selections by int.
	    /// </summary>
	    void FreeSelections();
	    bool GoToNextElementInSelection(int pi_iSel);
	    int SelectElements(string pi_cCategoryId, string pi_cType, string pi_cFamily, bool pi_bInclude, List<string> pi_alSymbols);
	    /// <summary>
	    /// The element id is offered both as a string and as a long.
	    /// </summary>
	    string GetElementIdAsString(int pi_iSel, bool pi_bFromFamilySymbol);
        long GetElementIdAsInt(int pi_iSel, bool pi_bFromFamilySymbol);
	    string GetElementType(long pi_iElemId);
	    /// <summary>
	    /// The from-room and to-room ids are read by selection index and returned as strings.
	    /// </summary>
	    string GetFromRoomElementIdAsString(int pi_iSel, bool pi_bFromFamilySymbol);
	    string GetToRoomElementIdAsString(int pi_iSel, bool pi_bFromFamilySymbol);
    }
}
