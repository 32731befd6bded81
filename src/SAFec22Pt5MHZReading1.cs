/*
 * A subclass adding no members; its constructor does nothing extra.
 */
namespace HADS
{
    public class SAFec22Pt5MHZReading1 : SAFec22Pt5MHZReading
    {

        public SAFec22Pt5MHZReading1()
        {

        }

    }
}
