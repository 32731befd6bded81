/*
 * Applies power-up calibration values from the "Aif255AdcPowerup" cal file to Manzanita ADC
 * registers and to the background calibration compensator's gear. Bind looks up the ADC, the
 * background compensator and the cal file, and Init must follow it to subscribe to the file's
 * ItemChanged event. Each setting has a calibrated entry and a default entry, and the compensation
 * state picks which of the two reaches the hardware. A single change goes through the event
 * handler, while Synchronize replays every entry and then syncs the ADC registers once.
 */
using System;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    /// <summary>Powerup compensator for Manzanita ADC.</summary>
    [CompensatorTypeAttribute(CompensatorAttributeType.CompensatorType.AdcCompensator, CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
    public class ManzanitaPowerupCompensator : Compensator
    {
        private ManzanitaAdc m_manzanita = null;
        private ManzanitaBackgroundCalibrationCompensator m_bgCompensator = null;
        private BasicCalFile m_calFile;

        /// <summary>
        /// Positions of entries in the cal file; each name is cast to an Int32 index, so the order
        /// must match the file's layout. CalFileEnd is the entry count (12) and bounds the loop in
        /// Synchronize. LatOffsetFine and LatOffsetCoarse have no case in the handler, so they
        /// reach no register.
        /// </summary>
        private enum CalFileIndex
        {
            LatOffsetFine = 0,
            LatOffsetCoarse,
            FlDither,
            FlDitherDefault,
            ChargeCompAdjust,
            ChargeCompAdjustDefault,
            NBiasBusControl,
            NBiasBusControlDefault,
            Gear,
            GearDefault,
            PhaseMonDisable,
            PhaseMonDisableDefault,
            CalFileEnd,
        }

        public override Boolean CompensationState
        {
            get
            {
                return m_CompensationState;
            }
            // Only a real change stores the state and calls Synchronize, which moves every
            // register pair between its calibrated and default entry and syncs the ADC; assigning
            // the current value does nothing.
            set
            {
                if (m_CompensationState != value)
                {
                    m_CompensationState = value;
                    Synchronize();
                }
            }
        }

        /// <summary>
        /// The accessors below read and write cal file entries by index, converting to UInt32 or,
        /// for gears, through Int32 to ManzanitaGear. Writes change only the cal file; registers
        /// follow through the ItemChanged handler or Synchronize.
        /// </summary>
        public UInt32 FlDither
        {
            get
            {
                return Convert.ToUInt32(m_calFile[(Int32)CalFileIndex.FlDither]);
            }
            set
            {
                m_calFile[(Int32)CalFileIndex.FlDither] = value;
            }
        }

        public UInt32 FlDitherDefault
        {
            get
            {
                return Convert.ToUInt32(m_calFile[(Int32)CalFileIndex.FlDitherDefault]);
            }
            set
            {
                m_calFile[(Int32)CalFileIndex.FlDitherDefault] = value;
            }
        }

        public UInt32 ChargeCompAdjust
        {
            get
            {
                return Convert.ToUInt32(m_calFile[(Int32)CalFileIndex.ChargeCompAdjust]);
            }
            set
            {
                m_calFile[(Int32)CalFileIndex.ChargeCompAdjust] = value;
            }
        }

        public UInt32 ChargeCompAdjustDefault
        {
            get
            {
                return Convert.ToUInt32(m_calFile[(Int32)CalFileIndex.ChargeCompAdjustDefault]);
            }
            set
            {
                m_calFile[(Int32)CalFileIndex.ChargeCompAdjustDefault] = value;
            }
        }

        public UInt32 NBiasBusControl
        {
            get
            {
                return Convert.ToUInt32(m_calFile[(Int32)CalFileIndex.NBiasBusControl]);
            }
            set
            {
                m_calFile[(Int32)CalFileIndex.NBiasBusControl] = value;
            }
        }

        public UInt32 NBiasBusControlDefault
        {
            get
            {
                return Convert.ToUInt32(m_calFile[(Int32)CalFileIndex.NBiasBusControlDefault]);
            }
            set
            {
                m_calFile[(Int32)CalFileIndex.NBiasBusControlDefault] = value;
            }
        }

        public ManzanitaGear Gear
        {
            get
            {
                return (ManzanitaGear)Convert.ToInt32(m_calFile[(Int32)CalFileIndex.Gear]);
            }
            set
            {
                m_calFile[(Int32)CalFileIndex.Gear] = (Int32)value;
            }
        }

        public ManzanitaGear GearDefault
        {
            get
            {
                return (ManzanitaGear)Convert.ToInt32(m_calFile[(Int32)CalFileIndex.GearDefault]);
            }
            set
            {
                m_calFile[(Int32)CalFileIndex.GearDefault] = (Int32)value;
            }
        }
        
        public override void Bind(HardwareManager hwMgr)
        {
            // Lookups are by name with as-casts, so a missing or differently typed item leaves a
            // field null; Bind must run before Init, Synchronize or any accessor.
            m_manzanita = hwMgr.GetHardware("ManzanitaAdc") as ManzanitaAdc;
            m_bgCompensator = hwMgr.GetHardware("ManzanitaBackgroundCalibrationCompensator") as ManzanitaBackgroundCalibrationCompensator;
            m_calFile = (BasicCalFile)Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("Aif255AdcPowerup");
        }

        public override void Init()
        {
            // Each later change in the cal file then reaches hardware through the two-argument
            // handler; without this subscription, edits stay in the file until the next
            // Synchronize.
            m_calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(ManzanitaPowerupItemChanged);
        }

        public void Synchronize()
        {
            Synchronize(true);
        }

        /// <summary>
        /// With false, register fields are written and the gear is set without sync, but
        /// SynchronizeRegisters is skipped, so this call pushes nothing to the device registers.
        /// </summary>
        public void Synchronize(Boolean syncRegisters)
        {
            for (Int32 i = 0; i < (Int32)CalFileIndex.CalFileEnd; ++i)
                ManzanitaPowerupItemChanged(this, new CalFileChangedEventArgs(i, m_calFile[i]), syncRegisters);

            // Registers are synced once after all entries, not once per entry.
            if (syncRegisters != false)
                m_manzanita.SynchronizeRegisters();
        }

        /// <summary>
        /// Event path for one changed entry: applies it with gear sync, then syncs the ADC
        /// registers.
        /// </summary>
        private void ManzanitaPowerupItemChanged(Object sender, CalFileChangedEventArgs e)
        {
            ManzanitaPowerupItemChanged(sender, e, true);
            m_manzanita.SynchronizeRegisters();
        }

        private void ManzanitaPowerupItemChanged(Object sender, CalFileChangedEventArgs e, Boolean syncRegisters)
        {
            CalFileIndex index = (CalFileIndex)e.Index;
            UInt32 val = Convert.ToUInt32(e.Value);

            // Each setting has a calibrated case that writes only when compensation is on and a
            // default case that writes only when it is off. For example, with FlDither 3 and
            // FlDitherDefault 7, state on writes 3 to every FlIDither item and skips the default
            // case, while state off writes 7. Indexes with no case are ignored.
            switch (index)
            {
                case CalFileIndex.FlDither:
                    if (m_CompensationState)
                        for (Int32 i = 0; i < m_manzanita.AnalogDACControlRegister.FlIDither.Items.Length; i++)
                        {
                            m_manzanita.AnalogDACControlRegister.FlIDither.Items[i].Value = val;
                        }
                    break;
                case CalFileIndex.FlDitherDefault:
                    if (!m_CompensationState)
                        for (Int32 i = 0; i < m_manzanita.AnalogDACControlRegister.FlIDither.Items.Length; i++)
                        {
                            m_manzanita.AnalogDACControlRegister.FlIDither.Items[i].Value = val;
                        }
                    break;
                case CalFileIndex.ChargeCompAdjust:
                    if (m_CompensationState)
                        m_manzanita.FrontEndRegister.ChargeCompAdj.Value = val;
                    break;
                case CalFileIndex.ChargeCompAdjustDefault:
                    if (!m_CompensationState)
                        m_manzanita.FrontEndRegister.ChargeCompAdj.Value = val;
                    break;
                case CalFileIndex.NBiasBusControl:
                    if (m_CompensationState)
                        m_manzanita.AnalogSpare2Register.NBiasBusControl.Value = val;
                    break;
                case CalFileIndex.NBiasBusControlDefault:
                    if (!m_CompensationState)
                        m_manzanita.AnalogSpare2Register.NBiasBusControl.Value = val;
                    break;
                case CalFileIndex.Gear:
                    if (m_CompensationState != false)
                    {
                        // SetGearWithSync is used when registers are being synced; otherwise only
                        // the Gear property is set.
                        if (syncRegisters)
                            m_bgCompensator.SetGearWithSync((ManzanitaGear)val);
                        else
                            m_bgCompensator.Gear = (ManzanitaGear)val;
                    }
                    break;
                case CalFileIndex.GearDefault:
                    if (m_CompensationState == false)
                    {
                        if (syncRegisters)
                            m_bgCompensator.SetGearWithSync((ManzanitaGear)val);
                        else
                            m_bgCompensator.Gear = (ManzanitaGear)val;
                    }
                    break;
                case CalFileIndex.PhaseMonDisable:
                    // Any nonzero value maps to 1 and zero maps to 0, so 5 asserts the same as 1.
                    if (m_CompensationState)
                        m_manzanita.AnalogTimingRegister.PhaseMonDisable.Assert = (Manzanita.Enable)(val == 0 ? 0 : 1);
                    break;
                case CalFileIndex.PhaseMonDisableDefault:
                    if (!m_CompensationState)
                        m_manzanita.AnalogTimingRegister.PhaseMonDisable.Assert = (Manzanita.Enable)(val == 0 ? 0 : 1);
                    break;
            }
        }
    }
}
