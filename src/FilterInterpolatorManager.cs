/*
 * Keeps a set of filter interpolators described by one calibration file and uses them to predict
 * unmeasured filter states from measured ones. Init, or a change of the interpolator count
 * arriving through the subscription made in Bind, reads a fixed header and then one four-value
 * entry per interpolator. The type code in each entry picks the class, and each constructor reads
 * its own data block through a shared offset passed by ref. The state-list, interpolation and
 * fitting methods divide the state count by the zone count and give that zone size to each
 * interpolator first. Fitted and tested errors feed a cached maximum that is written back and
 * judged against the error budget.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Agilent.CommonBaseband.HWControl;
using Mapack;
using Agilent.SA.BackusDsp;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.CommonBaseband.DspLib;

namespace HADS
{
    public class FilterInterpolatorManager: LogicalMeasHW
    {
        /// <summary>
        /// Indices of the header values in the cal file's flat array of doubles; indices 12 to 20
        /// are not read, and the first interpolator entry starts at 21.
        /// </summary>
        private class CalFileHeader
        {
            public const int TimeAndTempIntervalIndex  = 0;
            public const int TimeStampYear             = 1;
            public const int TimeStampMonth            = 2;
            public const int TimeStampDay              = 3;
            public const int TimeIntervalDays          = 4;
            public const int NumberOfInterpolators     = 5;
            public const int MaxError                  = 6;
            public const int ErrorBudget               = 7;
            public const int Zones                     = 8;
            public const int HighestSNRZone            = 9;
            public const int HighestSNROffset          = 10;
            public const int AverageAdjust             = 11;
            public const int Reserved1                 = 12;
            public const int Reserved2                 = 13;
            public const int Reserved3                 = 14;
            public const int Reserved4                 = 15;
            public const int Reserved5                 = 16;
            public const int Reserved6                 = 17;
            public const int Reserved7                 = 18;
            public const int Reserved8                 = 19;
            public const int Reserved9                 = 20;
            public const int FirstInterpolatorEntry    = 21;
        };
        /// <summary>
        /// Offsets within one interpolator entry: the type code at 0, three unused slots, and a
        /// stride of four to the next entry.
        /// </summary>
        private class InterpolatorEntryOffset
        {
            public const int Type         = 0;
            public const int Reserved1    = 1;
            public const int Reserved2    = 2;
            public const int Reserved3    = 3;
            public const int NextEntry    = 4;
        };

        enum InterpolateType { Linear = 0, Ratio = 1 };

        /// <summary>
        /// Name of the cal file that Bind, Init and the write-backs look up, so it has to be set
        /// before Bind or Init is called.
        /// </summary>
        public string m_CalTable;
        private int m_timeStampYear;
        private int m_timeStampMonth;
        private int m_timeStampDay;
        /// <summary>
        /// How long after the stored date the coefficients still count as current for Healthy.
        /// </summary>
        private TimeSpan m_timeInterval;
        private IFilterInterpolator[] m_interpolators;
        private double m_maxError;
        private double m_errorBudget;
        private int m_zones;
        private int m_highestSNRZone;
        private int m_highestSNROffset;
        private int m_averageAdjust;
        /// <summary>
        /// False while the interpolator array is being rebuilt and true once every entry has a
        /// constructed interpolator; an unknown type code throws and leaves it false.
        /// </summary>
        private bool m_valid;

        public FilterInterpolatorManager()
        {
            m_valid = false;
        }

        public bool Valid { get { return m_valid; } }
        /// <summary>
        /// True whenever the error budget is zero or negative; otherwise the stored date must be no
        /// older than the interval and the maximum error strictly below the budget. For example, a
        /// date 10 days old with a 30-day interval, error 0.1 and budget 0.2 is healthy, while an
        /// error of 0.2 is not.
        /// </summary>
        public bool Healthy
        {
            get
            {
                // The stored year, month and day must form a valid date, or the DateTime
                // constructor throws, as it does when all three are still zero before Init or a
                // change event has set them.
                TimeSpan diff = DateTime.Today - new DateTime(m_timeStampYear, m_timeStampMonth, m_timeStampDay);
                return m_errorBudget <= 0 || (diff <= m_timeInterval && m_maxError < m_errorBudget);
            }
        }
        public double Error { get { return m_maxError; } }
        public double ErrorBudget { get { return m_errorBudget; } }
        public int AverageAdjust { get { return m_averageAdjust; } }
        /// <summary>
        /// Subscribes to item changes of the cal file so that later edits to single values reach
        /// CalFileChanged; if the lookup does not yield a BasicCalFile, no subscription is made.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            BasicCalFile isEvmTempAvg = AlignDataFactory.Instance.GetCalFile(m_CalTable) as BasicCalFile;
            if (isEvmTempAvg != null)
            {
                // Subscribe to changes.
                isEvmTempAvg.ItemChanged += CalFileChanged;
            }
        }
        public override void Init()
        {
            BasicCalFile interpCalFile = AlignDataFactory.Instance.GetCalFile(m_CalTable) as BasicCalFile;

            m_timeStampYear = (int)interpCalFile[CalFileHeader.TimeStampYear];
            m_timeStampMonth = (int)interpCalFile[CalFileHeader.TimeStampMonth];
            m_timeStampDay = (int)interpCalFile[CalFileHeader.TimeStampDay];
            m_timeInterval = TimeSpan.FromDays(interpCalFile[CalFileHeader.TimeIntervalDays]);
            int numInterpolators = (int)interpCalFile[CalFileHeader.NumberOfInterpolators];
            InterpolateType type2;
            int i = 0;

            m_valid = false;
            m_interpolators = new IFilterInterpolator[numInterpolators];
            i = CalFileHeader.FirstInterpolatorEntry;

            // skip reserved data
            int tableOffset = i + m_interpolators.Length * InterpolatorEntryOffset.NextEntry;
            
            // Data blocks start right after the entry table: with two interpolators the entries
            // sit at 21 and 25 and the first block at 29. Each constructor advances tableOffset
            // past its own block, so the next block starts where the last one ended.
            for(int j=0; j < m_interpolators.Length; j++)
            {
                // The type code comes from the entry, not the data block; any code other than 0 or
                // 1 stops loading with an exception.
                type2 = (InterpolateType)(int)interpCalFile[i];
                switch (type2)
                {
                    case InterpolateType.Linear:
                        m_interpolators[j] = new FilterLinearInterpolator(m_CalTable, ref tableOffset);
                        break;
                    case InterpolateType.Ratio:
                        m_interpolators[j] = new FilterRatioInterpolator(m_CalTable, ref tableOffset);
                        break;
                    default:
                        throw new Exception(string.Format("FilterInterpolatorManager: encountered an unknown filter type.  Cal file-{0} maybe corrupted.", m_CalTable));
                }
                i += InterpolatorEntryOffset.NextEntry;
            }
            m_valid = true;
            m_maxError = interpCalFile[CalFileHeader.MaxError];
            m_errorBudget = interpCalFile[CalFileHeader.ErrorBudget];
            // cached values to allow the recals to be dynamic
            m_zones = (int)interpCalFile[CalFileHeader.Zones];
            m_highestSNRZone = (int)interpCalFile[CalFileHeader.HighestSNRZone];
            m_highestSNROffset = (int)interpCalFile[CalFileHeader.HighestSNROffset];
            m_averageAdjust = (int)interpCalFile[CalFileHeader.AverageAdjust];
        }
        /// <summary>
        /// Maps the stored zone and offset of the highest-SNR state to an absolute state index.
        /// With 64 states and 4 zones the zone size is 16, so zone 2 with offset 3 gives 35.
        /// Integer division truncates, and a zone count of zero throws DivideByZeroException.
        /// </summary>
        public int GetHighestSNRState(int numStates)
        {
            return (numStates/m_zones)*m_highestSNRZone + m_highestSNROffset;
        }
        /// <summary>
        /// Returns the states that must be measured: every index from 0 to numStates - 1 except
        /// those some interpolator will produce. For example, with 8 states and outputs {3, 5} the
        /// result is {0, 1, 2, 4, 6, 7}. The linear interpolator leaves its worst-error state out
        /// of its outputs, so that state stays in this list and can be measured for
        /// CheckTestStates.
        /// </summary>
        public int[] GetRequiredStates(int numStates)
        {
            List<int> ret = new List<int>();
            IEnumerator numIter = m_interpolators.GetEnumerator();
            int zoneSize = numStates/m_zones;

            for (int i = 0; i < numStates; i++)
            {
                ret.Add(i);
            }

            while (numIter.MoveNext())
            {
                IFilterInterpolator interpolator = numIter.Current as IFilterInterpolator;

                // SetZoneSize has to precede GetOutputStates, since the linear interpolator builds
                // its absolute state lists there.
                interpolator.SetZoneSize(zoneSize);

                foreach (int outputStates in interpolator.GetOutputStates())
                {
                    if (ret.Contains(outputStates))
                    {
                        ret.Remove(outputStates);
                    }
                }
            }
            return ret.ToArray();
        }
        /// <summary>
        /// Union of all interpolators' output states in first-seen order, each listed once even
        /// when two interpolators name the same state.
        /// </summary>
        public int[] GetOutputStates(int numStates)
        {
            List<int> ret = new List<int>();
            IEnumerator numIter = m_interpolators.GetEnumerator();
            int zoneSize = numStates/m_zones;

            while (numIter.MoveNext())
            {
                IFilterInterpolator interpolator = numIter.Current as IFilterInterpolator;

                interpolator.SetZoneSize(zoneSize);

                foreach (int outputStates in interpolator.GetOutputStates())
                {
                    if (!ret.Contains(outputStates))
                    {
                        ret.Add(outputStates);
                    }
                }
            }
            return ret.ToArray();
        }
        /// <summary>
        /// Interpolators run in array order on the same table, so one that reads a state written by
        /// an earlier interpolator sees the predicted values, not the measured ones.
        /// </summary>
        public void Interpolate(StepCalComplexResult[] stepCalFilterTable)
        {
            IEnumerator numIter = m_interpolators.GetEnumerator();
            int zoneSize = stepCalFilterTable.Length/m_zones;
            
            while (numIter.MoveNext())
            {
                IFilterInterpolator interpolator = numIter.Current as IFilterInterpolator;
                interpolator.SetZoneSize(zoneSize);
                interpolator.Interpolate(stepCalFilterTable);
            }
        }
        /// <summary>
        /// Fits only those interpolators whose output and input states all appear in measuredStates
        /// and skips the rest. The new maximum error is the largest error among the fitted
        /// interpolators alone, replacing the cached value instead of being combined with it. When
        /// nothing is fitted, the date and the file stay untouched and the previously cached error
        /// is returned.
        /// </summary>
        public double CreateCoeffs(StepCalComplexResult[] stepCalFilterTable, List<int> measuredStates, double Fs)
        {
            bool createdCoeffs = false;
            double maxError = 0.0;
            IEnumerator numIter = m_interpolators.GetEnumerator();
            int zoneSize = stepCalFilterTable.Length/m_zones;

            while (numIter.MoveNext())
            {
                IFilterInterpolator interpolator = numIter.Current as IFilterInterpolator;
                
                interpolator.SetZoneSize(zoneSize);

                List<int> calSetStates = interpolator.GetCoeffGenStates();
                bool sufficientMeasurements = true;

                for (int i = 0; i < calSetStates.Count; i++)
                {
                    if (!measuredStates.Contains(calSetStates[i]))
                    {
                        sufficientMeasurements = false;
                        break;
                    }
                }
                if(sufficientMeasurements)
                {
                    maxError = Math.Max(interpolator.CreateCoeffs(stepCalFilterTable, Fs), maxError);
                    createdCoeffs = true;
                }
            }

            if(createdCoeffs)
            {
                DateTime today = DateTime.Today;

                // update the time stamp
                m_timeStampYear = today.Year;
                m_timeStampMonth = today.Month;
                m_timeStampDay = today.Day;
                m_maxError = maxError;

                BasicCalFile interpCalFile = AlignDataFactory.Instance.GetCalFile(m_CalTable) as BasicCalFile;

                // update interpolator cal file
                interpCalFile[CalFileHeader.TimeStampYear]     = (double)m_timeStampYear;
                interpCalFile[CalFileHeader.TimeStampMonth]    = (double)m_timeStampMonth;
                interpCalFile[CalFileHeader.TimeStampDay]      = (double)m_timeStampDay;
                interpCalFile[CalFileHeader.MaxError]          = m_maxError;
                // Update is called once, after both these header writes and the blocks written by
                // the fitted interpolators during their own CreateCoeffs.
                interpCalFile.Update();
            }

            return m_maxError;     
        }
        /// <summary>
        /// With an error budget of zero or less no check runs and the result is true. Otherwise
        /// each interpolator compares its prediction of its test state with the measurement. The
        /// cached maximum only grows here, and the result judges the largest new error alone, so
        /// 0.15 against a budget of 0.2 passes even when the cached value is higher.
        /// </summary>
        public bool CheckTestStates(StepCalComplexResult[] stepCalFilterTable, double Fs)
        {
            bool valid = true;

            if (m_errorBudget > 0)
            {
                double maxError = 0.0;
                IEnumerator numIter = m_interpolators.GetEnumerator();
                int zoneSize = stepCalFilterTable.Length/m_zones;

                while (numIter.MoveNext())
                {
                    IFilterInterpolator interpolator = numIter.Current as IFilterInterpolator;

                    interpolator.SetZoneSize(zoneSize);
                    
                    maxError = Math.Max(interpolator.CheckTestStates(stepCalFilterTable, Fs), maxError);
                }
                if (maxError > m_maxError)
                {
                    m_maxError = maxError;
                    BasicCalFile interpCalFile = AlignDataFactory.Instance.GetCalFile(m_CalTable) as BasicCalFile;

                    // Only the item is set here; this method makes no Update call.
                    interpCalFile[CalFileHeader.MaxError] = m_maxError;
                }
                valid = maxError <= m_errorBudget;
            }
            return valid;
        }
        /// <summary>
        /// Wraps the single index and value of the event into the array form that
        /// CalFileItemChanged takes.
        /// </summary>
        private void CalFileChanged(object sender, CalFileChangedEventArgs e)
        {
            int[] indices = new int[1];
            double[] values = new double[1];

            indices[0] = e.Index;
            values[0] = e.Value;

            CalFileItemChanged(indices, values);
        }
        /// <summary>
        /// Mirrors one or more changed header items into the cached fields by index. Indices
        /// without a case, such as the unused slots, the entry table and the data blocks, are
        /// ignored.
        /// </summary>
        private void CalFileItemChanged(int[] indices, double[] values)
        {
            for (int i = 0; i < indices.Length; i++)
            {
                switch (indices[i])
                {
                    case CalFileHeader.TimeStampYear:
                        {
                            m_timeStampYear = (int)values[i];
                            break;
                        }
                    case CalFileHeader.TimeStampMonth:
                        {
                            m_timeStampMonth = (int)values[i];
                            break;
                        }
                    case CalFileHeader.TimeStampDay:
                        {
                            m_timeStampDay = (int)values[i];
                            break;
                        }
                    case CalFileHeader.TimeIntervalDays:
                        {
                            m_timeInterval = TimeSpan.FromDays(values[i]);
                            break;
                        }
                    // Same rebuild as in Init, but the count comes from the event value and the
                    // entry table is read from the file as it is now; the other header fields keep
                    // their cached values.
                    case CalFileHeader.NumberOfInterpolators:
                        {
                            BasicCalFile interpCalFile = AlignDataFactory.Instance.GetCalFile(m_CalTable) as BasicCalFile;
                            InterpolateType type2;
                            int j = 0;
                            m_valid = false;
                            int numInterpolators = (int)values[i];
                            m_interpolators = new IFilterInterpolator[numInterpolators];

                            j = CalFileHeader.FirstInterpolatorEntry;

                            // skip reserved data
                            int tableOffset = j + (m_interpolators.Length * InterpolatorEntryOffset.NextEntry);

                            for(int k=0; k < m_interpolators.Length; k++)
                            {
                                type2  = (InterpolateType)(int)interpCalFile[j];
                                switch (type2)
                                {
                                    case InterpolateType.Linear:
                                        m_interpolators[k] = new FilterLinearInterpolator(m_CalTable, ref tableOffset);
                                        break;
                                    case InterpolateType.Ratio:
                                        m_interpolators[k] = new FilterRatioInterpolator(m_CalTable, ref tableOffset);
                                        break;
                                    default:
                                        throw new Exception(string.Format("FilterInterpolatorManager: encountered an unknown filter type.  Cal file-{0} maybe corrupted.", m_CalTable));
                                }
                                j += InterpolatorEntryOffset.NextEntry;
                            }
                            m_valid = true;
                            break;
                        }
                    case CalFileHeader.MaxError:
                        {
                            m_maxError = values[i];
                            break;
                        }
                    case CalFileHeader.ErrorBudget:
                        {
                            m_errorBudget = values[i];
                            break;
                        }
                    case CalFileHeader.Zones:
                        {
                            m_zones = (int)values[i];
                            break;
                        }
                    case CalFileHeader.HighestSNRZone:
                        {
                            m_highestSNRZone = (int)values[i];
                            break;
                        }
                    case CalFileHeader.HighestSNROffset:
                        {
                            m_highestSNROffset = (int)values[i];
                            break;
                        }
                    case CalFileHeader.AverageAdjust:
                        {
                            m_averageAdjust = (int)values[i];
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
        }
    }
}
