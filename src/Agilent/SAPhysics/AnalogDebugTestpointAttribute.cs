using System;

namespace Agilent.SAPhysics
{
    /// <summary>
    /// Marks an analog debug test point with a name.
    /// </summary>
    public class AnalogDebugTestpointAttribute : Attribute
    {
        private string m_Name;

        /// <summary>
        /// The name is stored as given, and null is not rejected.
        /// </summary>
        public AnalogDebugTestpointAttribute(string name)
        {
            m_Name = name;
        }

        public string Name
        {
            get { return m_Name; }
        }
    }
}
