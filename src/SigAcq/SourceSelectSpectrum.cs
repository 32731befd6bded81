using System;

namespace HADS.SigAcq
{
    /// <summary>
    /// The source that a list sequence's spectrum is measured from, by name (e.g. "NOISE" for the
    /// noise source). The list-sequence generator scales its powers for the input attenuation
    /// unless the NOISE source is selected.
    /// </summary>
    public class SourceSelectSpectrum
    {
        string m_Source = null;

        /// <summary>The name of the selected source (none until one is selected).</summary>
        public string Source
        {
            get { return m_Source; }
            set { m_Source = value; }
        }

        /// <summary>Whether the source of that name (compared without case) is the selected one.</summary>
        public bool IsSelected(string source)
        {
            return string.Equals(m_Source, source, StringComparison.OrdinalIgnoreCase);
        }
    }
}
