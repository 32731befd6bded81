/*
 * Caches input filter settings for two receiver channels and tracks per channel whether they
 * changed since last marked applied. Each setter compares with the stored value and sets stale
 * only on a real change. A caller reads the settings, programs the filter, then calls
 * SetStale(channel, false). Setters ignore channel numbers of 2 or more, and getters return fixed
 * defaults for them.
 */
using System;
using static Agilent.CommonBaseband.HWControl.Filter;

namespace HADS
{
    public class ReceiverInputFilter
    {
        private class ReceiverInputFilterSetting
        {
            public bool stale;
            public FilterShapes shape;
            public FilterModes mode;
            public double alpha;
            public double bandwidth;
            public double delay;
            public double[] taps;
            public int tapCount;
        }

        ReceiverInputFilterSetting[] settings;

        public ReceiverInputFilter()
        {
            settings = new ReceiverInputFilterSetting[2];
            for (int i = 0; i < settings.Length; i++)
            {
                settings[i] = new ReceiverInputFilterSetting();
                // Starting stale means the first update covers every channel even though all
                // fields still hold their defaults.
                settings[i].stale = true;
            }
        }

        public void SetShape(uint channel, FilterShapes shape)
        {
            // Assigning an equal value leaves stale untouched, so repeated identical settings do
            // not mark the channel stale.
            if (channel < settings.Length &&
                (settings[channel].shape != shape))
            {
                settings[channel].stale = true;
                settings[channel].shape = shape;
            }
        }

        public FilterShapes GetShape(uint channel)
        {
            if (channel < settings.Length)
                return settings[channel].shape;
            // Out-of-range channels read as shape 0, which GetOn treats as off.
            return 0;
        }

        public void SetMode(uint channel, FilterModes mode)
        {
            if (channel < settings.Length &&
                (settings[channel].mode != mode))
            {
                settings[channel].stale = true;
                settings[channel].mode = mode;
            }
        }

        public FilterModes GetMode(uint channel)
        {
            if (channel < settings.Length)
                return settings[channel].mode;
            // The out-of-range default here is FilterModes value 1, unlike the other getters,
            // which fall back to 0.
            return (FilterModes)1;
        }

        public void SetAlpha(uint channel, double alpha)
        {
            if (channel < settings.Length &&
                (settings[channel].alpha != alpha))
            {
                settings[channel].stale = true;
                settings[channel].alpha = alpha;
            }
        }

        public double GetAlpha(uint channel)
        {
            if (channel < settings.Length)
                return settings[channel].alpha;
            return 0.0;
        }

        public void SetBandwidth(uint channel, double bandwidth)
        {
            if (channel < settings.Length &&
                (settings[channel].bandwidth != bandwidth))
            {
                settings[channel].stale = true;
                settings[channel].bandwidth = bandwidth;
            }
        }

        public double GetBandwidth(uint channel)
        {
            if (channel < settings.Length)
                return settings[channel].bandwidth;
            return 0.0;
        }

        public void SetDelay(uint channel, double delay)
        {
            if (channel < settings.Length &&
                (settings[channel].delay != delay))
            {
                settings[channel].stale = true;
                settings[channel].delay = delay;
            }
        }

        public double GetDelay(uint channel)
        {
            if (channel < settings.Length)
                return settings[channel].delay;
            return 0.0;
        }

        /// <summary>
        /// Tap count is stored on its own; nothing here ties it to the length of the taps array.
        /// </summary>
        public void SetTapCount(uint channel, int tapCount)
        {
            if (channel < settings.Length &&
                (settings[channel].tapCount != tapCount))
            {
                settings[channel].stale = true;
                settings[channel].tapCount = tapCount;
            }
        }

        public int GetTapCount(uint channel)
        {
            if (channel < settings.Length)
                return settings[channel].tapCount;
            return 0;
        }

        /// <summary>
        /// taps must not be null, since its Length is read. Values are copied into the channel's
        /// own array, so later edits to the caller's array do not change the setting.
        /// </summary>
        public void SetTaps(uint channel, double[] taps)
        {
            if (channel < settings.Length && TapsChanged(channel, taps))
            {
                Array.Copy(taps, settings[channel].taps, taps.Length);
                settings[channel].stale = true;
            }
        }

        /// <summary>
        /// Returns the stored array itself, which is null until SetTaps has run for the channel.
        /// </summary>
        public double[] GetTaps(uint channel)
        {
            if (channel < settings.Length)
                return settings[channel].taps;
            return new double[0];
        }

        /// <summary>
        /// A channel counts as on whenever its shape is nonzero.
        /// </summary>
        public Boolean GetOn(uint channel)
        {
            if (channel < settings.Length && settings[channel].shape != 0)
                return true;
            return false;
        }

        public void SetStale(uint channel, Boolean stale)
        {
            if (channel < settings.Length)
                settings[channel].stale = stale;
        }

        /// <summary>
        /// Out-of-range channels never report stale.
        /// </summary>
        public Boolean GetStale(uint channel)
        {
            if (channel < settings.Length)
                return settings[channel].stale;
            return false;
        }

        /// <summary>
        /// On the first call or a length change it allocates a fresh array of the new length and
        /// reports a change without comparing, so SetTaps' copy fills it; otherwise any differing
        /// element counts as a change. Example: stored {1, 2} and new {1, 3} return true at index
        /// 1.
        /// </summary>
        private Boolean TapsChanged(uint channel, double[] taps)
        {
            if (settings[channel].taps == null ||
                settings[channel].taps.Length != taps.Length)
            {
                settings[channel].taps = new double[taps.Length];
                return true;
            }
            for (int i = 0; i < taps.Length; i++)
            {
                if (settings[channel].taps[i] != taps[i])
                    return true;
            }
            return false;
        }
    }
}
