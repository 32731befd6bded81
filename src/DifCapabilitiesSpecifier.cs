/*   
 * This class describes a IF capabilities instance at configuration time. It is used to find the right capabilities instance from the hardware registry. 
 * For example, seeding a table of flatness fiterlers may impact more than one IF capabilities instance 
 * with different IFTypes and extended frequency bands. A DifCapabilities specifier can be used to 
 * identify the right instance in the hardware registry without additional application or context knowledge.
 * * */
using System;
using System.Linq;
using Agilent.PhysCap;
using Agilent.Physics;

namespace HADS
{
    public class DifCapabilitiesSpecifier
    {
        private IFTypes m_IfType;
        private Type m_ContainerType;
        private bool m_ExtendIfFlatness;

        public DifCapabilitiesSpecifier(IFTypes type)
        {
            Build(type, false );
        }

        public DifCapabilitiesSpecifier(IFTypes type, bool extendIfFlatness)
        {
            Build(type, extendIfFlatness);
        }

        /// <summary>
        /// Default is normalized to EvenOptions, so a specifier built with Default matches
        /// EvenOptions containers.
        /// </summary>
        private void Build(IFTypes type, bool extendIfFlatness)
        {
            if (type == IFTypes.Default)
                type = IFTypes.EvenOptions;

            m_IfType = type;
            m_ContainerType = typeof(DifCapabilitiesContainer);
            m_ExtendIfFlatness = extendIfFlatness;
        }

        /// <summary>
        /// IF type is compared by its enum name against the container's string. The exact runtime
        /// type must be DifCapabilitiesContainer, so subclasses such as
        /// SweptDifCapabilitiesContainer never match. The flatness flag must also be equal.
        /// </summary>
        public bool Matches(DifCapabilitiesContainer dif)
        {
            if ((string.Equals(dif.IFType, m_IfType.ToString()))
                && (dif.GetType()==m_ContainerType)
                && (dif.ExtendIfFlatness == m_ExtendIfFlatness))
                return true;

            return false;
        }
    }
}
