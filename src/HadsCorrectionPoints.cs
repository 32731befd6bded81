using System;
using System.Collections;
using System.Collections.Generic;

namespace HADS
{
    /// <summary>
    /// The entire set of correction points (bare minimum of exposed
    /// properties with bare minimum of methods)
    /// </summary>
    public class CorrectionPoints : IEnumerable<CorrectionPoint>
    {
        /// <summary>
        /// Container for frequency points
        /// </summary>
        private IList<double> m_FrequencyPoints;
        /// <summary>
        /// Container for amplitude points
        /// </summary>
        private IList<double> m_AmplitudePoints;

        /// <summary>
        /// Parameterized Constructor
        /// </summary>
        /// <param name="freqPoints">points of frequency</param>
        /// <param name="ampPoints">points of amplitude</param>
        /// <exception cref="System.ArgumentException">If parameter is null or two container has different lengths.</exception>
        public CorrectionPoints(IList<double> freqPoints, IList<double> ampPoints)
        {
            // Equal length is checked only here. Index i of each list pairs one frequency with one
            // amplitude.
            if ((freqPoints == null) || (ampPoints == null) || (freqPoints.Count != ampPoints.Count))
            {
                throw new ArgumentException("Arguments must be non-null and have the same length");
            }

            // The lists are kept by reference, not copied, so edits made through CorrectionPoint
            // setters or by the caller show up in both the lists and this set.
            m_FrequencyPoints = freqPoints;
            m_AmplitudePoints = ampPoints;
        }

        /// <summary>
        /// frequency in getter
        /// </summary>
        public IList<double> Frequency
        {
            get
            {
                return m_FrequencyPoints;
            }
        }

        /// <summary>
        /// Amplitude in getter
        /// </summary>
        public IList<double> Amplitude
        {
            get
            {
                return m_AmplitudePoints;
            }
        }

        /// <summary>
        /// Provides an enumerator for traversing the points
        /// </summary>
        /// <returns></returns>
        public IEnumerator<CorrectionPoint> GetEnumerator()
        {
            // Each step yields a fresh CorrectionPoint over the same shared lists, so a point kept
            // from an earlier step still reads and writes live data. Empty lists yield nothing.
            for (int i = 0; i < m_FrequencyPoints.Count; i++)
            {
                yield return new CorrectionPoint(m_FrequencyPoints, m_AmplitudePoints, i);
            }
        }

        /// <summary>
        /// non generic IEnumerable required by IEnumerable contract
        /// Provides an enumerator for traversing the points
        /// </summary>
        /// <returns></returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            for (int i = 0; i < m_FrequencyPoints.Count; i++)
            {
                yield return new CorrectionPoint(m_FrequencyPoints, m_AmplitudePoints, i);
            }
        }
    }
    
    /// <summary>
    /// A single point in the HADS correction.
    /// </summary>
    public class CorrectionPoint : IEnumerator
    {
        /// <summary>
        /// Container for Frequency points
        /// </summary>
        private IList<double> m_FrequencyPoints;
        /// <summary>
        /// Container for Amplitude points
        /// </summary>
        private IList<double> m_AmplitudePoints;
        /// <summary>
        /// index of current point
        /// </summary>
        private int m_CurrentIndex;
        /// <summary>
        /// Contructor
        /// </summary>
        /// <param name="freqPoints">Points of frequency</param>
        /// <param name="ampPoints">Points of amplitude</param>
        /// <param name="currentIndex">index of current point</param>
        public CorrectionPoint(IList<double> freqPoints, IList<double> ampPoints, int currentIndex)
        {
            if ((freqPoints == null) || (ampPoints == null) || (freqPoints.Count != ampPoints.Count))
            {
                throw new ArgumentException("Arguments must be non-null and have the same length");
            }
            else if ((currentIndex < 0) || (currentIndex >= freqPoints.Count))
            {
                throw new ArgumentOutOfRangeException();
            }

            m_FrequencyPoints = freqPoints;
            m_AmplitudePoints = ampPoints;
            m_CurrentIndex = currentIndex;
        }
        /// <summary>
        /// Frequency in getter/setter
        /// </summary>
        public double Frequency
        {
            get
            {
                return m_FrequencyPoints[m_CurrentIndex]; 
            }
            set
            {
                // The setter writes into the shared list, so the owning CorrectionPoints sees the
                // change.
                m_FrequencyPoints[m_CurrentIndex] = value;
            }
        }

        /// <summary>
        /// Amplitude in getter/setter
        /// </summary>
        public double Amplitude
        {
            get
            {
                return m_AmplitudePoints[m_CurrentIndex]; 
            }
            set
            {
                m_AmplitudePoints[m_CurrentIndex] = value;
            }
        }

        /// <summary>
        /// Getter, which checks if the point is the first
        /// </summary>
        public bool IsFirst
        {
            get 
            {
                return m_CurrentIndex == 0;
            }
        }

        /// <summary>
        /// Getter, which checks if the point is the last one
        /// </summary>
        public bool IsLast
        {
            get
            {
                // The index is compared against the frequency count only, relying on the
                // equal-length rule checked at construction.
                return m_CurrentIndex == (m_FrequencyPoints.Count - 1);
            }
        }

        /// <summary>
        /// Gets an interpolated amplitude value at the specified frequency
        /// </summary>
        /// <param name="freq">The frequency to interpolate</param>
        /// <returns>The interpolated amplitude</returns>
        public double AmplitudeAt(double freq)
        {
            // Interpolation runs between the previous point and this one, so the first point has
            // no segment and frequencies above this point are rejected rather than extrapolated.
            if ((m_CurrentIndex == 0) || (freq > m_FrequencyPoints[m_CurrentIndex]) || (freq < m_FrequencyPoints[m_CurrentIndex - 1]))
            {
                // Don't try anything with extrapolation, ever
                throw new ArgumentOutOfRangeException();
            }

            // Equal neighbouring frequencies would make the range below zero-width and divide by
            // zero, so this point's amplitude is returned instead.
            if (m_FrequencyPoints[m_CurrentIndex] == m_FrequencyPoints[m_CurrentIndex - 1])
            {
                // Identical consecutive points - ignore interpolation
                return m_AmplitudePoints[m_CurrentIndex];
            }

            double range = m_FrequencyPoints[m_CurrentIndex] - m_FrequencyPoints[m_CurrentIndex - 1];
            double ratio = (freq - m_FrequencyPoints[m_CurrentIndex - 1]) / range;

            // This is a linear blend of the two neighbouring amplitudes. For example, with points
            // (100, 2.0) and (200, 4.0) and freq 150, the ratio is 0.5 and the result is 2.0*0.5 +
            // 4.0*0.5 = 3.0.
            return m_AmplitudePoints[m_CurrentIndex - 1] * (1 - ratio) + m_AmplitudePoints[m_CurrentIndex] * ratio;

        }

        /// <summary>
        /// Call this to reset current point to the beginning of points
        /// </summary>
        public void Reset()
        {
            // After Reset, Current is the first point straight away; MoveNext then moves to the
            // second point.
            m_CurrentIndex = 0;
        }
        /// <summary>
        /// Call this to make current index point to the next one
        /// </summary>
        /// <returns>True if current index is in the range of points, otherwise false</returns>
        public bool MoveNext()
        {
            // The index never passes the last point. At the end it stays there and returns false,
            // so Current stays usable afterwards.
            if (m_CurrentIndex < (m_FrequencyPoints.Count - 1))
            {
                m_CurrentIndex++;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Getter returns current
        /// </summary>
        public object Current
        {
            get
            {
                // The same object is returned every time, so MoveNext changes what earlier Current
                // results refer to.
                return this;   
            }
        }
    }
}
