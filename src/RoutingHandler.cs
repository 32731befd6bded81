/*
 * Resolves, at Bind time, a method on another hardware object by name and two integer arguments,
 * then calls that method with one or the other when a route is enabled or disabled. Type and enum
 * names are looked up case-insensitively, first as given and then with the LogicalHardware
 * assembly name appended. Bind throws when the method, a required hardware object or an enum value
 * cannot be resolved. An Optional handler whose hardware is missing binds but does nothing on
 * EnableRoute.
 */
using System;
using Agilent.Physics;
using System.Reflection;

namespace HADS
{
    /// <summary>
    /// Used by SignalRouting to call another object for the routing
    /// </summary>
    public class RoutingHandler : LogicalMeasHW
    {
        public string RouteType;
        public string HardwareName;
        public string SetFunction;
        public string EnabledValue;
        public string DisabledValue;
        /// <summary>
        /// Not used in this class; SignalRouting reads it to wait after this handler when settling
        /// individually.
        /// </summary>
        public int SettlingInMillisecs;
        public bool Optional;
        private Type m_RouteTypeObject;
        private MethodInfo m_SetMethod;
        private object m_RoutingObject;
        private int m_EnabledNumber;
        private int m_DisabledNumber;

        public RoutingHandler()
        {
            SettlingInMillisecs = 0;
            Optional = false;
        }

        public override void Bind(HardwareManager hwMgr)
        {
            m_RouteTypeObject = Type.GetType(RouteType, false, true);
            if (m_RouteTypeObject == null)
            {
                m_RouteTypeObject = Type.GetType(RouteType + ", Agilent.Physics.LogicalHardware", false, true);
            }
            // GetMethod(string) searches public methods by name, so SetFunction must name a public
            // method.
            m_SetMethod = m_RouteTypeObject.GetMethod(SetFunction);
            if (m_SetMethod == null)
            {
                throw new Exception(string.Format("RoutingHandler: {0} - Failed to get SetFunction: {1}", Name, SetFunction));
            }
            m_RoutingObject = hwMgr.GetHardware(HardwareName);
            if (m_RoutingObject == null)
            {
                if (!Optional)
                {
                    throw new Exception(string.Format("RoutingHandler: {0} - Failed to get {1} hardware", Name, HardwareName));
                }
            }

            // EnabledValue is either an integer string such as "3", used directly, or a dotted
            // enum reference split at its last dot. For example,
            // "HADS.BasicSwitch+PositionEnum.Closed" looks up type HADS.BasicSwitch+PositionEnum
            // and field Closed, giving 1. A non-numeric value without a dot makes Substring throw.
            if(!Int32.TryParse(EnabledValue, out m_EnabledNumber))
            {
                string enumType = EnabledValue.Substring(0, EnabledValue.LastIndexOf('.'));
                Type type = Type.GetType(enumType, false, true);
                if (type == null)
                {
                    type = Type.GetType(enumType + ", Agilent.Physics.LogicalHardware", false, true);
                }
                if (type == null)
                {
                    throw new Exception(string.Format("RoutingHandler: {0} - Unable to get enum type {1} for EnabledValue: {2}",
                        Name, enumType, EnabledValue));
                }
                FieldInfo fieldInfo = type.GetField(EnabledValue.Substring(EnabledValue.LastIndexOf('.') + 1));
                if(fieldInfo == null)
                {
                    throw new Exception(string.Format("RoutingHandler: {0} - Undefined enum field for EnabledValue: {1}",
                        Name, EnabledValue));
                }
                // GetRawConstantValue returns the enum member's underlying constant, which
                // Convert.ToInt32 turns into the stored number.
                m_EnabledNumber = Convert.ToInt32(fieldInfo.GetRawConstantValue());
            }

            // DisabledValue is resolved the same way.
            if (!Int32.TryParse(DisabledValue, out m_DisabledNumber))
            {
                string enumType = DisabledValue.Substring(0, DisabledValue.LastIndexOf('.'));
                Type type = Type.GetType(enumType, false, true);
                if (type == null)
                {
                    type = Type.GetType(enumType + ", Agilent.Physics.LogicalHardware", false, true);
                }
                if (type == null)
                {
                    throw new Exception(string.Format("RoutingHandler: {0} - Unable to get enum type for DisabledValue: {1}",
                        Name, DisabledValue));
                }
                FieldInfo fieldInfo = type.GetField(DisabledValue.Substring(DisabledValue.LastIndexOf('.') + 1));
                if (fieldInfo == null)
                {
                    throw new Exception(string.Format("RoutingHandler: {0} - Undefined enum field for DisabledValue: {1}",
                        Name, DisabledValue));
                }
                m_DisabledNumber = Convert.ToInt32(fieldInfo.GetRawConstantValue());
            }
        }

        public override void Init()
        {
        }

        public void EnableRoute(bool arg)
        {
            // Does nothing if Bind did not run or the optional hardware was absent.
            if ((m_SetMethod != null) && (m_RoutingObject != null))
            {
                if (arg)
                {
                    // The target method receives the boxed integer as its only argument.
                    m_SetMethod.Invoke(m_RoutingObject, new object[] { m_EnabledNumber });
                }
                else
                {
                    m_SetMethod.Invoke(m_RoutingObject, new object[] { m_DisabledNumber });
                }
            }
        }
    }
}
