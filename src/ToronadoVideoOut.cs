/*
 * Drives the Toronado analog video and reconstructed-IF output. Bind looks up the digital IF and
 * audio control objects, binds the latches, records whether the digital IF is the T2 type and
 * throws when no digital IF is found, so Bind must succeed before any other method runs.
 * SetVideoOut turns the output type, scale, reference level and attenuation into an offset
 * register, a pre-VBW gain, a DAC offset, a DAC shift and attenuation, and a recon gain value. It
 * writes these to the digital IF, the latches and the audio control, then turns the reconstructed
 * IF on. CleanVideoOut turns it off, and HoldVideoOut sets the DAC output hold on the digital IF.
 */
using System;

using Agilent.Physics;
using HADS.SigAcq;

namespace HADS
{
    public class ToronadoVideoOut : LogicalMeasHW
    {
        #region public hardware latch variables

        public Latch ml_gate_neg_inf;

        public Latch ml_dac_offs1;

        public Latch ml_dac_final_shift;

        public Latch ml_dacSel_dacInvMsb;

        public Latch ml_dac_off_sel;

        public Latch ml_dac_off_swp;

        public Latch ml_dac_output_hold;

        #endregion

        #region private data members
        /// <summary>
        /// Stays false until Bind finds a digital IF, and only Bind sets it.
        /// </summary>
        private bool m_ValidHardware = false;
        private bool m_isT2Hardware;
        private ToronadoDigitalIf m_toronadoDigitalIF;
        private ToronadoAudioControl m_toronadoAudioControl;

        #endregion
        public ToronadoVideoOut()
        {

        }

        #region public properties

        public bool ValidHardware
        {
            get { return m_ValidHardware; }
        }

        public bool isT2Hardware
        {
            get { return m_isT2Hardware; }
        }

        #endregion

        /// <summary>
        /// All latches are bound before validation, so they are bound even when the exception below
        /// is thrown.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            m_toronadoDigitalIF = hwMgr.GetHardware("ToronadoDigitalIf") as ToronadoDigitalIf;
            m_toronadoAudioControl = hwMgr.GetHardware("DIFAudioControl") as ToronadoAudioControl;

            ml_gate_neg_inf.Bind(hwMgr);
            ml_dac_offs1.Bind(hwMgr);
            ml_dac_final_shift.Bind(hwMgr);
            ml_dacSel_dacInvMsb.Bind(hwMgr);
            ml_dac_off_sel.Bind(hwMgr);
            ml_dac_off_swp.Bind(hwMgr);
            ml_dac_output_hold.Bind(hwMgr);

            m_ValidHardware = (m_toronadoDigitalIF != null);

            Type t = m_ValidHardware ? m_toronadoDigitalIF.GetType() : null;
            // This is an exact runtime-type match, so only an object whose type is exactly
            // T2DigitalIf counts as T2, not a subclass of it.
            if (m_ValidHardware && t == typeof(T2DigitalIf))
            {
                m_isT2Hardware = true;
            }
            else
            {
                m_isT2Hardware = false;
            }

            if (!m_ValidHardware)
                throw new Exception("Hardware validation error: no Toronado DIF is found!");
        }

        public override void Init()
        {
        }

        /// <summary>
        /// Several steps read values set by earlier ones (scaleType, zeroReference, shift,
        /// totalGain), so the order of the blocks below matters. The caller's scaleType, refLevel
        /// and scalePerDiv can be overridden locally.
        /// </summary>
        public void SetVideoOut(AnalogOutType analogOutType,
                               ScaleType scaleType,
                               double scalePerDiv,
                               double refLevel,
                               double bValue,
                               double attenuationValue,
                               bool zeroSpanState)
        {
            // Only T2 hardware gets a non-zero final shift and select: 2/1 for Interpolated, 1/1
            // for either double-scaling type, and 0/0 otherwise. Non-T2 hardware always gets 0/0.
            if (isT2Hardware)
            {
                if (analogOutType == AnalogOutType.Interpolated)
                {
                    ml_dac_final_shift.Set(2);
                    ml_dacSel_dacInvMsb.Set(1);

                }
                else
                {
                    if (analogOutType == AnalogOutType.DoubleScalingNonInterpolated ||
                    (analogOutType == AnalogOutType.DoubleScalingInterpolated))
                    {
                        ml_dac_final_shift.Set(1);
                        ml_dacSel_dacInvMsb.Set(1);
                    }
                    else
                    {
                        ml_dac_final_shift.Set(0);
                        ml_dacSel_dacInvMsb.Set(0);
                    }
                }
            }
            else
            {
                ml_dac_final_shift.Set(0);
                ml_dacSel_dacInvMsb.Set(0);
            }

            // Convert Vbw offset to correct form for hardware
            double zeroReference = 0;
            ushort offset1Register = 0;

            // The double-scaling types force the scale: the non-interpolated one to Sublog and the
            // interpolated one to Linear, whatever the caller passed.
            if (analogOutType == AnalogOutType.DoubleScalingNonInterpolated)
                scaleType = ScaleType.Sublog;
            if (analogOutType == AnalogOutType.DoubleScalingInterpolated)
                scaleType = ScaleType.Linear;

            // Only these three types compute the offset. Any other type leaves offset1Register and
            // zeroReference at 0.
            if (analogOutType == AnalogOutType.Interpolated ||
                analogOutType == AnalogOutType.DoubleScalingNonInterpolated ||
                analogOutType == AnalogOutType.DoubleScalingInterpolated)
            {
                if (scaleType == ScaleType.Linear)
                {
                    // zeroReference is min(scalePerDiv, 2), taken from the caller's value before
                    // the linear clamp further down.
                    if (scalePerDiv < 2)
                    {
                        zeroReference = scalePerDiv;
                    }
                    else
                    {
                        zeroReference = 2;
                    }
                }
                else // scaleType = ScaleType.Sublog
                {
                    zeroReference = 0.828;
                }

                if (analogOutType == AnalogOutType.DoubleScalingInterpolated)
                {
                    // The caller's refLevel is ignored here. For example, with an attenuation of
                    // 10, refLevel becomes 0.
                    refLevel = -10 + attenuationValue;
                }

                // Need to change the referenceLevel to an offset!!!
                bValue += 192.659 - refLevel;

                // The cast truncates toward zero. For example, Sublog with refLevel 0 and bValue 0
                // gives (192.659 - 0.828) / 0.005879492 ≈ 32627.4, which becomes 32627.
                offset1Register = (ushort)((bValue - zeroReference
                                           ) / 0.005879492);
            }

            // Set the offs1 hardware register
            m_toronadoDigitalIF.PreVbwMuxOffset1 = offset1Register;

            int shift = 0;
            double zeroToneReferenceVolts = 0;

            if (scaleType == ScaleType.Linear)
            {
                m_toronadoDigitalIF.PreDist1 = 0;

                // The scale is clamped to the range 1..20 (values of 0 or below become 1), and
                // DoubleScalingInterpolated then replaces it with 19.27.
                if (scalePerDiv <= 0)
                    scalePerDiv = 1;
                if (scalePerDiv > 20)
                    scalePerDiv = 20;

                if (analogOutType == AnalogOutType.DoubleScalingInterpolated)
                    scalePerDiv = 19.27;

                // For example, scalePerDiv 1 gives log2(17.51) ≈ 4.13, so shift is 4. scalePerDiv
                // 20 gives log2(0.876), which is negative, so shift is clamped to 0.
                shift = (int)Math.Floor(Math.Log(192.6592
                                         / (11 * scalePerDiv), 2.0));

                if (shift < 0)
                    shift = 0;

                // With shift 4 and scalePerDiv 1, this gives 192.6592 / 10 / 16 ≈ 1.2041.
                zeroToneReferenceVolts =
                    192.6592
                    / (10 * scalePerDiv) / Math.Pow(2, shift);
                m_toronadoDigitalIF.PreVbwGain1 = (uint)shift;
            }
            else // Sublog scale
            {
                // Set to 2 because in the XDP Dif in Dif_video_config.cpp 
                // we now don't set post VBW gain and distiller for us Log so that with the
                // analog log board multiaccumulate fix in PostWriteRegister we don't double
                // count.  The distiller should be able to be 0 for the Tron because it now has
                // have the extra accumulate on the C chip for us log branch.
                // Note that we are hard coding it below here.  This was more convienient since this
                // object no longer has access to the A chip.
                m_toronadoDigitalIF.PreDist1 = 2;

                // By default Post is bypassed in Tornado unless customer or test/debug sets it.
                m_toronadoDigitalIF.PreVbwGain1 = 0;
                // Assuming 1.10V/dB for SubLog (linear analog) output
                zeroToneReferenceVolts = 1.1;
            }

            m_toronadoDigitalIF.PostDist1 = 0;
            m_toronadoDigitalIF.FiltAcum1 = 1;

            double totalGain = 0;

            // totalGain = 2^InterpScale·zeroToneRef/(DecFine+1)².
            uint interpScale = m_toronadoDigitalIF.InterpScale;
            uint decFine = m_toronadoDigitalIF.DecFine;

            // InterpScale and DecFine are read from the digital IF at this point. For example,
            // with both at 0 and the linear case above, totalGain = 1.2041.
            totalGain = Math.Pow(2, interpScale) * zeroToneReferenceVolts
                      / Math.Pow(decFine + 1, 2);

            short offset = 0;

            if (scaleType == ScaleType.Linear)
            {

                double refOffset = 10 * scalePerDiv + zeroReference;

                // 10 div [scale per div]
                double refDelta = 10 * scalePerDiv;
                // Continuing the example, refOffset = 11 and (12.0412 - 11) / (10 × 1.2041) ≈
                // 0.0865, which gives an offset of about 2833 after the short cast.
                double fsrPercentOffset = (192.6592
                 / Math.Pow(2.0, shift) - refOffset)
                 / (refDelta * totalGain);

                offset = (short)(Math.Pow(2.0, 15.0) * fsrPercentOffset);

            }
            else
            {
                offset = 0;
            }

            // Set the offset register
            ml_dac_offs1.Set((int)offset);

            // A gain from 0.55 up to (but not including) 4.4 ends up in the range 1.1 to 2.2 after
            // at most one halving or doubling. For example, 1.2041 needs no change, so DacShift1
            // is 0.
            if (totalGain >= 2.2)
            {
                // optimize num bits
                m_toronadoDigitalIF.DacShift1 = 1;
                totalGain /= 2.0;
            }
            else
            {
                if (totalGain < 1.1)
                {
                    // optimize num bits
                    m_toronadoDigitalIF.DacShift1 = 3;
                    totalGain *= 2.0;
                }
                else
                {
                    m_toronadoDigitalIF.DacShift1 = 0;
                }
            }

            double computedGain = 0;

            // Gains from 1.1 to 1.65 use DacAttn 0 unchanged. Anything else uses DacAttn 1 and is
            // scaled by 2/3; for example, 1.8 becomes 1.2.
            if ((totalGain >= 1.1)
              && (totalGain <= 1.65))
            {
                m_toronadoDigitalIF.DacAttn = 0;
                computedGain = totalGain;
            }
            else // 30 percent lower than attn 0
            {
                m_toronadoDigitalIF.DacAttn = 1;
                computedGain = 0.6666666666666666 * totalGain;
            }

            short master;
            if (isT2Hardware)
            {
                // Adding 0.5 inside Floor rounds to the nearest integer. For example, a gain of
                // 1.2041 gives 403.16 × 0.1371 ≈ 55.3, so master is 55, or 255 - 55 = 200 on T2
                // hardware. The result is then clamped to 0..255.
                master = (short)(255 - Math.Floor(403.16
                    * (computedGain
                     - 1.067) + 0.5));

            }
            else
            {
                master = (short)Math.Floor(403.16
                    * (computedGain
                     - 1.067) + 0.5);
            }

            if (master > 255)
            {
                master = 255;
            }
            else if (master < 0)
            {
                master = 0;
            }

            // Set reconstructed if gain     
            m_toronadoAudioControl.ReconGain = (uint)master;

            // Set Vbw bypass and Beta switches
            m_toronadoDigitalIF.PreVbw1 = 0;

            // Turn on Recon IF
            m_toronadoDigitalIF.SetupReconstructedIF(true, zeroSpanState);
            // The audio-control enable is set only after the digital IF has been configured for
            // the reconstructed IF.
            m_toronadoAudioControl.ReconstructedIfEnabled = true;
        }

        /// <summary>
        /// Undoes the last two steps of SetVideoOut in the same order.
        /// </summary>
        public void CleanVideoOut()
        {
            m_toronadoDigitalIF.SetupReconstructedIF(false, false);
            m_toronadoAudioControl.ReconstructedIfEnabled = false;
        }

        /// <summary>
        /// Nothing in this class clears the hold once it is set.
        /// </summary>
        public void HoldVideoOut()
        {
            m_toronadoDigitalIF.DacOutputHold = 1;
        }
    }
}
