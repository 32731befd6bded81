/*
 * Builds logical measurement hardware objects by reflection from an XML description.
 * ConstructHardwareObjects copies the XmlNode into an XDocument and treats each child of the root
 * as one object, whose element name is matched against the simple Name of the supplied types.
 * PopulateObjectFromXml then fills fields and properties from child elements, recursing through
 * GetTypedDataValue for nested classes, arrays, List<T> and SerializableDictionary. It also copies
 * XML attributes onto members marked with XmlAttributeAttribute. m_hwTypes is set per
 * ConstructHardwareObjects call and is read by CreateObject, including for nested "type"
 * attributes; failures go to the error builder and usually yield null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Agilent.AgMD2.DFPRuntimeManager.MemManager;
using Agilent.Physics;
using Agilent.SAPhysics.Utility;
using System.ComponentModel;

namespace HADS
{
    public class LhwoBuilder
    {
        /// <summary>
        /// Static and so shared by all instances; every constructor call reassigns it from
        /// HadsErrorBuilder.Instance.
        /// </summary>
        static HadsErrorBuilder m_ErrorReporter;

        /// <summary>
        /// Candidate types for CreateObject, looked up by simple Name only, so namespaces are
        /// ignored.
        /// </summary>
        Type[] m_hwTypes;

        public LhwoBuilder()
        {
            m_ErrorReporter = HadsErrorBuilder.Instance;
        }

        public LogicalMeasHW[] ConstructHardwareObjects(XmlNode verifiedHw, Type[] hwTypes)
        {
            m_hwTypes = hwTypes;

            // Copying into an XDocument lets the rest of the class work with LINQ to XML instead
            // of XmlNode.
            XDocument doc = new XDocument();
            using (var writer = doc.CreateWriter())
                verifiedHw.WriteTo(writer);
            XElement root = doc.Root;
 
            var lhwList = new List<LogicalMeasHW>();
            foreach (var element in root.Elements())
            {
                var hwName = element.Name.ToString();

                LogicalMeasHW lhwObj = (LogicalMeasHW)CreateObject(hwName);
                // A null here means CreateObject already reported why, so the element is skipped
                // and the returned array can be shorter than the number of child elements.
                if (lhwObj == null)
                    continue;

                PopulateObjectFromXml(lhwObj, element, hwName);

                lhwList.Add(lhwObj);
            }

            return lhwList.ToArray();
        }

        object CreateObject(string hwName, bool allowNonLhwoClasses = false)
        {
            // Get all Logical Hardware Object types
            Type hwType = m_hwTypes.Where(entry => entry.Name == hwName).FirstOrDefault();

            if (hwType == null)
            {
                m_ErrorReporter.insertConstructionReport(ReportEnumType.REPORT_ERROR, "Unable to create hardware object: " + hwName + " - Can't find type");
                return null;
            }

            if (hwType.IsAbstract)
            {
                m_ErrorReporter.insertConstructionReport(ReportEnumType.REPORT_ERROR, "Unable to create hardware object: " + hwName + " - Can't instantiate abstract types");
                return null;
            }

            // IsSubclassOf is false for LogicalMeasHW itself, so only derived types pass; the
            // "type"-attribute path sets allowNonLhwoClasses so any concrete type can be built
            // there.
            if ((!allowNonLhwoClasses) && (!hwType.IsSubclassOf(typeof(LogicalMeasHW))))
            {
                m_ErrorReporter.insertConstructionReport(ReportEnumType.REPORT_ERROR, "Unable to create hardware object: " + hwName + " - Not subclass of LogicalMeasHW");
                return null;
            }

            return InstantiateUsingDefConstructor(hwType, hwName);
        }

        object InstantiateUsingDefConstructor(Type type, string hwName)
        {
            // GetConstructor with an empty type list finds only a public parameterless
            // constructor; value types, which declare none, fall through to
            // Activator.CreateInstance, which gives their default value.
            var constructor = type.GetConstructor(new Type[] { });
            object obj = null;

            // No default constructor was found, lets try with an implicit
            // default constructor path that does no initialization
            if (constructor == null)
            {
                try
                {
                    obj = Activator.CreateInstance(type);
                }
                catch (MissingMethodException)
                {
                    // Only a missing constructor is caught; an exception thrown inside a
                    // constructor still propagates to the caller.
                    m_ErrorReporter.insertConstructionReport(ReportEnumType.REPORT_ERROR, "Unable to create hardware object: " + hwName + " - No default constructor");
                    return null;
                }

            }
            else
                obj = constructor.Invoke(new object[] { });

            return obj;
        }

        void PopulateObjectFromXml(object target, XElement memberXml, string hwName)
        {
            Type targetType = target.GetType();
            foreach (var element in memberXml.Elements())
            {
                var memberName = element.Name.ToString();
                // The element name must match the member name exactly, and only the first match is
                // used; private and static members are reachable too.
                var members = targetType.GetMember(memberName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                if (members.Length == 0)
                {
                    m_ErrorReporter.insertConstructionReport(ReportEnumType.REPORT_ERROR, string.Format("Problem building {0} - Can't access member: {1}", hwName, memberName));
                    // Returning here skips all later child elements and every XML attribute of
                    // this element, yet the caller still keeps the partly filled object.
                    return;
                }

                var member = members[0];
                var bSuccess = false;
                switch (member.MemberType)
                {
                    case MemberTypes.Field:
                        bSuccess = SetFieldValue(target, element, (FieldInfo)member);
                        break;
                    case MemberTypes.Property:
                        bSuccess = SetPropValue(target, element, (PropertyInfo)member);
                        break;
                    default:
                        // bSuccess stays false, so this case also produces the generic "Error
                        // setting" report below.
                        m_ErrorReporter.insertConstructionReport(ReportEnumType.REPORT_ERROR, string.Format("Problem building {0} - Not setup to build type of member: {1}", hwName, memberName));
                        break;

                }

                // A failed member is reported but, unlike an unknown member, does not stop the
                // remaining elements.
                if (bSuccess == false)
                {
                    m_ErrorReporter.insertConstructionReport(ReportEnumType.REPORT_ERROR, string.Format("Problem building {0} - Error setting {1}", hwName, memberName));
                }
            }

            if (memberXml.HasAttributes)
            {
                 foreach (var attr in memberXml.Attributes())

                 {
                    // GetMembers without flags returns public members only, so non-public members
                    // cannot receive XML attribute values.
                    foreach (var member in target.GetType().GetMembers())
                    { 
                        var attrArr = member.GetCustomAttributes(typeof(XmlAttributeAttribute), true);
                        if (attrArr != null && attrArr.Length > 0 )
                        {
                           foreach(XmlAttributeAttribute attrDef in attrArr)                           
                           {
                                // A match is either an explicit AttributeName equal to the XML
                                // attribute name, or an unnamed XmlAttribute on a member whose
                                // name matches.
                                if (attrDef.AttributeName == attr.Name || (attrDef.AttributeName == null && member.Name == attr.Name))
                                {
                                    var fieldMember = member as FieldInfo;
                                    var propMember = member as PropertyInfo;
                                    switch (member.MemberType)
                                    {
                                        case MemberTypes.Field:
                                            // The raw attribute string is assigned without
                                            // conversion, so the member's type must accept a
                                            // string or SetValue throws.
                                            fieldMember.SetValue(target, attr.Value);
                                            break;
                                        case MemberTypes.Property:
                                            propMember.SetValue(target, attr.Value, null);
                                            break;
                                        default:
                                            break;
                                    }
                                    // This only leaves the loop over this member's attribute
                                    // definitions; scanning continues, so several members can
                                    // receive the same value.
                                    break;
                                }
                           }                            
                        }                        
                    } 
                }
            }
        }  

        bool SetFieldValue(object hardware, XElement memberXml, FieldInfo member)
        {
            object data = GetTypedDataValue(memberXml, member);

            // Any null result, including a deliberate one, counts as failure and leaves the member
            // unchanged.
            if (data != null)
            {
                member.SetValue(hardware, data);
                return true;
            }

            return false;
        }

        bool SetPropValue(object hardware, XElement memberXml, PropertyInfo member)
        {
            object data = GetTypedDataValue(memberXml, member);

            if (data != null)
            {
                member.SetValue(hardware, data, null);
                return true;
            }

            return false;
        }

        object GetTypedDataValue(XElement memberXml, MemberInfo member, Type type = null)
        {
            if (type == null)
                type = GetMemberType(member);

            // Child elements mean a composite value. For example, an int[] member written as
            // <Gains><int>1</int><int>2</int></Gains> goes to CreateArray and gives { 1, 2 }.
            if (memberXml.HasElements)
            {
                if (type.IsGenericType)
                {
                    // Other generic types are built like plain classes, member by member.
                    if (type.GetGenericTypeDefinition() == typeof(SerializableDictionary<,>).GetGenericTypeDefinition())
                        return CreateSerializeableDictionaryFromXml(memberXml, member);
                    else if (type.GetGenericTypeDefinition() == typeof(List<>).GetGenericTypeDefinition())
                        return CreateListFromXml(memberXml, member);
                    else
                        return CreateAndPopulateClass(memberXml, member);
                }
                else if (type.IsArray)
                    return CreateArray(memberXml, member);
                else
                    return CreateAndPopulateClass(memberXml, member);
            }
            else
            {
                // In case of string values, they are not represented as elements
                // so the element here would be the actual data element, not a child
                // of the data element
                if (type == typeof(string))
                    return memberXml.Value;

                var converter = TypeDescriptor.GetConverter(type);

                if (converter != null && converter.CanConvertFrom(typeof(string)))
                {
                    // The invariant culture makes "1.5" parse the same on every machine locale;
                    // text the converter rejects throws instead of returning null.
                    return converter.ConvertFromInvariantString(memberXml.Value);
                }

                // Try to see if the XML data has a "type" attribute that we can use to identify type to create
                var typeAttr = memberXml.Attributes().FirstOrDefault(a => a.Name.LocalName == "type");
                if (typeAttr != null)
                {
                    // The instance comes from m_hwTypes by simple name and is not populated;
                    // nothing checks that it fits the member's declared type.
                    return CreateObject(typeAttr.Value, true);
                }

                m_ErrorReporter.insertConstructionReport(ReportEnumType.REPORT_ERROR, string.Format("Problem building - Error setting {0}", member.Name));
                return null;
            }
        }

        object CreateAndPopulateClass(XElement memberXml, Type type)
        {

            // The element name is used only to label error reports.
            var memberName = memberXml.Name.ToString();
            // A null from InstantiateUsingDefConstructor is returned without populating.
            var memberObj = InstantiateUsingDefConstructor(type, memberName);
            if (memberObj == null)
                return null;

            PopulateObjectFromXml(memberObj, memberXml, memberName);
            return memberObj;
        }

        object CreateAndPopulateClass(XElement memberXml, MemberInfo member)
        {
            var memberType = GetMemberType(member);

            return CreateAndPopulateClass(memberXml, memberType);
        }

        Array CreateArray(XElement memberXml, MemberInfo member)
        {
            var elementType = GetMemberType(member).GetElementType();
            // The array is sized by counting all child elements, whatever their names.
            int numElements = memberXml.Elements().Count();
            var array = Array.CreateInstance(elementType, numElements);
            int i = 0;

            foreach (var element in memberXml.Elements())
            {

                if (element.HasElements)
                {
                    array.SetValue(CreateAndPopulateClass(element, elementType), i++);
                }
                else
                {
                    // elementType is passed because the member's own type is the array type, not
                    // the type of one item.
                    array.SetValue(GetTypedDataValue(element, member, elementType), i++);
                }
             }
            return array;
        }

        object CreateSerializeableDictionaryFromXml(XElement memberXml, MemberInfo member)
        {
            var memberType = GetMemberType(member);
            var obj = Activator.CreateInstance(memberType);

            var readXml = memberType.GetMethod("ReadXml");

            using (var reader = memberXml.CreateReader())
            {
                // Read moves the reader onto the element itself before ReadXml is invoked on the
                // new dictionary.
                reader.Read();
                readXml.Invoke(obj, new object[] { reader });

            }

            return obj;
        }

        object CreateListFromXml(XElement memberXml, MemberInfo member)
        {

            var type = GetMemberType(member);
            var propType = type.GetGenericArguments()[0];
            var obj = Activator.CreateInstance(type);
            
            // Only children named after T's simple name are used and others are ignored; each item
            // is built as a class, so leaf items such as plain numbers are not converted here.
            if (memberXml.Elements(propType.Name).Count() > 0)
            {
                foreach (var element in memberXml.Elements(propType.Name))
                    (obj as IList).Add(CreateAndPopulateClass(element, propType));
            }
            else
            {
                // The empty list is still returned, so the caller's set succeeds after this error.
                m_ErrorReporter.insertConstructionReport(ReportEnumType.REPORT_ERROR,string.Format("No elements found for property {0} of type {1}", member.Name, propType.Name));
            }

            return obj;
        }

        Type GetMemberType(MemberInfo member)
        {
            Type fieldType = null;

            if(member as FieldInfo != null)
                fieldType = (member as FieldInfo).FieldType;
            else if(member as PropertyInfo != null)
                fieldType = (member as PropertyInfo).PropertyType;

            // Null for any member that is neither a field nor a property.
            return fieldType;
        }



    }
}
