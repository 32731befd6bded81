using System;

using Agilent.Physics;
using Agilent.PhysicsServices;
using Agilent.PhysicsDSPServices;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics.RFModel;

namespace HADS.SigAcq
{
	//=================DifTrigger mux enum
	public class DifTrigger : LogicalMeasHW
	{
		#region TrigMuxSettings
		public enum DifOutputSignal
		{
			SweepTrig = 0,    //Channel for controlling the internal sweep trigger
			SweepArm = 1,    //Channel for controlling the internal sweep armer
			GateTrig = 2,    //Channel for controlling the internal gate trigger
			GateArm = 3,     //Channel for controlling the internal gate armer
		}
		public enum DifTrigMux
		{
			Off = 0,
			ExtTrig1 = 1,
			ExtTrig2 = 2,
			CardTrig1 = 3,
			CardTrig2 = 4,
			LineTrig = 5,
			AnalogIfTrig = 6,
			InterpAlignTrig = 7,
			Settled = 8
		}
		public enum ExtTrigPort		// Parameter:  port  of DifTrigger.SetExtTrigLevel
		{
			ExtTrig1 = 1,		// External trigger port 1
			ExtTrig2 = 2		// External trigger port 2
		}
		public enum DifQualMux
		{
			NoQual = 0,      //No qualifier trigger
			ExtTrig1 = 1,    //Select ExtTrig1 to be qualifier trigger
			ExtTrig2 = 2     //Select ExtTrig2 to be qualifier trigger
		}
		// ExtTrigDac:  Range of valid DAC values
		private enum ExtTrigDac
		{
			MinExtTrigDacVal = 0,
			MaxExtTrigDacVal = 255
		}
		#endregion

		// Latches
		public Latch ml_ExtTrigLevel1;
		public Latch ml_ExtTrigLevel2;
		public Latch ml_ExtSweepTrigMux;
		public Latch ml_ExtSweepTrigInv;
		public Latch ml_ExtSweepTrigQualMux;
		public Latch ml_ExtSweepTrigQualInv;
		public Latch ml_ExtSweepArmMux;
		public Latch ml_ExtSweepArmInv;
		public Latch ml_ExtSweepArmQualMux;
		public Latch ml_ExtSweepArmQualInv;
		public Latch ml_ExtGateArmMux;
		public Latch ml_ExtGateArmInv;
		public Latch ml_ExtGateArmQualMux;
		public Latch ml_ExtGateArmQualInv;
		public Latch ml_ExtGateTrigMux;
		public Latch ml_ExtGateTrigInv;
		public Latch ml_ExtGateTrigQualMux;
		public Latch ml_ExtGateTrigQualInv;
		SABurstCarrierTrigger m_BurstCarrierTrigger;

		//=============Constructor
		public DifTrigger()
		{
			m_BurstCarrierTrigger = null;
		}

		//==============Binding & Initialization Functions
		public override void Bind(HardwareManager hwMgr)
		{
			m_BurstCarrierTrigger = hwMgr.GetHardware("BurstCarrierTrigger") as SABurstCarrierTrigger;

			//Bind all dif trigger mux latches
			ml_ExtSweepTrigMux.Bind(hwMgr);
			ml_ExtSweepArmMux.Bind(hwMgr);
			ml_ExtGateTrigMux.Bind(hwMgr);
			ml_ExtGateArmMux.Bind(hwMgr);
			ml_ExtSweepTrigInv.Bind(hwMgr);
			ml_ExtSweepArmInv.Bind(hwMgr);
			ml_ExtGateTrigInv.Bind(hwMgr);
			ml_ExtGateArmInv.Bind(hwMgr);

			//Bind all external trigger latches
			ml_ExtTrigLevel1.Bind(hwMgr);
			ml_ExtTrigLevel2.Bind(hwMgr);

			//Bind all qualifier trigger latches
			ml_ExtSweepTrigQualMux.Bind(hwMgr);
			ml_ExtSweepArmQualMux.Bind(hwMgr);
			ml_ExtGateTrigQualMux.Bind(hwMgr);
			ml_ExtGateArmQualMux.Bind(hwMgr);
			ml_ExtSweepTrigQualInv.Bind(hwMgr);
			ml_ExtSweepArmQualInv.Bind(hwMgr);
			ml_ExtGateArmQualInv.Bind(hwMgr);
			ml_ExtGateTrigQualInv.Bind(hwMgr);
		}


		public override void Init()
		{
			//Initialize mux settings
			ml_ExtSweepTrigMux.Set((ushort)0);
			ml_ExtSweepArmMux.Set((ushort)0);
			ml_ExtGateTrigMux.Set((ushort)0);
			ml_ExtGateArmMux.Set((ushort)0);

			//Initialize inversion settings
			ml_ExtSweepTrigInv.Set((byte)0);
			ml_ExtSweepArmInv.Set((byte)0);
			ml_ExtGateTrigInv.Set((byte)0);
			ml_ExtGateArmInv.Set((byte)0);

			//initialize external trigger levels
			ml_ExtTrigLevel1.Set((ushort)0);
			ml_ExtTrigLevel2.Set((ushort)0);

			//sets the qualifier trigger route
			ml_ExtSweepTrigQualMux.Set((ushort)0);
			ml_ExtSweepArmQualMux.Set((ushort)0);
			ml_ExtGateTrigQualMux.Set((ushort)0);
			ml_ExtGateArmQualMux.Set((ushort)0);

			//sets qual trigger invert value
			ml_ExtSweepTrigQualInv.Set((byte)0);
			ml_ExtSweepArmQualInv.Set((byte)0);
			ml_ExtGateTrigQualInv.Set((byte)0);
			ml_ExtGateArmQualInv.Set((byte)0);
		}

        #region SetupTrigger Functions
		//==============SetupTrigger Functions
        //This function takes the sweep trigger setup configuration and
        //sets the triggers using the real-time engine.
        // returns false if the requested trigger could not be set
		public virtual bool SetupTrigger(SacqTriggerConfig trigger)
		{
            // Returns false only for an unhandled TriggerType; the sweep latches are still
            // programmed in that case, with the trigger mux Off.
            bool result = true;
			DifTrigMux armSelSig = DifTrigMux.Off;		//used if Armer is used
			DifTrigMux trigSelSig = DifTrigMux.Off;     //specifies the trigger line selection method for trigger reference

            // Burst carrier trigger DAC is reset whenever the burst trigger is not the selected
            // source, directly or as the frame/line sync source.
            if (trigger.TriggerType != TriggerSource.RfBurstTrig && (trigger.TriggerType != TriggerSource.Frame || trigger.FrameSyncMode != PeriodTrigSyncSource.RFBurstTrigger))
            {
                ResetRFBCT();
            }
			
			//Figureout muxing for trigger signal
			switch (trigger.TriggerType)
			{
				case TriggerSource.InternalCal:
					trigSelSig = DifTrigMux.LineTrig;
					SetSweepTriggerPolarity(trigger.TriggerSlopeInvert);
					break;							
				case TriggerSource.ExtTrigger2:
					trigSelSig = DifTrigMux.ExtTrig2;
					SetSweepTriggerPolarity(trigger.TriggerSlopeInvert);
                    SetExtTrigLevel(ExtTrigPort.ExtTrig2, trigger.TriggerLevel);
                    break;
                case TriggerSource.ExtTrigger1:
                    trigSelSig = DifTrigMux.ExtTrig1;
                    SetSweepTriggerPolarity(trigger.TriggerSlopeInvert);
                    SetExtTrigLevel(ExtTrigPort.ExtTrig1, trigger.TriggerLevel);
                    break;
                // Burst path polarity is the inverse of TriggerSlopeInvert, unlike every external
                // and card-cage source.
                case TriggerSource.RfBurstTrig:
                    trigSelSig = DifTrigMux.AnalogIfTrig;
                    SetSweepTriggerPolarity(!trigger.TriggerSlopeInvert);
                    SetRFBurstTrigLevel(trigger.TriggerLevel);
                    break;
                case TriggerSource.Frame:
                case TriggerSource.Line:
                    switch (trigger.FrameSyncMode)
                    {
                        case PeriodTrigSyncSource.ExtInput2:
                            trigSelSig = DifTrigMux.ExtTrig2;
                            SetSweepTriggerPolarity(trigger.TriggerSlopeInvert);
                            SetExtTrigLevel(ExtTrigPort.ExtTrig2, trigger.TriggerLevel);
                            break;
                        case PeriodTrigSyncSource.ExtInput1:
                            trigSelSig = DifTrigMux.ExtTrig1;
                            SetSweepTriggerPolarity(trigger.TriggerSlopeInvert);
                            SetExtTrigLevel(ExtTrigPort.ExtTrig1, trigger.TriggerLevel);
                            break;
                        case PeriodTrigSyncSource.RFBurstTrigger:
                            trigSelSig = DifTrigMux.AnalogIfTrig;
                            SetSweepTriggerPolarity(!trigger.TriggerSlopeInvert);
                            SetRFBurstTrigLevel(trigger.TriggerLevel);
                            break;
                        case PeriodTrigSyncSource.CardCageTrigger:
                            // A SharedCardCageTrigger value not listed in GetSharedTrigger
                            // resolves to Off.
                            trigSelSig = GetSharedTrigger(trigger.CurrentCardCageTrigger);
                            SetSweepTriggerPolarity(trigger.TriggerSlopeInvert);
                            break;
                        // Any other sync mode leaves trigSelSig Off, so the sweep trigger mux is
                        // turned off and polarity is left as it was.
                        default:
                        break; //no hardware trigger
                    }
                    break;
                
                case TriggerSource.CardCageTrig1:
					trigSelSig = DifTrigMux.CardTrig1;
					SetSweepTriggerPolarity(trigger.TriggerSlopeInvert);
					break;
				case TriggerSource.CardCageTrig2:
					trigSelSig = DifTrigMux.CardTrig2;
					SetSweepTriggerPolarity(trigger.TriggerSlopeInvert);
					break;
                // Leaves trigSelSig Off and does not touch polarity, so the sweep trigger mux is
                // written as 0 (or 8 with UseSettled on the no-sync route).
                case TriggerSource.Triggered:
                  break; //no change TrigSource , uses Coupling 
                    
                default:
					result = false;
					break;
			}
            ushort couplingTrigSelSig = (ushort)trigSelSig; // TrigSelSig can change depending on TriggerControlRoute and UseSettled
			// On the no-sync route the settled condition is folded into the trigger mux code; on
			// every other route it goes through the arm mux instead.
			if (trigger.TriggerControlRoute == SacqTriggerConfig.TriggerControlRouteType.ToronadoTriggerNoSync)
			{
				if (trigger.UseSettled)
				{
					// Adds the Settled code (8) to the source, e.g. ExtTrig1 (1) becomes 9 and Off
					// (0) becomes 8, so the arm mux stays Off on this route.
					couplingTrigSelSig += 8;
				}
			}
			else
			{
				if (trigger.UseSettled)
				{
					armSelSig = DifTrigMux.Settled;
				}
			}

			//***********Setup Sweep Triggering
			SetSweepTrigMux(couplingTrigSelSig);
            // Qualifiers and arm inversion are always cleared here; only the trigger source,
            // polarity and arm source vary.
            SetSweepTrigQualMux(0);
            SetSweepTrigQualInv(0);
            
            SetSweepArmMux((ushort)armSelSig);
			SetSweepArmInv(0);
            SetSweepArmQualMux(0);
            SetSweepArmQualInv(0);

			return result;
		}

		/// <summary>
		/// Clears only the sweep trigger qualifier inversion; the sweep trigger mux and arm
		/// settings are untouched.
		/// </summary>
		public virtual void ReleaseInvertedSettled()
		{
			SetSweepTrigQualInv(0);
		}

		//*************SetupGateArmSignal()
		//This function takes the gate arm signal selection and sets the arming
		//parameters.
		public virtual void SetupGateArmSignal(ushort sigSel, byte sigInv, ushort qualSel, byte qualInv)
		{
			// Each setter writes its latch only when the value differs from the current latch
			// contents.
			SetGateArmMux(sigSel);
			SetGateArmInv(sigInv);
			SetGateArmQualMux(qualSel);
			SetGateArmQualInv(qualInv);
		}

		//*************SetupGateTrigSignal()
		//This function takes the gate trigger signal selection and sets the triggering
		//parameters.
		public virtual void SetupGateTrigSignal(ushort sigSel, byte sigInv, ushort qualSel, byte qualInv)
		{
			SetGateTrigMux(sigSel);
			SetGateTrigInv(sigInv);
			SetGateTrigQualMux(qualSel);
			SetGateTrigQualInv(qualInv);
		}
		#endregion

		/// <summary>
		/// Volts is converted to an 8-bit DAC code and clamped to 0..255 before writing; the latch
		/// is written only when the code changes.
		/// </summary>
		public virtual void SetExtTrigLevel(ExtTrigPort port, double Volts)
		{
			ushort dif_level = 0;

			//If needed, Convert trigger dac voltage level to trigger mux dac code validate corrected trigger level
			int triggerDacValue = VoltsToExtTrigDacVal(Volts);
			// Clamping: 10 V gives 383 and is written as 255; -10 V gives -127 and is written as
			// 0.
			if (triggerDacValue < (int)ExtTrigDac.MinExtTrigDacVal)
			{
				triggerDacValue = (int)ExtTrigDac.MinExtTrigDacVal;
			}
			else if (triggerDacValue > (int)ExtTrigDac.MaxExtTrigDacVal)
			{
				triggerDacValue = (int)ExtTrigDac.MaxExtTrigDacVal;
			}

			// A port value outside ExtTrig1/ExtTrig2 writes nothing.
			switch (port)
			{
				case ExtTrigPort.ExtTrig1:
					ml_ExtTrigLevel1.Get(ref dif_level);
					if (dif_level != triggerDacValue) //Check for change in settings, skip programming if no change
					{
						ml_ExtTrigLevel1.Set((ushort)triggerDacValue);
					}
					break;
				case ExtTrigPort.ExtTrig2:
					ml_ExtTrigLevel2.Get(ref dif_level);
					if (dif_level != triggerDacValue) //Check for change in settings,  skip programming if no change
					{
						ml_ExtTrigLevel2.Set((ushort)triggerDacValue);
					}
					break;
				default:
					break;
			}
		}

		//*************SetSweepTriggerPolarity()
		//This function takes a Boolean value to set the sweep trigger polarity
		public virtual void SetSweepTriggerPolarity(bool invert)
		{
			byte invVal;
			
            // Inversion latches take only 0 or 1.
            if (invert)
			{
				invVal = 1;
			}
			else
			{
				invVal = 0;
			}
			SetSweepTrigInv(invVal);
		}

		//*************SetGateTriggerPolarity()
		//This function takes a Boolean value to set the gate trigger polarity
		public virtual void SetGateTriggerPolarity(bool invert)
		{
			byte invVal;

			if (invert)
			{
				invVal = 1;
			}
			else
			{
				invVal = 0;
			}
			SetGateTrigInv(invVal);
		}

		#region DifTrigger Setup Latches
        //===================DifTrigger Setup Latches
        //*************SetSweepTrigMux()
        //This function sets the sweep trigger signal route.  The trigger routes are  
        //defined in DifTrigMux as a set of enum options, the valid options  
        //are:  
        //DifTrigger.DifTrigMux.Off 
        //DifTrigger.DifTrigMux.ExtTrig1 
        //DifTrigger.DifTrigMux.ExtTrig2 
        //DifTrigger.DifTrigMux.CardTrig1 
        //DifTrigger.DifTrigMux.CardTrig2
        //DifTrigger.DifTrigMux.LineTrig 
        //DifTrigger.DifTrigMux.AnalogIfTrig 
        //DifTrigger.DifTrigMux.InterpAlignTrig 
        //DifTrigger.DifTrigMux.Settled 
        public virtual void SetSweepTrigMux(ushort value)
        {
            // Every latch setter below reads the latch back first and skips the write when the
            // value already matches, so repeated setup calls cause no redundant hardware writes.
            ushort tmpVal = 0;
            ml_ExtSweepTrigMux.Get(ref tmpVal); //Grab current mux setting and compare for change
            if (tmpVal != value)
            {
                ml_ExtSweepTrigMux.Set(value);
            }
        }

        //*************SetSweepTrigInv()
        public virtual void SetSweepTrigInv(byte value)
        {
            byte tmpVal = 0;
            ml_ExtSweepTrigInv.Get(ref tmpVal); //Grab current mux setting and compare for change
            if (tmpVal != value)
            {
                ml_ExtSweepTrigInv.Set(value);
            }
        }


        //*************SetSweepTrigQualMux()
        public virtual void SetSweepTrigQualMux(ushort value)
        {
            ushort tmpVal = 0;
            ml_ExtSweepTrigQualMux.Get(ref tmpVal); //Grab current mux setting and compare for change
            if (tmpVal != value)
            {
                ml_ExtSweepTrigQualMux.Set(value);
            }
        }

        //*************SetSweepTrigQualInv()
        public virtual void SetSweepTrigQualInv(byte value)
        {
            byte tmpVal = 0;
            ml_ExtSweepTrigQualInv.Get(ref tmpVal); //Grab current mux setting and compare for change
            if (tmpVal != value)
            {
                ml_ExtSweepTrigQualInv.Set(value);
            }
        }

        //*************SetSweepArmMux()
        public virtual void SetSweepArmMux(ushort value)
        {
            ushort tmpVal = 0;
            ml_ExtSweepArmMux.Get(ref tmpVal); //Grab current mux setting and compare for change
            if (tmpVal != value)
            {
                ml_ExtSweepArmMux.Set(value);
            }
        }

        //*************SetSweepArmInv()
        public virtual void SetSweepArmInv(byte value)
        {
            byte tmpVal = 0;
            ml_ExtSweepArmInv.Get(ref tmpVal); //Grab current mux setting and compare for change
            if (tmpVal != value)
            {
                ml_ExtSweepArmInv.Set(value);
            }
        }

        //*************SetSweepArmQualMux()
        public virtual void SetSweepArmQualMux(ushort value)
        {
            ushort tmpVal = 0;
            ml_ExtSweepArmQualMux.Get(ref tmpVal); //Grab current mux setting and compare for change
            if (tmpVal != value)
            {
                ml_ExtSweepArmQualMux.Set(value);
            }
        }

        //*************SetSweepArmQualInv()
        public virtual void SetSweepArmQualInv(byte value)
        {
            byte tmpVal = 0;
            ml_ExtSweepArmQualInv.Get(ref tmpVal); //Grab current mux setting and compare for change
            if (tmpVal != value)
            {
                ml_ExtSweepArmQualInv.Set(value);
            }
        }

        //*************SetGateTrigMux()
        public virtual void SetGateTrigMux(ushort value)
        {
            ushort tmpVal = 0;
            ml_ExtGateTrigMux.Get(ref tmpVal); //Grab current mux setting and compare for change
            if (tmpVal != value)
            {
                ml_ExtGateTrigMux.Set(value);
            }
        }

        //*************SetGateTrigInv()
        public virtual void SetGateTrigInv(byte value)
        {
            byte tmpVal = 0;
            ml_ExtGateTrigInv.Get(ref tmpVal); //Grab current mux setting and compare for change
            if (tmpVal != value)
            {
                ml_ExtGateTrigInv.Set(value);
            }
        }

        //*************SetGateTrigQualMux()
        public virtual void SetGateTrigQualMux(ushort value)
        {
            ushort tmpVal = 0;
            ml_ExtGateTrigQualMux.Get(ref tmpVal); //Grab current mux setting and compare for change
            if (tmpVal != value)
            {
                ml_ExtGateTrigQualMux.Set(value);
            }
        }

        //*************SetGateTrigQualInv()
        public virtual void SetGateTrigQualInv(byte value)
        {
            byte tmpVal = 0;
            ml_ExtGateTrigQualInv.Get(ref tmpVal); //Grab current mux setting and compare for change
            if (tmpVal != value)
            {
                ml_ExtGateTrigQualInv.Set(value);
            }
        }

        //*************SetGateArmMux()
        public virtual void SetGateArmMux(ushort value)
        {
            ushort tmpVal = 0;
            ml_ExtGateArmMux.Get(ref tmpVal); //Grab current mux setting and compare for change
            if (tmpVal != value)
            {
                ml_ExtGateArmMux.Set(value);
            }
        }

        //*************SetGateArmInv()
        public virtual void SetGateArmInv(byte value)
        {
            byte tmpVal = 0;
            ml_ExtGateArmInv.Get(ref tmpVal); //Grab current mux setting and compare for change
            if (tmpVal != value)
            {
                ml_ExtGateArmInv.Set(value);
            }
        }

        //*************SetGateArmQualMux()
        public virtual void SetGateArmQualMux(ushort value)
        {
            ushort tmpVal = 0;
            ml_ExtGateArmQualMux.Get(ref tmpVal); //Grab current mux setting and compare for change
            if (tmpVal != value)
            {
                ml_ExtGateArmQualMux.Set(value);
            }
        }

        //*************SetGateArmQualInv()
        public virtual void SetGateArmQualInv(byte value)
        {
            byte tmpVal = 0;
            ml_ExtGateArmQualInv.Get(ref tmpVal); //Grab current mux setting and compare for change
            if (tmpVal != value)
            {
                ml_ExtGateArmQualInv.Set(value);
            }
        }

        /// <summary>
        /// Does nothing here; subclasses may override it.
        /// </summary>
        public virtual void SetIntSwpMuxSource(SacqTriggerConfig.IntSweepSourceSelect intSweepSource)
        {
        }


		#endregion

		#region Protected Methods

		// Set the RF burst trigger level
		protected virtual void SetRFBurstTrigLevel(double dbm)
		{
			// Both burst trigger helpers do nothing when no BurstCarrierTrigger hardware was found
			// at Bind.
			if (m_BurstCarrierTrigger != null)
			{
				m_BurstCarrierTrigger.SetBurstCarrierTriggerDac(dbm);
			}
		}

		// Turn off SA RF burst carrier trigger
		protected virtual void ResetRFBCT()
		{
			if (m_BurstCarrierTrigger != null)
			{
				m_BurstCarrierTrigger.ResetBurstCarrierTriggerDac();
			}
		}

		//**********************VoltsToExtTrigDacVal()
		//This function takes the trigger level in Volts and converts the value to
		//a value the TriggerLevel latch will accept as a level in Volts
		protected static int VoltsToExtTrigDacVal(double level)
		{
			// Adds 127.5 + 0.5 = 128 and truncates: 0 V gives 128, 5 V gives 255.5 and so 255, -5
			// V gives 0.5 and so 0. The result may fall outside 0..255; callers clamp.
			return (int)((level * 25.5) + 127.5 + 0.5);
		}
 
		// Returns DifTrigMux signal based on card cage trigger parameter
		protected DifTrigMux GetSharedTrigger(SharedCardCageTrigger triggerValue)
		{
			DifTrigMux TrigSelSig = DifTrigMux.Off;
			// Any value other than the three listed returns Off.
			switch (triggerValue)
			{
				case SharedCardCageTrigger.None:
					TrigSelSig = DifTrigMux.Off;
					break;
				case SharedCardCageTrigger.Cctrig01:
					TrigSelSig = DifTrigMux.CardTrig1;
					break;
				case SharedCardCageTrigger.Cctrig23:
					TrigSelSig = DifTrigMux.CardTrig2;
					break;
			}
			return TrigSelSig;
		}
		#endregion

    } // end of class

} // end of namespace
