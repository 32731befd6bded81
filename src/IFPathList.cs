/*
 * XML-serialisable list of IF paths for flatness keys; FlatnessPieces turns each entry into one IF
 * key.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace HADS
{
    public class IFPathList
    {
        /// <summary>
        /// Each repeated IFPath element maps straight to one list item, with no wrapping list
        /// element.
        /// </summary>
        [XmlElement("IFPath")]
        public List<FlatnessIFPath> PathList = new List<FlatnessIFPath>();
    }

    public class FlatnessIFPath
    {
        public int MAtten
        {
            get;
            set;
        }

        /// <summary>
        /// Must match an IFTypes member name exactly, or BuildIFPiece reports an error and skips
        /// the path.
        /// </summary>
        public string Name
        {
            get;
            set;
        }
    }
}
