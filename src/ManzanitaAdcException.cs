using System;

namespace HADS
{
    /// <summary>Represents errors that occur during ManzanitaAdc execution.</summary>
    public class ManzanitaAdcException : Exception
    {
        /// <summary>Initializes a new instance of the ManzanitaAdcException class with a specified error message.</summary>
        public ManzanitaAdcException(String message)
            : base(message)
        {
        }
    }
}
