/*
 * Merges the active channel filter specs (custom, standard shape and zero span) into one custom
 * filter and limits it to at most 256 taps. Each pass starts with Reset, which clears the check
 * list and moves the current implementing owner into m_lastImplemented. SetChannelSettings or
 * AddChannelSettings then registers the specs wanted this pass. CalculateFilter drops any spec not
 * registered since Reset and recombines only when something changed. SetImplemented(true, owner)
 * calculates, records the owner and clears m_resetCalled, so a spec not already held makes
 * AddFilterSpec throw until the next Reset. The combined result is built in reused buffers, so
 * callers see the same objects across passes.
 */
using System;
using System.Collections.Generic;
using Agilent.Physics;
using Agilent.CommonBaseband.HWControl;

namespace HADS
{
    public class FeldsparFilterEnsemble
    {
        #region Declarations

        /// <summary>
        /// Upper limit on taps in the filter returned by CalculateFilter; LimitTaps trims anything
        /// longer around its delay.
        /// </summary>
        const int MaxChannelFilterTaps = 256;
        /// <summary>
        /// Buffer length in doubles: room for a 256-tap filter stored as two values per tap when it
        /// is complex.
        /// </summary>
        const int MaxChannelFilterSize = 512;

        /// <summary>
        /// Specs currently combined into the ensemble; membership is by reference, since each shape
        /// reuses one spec object.
        /// </summary>
        private List<IFilterSpec> m_filters = new List<IFilterSpec>();
        /// <summary>
        /// Specs registered since the last Reset; CalculateFilter removes any spec in m_filters
        /// missing from this list.
        /// </summary>
        private List<IFilterSpec> m_filterCheckList = new List<IFilterSpec>();

        CustomFilterSpec m_custom;
        StandardFilterSpec m_standard;

        /// <summary>
        /// Result of the last combination; Filter.Combine may replace this reference, so the object
        /// handed out can change after a recombination.
        /// </summary>
        CustomFilterSpec m_lastFilterSpec;
        ZeroSpanChannelFilterSpec m_zeroSpanSpec;

        double[] m_lastFilter;

        /// <summary>
        /// Set whenever the spec set or a spec's contents change; CombineEnsemble recomputes only
        /// while it is true.
        /// </summary>
        bool m_stale = false;
        bool m_resetCalled = false;
        /// <summary>
        /// Object that implemented the filter in the current pass, compared by reference.
        /// </summary>
        Object m_implemented = null;
        /// <summary>
        /// Owner from the previous pass; it is set to null on every change so NeverBeenImplemented
        /// reports true after the filter changes.
        /// </summary>
        Object m_lastImplemented = null;

        #endregion

        public FeldsparFilterEnsemble()
        {
            m_lastFilterSpec = new CustomFilterSpec();
            m_lastFilter = new double[MaxChannelFilterSize];
            m_lastFilterSpec.Coef = m_lastFilter;

            m_custom = new CustomFilterSpec();
            m_custom.Coef = new double[MaxChannelFilterSize];

            m_standard = new StandardFilterSpec();

            m_zeroSpanSpec = new ZeroSpanChannelFilterSpec();
        }



        public CustomFilterSpec Filter
        {
            get 
            {
                return m_lastFilterSpec;
            }
        }

        public void SetChannelSettings(double alpha, double bw,
                                       ChannelFilterShapeEnum shape, int tapCount,
                                       Filter.FilterModes mode, double delay,
                                       double[] coefs)
        {
            // Reset comes first so that a spec not yet in the ensemble can be added without
            // AddFilterSpec throwing.
            Reset();
            AddChannelSettings(alpha, bw, shape, tapCount, mode, delay, coefs);
        }

        public void AddChannelSettings(double alpha, double bw,
                                       ChannelFilterShapeEnum shape, int tapCount,
                                       Filter.FilterModes mode, double delay,
                                       double[] coefs)
        {
            // NONE adds nothing, so the shape drops out at the next CalculateFilter unless
            // something else registers it.
            if (shape != ChannelFilterShapeEnum.NONE)
            {
                bool changed;
                /////////////////////////////////////
                //use of custom filter is preferred
                if (shape == ChannelFilterShapeEnum.CUSTOM)
                {
                    // The stored custom spec is rewritten only when mode, tap count, delay or
                    // coefficients differ, so an identical request leaves the ensemble fresh.
                    changed = !Equals(m_custom, mode, tapCount, delay, coefs);
                    if (changed)
                    {
                        m_custom.Mode = mode;
                        m_custom.TapCount = tapCount;
                        m_custom.Delay = delay;
                        coefs.CopyTo(m_custom.Coef, 0);
                    }
                    AddFilterSpec(m_custom, changed);
                }
                /////////////////////////////////////
                //use zero span if zero span ckt.
                else if (shape == ChannelFilterShapeEnum.ZEROSPAN)
                {
                    //always send up the zero span thinking the ckt is very dynamic, zero span 1 tap can change every measurement
                    AddFilterSpec(m_zeroSpanSpec, true);
                }
                else
                {
                    Filter.FilterShapes filtershape = GetFilterShapeSetting(shape);

                        // Delay is not part of this comparison because it follows from tapCount: 8
                        // taps give ceil(3.5) = 4 and 9 taps give 4.
                        changed = !Equals(m_standard, alpha, bw, filtershape, tapCount, mode);
                        if (changed)
                        {
                            m_standard.Alpha = alpha;
                            m_standard.Bandwidth = bw;
                            m_standard.Delay = Math.Ceiling((tapCount - 1) / 2.0);
                            m_standard.Shape = filtershape;
                            m_standard.TapCount = tapCount;
                            m_standard.Mode = mode;
                        }
                        AddFilterSpec(m_standard, changed);
                }
            }
        }

        public void AddFilterSpec(IFilterSpec filter, bool changed)
        {
            if (filter != null)
            {
                // A spec not yet held is a change even when the caller passed changed as false.
                if (!m_filters.Contains(filter))
                {
                    // Only new specs need a prior Reset; a spec already held can be re-registered
                    // at any time.
                    if (!m_resetCalled)
                    {
                        throw new FeldsparFilterEnsembleException("FeldsparFilterEnsemble::AddFilterSpec -- Reset the filter ensemble " +
                            "before you add a filter spec, or else your filter will become corrupt.");
                    }
                    m_filters.Add(filter);
                    changed = true;
                }
                if (changed)
                {
                    m_stale = true;
                    m_lastImplemented = null;
                }

                // keep track of all filters seen this time around, so that we can remove ones that aren't
                // needed anymore (ie if we previously had x displayed, now only want y displayed).
                if (!m_filterCheckList.Contains(filter))
                {
                    m_filterCheckList.Add(filter);
                }
            }
        }

        /// <summary>
        /// Forces the next CalculateFilter to recombine and makes NeverBeenImplemented report true.
        /// </summary>
        public void Invalidate()
        {
            m_stale = true;
            m_lastImplemented = null;
        }

        public CustomFilterSpec CalculateFilter()
        {
            if (!m_resetCalled)
            {
                throw new FeldsparFilterEnsembleException("FeldsparFilterEnsemble::CalculateFilter -- Reset the filter ensemble " +
                    "before you call calculate filter, or else your filters will become corrupt.");
            }

            if (m_filters.Count > 0)
            {
                // see if there are any filters in the collection that we haven't seen
                // this time around, and so should be removed from the filter ensemble.
                List<IFilterSpec> unwanted = new List<IFilterSpec>();
                // Unwanted specs are collected first and removed afterwards, so m_filters is not
                // changed while it is being indexed.
                for (int x = 0; x < m_filters.Count; x++)
                {
                    if (!m_filterCheckList.Contains(m_filters[x]))
                    {
                        unwanted.Add(m_filters[x]);
                    }
                }
                for (int x = 0; x < unwanted.Count; x++)
                {
                    RemoveFilterSpec(unwanted[x]);
                }
            }

            return LimitTaps(CombineEnsemble(), MaxChannelFilterTaps);
        }


        public void Reset()
        {
            // save the current implementation owner, and reset it
            m_lastImplemented = m_implemented;
            // Clearing the owner lets CanBeImplemented accept any object until SetImplemented
            // records a new one.
            m_implemented = null;

            // clear out the check list, since we don't need all of them added every reset
            m_filterCheckList.Clear();
            m_resetCalled = true;
        }


        public bool CanBeImplemented(Object value)
        {
            // True when no object has implemented the filter this pass, or when value is the
            // object that did.
            return (m_implemented == value) || (m_implemented == null);
        }

        public bool NeverBeenImplemented()
        {
            // If the same owner implements two passes with no change in between, this returns
            // false; any change nulls m_lastImplemented and so gives true.
            if (m_lastImplemented != null)
            {
                //just compare the references
                return !(m_lastImplemented == m_implemented);
            }
            return true;
        }

        public void SetImplemented(Boolean set, Object value)
        {
            if (set)
            {
                // Calculated before the owner is recorded, so the filter that owner uses reflects
                // this pass's specs.
                CalculateFilter();
                m_implemented = value;
                // Clearing this flag makes further new specs throw until Reset starts another
                // pass.
                m_resetCalled = false;
            }
        }

        /// <summary>
        /// Maps the channel shape enum to the hardware filter shape; NONE and any value not listed
        /// map to FilterShapes.None.
        /// </summary>
        public static Filter.FilterShapes GetFilterShapeSetting(ChannelFilterShapeEnum arg)
        {
            Filter.FilterShapes filtershape;

            switch (arg)
            {
                case ChannelFilterShapeEnum.CUSTOM:
                    filtershape = Agilent.CommonBaseband.HWControl.Filter.FilterShapes.Custom;
                    break;
                case ChannelFilterShapeEnum.GAUSSIAN:
                    filtershape = Agilent.CommonBaseband.HWControl.Filter.FilterShapes.Gaussian;
                    break;
                case ChannelFilterShapeEnum.RAISEDCOSINE:
                    filtershape = Agilent.CommonBaseband.HWControl.Filter.FilterShapes.RaisedCosine;
                    break;
                case ChannelFilterShapeEnum.ROOTCOSINE:
                    filtershape = Agilent.CommonBaseband.HWControl.Filter.FilterShapes.RootCosine;
                    break;
                case ChannelFilterShapeEnum.ROOTSHORTNYQUIST:
                    filtershape = Agilent.CommonBaseband.HWControl.Filter.FilterShapes.RootShortNyquist;
                    break;
                case ChannelFilterShapeEnum.SHORTNYQUIST:
                    filtershape = Agilent.CommonBaseband.HWControl.Filter.FilterShapes.ShortNyquist;
                    break;
                case ChannelFilterShapeEnum.PULSE:
                    filtershape = Agilent.CommonBaseband.HWControl.Filter.FilterShapes.Pulse;
                    break;
                case ChannelFilterShapeEnum.ZEROSPAN:
                    filtershape = Agilent.CommonBaseband.HWControl.Filter.FilterShapes.ZeroSpan;
                    break;
                default:
                    filtershape = Agilent.CommonBaseband.HWControl.Filter.FilterShapes.None;
                    break;
            }

            return filtershape;
        }

        private void RemoveFilterSpec(IFilterSpec filter)
        {
            if (filter != null)
            {
                if (m_filters.Contains(filter))
                {
                    m_filters.Remove(filter);
                    m_stale = true;
                    m_lastImplemented = null;
                }
            }
        }

        /// <summary>
        /// Compares the stored custom spec with a request; coefficients are checked only after
        /// mode, tap count and delay match.
        /// </summary>
        private static bool Equals(CustomFilterSpec filter, Filter.FilterModes mode, int tapCount, double delay, double[] coef)
        {
            bool isEquals = ((filter.Mode == mode) 
                && (filter.TapCount == tapCount) 
                && (filter.Delay == delay));

            if (isEquals) //only do this check if we haven't already proven the filters aren't equal
            {
                // Complex filters hold two values per tap: 5 complex taps compare 10 coefficients,
                // and 5 real taps compare 5.
                int count = tapCount * (mode == Agilent.CommonBaseband.HWControl.Filter.FilterModes.Complex ? 2 : 1);
                for (int i = 0; i < count; i++)
                {
                    if (filter.Coef[i] != coef[i])
                    {
                        isEquals = false;
                        break;
                    }
                }
            }
            return isEquals;
        }

        private static bool Equals(StandardFilterSpec filter, double alpha, double bw, Filter.FilterShapes shape, int tapCount, Filter.FilterModes mode)
        {
            return ((filter.Alpha == alpha)
                && (filter.Bandwidth == bw)
                && (filter.Shape == shape)
                && (filter.TapCount == tapCount)
                && (filter.Mode == mode));
        }

        private CustomFilterSpec CombineEnsemble()
        {
            if (m_stale)
            {
                // With no specs left the result keeps zero taps and its old coefficients.
                m_lastFilterSpec.TapCount = 0;
                if (m_filters.Count > 0)
                {
                    m_lastFilterSpec.Delay = m_filters[0].Delay;
                    m_lastFilterSpec.TapCount = m_filters[0].TapCount;
                    m_lastFilterSpec.Mode = m_filters[0].Mode;

                    // The buffer is cleared so that values beyond the first spec's time
                    // coefficients are zero.
                    Array.Clear(m_lastFilter, 0, MaxChannelFilterSize);
                    m_filters[0].GetTimeCoef(m_lastFilter);
                    m_lastFilterSpec.Coef = m_lastFilter;

                    // Each remaining spec is folded into the running result in list order.
                    for (int x = 1; x < m_filters.Count; x++)
                    {
                        m_lastFilterSpec = Agilent.CommonBaseband.HWControl.Filter.Combine(m_lastFilterSpec, m_filters[x]);
                    }
                }

                m_stale = false;
            }
            return m_lastFilterSpec;
        }

        private CustomFilterSpec LimitTaps(CustomFilterSpec filter, int maxTaps)
        {
            if ((filter != null) && (filter.TapCount > maxTaps))
            {
                // so the min and max index of the filter we're interested
                // however, if it's complex, (1, 1) would correspond to FIR reals(2) & imags (3)
                int startIndex = Math.Max(0, (int)filter.Delay - (maxTaps + 1) / 2);
                int stopIndex = Math.Min(filter.TapCount, startIndex + maxTaps);

                // save the size and delay
                int size = stopIndex - startIndex;
                double newDelay = filter.Delay - startIndex;
                
                // adjust for in-phase is second
                if (filter.Mode != Agilent.CommonBaseband.HWControl.Filter.FilterModes.Real)
                {
                    // For a complex filter the same case copies values 44 through 555 of the
                    // stored coefficients.
                    startIndex *= 2;
                    stopIndex *= 2;
                }

                double[] oldCoef = filter.Coef;
                double[] newCoef = m_lastFilter;
                // Copying forward also works when oldCoef is m_lastFilter itself, since the target
                // index j never exceeds the source index i.
                for (int i = startIndex, j = 0; i < stopIndex; i++, j++)
                {
                    newCoef[j] = oldCoef[i];
                }

                filter.Coef = newCoef;
                filter.TapCount = size;
                filter.Delay = newDelay;
            }
            return filter;
        }
    }

    /// <summary>
    /// Thrown when specs are added or a filter is calculated without a Reset starting the pass.
    /// </summary>
    public class FeldsparFilterEnsembleException : System.Exception
    {
        public FeldsparFilterEnsembleException(string msg)
            : base(msg)
        {
        }
    } 
}
