/*
 * Holds one process-wide set of instrument status values and turns changes to them into
 * notifications. These cover alignment in progress, LO and reference lock states, overloads, probe
 * and USB connections, trigger waits and temperature warnings. Each Set or Clear method takes
 * m_SetStatusLockObject and writes its field; apart from the raw probe array copies, it then
 * raises one or two of four events through the private Signal methods while still holding that
 * lock. Most setters signal only when the value actually changes, some on every call, and getters
 * mostly read fields without the lock. The LO unlock path adds a delay timer, so a caller polling
 * LOUnlockTimedOut learns once when an unlock has lasted long enough to abort.
 */
using Agilent.PhysicsServices;
using Agilent.PhysicsServices.Correction;
using Agilent.PhysicsServices.DataTableWhereClauses;
using Agilent.PhysicsServices.Hardware;
using Agilent.Physics;
using Agilent.Physics.NativeWrapper;
using Agilent.SAPhysics.AlignData;
using System;
using System.Collections.Generic;
using System.Linq;

    /// <summary>
    /// Singleton: the private constructor and static m_Instance mean all callers share one set of
    /// values through Instance. Set and Clear pairs hold latched conditions, while Set methods
    /// taking an argument accept either state.
    /// </summary>
    public class StatusReporter
    {
        /// <summary>
        /// While in normal operation, if 2100 PLL loses lock, 
        /// abort the measurement after this much time elapses.
        /// </summary>
        private const double LOUnlockAbortTime = 2.0;   //seconds

        /// <summary>
        /// Created by the static field initializer before Instance is first read, so Instance never
        /// returns null.
        /// </summary>
        static StatusReporter m_Instance = new StatusReporter() ;

        /// <summary>
        /// Always hands back the same object, so event subscriptions made on it are seen by every
        /// setter caller.
        /// </summary>
        public static StatusReporter Instance 
        {
            get { return m_Instance; }
        }

        /// <summary>
        /// Guards every status field write; all shown writers enter it, and the Signal methods are
        /// called while it is still held, so the instance lock is always nested inside this one.
        /// </summary>
        private object m_SetStatusLockObject ;

        /// <summary>
        /// True between SetAligning and ClearAligning; neither checks the current value, so both
        /// signal on every call.
        /// </summary>
        private bool m_Aligning ;
        /// <summary>
        /// Name of the alignment step in progress; ClearAligning resets it to an empty string.
        /// </summary>
        private string m_CurrentAlignment ;

        /// <summary>
        /// Latched by SetLOUnlock and released by ClearLOUnlock; repeated calls in the same state
        /// are ignored, so the timer is armed only on the first unlock report.
        /// </summary>
        private bool m_LOUnlock ;
        /// <summary>
        /// Armed together with m_LOUnlock and consumed by LOUnlockTimedOut, which clears it so that
        /// one unlock episode produces at most one timeout report.
        /// </summary>
        private bool m_LOUnlockAbortPending ;
        /// <summary>
        /// Started with LOUnlockAbortTime on unlock and set to zero on relock; only
        /// LOUnlockTimedOut asks whether its delay is done.
        /// </summary>
        private Agilent.Physics.Timing.DelayTimer m_LOUnlockTimer ;

        /// <summary>
        /// User-requested reference, written by SetTimebaseState; it is kept apart from
        /// m_TimebaseDetected and the two are never compared in this class.
        /// </summary>
        private FrequencyReferenceType m_TimebaseSource ;
        /// <summary>
        /// Reference type reported as detected, written by SetFreqRefSource.
        /// </summary>
        private FrequencyReferenceType m_TimebaseDetected ;

        private FrequencyReferenceLockStatus m_FrequencyReferenceStatus ;
        private FrequencyReferenceLockStatus m_100MHzRefOscStatus ;
        private FrequencyReferenceLockStatus m_4800MHzSecondLOStatus ;

        /// <summary>
        /// Validity of the external reference; starts false, so the first SetExtFreqRefValid(true)
        /// signals.
        /// </summary>
        private bool m_ExtFreqRefValid ;
        private bool m_AdcOverload ;
        private bool m_SNSConnected ;

        /// <summary>
        /// One entry per BBIQ input, two from the constructor; an index outside the array is
        /// ignored by the set and clear methods.
        /// </summary>
        private bool[ ] m_BBIQInputOverload ;
        /// <summary>
        /// Per-probe connected state, four entries at construction, but resized by
        /// SetProbeConnectionsChange when the caller passes arrays of another length.
        /// </summary>
        private bool[ ] m_ProbeConnected ;
        /// <summary>
        /// Parallel to m_ProbeConnected and always reallocated with it to the same length;
        /// ResetProbeConnectionChange zeroes it in place.
        /// </summary>
        private bool[ ] m_ProbeConnectionChange ;

        private bool m_WaitingForTrigger ;

        private bool m_BBIQ100MHzDcmPllUnlock ;
        private bool m_BBIQFeldsparLvdsPllUnlock ;
        private bool m_BBIQFpgaPllUnlock ;

        private bool m_SourceWaitingForTrigger ;
        private bool m_SourceInControlStream ;

        private bool m_CRFSourceALCUnlevelled ;
        private bool m_CRFSourceFreqUnlock ;
        private bool m_CRFSourceDACOverload ;
        private bool m_RFPreselOverload ;
        private bool m_RFPreselBypassSwitchErr ;
        private bool m_RFPreselRF2SwitchErr ;

        private bool m_ExternalMixerUSBConnected ;
        private bool m_USBDeviceConnected ;
        private bool m_DiscoveringHardware ;

        private bool m_ExternalMixerLostLOPower ;
        private bool m_ExternalMixerPLLUnlocked ;
        private bool m_ExternalUsbPreampOverload ;

        /// <summary>
        /// Last value passed to SetTimebaseDacValue; only a different value raises a hardware
        /// status event.
        /// </summary>
        private UInt32 m_TimebaseDacValue ;
        /// <summary>
        /// Counts SetUSBDeviceConnected calls not yet matched by ClearUSBDeviceConnected;
        /// m_USBDeviceConnected stays true while it is above zero.
        /// </summary>
        private UInt32 m_USBDeviceCounter ;

        private bool m_Aif255AdcOverTemp ;
        private bool m_Aif255FPGAOverTemp ;
        private bool m_ModuleOverTemperatureStatus ;

        #region ConstructsDestructs



        /// <summary>
        /// Constructs the status reporter.
        /// </summary>
        private StatusReporter()
        {
            // Created first because every setter locks on it; it is never replaced, so all threads
            // contend on the same object.
            m_SetStatusLockObject = new object() ;

            // The timer exists from construction, so SetDelay and DelayDone can be called without
            // null checks.
            m_LOUnlockTimer = new Agilent.Physics.Timing.DelayTimer() ;

            m_Aligning = false ;
            m_CurrentAlignment = "" ;

            m_LOUnlock = false ;
            m_LOUnlockAbortPending = false ;

            // Requested and detected reference both start as AnalogSource, so SetTimebaseState or
            // SetFreqRefSource with that value raise no event until a different type arrives.
            m_TimebaseSource = FrequencyReferenceType.AnalogSource ;

            m_TimebaseDetected = FrequencyReferenceType.AnalogSource ;

            // Starting as Locked means a first SetFreqRefLockStatus(Locked) is silent, while any
            // other status is reported.
            m_FrequencyReferenceStatus = FrequencyReferenceLockStatus.Locked ;

            // Undetermined until the first report, so even a first
            // Set100MHzFreqRefLockStatus(Locked) raises events.
            m_100MHzRefOscStatus = FrequencyReferenceLockStatus.Undetermined ;

            // Starts as NotApplicable, so a first report of NotApplicable raises nothing.
            m_4800MHzSecondLOStatus = FrequencyReferenceLockStatus.NotApplicable ;

            m_ExtFreqRefValid = false ;

            m_AdcOverload = false ;

            m_SNSConnected = false ;

            // Two BBIQ inputs; GetBBIQInputOverload scans every entry.
            m_BBIQInputOverload = new bool[ 2 ] ;

            // Four probe slots by default; SetProbeConnectionsChange compares against these
            // lengths and reallocates both arrays if the caller's differ.
            m_ProbeConnected = new bool[ 4 ] ;
            m_ProbeConnectionChange = new bool[ 4 ] ;

            m_WaitingForTrigger = false ;

            m_BBIQ100MHzDcmPllUnlock = false ;
            m_BBIQFeldsparLvdsPllUnlock = false ;
            m_BBIQFpgaPllUnlock = false ;

            m_SourceWaitingForTrigger = false ;

            m_SourceInControlStream = false ;

            m_CRFSourceALCUnlevelled = false ;
            m_CRFSourceFreqUnlock = false ;
            m_CRFSourceDACOverload = false ;
            m_RFPreselOverload = false;
            m_RFPreselBypassSwitchErr = false;
            m_RFPreselRF2SwitchErr = false;

            m_ExternalMixerUSBConnected = false ;
            m_USBDeviceConnected = false ;

            m_ExternalMixerLostLOPower = false ;
            m_ExternalMixerPLLUnlocked = false ;
            m_ExternalUsbPreampOverload = false ;

            m_DiscoveringHardware = false ;

            m_TimebaseDacValue = 0 ;
            m_USBDeviceCounter = 0 ;

            m_Aif255AdcOverTemp = false ;
            m_Aif255FPGAOverTemp = false ;
            m_ModuleOverTemperatureStatus = false ;
        }
        #endregion ConstructsDestructs

        /// <summary>
        /// Sets the flag unconditionally and raises a status update and a measurement event on
        /// every call, even when already aligning.
        /// </summary>
        public void SetAligning( )
        {
            // Explicit Enter with Exit in finally releases the lock even if one of the Signal
            // calls throws.
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                m_Aligning = true ;

                // The general update goes out before the category event, the same order used by
                // every setter that sends both.
                SignalStatusUpdate( ) ;
                SignalMeasurementEvent( ) ;
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        /// <summary>
        /// Resets the step name together with the flag, so GetCurrentAlignment returns an empty
        /// string once alignment ends; both events fire on every call.
        /// </summary>
        public void ClearAligning( )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                m_CurrentAlignment = "" ;

                m_Aligning = false ;

                SignalStatusUpdate( ) ;
                SignalMeasurementEvent( ) ;
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }
        /// <summary>
        /// Reads the field without taking the status lock.
        /// </summary>
        public bool GetAligning( )
        {
            return ( m_Aligning ) ;
        }



        /// <summary>
        /// Stores the name exactly as given, null or empty included, with no change check, so both
        /// events fire on every call; it does not set m_Aligning.
        /// </summary>
        public void SetCurrentAlignment( string whichAlignment )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                m_CurrentAlignment = whichAlignment ;

                SignalStatusUpdate( ) ;
                SignalMeasurementEvent( ) ;
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        public string GetCurrentAlignment( )
        {
            return ( m_CurrentAlignment ) ;
        }




        /// <summary>
        /// Only the change from locked to unlocked does anything: it latches the flag, arms a
        /// one-shot abort and starts the timer, then raises a status update and a hardware status
        /// event. A second call while still unlocked neither restarts the timer nor signals, so the
        /// countdown runs from the first unlock report.
        /// </summary>
        public void SetLOUnlock( )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                if ( !m_LOUnlock )
                {
                    m_LOUnlock = true ;

                    //Arm the immediate abort on 2100 PLL lock loss
                    m_LOUnlockAbortPending = true ;
                    // Starting the timer inside the same lock means LOUnlockTimedOut can never see
                    // the pending flag set without the delay also being set.
                    m_LOUnlockTimer.SetDelay( LOUnlockAbortTime ) ;

                    SignalStatusUpdate( ) ;
                    SignalHardwareStatusEvent( ) ;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }


        /// <summary>
        /// Acts only when currently unlocked: drops the pending abort and sets the timer delay to
        /// zero, so a later unlock starts a fresh countdown from SetLOUnlock.
        /// </summary>
        public void ClearLOUnlock( )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                if ( m_LOUnlock )
                {
                    m_LOUnlock = false ;

                    //Disarm the immediate abort on 2100 PLL lock loss
                    m_LOUnlockAbortPending = false ;
                    m_LOUnlockTimer.SetDelay( 0.0 ) ;

                    SignalStatusUpdate( ) ;
                    SignalHardwareStatusEvent( ) ;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        /// <summary>
        /// Gets the current LO PLL lock unlocked status
        /// </summary>
        /// <returns></returns>
        public bool GetLOUnlock( )
        {
            return ( m_LOUnlock ) ;
        }


        /// <summary>
        /// Gets the current LO PLL Unlocked Abort Pending status
        /// </summary>
        /// <returns></returns>
        public bool GetLOUnlockAbortPending()
        {
            bool retVal = false;
            // Locked even for this single read so the result agrees with LOUnlockTimedOut, which
            // clears the flag under the same lock.
            System.Threading.Monitor.Enter(m_SetStatusLockObject);

            try
            {
                retVal = m_LOUnlockAbortPending;
            }
            finally
            {
                System.Threading.Monitor.Exit(m_SetStatusLockObject);
            }

            return (retVal);
        }

        /// <summary>
        /// Checks to see if the LO unlocked abort timeout has expired
        /// AND AN UNLOCK IS PENDING
        /// </summary>
        /// <returns></returns>
        public bool LOUnlockTimedOut()
        {
            bool retVal = false;
            System.Threading.Monitor.Enter(m_SetStatusLockObject);

            try
            {
                // All three must hold: still unlocked, abort not yet reported, and the delay done.
                // Example with LOUnlockAbortTime of 2.0: SetLOUnlock at 0 s, a poll at 1.5 s
                // returns false, the first poll once DelayDone reports true returns true and
                // clears the pending flag, and later polls return false until ClearLOUnlock and a
                // new SetLOUnlock arm it again.
                if (m_LOUnlock &&
                    m_LOUnlockAbortPending &&
                    m_LOUnlockTimer.DelayDone())
                {
                    // Consuming the flag here makes the abort one-shot; GetLOUnlockAbortPending
                    // now reports false, though GetLOUnlock stays true until ClearLOUnlock.
                    m_LOUnlockAbortPending = false;
                    retVal = true ;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(m_SetStatusLockObject);
            }

            return (retVal);
        }

        /// <summary>
        /// Sets the detected frequency reference type
        /// </summary>
        /// <param name="source">the type of the source to set current as</param>
        public void SetFreqRefSource( FrequencyReferenceType source )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                // Only a different detected type signals; the user-requested value in
                // m_TimebaseSource is left as it is.
                if ( m_TimebaseDetected != source )
                {
                    m_TimebaseDetected = source ;

                    SignalStatusUpdate( ) ;
                    SignalHardwareStatusEvent( ) ;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }

        }

        /// <summary>
        /// Gets the currently detected type of frequency reference 
        /// </summary>
        /// <returns></returns>
        public FrequencyReferenceType GetFreqRefSource( )
        {
            return ( m_TimebaseDetected ) ;
        }


        /// <summary>
        /// Sets the user requested timebase state.
        /// </summary>
        /// <param name="source"></param>
        public void SetTimebaseState( FrequencyReferenceType source )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                // Records the requested type only and does not touch m_TimebaseDetected, so
                // GetTimebaseState and GetFreqRefSource can return different types.
                if ( m_TimebaseSource != source )
                {
                    m_TimebaseSource = source ;

                    SignalStatusUpdate( ) ;
                    SignalHardwareStatusEvent( ) ;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }


        /// <summary>
        /// Gets the user configured timebase status.
        /// </summary>
        /// <returns></returns>
        public FrequencyReferenceType GetTimebaseState( )
        {
            return ( m_TimebaseSource ) ;
        }


        /// <summary>
        /// Sets the external timebase reference valid status.
        /// </summary>
        /// <param name="arg"></param>
        public void SetExtFreqRefValid( bool arg )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                // Change-only: repeated reports of the same validity raise nothing.
                if ( m_ExtFreqRefValid != arg )
                {
                    m_ExtFreqRefValid = arg ;

                    SignalStatusUpdate( ) ;
                    SignalHardwareStatusEvent( ) ;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }


        /// <summary>
        /// Gets the external timebase reference valid status.
        /// </summary>
        /// <returns></returns>
        public bool GetExtFreqRefValid( )
        {
            return ( m_ExtFreqRefValid ) ;
        }



        /// <summary>
        /// Sets the Frequency Reference PLL lock status
        /// </summary>
        /// <param name="status"></param>
        public void SetFreqRefLockStatus( FrequencyReferenceLockStatus status )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                // Same change-only pattern; starting from Locked, the first report of any other
                // status signals.
                if ( m_FrequencyReferenceStatus != status )
                {
                    m_FrequencyReferenceStatus = status ;

                    SignalStatusUpdate( ) ;
                    SignalHardwareStatusEvent( ) ;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }

        }


        /// <summary>
        /// Gets the Frequency Reference pll lock status.
        /// </summary>
        /// <returns></returns>
        public FrequencyReferenceLockStatus GetFreqRefLockStatus( )
        {
            return ( m_FrequencyReferenceStatus ) ;
        }


        /// <summary>
        /// Sets the 100 MHZ Reference PLL lock status
        /// </summary>
        /// <param name="status"></param>
        public void Set100MHzFreqRefLockStatus( FrequencyReferenceLockStatus status )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                // Change-only; see the Undetermined starting value set in the constructor.
                if ( m_100MHzRefOscStatus != status )
                {
                    m_100MHzRefOscStatus = status ;

                    SignalStatusUpdate( ) ;
                    SignalHardwareStatusEvent( ) ;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }


        /// <summary>
        /// Gets the 100 MHz reference pll lock status.
        /// </summary>
        /// <returns></returns>
        public FrequencyReferenceLockStatus Get100MHzFreqRefLockStatus( )
        {
            return ( m_100MHzRefOscStatus ) ;
        }


        /// <summary>
        /// Sets the 4800 MHz Second LO pll lock status
        /// </summary>
        /// <param name="status"></param>
        public void Set4800MHzSecondLOLockStatus( FrequencyReferenceLockStatus status)
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                // Change-only; from the NotApplicable start, only a first report of another status
                // signals.
                if ( m_4800MHzSecondLOStatus != status )
                {
                    m_4800MHzSecondLOStatus = status ;

                    SignalStatusUpdate( ) ;
                    SignalHardwareStatusEvent( ) ;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }


        /// <summary>
        /// Gets the 4800 MHz second LO pll lock status.
        /// </summary>
        /// <returns></returns>
        public FrequencyReferenceLockStatus Get4800MHzSecondLOLockStatus( )
        {
            return ( m_4800MHzSecondLOStatus ) ;
        }





        /// <summary>
        /// Sets the measurment state to waiting for trigger.
        /// </summary>
        /// <param name="arg"></param>
        public void SetWaitingForTrigger( bool arg )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                // Change-only, and reported as a measurement event rather than a hardware status
                // event.
                if ( m_WaitingForTrigger != arg )
                {
                    m_WaitingForTrigger = arg ;

                    SignalStatusUpdate( ) ;
                    SignalMeasurementEvent( ) ;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }

        }
        /// <summary>
        /// Reads the field without the status lock.
        /// </summary>
        public bool GetWaitingForTrigger( )
        {
            return ( m_WaitingForTrigger ) ;
        }



        /// <summary>
        /// Sets the ADC Overload status
        /// </summary>
        public void SetAdcOverload( )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                // Latched: repeated SetAdcOverload calls signal once, and only ClearAdcOverload
                // releases the flag.
                if ( !m_AdcOverload )
                {
                    m_AdcOverload = true ;

                    SignalStatusUpdate( ) ;
                    SignalHardwareStatusEvent( ) ;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        /// <summary>
        /// Signals only if an overload was latched; clearing an already clear flag is silent.
        /// </summary>
        public void ClearAdcOverload( )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                if ( m_AdcOverload )
                {
                    m_AdcOverload = false ;

                    SignalStatusUpdate( ) ;
                    SignalHardwareStatusEvent( ) ;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        public bool GetAdcOverload( )
        {
            return ( m_AdcOverload ) ;
        }


        /// <summary>
        /// SNS state is reported through connection events rather than hardware status events, and
        /// only on a change.
        /// </summary>
        public void SetSNSConnected( )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                if ( !m_SNSConnected )
                {
                    m_SNSConnected = true ;

                    SignalStatusUpdate( ) ;
                    SignalConnectionEvent( ) ;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        public void ClearSNSConnected( )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                if ( m_SNSConnected )
                {
                    m_SNSConnected = false ;

                    SignalStatusUpdate( ) ;
                    SignalConnectionEvent( ) ;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        public bool GetSNSConnected( )
        {
            return ( m_SNSConnected ) ;
        }



        /// <summary>
        /// Compares the incoming probe arrays with the stored ones and, if anything differs, copies
        /// them in and raises a status update and a connection event. A length mismatch counts as a
        /// change. Example: stored length 4 and two 4-element arrays equal to the stored ones give
        /// no events; two 2-element arrays reallocate both stored arrays to length 2 and fire both
        /// events.
        /// </summary>
        public void SetProbeConnectionsChange( bool[ ] probeConnected , bool[ ] connectionChange )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                bool changeDetected = false ;

                // The null checks cover the stored arrays only; the argument arrays are read for
                // Length, so a null argument throws NullReferenceException.
                if ( ( m_ProbeConnected == null ) || ( m_ProbeConnectionChange == null )
                   || ( probeConnected.Length != m_ProbeConnected.Length )
                   || ( connectionChange.Length != m_ProbeConnectionChange.Length ) )
                {
                    // Both arrays take the connected array's length, so connectionChange must fit
                    // in that length for the copy that follows.
                    m_ProbeConnected = new bool[ probeConnected.Length ] ;
                    m_ProbeConnectionChange = new bool[ probeConnected.Length ] ;

                    changeDetected = true ;
                }
                else
                {
                    // Scans every slot without stopping early; one differing entry in either array
                    // is enough to count as a change.
                    for ( int i = 0 ; i < m_ProbeConnected.Length ; i++ )
                    {
                        changeDetected |= ( m_ProbeConnected[ i ] != probeConnected[ i ] ) ;
                        changeDetected |= ( m_ProbeConnectionChange[ i ] != connectionChange[ i ] ) ;
                    }
                }

                if ( changeDetected )
                {
                    // These re-enter the status lock this thread already holds, which Monitor
                    // allows. Copying into the existing arrays means references handed out earlier
                    // by the getters see the new values unless the arrays were just reallocated.
                    SetProbeConnected( probeConnected ) ;
                    SetProbeConnectionChange( connectionChange ) ;

                    SignalStatusUpdate( ) ;
                    SignalConnectionEvent( ) ;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }


        /// <summary>
        /// Copies into the stored array rather than replacing it, and raises no event. CopyTo
        /// throws if arg is longer than the stored array, and a shorter arg leaves the remaining
        /// slots unchanged.
        /// </summary>
        public void SetProbeConnected( bool[ ] arg )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                arg.CopyTo( m_ProbeConnected , 0 ) ;
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        /// <summary>
        /// Returns the stored array itself, not a copy, so callers see later in-place updates and
        /// can also change it directly.
        /// </summary>
        public bool[ ] GetProbeConnected( )
        {
            return ( m_ProbeConnected ) ;
        }



        /// <summary>
        /// Same in-place copy as SetProbeConnected, for the change flags, with no event.
        /// </summary>
        public void SetProbeConnectionChange( bool[ ] arg )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                arg.CopyTo( m_ProbeConnectionChange , 0 ) ;
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        /// <summary>
        /// Also returns the live array; ResetProbeConnectionChange will zero what the caller holds.
        /// </summary>
        public bool[ ] GetProbeConnectionChange( )
        {
            return m_ProbeConnectionChange ;
        }

        /// <summary>
        /// Zeroes every change flag in place without raising any event; the connected flags are
        /// untouched.
        /// </summary>
        public void ResetProbeConnectionChange( )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                Array.Clear( m_ProbeConnectionChange , 0 ,  m_ProbeConnectionChange.Length ) ;
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }


        /// <summary>
        /// Marks one input overloaded and signals only on the first report for that index; an index
        /// at or beyond the array length is ignored with no event.
        /// </summary>
        public void SetBBIQInputOverload( int input )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                if ( ( m_BBIQInputOverload != null ) && ( input < m_BBIQInputOverload.Length ) )
                {
                    if ( !m_BBIQInputOverload[ input ] )
                    {
                        m_BBIQInputOverload[ input ] = true ;

                        SignalStatusUpdate( ) ;
                        SignalHardwareStatusEvent( ) ;
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        /// <summary>
        /// Mirrors SetBBIQInputOverload: signals only if that input was latched, and ignores
        /// indices at or beyond the array length.
        /// </summary>
        public void ClearBBIQInputOverload( int input )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                if ( ( m_BBIQInputOverload != null ) && ( input < m_BBIQInputOverload.Length ) )
                {
                    if ( m_BBIQInputOverload[ input ] )
                    {
                        m_BBIQInputOverload[ input ] = false ;

                        SignalStatusUpdate( ) ;
                        SignalHardwareStatusEvent( ) ;
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        /// <summary>
        /// Reports whether any input is overloaded: with entries [false, true] the result is true.
        /// The array is read without the status lock.
        /// </summary>
        public bool GetBBIQInputOverload( )
        {
            bool retVal = false ;

            for ( int i = 0 ; i < m_BBIQInputOverload.Length ; i++ )
            {
                retVal = retVal || m_BBIQInputOverload[ i ] ;
            }

            return retVal ;
        }




        /// <summary>
        /// The three BBIQ PLL flags share one latched pattern: set signals once, clear signals
        /// once, and repeated calls in the same state are silent.
        /// </summary>
        public void SetBBIQ100MHzDcmPllUnlock( )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                if ( !m_BBIQ100MHzDcmPllUnlock )
                {
                    m_BBIQ100MHzDcmPllUnlock = true ;

                    SignalStatusUpdate( ) ;
                    SignalHardwareStatusEvent( ) ;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        public void ClearBBIQ100MHzDcmPllUnlock( )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                if ( m_BBIQ100MHzDcmPllUnlock )
                {
                    m_BBIQ100MHzDcmPllUnlock = false ;

                    SignalStatusUpdate( ) ;
                    SignalHardwareStatusEvent( ) ;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        public bool GetBBIQ100MHzDcmPllUnlock( )
        {
            return ( m_BBIQ100MHzDcmPllUnlock ) ;
        }


        public void SetBBIQFeldsparLvdsPllUnlock( )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                if ( !m_BBIQFeldsparLvdsPllUnlock )
                {
                    m_BBIQFeldsparLvdsPllUnlock = true ;

                    SignalStatusUpdate( ) ;
                    SignalHardwareStatusEvent( ) ;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        public void ClearBBIQFeldsparLvdsPllUnlock( )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                if ( m_BBIQFeldsparLvdsPllUnlock )
                {
                    m_BBIQFeldsparLvdsPllUnlock = false ;

                    SignalStatusUpdate( ) ;
                    SignalHardwareStatusEvent( ) ;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        public bool GetBBIQFeldsparLvdsPllUnlock( )
        {
            return ( m_BBIQFeldsparLvdsPllUnlock ) ;
        }


        public void SetBBIQFpgaPllUnlock( )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                if ( !m_BBIQFpgaPllUnlock )
                {
                    m_BBIQFpgaPllUnlock = true ;

                    SignalStatusUpdate( ) ;
                    SignalHardwareStatusEvent( ) ;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        public void ClearBBIQFpgaPllUnlock( )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                if ( m_BBIQFpgaPllUnlock )
                {
                    m_BBIQFpgaPllUnlock = false ;

                    SignalStatusUpdate( ) ;
                    SignalHardwareStatusEvent( ) ;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        public bool GetBBIQFpgaPllUnlock( )
        {
            return ( m_BBIQFpgaPllUnlock ) ;
        }





        /// <summary>
        /// Change-only, and reported as a measurement event like the analyzer's own trigger wait.
        /// </summary>
        public void SetSourceWaitingForTrigger( bool arg )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                if ( m_SourceWaitingForTrigger != arg )
                {
                    m_SourceWaitingForTrigger = arg ;

                    SignalStatusUpdate( ) ;
                    SignalMeasurementEvent( ) ;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        public bool GetSourceWaitingForTrigger( )
        {
            return ( m_SourceWaitingForTrigger ) ;
        }



        /// <summary>
        /// a source controlled by the measurement control plane may
        /// need to pause idle measurement as it changes state
        /// this event allows the source to signal the control stream idle loop
        /// so the idle loop can wait before changing source state.
        /// if the idle loop needs to pause, it signals the source when complete
        /// to signal once again that control can be taken over.
        /// this event is anticipated as one-shot, but nothing blocks from it 
        /// being a signal that is belived the source is ready to be taken over
        /// whenever the idle control stream check it occurs, so long as it
        /// happens on a control stream process.
        /// </summary>
        /// <param name="arg"></param>
        public void SetSourceInControlStream( bool arg )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                // Change-only, and unlike most setters it raises only the measurement event, with
                // no general status update.
                if ( m_SourceInControlStream != arg )
                {
                    m_SourceInControlStream = arg ;

                    SignalMeasurementEvent( ) ;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        public bool GetSourceInControlStream( )
        {
            return ( m_SourceInControlStream ) ;
        }



        /// <summary>
        /// The three CRF source flags each latch like the ADC overload: only transitions raise a
        /// status update and a hardware status event.
        /// </summary>
        public void SetCRFSourceFreqUnlock( )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                if ( !m_CRFSourceFreqUnlock )
                {
                    m_CRFSourceFreqUnlock = true ;

                    SignalStatusUpdate( ) ;
                    SignalHardwareStatusEvent( ) ;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        public void ClearCRFSourceFreqUnlock( )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                if ( m_CRFSourceFreqUnlock )
                {
                    m_CRFSourceFreqUnlock = false ;

                    SignalStatusUpdate( ) ;
                    SignalHardwareStatusEvent( ) ;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        public bool GetCRFSourceFreqUnlock( )
        {
            return ( m_CRFSourceFreqUnlock ) ;
        }


        public void SetCRFSourceALCUnlevelled( )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                if ( !m_CRFSourceALCUnlevelled )
                {
                    m_CRFSourceALCUnlevelled = true ;

                    SignalStatusUpdate( ) ;
                    SignalHardwareStatusEvent( ) ;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        public void ClearCRFSourceALCUnlevelled( )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                if ( m_CRFSourceALCUnlevelled )
                {
                    m_CRFSourceALCUnlevelled = false ;

                    SignalStatusUpdate( ) ;
                    SignalHardwareStatusEvent( ) ;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        public bool GetCRFSourceALCUnlevelled( )
        {
            return ( m_CRFSourceALCUnlevelled ) ;
        }


        public void SetCRFSourceDACOverload( )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                if ( !m_CRFSourceDACOverload )
                {
                    m_CRFSourceDACOverload = true ;

                    SignalStatusUpdate( ) ;
                    SignalHardwareStatusEvent( ) ;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        public void ClearCRFSourceDACOverload( )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                if ( m_CRFSourceDACOverload )
                {
                    m_CRFSourceDACOverload = false ;

                    SignalStatusUpdate( ) ;
                    SignalHardwareStatusEvent( ) ;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        public bool GetCRFSourceDACOverload( )
        {
            return ( m_CRFSourceDACOverload ) ;
        }


        /// <summary>
        /// The preselector overload and the two switch error flags below use the same latched,
        /// change-only pattern with hardware status events.
        /// </summary>
        public void SetRFPreselOverload()
        {
            System.Threading.Monitor.Enter(m_SetStatusLockObject);

            try
            {
                if (!m_RFPreselOverload)
                {
                    m_RFPreselOverload = true;

                    SignalStatusUpdate();
                    SignalHardwareStatusEvent();
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(m_SetStatusLockObject);
            }
        }

        public void ClearRFPreselOverload()
        {
            System.Threading.Monitor.Enter(m_SetStatusLockObject);

            try
            {
                if (m_RFPreselOverload)
                {
                    m_RFPreselOverload = false;

                    SignalStatusUpdate();
                    SignalHardwareStatusEvent();
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(m_SetStatusLockObject);
            }
        }

        public bool GetRFPreselOverload()
        {
            return (m_RFPreselOverload);
        }
        public void SetRFPreselBypassSwitchError()
        {
            System.Threading.Monitor.Enter(m_SetStatusLockObject);

            try
            {
                if (!m_RFPreselBypassSwitchErr)
                {
                    m_RFPreselBypassSwitchErr = true;

                    SignalStatusUpdate();
                    SignalHardwareStatusEvent();
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(m_SetStatusLockObject);
            }
        }

        public void ClearRFPreselBypassSwitchError()
        {
            System.Threading.Monitor.Enter(m_SetStatusLockObject);

            try
            {
                if (m_RFPreselBypassSwitchErr)
                {
                    m_RFPreselBypassSwitchErr = false;

                    SignalStatusUpdate();
                    SignalHardwareStatusEvent();
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(m_SetStatusLockObject);
            }
        }

        public bool GetRFPreselBypassSwitchError()
        {
            return (m_RFPreselBypassSwitchErr);
        }
        public void SetRFPreselRF2SwitchError()
        {
            System.Threading.Monitor.Enter(m_SetStatusLockObject);

            try
            {
                if (!m_RFPreselRF2SwitchErr)
                {
                    m_RFPreselRF2SwitchErr = true;

                    SignalStatusUpdate();
                    SignalHardwareStatusEvent();
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(m_SetStatusLockObject);
            }
        }

        public void ClearRFPreselRF2SwitchError()
        {
            System.Threading.Monitor.Enter(m_SetStatusLockObject);

            try
            {
                if (m_RFPreselRF2SwitchErr)
                {
                    m_RFPreselRF2SwitchErr = false;

                    SignalStatusUpdate();
                    SignalHardwareStatusEvent();
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(m_SetStatusLockObject);
            }
        }

        public bool GetRFPreselRF2SwitchError()
        {
            return (m_RFPreselRF2SwitchErr);
        }
        /// <summary>
        /// Signals only a connection event, with no status update, and only on the change to
        /// connected.
        /// </summary>
        public void SetExternalMixerUSBConnected( )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                if ( !m_ExternalMixerUSBConnected )
                {
                    m_ExternalMixerUSBConnected = true ;

                    SignalConnectionEvent( ) ;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        public void ClearExternalMixerUSBConnected( )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                if ( m_ExternalMixerUSBConnected )
                {
                    m_ExternalMixerUSBConnected = false ;

                    SignalConnectionEvent( ) ;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        public bool GetExternalMixerUSBConnected( )
        {
            return ( m_ExternalMixerUSBConnected ) ;
        }




        /// <summary>
        /// Each call adds one to the count and sets the flag, raising a connection event every time
        /// even when already connected.
        /// </summary>
        public void SetUSBDeviceConnected( )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                ++m_USBDeviceCounter ;
                m_USBDeviceConnected = true ;

                SignalConnectionEvent( ) ;
            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        public void ClearUSBDeviceConnected( )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {

                // The guard keeps the count at zero on an unmatched clear instead of wrapping the
                // unsigned value. Example: two connects give 2; the first clear leaves 1 and the
                // flag stays true; the second gives 0 and clears the flag; a third clear keeps 0.
                if ( m_USBDeviceCounter > 0 )
                {
                    --m_USBDeviceCounter ;
                }

                if ( m_USBDeviceCounter == 0 )
                {
                    m_USBDeviceConnected = false ;
                }

                // Raised on every clear, even while the flag stays true because other devices are
                // still counted.
                SignalConnectionEvent( ) ;

            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        public bool GetUSBDeviceConnected( )
        {
            return ( m_USBDeviceConnected ) ;
        }




        /// <summary>
        /// Not change-checked and not counted: each call raises a connection event, and a single
        /// ClearDiscoveringHardware ends discovery however many sets came before.
        /// </summary>
        public void SetDiscoveringHardware( )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                m_DiscoveringHardware = true ;
                SignalConnectionEvent( ) ;

            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        public void ClearDiscoveringHardware( )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {

                m_DiscoveringHardware = false ;

                SignalConnectionEvent( ) ;

            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        public bool GetDiscoveringHardware( )
        {
            return ( m_DiscoveringHardware ) ;
        }




        /// <summary>
        /// The external mixer and USB preamp flags here and below are written unconditionally, so
        /// every Set or Clear raises both events even when the value is unchanged.
        /// </summary>
        public void SetExtMixLostLOPower( )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                m_ExternalMixerLostLOPower = true ;

                SignalStatusUpdate( ) ;
                SignalHardwareStatusEvent( ) ;

            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        public void ClearExtMixLostLOPower( )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {

                m_ExternalMixerLostLOPower = false ;

                SignalStatusUpdate( ) ;
                SignalHardwareStatusEvent( ) ;

            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        public bool GetExtMixLostLOPower( )
        {
            return ( m_ExternalMixerLostLOPower ) ;
        }





        public void SetExtMixPLLUnlocked( )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                m_ExternalMixerPLLUnlocked = true ;

                SignalStatusUpdate( ) ;
                SignalHardwareStatusEvent( ) ;

            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        public void ClearExtMixPLLUnlocked( )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {

                m_ExternalMixerPLLUnlocked = false ;

                SignalStatusUpdate( ) ;
                SignalHardwareStatusEvent( ) ;

            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        public bool GetExtMixPLLUnlocked( )
        {
            return ( m_ExternalMixerPLLUnlocked ) ;
        }



        public void SetExternalUsbPreampOverload( )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {
                m_ExternalUsbPreampOverload = true ;

                SignalStatusUpdate( ) ;
                SignalHardwareStatusEvent( ) ;

            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        public void ClearExternalUsbPreampOverload( )
        {
            System.Threading.Monitor.Enter( m_SetStatusLockObject ) ;

            try
            {

                m_ExternalUsbPreampOverload = false ;

                SignalStatusUpdate( ) ;
                SignalHardwareStatusEvent( ) ;

            }
            finally
            {
                System.Threading.Monitor.Exit( m_SetStatusLockObject ) ;
            }
        }

        public bool GetExternalUsbPreampOverload( )
        {
            return ( m_ExternalUsbPreampOverload ) ;
        }


        /// <summary>
        /// The lock statement enters and exits the same status lock as the explicit Monitor calls
        /// elsewhere. Only a changed value raises a hardware status event, with no general status
        /// update.
        /// </summary>
        public void SetTimebaseDacValue( UInt32 value )
        {
            lock ( m_SetStatusLockObject )
            {
                if ( m_TimebaseDacValue != value )
                {
                    m_TimebaseDacValue = value ;
                    SignalHardwareStatusEvent( ) ;
                }
            }
        }

        public UInt32 GetTimebaseDacValue( )
        {
            return ( m_TimebaseDacValue ) ;
        }


        /// <summary>
        /// The over-temperature setters take the new state directly and raise only the hardware
        /// status event, and only on a change.
        /// </summary>
        public void SetAif255AdcOverTemp( bool value )
        {
            lock ( m_SetStatusLockObject )
            {
                if ( m_Aif255AdcOverTemp != value )
                {
                    m_Aif255AdcOverTemp = value ;
                    SignalHardwareStatusEvent( ) ;
                }
            }
        }

        public bool GetAif255AdcOverTemp( )
        {
            return ( m_Aif255AdcOverTemp ) ;
        }


        public void SetAif255FPGAOverTemp( bool value )
        {
            lock ( m_SetStatusLockObject )
            {
                if ( m_Aif255FPGAOverTemp != value )
                {
                    m_Aif255FPGAOverTemp = value ;
                    SignalHardwareStatusEvent( ) ;
                }
            }
        }

        public bool GetAif255FPGAOverTemp( )
        {
            return ( m_Aif255FPGAOverTemp ) ;
        }

        /// <summary>
        /// Same change-only, hardware-status-only behavior as the Aif255 temperature setters,
        /// written with explicit Monitor calls instead of lock.
        /// </summary>
        public void SetModuleOverTemperatureStatus(bool status)
        {
            System.Threading.Monitor.Enter(m_SetStatusLockObject);

            try
            {
                if (m_ModuleOverTemperatureStatus != status)
                {
                    m_ModuleOverTemperatureStatus = status;

                    SignalHardwareStatusEvent();
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(m_SetStatusLockObject);
            }
        }

        public bool GetModuleOverTemperatureStatus()
        {
            return (m_ModuleOverTemperatureStatus);
        }



        /// <summary>
        /// Raised for SNS, probe, external mixer USB, USB device count and hardware discovery
        /// changes.
        /// </summary>
        public event EventHandler OnConnectionEvent;

        /// <summary>
        /// Each Signal method locks the instance itself as a second lock, nested inside the status
        /// lock because every shown caller already holds it; new code taking both should keep that
        /// order. The event field is read inside this lock and passed, with this as sender, to
        /// HADS.LogicalMeasHW.FireEvent.
        /// </summary>
        private void SignalConnectionEvent( )
        {
            // Locking on this means any outside code that locks the singleton instance also holds
            // up signaling.
            System.Threading.Monitor.Enter( this ) ;

            try
            {
                HADS.LogicalMeasHW.FireEvent( OnConnectionEvent , this ) ;
            }
            finally
            {
                System.Threading.Monitor.Exit( this ) ;
            }
        }


        /// <summary>
        /// Raised for LO, reference, overload, PLL, switch error, external mixer, timebase DAC and
        /// temperature changes.
        /// </summary>
        public event EventHandler OnHardwareStatusEvent;

        private void SignalHardwareStatusEvent( )
        {
            System.Threading.Monitor.Enter( this ) ;

            try
            {
                HADS.LogicalMeasHW.FireEvent( OnHardwareStatusEvent , this ) ;
            }
            finally
            {
                System.Threading.Monitor.Exit( this ) ;
            }
        }


        /// <summary>
        /// Raised for alignment, trigger wait and source control stream changes.
        /// </summary>
        public event EventHandler OnMeasurementEvent;

        private void SignalMeasurementEvent( )
        {
            System.Threading.Monitor.Enter( this ) ;

            try
            {
                HADS.LogicalMeasHW.FireEvent( OnMeasurementEvent , this ) ;
            }
            finally
            {
                System.Threading.Monitor.Exit( this ) ;
            }
        }


        /// <summary>
        /// General change notice sent with most category events; the source control stream,
        /// external mixer USB, USB device, discovery, timebase DAC and temperature setters do not
        /// send it.
        /// </summary>
        public event EventHandler OnStatusUpdate;

        private void SignalStatusUpdate( )
        {
            System.Threading.Monitor.Enter( this ) ;

            try
            {
                HADS.LogicalMeasHW.FireEvent( OnStatusUpdate , this ) ;
            }
            finally
            {
                System.Threading.Monitor.Exit( this ) ;
            }
        }
    }
