/*
 * Exports a Revit document to an XML file and, for any element, builds a list of property
 * descriptors and a list of references to other elements or categories. CreateModelDescription
 * walks each category returned by BIMCollectors, filters and deduplicates its elements, and passes
 * each one to addElement. addElement writes an Element node with one Parameter child per entry
 * from getElementProperties and, for a family instance, nested nodes for its family and type.
 * ElementProperty and ElementConstraint are read-only records filled by getElementProperties and
 * getElementConstraints, and the static methods share no state between calls. Failures are caught
 * per category, per element and per parameter, so a failing entry is skipped and the rest is still
 * written.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace PlatformUtilsMgd
{
    /// <summary>
    /// Pairs a subject with something it refers to, plus a key, a display name and a kind;
    /// getElementConstraints builds these with the element as subject and either a referenced
    /// Element or a Category as object.
    /// </summary>
    public class ElementConstraint
    {
        private object subj, obj;
        /// <summary>
        /// Runtime types recorded at construction, which the typed getters compare for an exact
        /// type match.
        /// </summary>
        private Type subj_type, obj_type;
        private string key, name;
        private ElementConstraintType type;

        public object Subject => subj;
        /// <summary>
        /// Returns the subject only when T is exactly its runtime type, otherwise default(T); a
        /// Wall subject read as GetSubject&lt;Element&gt;() yields null because a base type does
        /// not match.
        /// </summary>
        public T GetSubject<T>()
        {
            if (subj_type.Equals(typeof(T)))
                return (T)subj;
            return default(T);
        }
        public object Object => obj;
        /// <summary>
        /// Applies the same exact-type rule as GetSubject, to the object.
        /// </summary>
        public T GetObject<T>()
        {
            if (obj_type.Equals(typeof(T)))
                return (T)obj;
            return default(T);
        }
        public string Key => key;
        public string Name => name;
        public ElementConstraintType Type => type;

        /// <summary>
        /// Both subj and obj must be non-null, because GetType is called on each to record its
        /// runtime type.
        /// </summary>
        public ElementConstraint(object subj, object obj, string key, string name, ElementConstraintType type)
        {
            this.subj = subj; this.subj_type = subj.GetType();
            this.obj = obj; obj_type = obj.GetType();
            this.key = key; this.name = name; this.type = type;
        }
    }

    /// <summary>
    /// Describes one exportable entry of an element: a Revit parameter, a reflected class property,
    /// or a synthetic PIT entry; fields that don't apply hold InvalidElementId, an empty GUID, or
    /// the name of BuiltInParameter value -1.
    /// </summary>
    public class ElementProperty
    {
        private ElementId id;
        private string guid;
        private string name;
        private StorageType storageType;
        private ElementPropertyType propertyType;
        /// <summary>
        /// Held as the enum name string, so shared parameters and synthetic entries carry the text
        /// of the -1 marker value.
        /// </summary>
        private string builtInParameter;


        public ElementId Id => id;
        public string GUID => guid;
        public string Name => name;
        public StorageType StorageType => storageType;
        public ElementPropertyType PropertyType => propertyType;
        public string BuiltInParameter => builtInParameter;

        public ElementProperty(ElementId id, string guid, string name, StorageType storageType, ElementPropertyType propertyType, string builtInParameter)
        {
            this.id = id;
            this.guid = guid;
            this.name = name;
            this.storageType = storageType;
            this.propertyType = propertyType;
            this.builtInParameter = builtInParameter;
        }
    }
    /// <summary>
    /// Static helpers only; every method builds its result from its arguments and local variables.
    /// </summary>
    public class BIMModel
    {
        /// <summary>
        /// Writes a Document into XML (BIM-Model) file
        /// <param name="doc">Document to write</param>
        /// 
        /// </summary>
        public static bool CreateModelDescription(Document doc)
        {
            // The output path is the document path with ".xml" appended, so Model.rvt is written
            // next to it as Model.rvt.xml.
            return CreateModelDescription(doc, doc.PathName + ".xml", null);
        }
        /// <summary>
        /// Writes a Document into XML (BIM-Model) file
        /// <param name="root_doc">Document to write</param>
        /// <param name="outputFilename">name of the output Xml-File</param>
        /// <param name="conf">Revit configuration to simplify output</param>
        /// </summary>
        public static bool CreateModelDescription(Document root_doc, string outputFilename, RevitConfig conf = null)
        {
         
            // The declaration is inserted before DocumentElement, which is still null here, so it
            // becomes the first node and the root appended at the end follows it.
            XmlDocument doc = new XmlDocument();
            // Create the XML Declaration, and append it to XML document
            doc.InsertBefore(doc.CreateXmlDeclaration("1.0", "utf-8", null), doc.DocumentElement);


            // Holds only the root document, so the outer loop runs once.
            List<Document> documents = new List<Document>() { root_doc };

            // The root's document attribute is the full path, while each Category node records
            // only the document title.
            XmlElement modelRoot = doc.CreateElement("RvtDigitalModel");
            modelRoot.SetAttribute("document", root_doc.PathName);


            foreach (var d in documents)
            {
                {
                    // Each category gets its Category node before its elements are gathered, so it
                    // appears in the output even if none of its elements is written.
                    List<Category> categories = BIMCollectors.getCategoryList(d);     


                    foreach (Category cat in categories)
                    {
                        // A failure while building a category's element list skips the rest of
                        // that category, but its Category node is already appended and stays in
                        // the output.
                        try
                        {
                            XmlElement category = addCategory(modelRoot, cat, d);
                            // Takes all elements of the category whose exact type is not Family,
                            // FamilySymbol or FamilyInstance, deduplicated by RevitTypeComparer.
                            // It unions them with the category's FamilyInstances, deduplicated by
                            // RevitFamilyInstanceComparer, and Union also drops repeats under
                            // default equality. Because the tests compare exact types, subclasses
                            // of those three pass the first filter. The collector is queried
                            // twice, once per branch.
                            List<Element> elements = Enumerable.ToList(Enumerable.Cast<Element>(Enumerable.Union<Element>(Enumerable.Distinct<Element>(Enumerable.Where<Element>(Enumerable.Where<Element>(Enumerable.Where<Element>(BIMCollectors.getElementsByCategoryId(d, cat.Id), (Func<Element, bool>)(e => !e.GetType().Equals(typeof(Family)))), (Func<Element, bool>)(e => !e.GetType().Equals(typeof(FamilySymbol)))), (Func<Element, bool>)(e => !e.GetType().Equals(typeof(FamilyInstance)))), (IEqualityComparer<Element>)new RevitTypeComparer()), Enumerable.Distinct<FamilyInstance>(Enumerable.Cast<FamilyInstance>(Enumerable.Where<Element>(BIMCollectors.getElementsByCategoryId(d, cat.Id), (Func<Element, bool>)(e => e.GetType().Equals(typeof(FamilyInstance))))), (IEqualityComparer<FamilyInstance>)new RevitFamilyInstanceComparer()))));

                            foreach (Element ele in elements)
                            {
                                // A failing element is skipped; since addElement appends its node
                                // before filling it, a partial Element node can remain.
                                try
                                {

                                    addElement(category, ele);

                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            // The root is attached only after all categories are built, then Save writes the file,
            // replacing an existing one; true is returned whenever Save does not throw.
            doc.AppendChild(modelRoot);

            doc.Save(outputFilename);
            return true;
        }

        /// <summary>
        /// Writes a Category into XML (BIM-Model) file
        /// <param name="root">Root-Element to append Category</param>
        /// <param name="cat">Category to write</param>
        /// <param name="doc">Document where header is to find</param>
        /// </summary>
        private static XmlElement addCategory(XmlElement root, Category cat, Document doc)
        {
            var catNode = root.OwnerDocument.CreateElement("Category");
            XmlElement category = root.AppendChild(catNode) as XmlElement;

            category.SetAttribute("name", cat.Name);
            // The category id is cast to BuiltInCategory; for an id that matches no enum member,
            // ToString gives the number itself, so api_name then equals the id attribute.
            category.SetAttribute("api_name", ((BuiltInCategory)cat.Id.Value).ToString());
            category.SetAttribute("id", cat.Id.Value.ToString());
            category.SetAttribute("type", cat.GetType().ToString());
            category.SetAttribute("document", doc.Title);
            return category;
        }
        /// <summary>
        /// Writes a Category-shaped node for a schedule type: the key's enum name is the id, the
        /// string value is both name and type, and api_name is fixed to PIT.
        /// </summary>
        private static XmlElement addScheduleType(XmlElement root, KeyValuePair<ScheduleCreationUtility.ViewScheduleType, string> type, Document doc)
        {
            var catNode = root.OwnerDocument.CreateElement("Category");
            XmlElement category = root.AppendChild(catNode) as XmlElement;
            category.SetAttribute("name", type.Value);
            category.SetAttribute("api_name", "PIT");
            category.SetAttribute("id", type.Key.ToString());
            category.SetAttribute("type", type.Value);
            category.SetAttribute("document", doc.Title);
            return category;
        }
        /// <summary>
        /// Writes a Category into XML (BIM-Model) file
        /// <param name="root">Root-Element to append Category</param>
        /// <param name="cat">Category to write</param>
        /// <param name="doc">Document where header is to find</param>
        /// </summary>
        private static XmlElement addCategoryAsElementToScheduleType(XmlElement root, Category cat, Document doc)
        {
            var elementNode = root.OwnerDocument.CreateElement("Element");
            XmlElement element = root.AppendChild(elementNode) as XmlElement;
            element.SetAttribute("name", cat.Name);
            element.SetAttribute("type", cat.GetType().ToString());
            // Adds one placeholder Parameter named new, with the same invalid id, empty guid and
            // -1 built-in marker that the synthetic PIT entries of getElementProperties use.
            var newNode = root.OwnerDocument.CreateElement("Parameter");
            XmlElement parameter = element.AppendChild(newNode) as XmlElement;
            parameter.SetAttribute("id", (ElementId.InvalidElementId).ToString());
            parameter.SetAttribute("guid", "");
            parameter.SetAttribute("name", "new");
            parameter.SetAttribute("storagetype", StorageType.String.ToString());
            parameter.SetAttribute("propertytype", ElementPropertyType.PIT.ToString());
            parameter.SetAttribute("builtinparameter", ((BuiltInParameter)(-1)).ToString());
            return element;
        }
        /// <summary>
        /// Writes a single Element into XML (BIM-Model) file
        /// <param name="root">Root-Element to append Element</param>
        /// <param name="ele">Element to append</param>
        /// </summary>
        private static XmlElement addElement(XmlElement root, Element ele)
        {
            var newNode = root.OwnerDocument.CreateElement("Element");
            XmlElement element = root.AppendChild(newNode) as XmlElement;
            element.SetAttribute("name", ele.Name);
            element.SetAttribute("type", ele.GetType().ToString());

            // Exact type test: only a FamilyInstance itself, not a subclass, gets symbol and
            // family attributes and the nested nodes below.
            if (ele.GetType().Equals(typeof(FamilyInstance)))
            {
                FamilyInstance inst = ele as FamilyInstance;

                element.SetAttribute("symbol", inst.Symbol.Name);

                element.SetAttribute("family", inst.Symbol.Family.Name);

            }
            // Each descriptor becomes one Parameter child; only its metadata is written, never a
            // parameter value.
            List<ElementProperty> parameter = getElementProperties(ele);
            foreach (ElementProperty parameterElement in parameter)
            {
                // The node is appended before its attributes are set, so a failure leaves an
                // incomplete Parameter node in place.
                try
                {
                    var newNode2 = root.OwnerDocument.CreateElement("Parameter");
                    XmlElement parameterNode = element.AppendChild(newNode2) as XmlElement;
                    parameterNode.SetAttribute("id", parameterElement.Id.ToString());
                    parameterNode.SetAttribute("guid", parameterElement.GUID);
                    parameterNode.SetAttribute("name", parameterElement.Name);
                    parameterNode.SetAttribute("storagetype", parameterElement.StorageType.ToString());
                    parameterNode.SetAttribute("propertytype", parameterElement.PropertyType.ToString());
                    parameterNode.SetAttribute("builtinparameter", parameterElement.BuiltInParameter);
                }
                catch (Exception)
                {
                }
            }


            // Recursion writes the Family as a child of this node and the FamilySymbol as a child
            // of the Family, giving instance, then family, then type; neither is a FamilyInstance,
            // so the recursion stops there.
            if (ele.GetType().Equals(typeof(FamilyInstance)))
            {
                FamilyInstance inst = ele as FamilyInstance;
                XmlElement family = addElement(element, inst.Symbol.Family);
                addElement(family, inst.Symbol);

            }

            return element;
        }
        /// <summary>
        /// Collects Element which can be written into XML (BIM-Model) file.
        /// <param name="ele">Element to collect its properties</param>
        /// </summary>
        public static List<ElementProperty> getElementProperties(Element ele)
        {
            // Used only for the linked-room check, so that entry depends on the document, not on
            // the element.
            Document doc = ele.Document;
            List<ElementProperty> propertyList = new List<ElementProperty>();

            // create some special properties

            propertyList.Add(new ElementProperty(ElementId.InvalidElementId, "", "pit_NameNr", StorageType.String, ElementPropertyType.PIT, ((BuiltInParameter)(-1)).ToString()));
            // These synthetic PIT entries are added for every element and carry no Revit id, no
            // GUID and no value.
            propertyList.Add(new ElementProperty(ElementId.InvalidElementId, "", "pit_BuildingGUID", StorageType.String, ElementPropertyType.PIT, ((BuiltInParameter)(-1)).ToString()));
            propertyList.Add(new ElementProperty(ElementId.InvalidElementId, "", "pit_RealEstateGUID", StorageType.String, ElementPropertyType.PIT, ((BuiltInParameter)(-1)).ToString()));
            ////Only for MEP Element
            if (ele.get_Parameter(BuiltInParameter.RBS_CTC_SYSTEM_CLASSIFICATION_PARAM) is object)
            {
                // Added whenever the element has the system classification parameter at all; its
                // value is not read.
                propertyList.Add(new ElementProperty(ElementId.InvalidElementId, "", "pit_MEPSystem", StorageType.String, ElementPropertyType.PIT, ((BuiltInParameter)(-1)).ToString()));

            }

            List<Room> linkedrooms = new List<Room>();
            // The question is asked of the whole document, so every element of a document with
            // linked rooms gets this entry; the returned rooms are not used.
            if (BIMCollectors.getLinkedRooms(doc, out linkedrooms))
            {

                propertyList.Add(new ElementProperty(ElementId.InvalidElementId, "", "pit_LinkedRoomUID", StorageType.String, ElementPropertyType.PIT, ((BuiltInParameter)(-1)).ToString()));
            }

            // list all normal parameter
            List<Parameter> parameters = BIMCollectors.allParameter(ele);
            foreach (Autodesk.Revit.DB.Parameter p in parameters)
            {
                try
                {
                    string guid = "";
                    string builtinparameter = ((BuiltInParameter)(-1)).ToString();
                    // Shared parameters are identified by GUID and keep the -1 marker; others take
                    // the built-in name from their InternalDefinition, and a failed cast skips
                    // only that parameter.
                    if (p.IsShared)
                    {
                        guid = p.GUID.ToString();
                    }
                    else
                    {
                        builtinparameter = ((InternalDefinition)p.Definition).BuiltInParameter.ToString();
                    }
                    ElementPropertyType type = ElementPropertyType.ELEMENT_PARAMETER;
                    // The kind depends only on the element, so all parameters of one element get
                    // the same kind; HostObject is tested first, and an element matching none of
                    // the four stays ELEMENT_PARAMETER.
                    if (ele.GetType().IsSubclassOf(typeof(HostObject)) || ele.GetType().Equals(typeof(HostObject)))
                        type = ElementPropertyType.HOSTOBJECT_PARAMETER;
                    else if (ele.GetType().IsSubclassOf(typeof(FamilyInstance)) || ele.GetType().Equals(typeof(FamilyInstance)))
                        type = ElementPropertyType.FAMILYINSTANCE_PARAMETER;
                    else if (ele.GetType().IsSubclassOf(typeof(FamilySymbol)) || ele.GetType().Equals(typeof(FamilySymbol)))
                        type = ElementPropertyType.FAMILYSYMBOL_PARAMETER;
                    else if (ele.GetType().IsSubclassOf(typeof(Family)) || ele.GetType().Equals(typeof(Family)))
                        type = ElementPropertyType.FAMILY_PARAMETER;

                    propertyList.Add(new ElementProperty(p.Id, guid, p.Definition.Name, p.StorageType, type, builtinparameter));

                }
                catch (Exception)
                {

                }
            }
            // list all properties from the Revit .NET API Model
            IEnumerable<PropertyInfo> properties = ele.GetType().GetProperties().Where(p => p.CanRead);
            // Reflection adds the readable public properties of the runtime type, inherited ones
            // included, as CLASS_PROPERTY entries.
            foreach (PropertyInfo p in properties)
            {
                try
                {
                    StorageType st = StorageType.None;
                    // Element-typed properties get ElementId storage, and the chain below does not
                    // override that because none of its branches matches an Element type.
                    if (p.PropertyType.IsSubclassOf(typeof(Element)) || p.PropertyType.Equals(typeof(Element)))
                        st = StorageType.ElementId;

                    if (p.PropertyType.IsSubclassOf(typeof(ElementId)) || p.PropertyType.Equals(typeof(ElementId)))
                        st = StorageType.ElementId;
                    else if (p.PropertyType.Equals(typeof(string)) || p.PropertyType.Equals(typeof(System.String)))
                        st = StorageType.String;
                    else if (p.PropertyType.Equals(typeof(int)) || p.PropertyType.Equals(typeof(short)) || p.PropertyType.Equals(typeof(Int32)) || p.PropertyType.Equals(typeof(Int64)) || p.PropertyType.Equals(typeof(Int64)))
                        st = StorageType.Integer;
                    else if (p.PropertyType.Equals(typeof(double)) || p.PropertyType.Equals(typeof(decimal)) || p.PropertyType.Equals(typeof(decimal)) || p.PropertyType.Equals(typeof(float)))
                        st = StorageType.Double;

                    MethodInfo m = p.GetGetMethod();

                    // Indexed properties have getter parameters and are skipped, as are unmapped
                    // types; a property whose getter is not public gives a null MethodInfo, the
                    // exception is caught and the property skipped.
                    if (m.GetParameters().Length == 0 && !st.Equals(StorageType.None))
                        propertyList.Add(new ElementProperty(ElementId.InvalidElementId, "", p.Name, st, ElementPropertyType.CLASS_PROPERTY, ((BuiltInParameter)(-1)).ToString()));
                }
                catch (Exception)
                {

                }
            }

            // Sorts by Name with culture-aware comparison; List.Sort is unstable and duplicates
            // are kept, so a parameter and a property sharing a name both appear, in no fixed
            // order.
            propertyList.Sort(Comparer<ElementProperty>.Create((x, y) => x.Name.CompareTo(y.Name)));

            return propertyList;
        }

        /// <summary>
        /// Collects the elements and categories an Element refers to.
        /// <param name="subj">Element to collect its constraints</param>
        /// </summary>
        public static List<ElementConstraint> getElementConstraints(Element subj)
        {
            Document doc = subj.Document;
            List<ElementConstraint> constraints = new List<ElementConstraint>();

           List< Parameter> parameters = new List<Parameter>();
            // Only ElementId-valued parameters are gathered, from both Parameters and
            // ParametersMap, so one parameter can appear twice until the Distinct below.
            parameters.AddRange(BIMCollectors.ParametersToList(subj.Parameters).Where(p => p.StorageType.Equals(StorageType.ElementId)).ToList());
            parameters.AddRange(BIMCollectors.ParametersMapToList(subj.ParametersMap).Where(p => p.StorageType.Equals(StorageType.ElementId)).ToList());
            
            // For an exact FamilyInstance, the ElementId parameters of its type and family are
            // added as well, and constraints then list them under the instance as subject.
            if (subj.GetType().Equals(typeof(FamilyInstance)))
            {
                FamilyInstance fi = subj as FamilyInstance;
                if (fi is object)
                {
                    parameters.AddRange(BIMCollectors.ParametersToList(fi.Symbol.Parameters).Where(p => p.StorageType.Equals(StorageType.ElementId)).ToList());
                    parameters.AddRange(BIMCollectors.ParametersMapToList(fi.Symbol.ParametersMap).Where(p => p.StorageType.Equals(StorageType.ElementId)).ToList());

                    parameters.AddRange(BIMCollectors.ParametersToList(fi.Symbol.Family.Parameters).Where(p => p.StorageType.Equals(StorageType.ElementId)).ToList());
                    parameters.AddRange(BIMCollectors.ParametersMapToList(fi.Symbol.Family.ParametersMap).Where(p => p.StorageType.Equals(StorageType.ElementId)).ToList());


                }
            }

            // try to add some builtin parameters
            foreach (BuiltInParameter b in Enum.GetValues(typeof(BuiltInParameter)))
            {
                // Every BuiltInParameter value is probed on the element, falling back to its type
                // and then its family for a FamilyInstance; this finds built-ins missing from the
                // collections above, at one lookup per enum value.
                Parameter p = subj.get_Parameter(b);
                if (p == null && subj.GetType().Equals(typeof(FamilyInstance)))
                {
                    FamilyInstance fi = subj as FamilyInstance;
                    p = fi.Symbol.get_Parameter(b);

                    if (p == null)
                        p = fi.Symbol.Family.get_Parameter(b);
                }

                if (p != null && p.StorageType.Equals(StorageType.ElementId))
                    parameters.Add(p);
            }




            // RevitParameterComparer decides which repeats from the several sources are merged.
            parameters = parameters.Distinct(new RevitParameterComparer()).ToList();

            foreach (Parameter p in parameters)
            {
                ElementId valueone = p.AsElementId();
                // A null or invalid id, meaning an unset reference, yields no constraint.
                if (null != valueone && ElementId.InvalidElementId != valueone)
                {
                    try
                    {
                        FilteredElementCollector collector = new FilteredElementCollector(doc);
                        // The id is treated as a category id, and the filter finds elements whose
                        // category equals it; an id with no matching element goes to the Category
                        // lookup below, where a null result or an exception drops the parameter.
                        FilterElementIdRule rule = new FilterElementIdRule(new ParameterValueProvider(new ElementId(BuiltInParameter.ELEM_CATEGORY_PARAM_MT)), new FilterNumericEquals(), valueone);
                        ElementParameterFilter filter = new ElementParameterFilter(rule);
                        var elements = collector.WherePasses(filter).ToList();

                        // A category with elements gives its first element; one without gives the Category.
                        if (elements.Count() > 0)
                        {
                            Element ele = elements.First();
                            // The key is the parameter id as text and the name is its definition
                            // name.
                            ElementConstraint ec = new ElementConstraint(subj, ele, p.Id.ToString(), p.Definition.Name, ElementConstraintType.PARAMETER);
                            constraints.Add(ec);
                        }
                        else
                        {
                            Category c = doc.Settings.Categories[(BuiltInCategory)valueone.Value];
                            if (c is object)
                            {
                                ElementConstraint ec = new ElementConstraint(subj, c, p.Id.ToString(), p.Definition.Name, ElementConstraintType.PARAMETER);
                                constraints.Add(ec);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // DeclaredOnly limits this to Element-typed public properties declared on the runtime
            // class itself, so inherited ones are not read; these calls are outside any try, so a
            // throwing getter propagates to the caller.
            foreach (PropertyInfo propInfo in subj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
            {
                if (propInfo.PropertyType.IsSubclassOf(typeof(Element)) || propInfo.PropertyType.Equals(typeof(Element)))
                {
                    string name = propInfo.Name;
                    MethodInfo m = propInfo.GetGetMethod();

                    if (m.GetParameters().Length == 0)
                    {
                        var subele = propInfo.GetValue(subj, null) as Element;
                        if (subele is object)
                        {
                            // Property constraints use the property name as both key and name.
                            ElementConstraint ec = new ElementConstraint(subj, subele, name, name, ElementConstraintType.PROPERTY);
                            constraints.Add(ec);
                        }
                    }
                }
            }

            return constraints;
        }
    }
}
