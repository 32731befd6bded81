/*
 * Lines up the hardware trigger clocks of every bound Feldspar WBDIF receiver with host time. Bind
 * and ReBind fill the receiver list and find the Aif255 marker source, while Init and an InSync
 * setter of false raise a resync flag. AlignTriggerTime acts only while both that flag and
 * SyncRequired are true. It parks every receiver on an external-trigger setup, fires one marker
 * through the Aif255 receiver, compares each receiver's captured trigger time with the host time
 * taken just before, and makes up to four attempts. A finally block puts marker, calibration and
 * receiver settings back however the attempt ends.
 */
using System;
using System.Collections.Generic;
using HADS.Radio;
using Agilent.Physics;
using Agilent.CommonBaseband.HWControl;

namespace HADS.SigAcq
{
    public class FeldsparWBDIFDualTriggerTimeAlign : SnapshotAlignment
    {
        private List<FeldsparWBDIFReceiver> m_FeldsparWBDIFReceiver;
        private Aif255DataReceiver m_Aif255DataReceiver;

        /// <summary>
        /// Starts false, so AlignTriggerTime does nothing until a caller sets SyncRequired.
        /// </summary>
        private bool m_SyncRequired = false;
        private bool m_InSync = false;
        /// <summary>
        /// Raised by Init and by setting InSync to false; cleared only when an AlignTriggerTime run
        /// ends with a largest difference under 1 ms.
        /// </summary>
        private bool m_ResyncRequired = false;

        public bool SyncRequired
        {
            get
            {
                return m_SyncRequired;
            }
            set
            {
                m_SyncRequired = value;
            }
        }

        public bool InSync
        {
            get
            {
                return m_InSync;
            }
            set
            {
                m_InSync = value;
                
                // Only a false value schedules work; setting true leaves a pending resync in
                // place.
                if(!m_InSync)
                {
                    m_ResyncRequired = true;
                }
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // The Aif255 receiver is fetched once here, while the receiver list goes through
            // ReBind so it can be refreshed without touching the marker source.
            m_Aif255DataReceiver = hwMgr.GetHardware("Aif255DataReceiver") as Aif255DataReceiver;
            ReBind(hwMgr);
        }

        public override bool ReBind(HardwareManager hwMgr)
        {
            m_FeldsparWBDIFReceiver = hwMgr.GetHardwareList<FeldsparWBDIFReceiver>("FeldsparWBDIFReceiver");
            return true;
        }

        public override void Init()
        {
            // Forces an alignment on the first AlignTriggerTime after Init, provided SyncRequired
            // is set.
            m_ResyncRequired = true; 
        }

        public void AlignTriggerTime()
        {
            if (m_ResyncRequired && m_SyncRequired)
            {
                // Keeps each receiver's calibrator correction state by list position so the
                // finally block can restore it in the same order; the list must not be replaced
                // while this runs.
                bool[] calibratorStateList = new bool[m_FeldsparWBDIFReceiver.Count];
                int n = 0;
                double maxDiffTimeInMs = 0;
                try
                {
                    // One settings object, built from the first receiver's channel 0 input rate,
                    // is applied to every receiver; an empty list makes this index throw, and the
                    // finally block still runs.
                    ReceiverSettings adcReceiverSettings = new ReceiverSettings(HardwareType.UNKNOWN,
                                                            m_FeldsparWBDIFReceiver[0].ReceiverApi.ReceiverApi.Channels[0].InputSampleRate);
                    adcReceiverSettings.Channels[0].TriggerSource = ReceiverChannel.TriggerSources.External;
                    adcReceiverSettings.Channels[0].BlockSize = 1024;
                    adcReceiverSettings.Channels[0].AutoDataOutput = false;

                    //Stop all receivers                    
                    foreach (FeldsparWBDIFReceiver receiver in m_FeldsparWBDIFReceiver)
                    {
                        // Each receiver is stopped and has correction turned off before the
                        // external-trigger settings and marker registers go in; the finally block
                        // undoes Mark1 and the correction change.
                        receiver.ReceiverApi.ReceiverApi.Stop();
                        calibratorStateList[n++] = receiver.ReceiverApi.Calibrator.CorrectionEnabled;
                        receiver.ReceiverApi.Calibrator.CorrectionEnabled = false;
                        receiver.ReceiverApi.ReceiverApi.Apply(adcReceiverSettings, true);
                        receiver.ReceiverApi.ReceiverApi.RxFpga.Control.AIF255Mark0 = 0;
                        receiver.ReceiverApi.ReceiverApi.RxFpga.Control.AIF255Mark1 = 1;
                        receiver.ReceiverApi.ReceiverApi.RxFpga.Control.Apply(false);
                    }

                    // Makes up to four attempts. maxDiffTimeInMs restarts at zero each time and
                    // only grows within an attempt, so one slow receiver or one timeout decides
                    // the attempt.
                    for (int i = 0; i < 4; i++)
                    {                        
                        maxDiffTimeInMs = 0;      
                  
                        foreach (FeldsparWBDIFReceiver receiver in m_FeldsparWBDIFReceiver)
                        {
                            //Start and wait for the receiver
                            receiver.ReceiverApi.ReceiverApi.Start(adcReceiverSettings);
                            try
                            {
                                // A timeout of 100 lands in the catch, which swallows the
                                // exception, reports it and sets the difference to 1.0. That value
                                // is above the 0.5 exit threshold, so the attempt repeats, and it
                                // fails the final under-1.0 check, so the resync stays pending if
                                // this was the last attempt.
                                receiver.ReceiverApi.ReceiverApi.WaitForEvent(ReceiverEvents.TRIGGERED, 100); 
                            }
                            catch 
                            {
                                maxDiffTimeInMs = 1.0; //trigger time jam-set to a number bigger than 0.5 to trigger another try 
                                insertReport(ReportEnumType.ERROR_CLASS_SOFTWARE_HARD,
                                         "Timed out waiting for trigger state in FeldsparWBDIFDualTriggerTimeAlign");
                            }                                    
                             
                        }
                        
                        // Marker5 is selected only for the alignment; the finally block returns
                        // the source to Marker4.
                        m_Aif255DataReceiver.MarkerSelect = (byte)Aif255DataReceiver.MarkerNumber.Marker5;                        
                        {
                            // Host time is taken just before the marker fires, so every receiver's
                            // captured trigger time is measured against the same instant.
                            DateTime time = DateTime.Now;
                            m_Aif255DataReceiver.MarkerDataNowAction = true;                                                      
                            //Check the time for each ASIC
                            foreach (FeldsparWBDIFReceiver receiver in m_FeldsparWBDIFReceiver)
                            {
                                try
                                {
                                    receiver.ReceiverApi.ReceiverApi.WaitForEvent(ReceiverEvents.HW_RUNNING, 100);                                    
                                }
                                catch
                                {
                                    //Trigger time jam to a number bigger than 0.5ms for a resync   
                                    maxDiffTimeInMs = 1.0;
                                    insertReport(ReportEnumType.ERROR_CLASS_SOFTWARE_HARD,
                                         "Timed out waiting for run state in FeldsparWBDIFDualTriggerTimeAlign");
                                }
                                
                                DateTime triggerHwTime = receiver.ReceiverApi.ReceiverApi.RxFpga.TrigTime.ReadTime();
                                // Example: a receiver stamping 0.3 ms after the host time gives t
                                // = 0.3 ms; a stamp 0.3 ms before it gives −0.3, and Math.Abs
                                // below counts both as 0.3.
                                TimeSpan t = triggerHwTime.Subtract(time);
                                // Overwrites the receiver's trigger clock with the shared host
                                // time, so the next attempt measures drift from a common start.
                                receiver.ReceiverApi.ReceiverApi.RxFpga.TrigTime.SetTime(time);
                                if (Math.Abs(t.TotalMilliseconds) > maxDiffTimeInMs)
                                {
                                    maxDiffTimeInMs = Math.Abs(t.TotalMilliseconds);
                                }
                            }

                            // success
                            // 0.5 ms sync accuracy is suffcient for all SA supported modes
                            // including Slow List mode with 3 point burst. At the same 
                            // bandwidth setting (1.2 MHz) Analysis mode also has
                            // the highest sync requirement.
                            if (maxDiffTimeInMs <= 0.5)
                                break;
                        }
                    }

                    // This check is looser than the 0.5 ms exit. If all four attempts end at 0.7
                    // ms, the loop runs out, yet the flag still clears; only a timeout or a
                    // difference of 1 ms or more keeps it set.
                    if (maxDiffTimeInMs < 1.0)
                           m_ResyncRequired = false;
                }
                finally
                {
                    m_Aif255DataReceiver.MarkerSelect = (byte)Aif255DataReceiver.MarkerNumber.Marker4;

                    // Restores each receiver by position through n, then reapplies its own
                    // settings with Apply(true).
                    n = 0;
                    foreach (FeldsparWBDIFReceiver receiver in m_FeldsparWBDIFReceiver)
                    {
                        receiver.ReceiverApi.ReceiverApi.Stop();              
                        receiver.ReceiverApi.ReceiverApi.RxFpga.Control.AIF255Mark1 = 0;       
                        receiver.ReceiverApi.Calibrator.CorrectionEnabled = calibratorStateList[n++];
                        receiver.ReceiverApi.ReceiverApi.Apply(true);
                    }
                }
            }
        }
    }
}
