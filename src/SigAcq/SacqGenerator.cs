/*
 * Abstract base for acquisition generators that gives each stage method a do-nothing default
 * reporting success (true or sacqReturnOK), so a derived class overrides only the stages it uses.
 * The query properties default to no valid hardware and no current config, result or capture info.
 * SupportedAcquisition is the only member a derived class must implement.
 */
namespace HADS.SigAcq
{
	using System;
	using Agilent.Physics;

	// Has any functionality that is common (or identical) for all
	// hardware types
	public abstract class SacqGenerator : LogicalMeasHW
	{
        protected ILBControl m_BusCtrl; // Bus Control between Bin and cBinSim
        protected const int sm_MainChannel = 0;
        protected const int sm_AlternateChannel = 1;

        public SacqGenerator()
        {
            // Starts null and nothing in this class assigns it, so it has a value only after a
            // derived class sets it.
            this.m_BusCtrl = null;
        }

		// Check for valid configuration
		public abstract bool SupportedAcquisition(SacqBaseConfig config);

        // Predicate functions

        public virtual bool ValidHardware
        {
            // A generator that does not override this reports no valid hardware.
            get { return false; }
        }

        public virtual DeepCaptureInfo CurrentCaptureInfo
        {
            // This default returns null, as do CurrentConfig and CurrentResult, so code reading
            // these from a generator that does not override them gets null.
            get { return null; }
        }

        public virtual SacqBaseConfig CurrentConfig
        {
            get { return null; }
        }

        public virtual SacqBaseResult CurrentResult
        {
            get { return null; }
        }

        # region Generator Interface functions
        /// <summary>
        /// Empty here, so the hardware manager passed in is not kept by this base class.
        /// </summary>
        public override void Bind(HardwareManager hwMgrPtr)
        {
        }


        /// <summary>
        /// The configure, trigger and completion stages below all succeed by default, so a sequence
        /// that calls them on this base proceeds without doing any work.
        /// </summary>
        public virtual bool EarlyConfigure(SacqBaseConfig config, SacqBaseResult result)
        {
            return true;
        }

        public virtual bool NextConfigure(SacqBaseConfig config, SacqBaseResult result, int loopCount)
        {
            return true;
        }

        public virtual bool LateConfigure(AbortHandler abortHandler)
        {
            return true;
        }

        public virtual bool LateConfigureForAnalogDemod(AbortHandler abortHandler)
        {
            return true;
        }

        public virtual bool PreAlign(AbortHandler abortHandler)
        {
            return true;
        }

        public virtual SacqReturnCODE SetupTrigger(AbortHandler abortHandler)
        {
            return SacqReturnCODE.sacqReturnOK;
        }

        public virtual SacqReturnCODE ArmTrigger(AbortHandler abortHandler)
        {
            return SacqReturnCODE.sacqReturnOK;
        }

        public virtual SacqReturnCODE ArmNextTrigger(AbortHandler abortHandler, int loopCount)
        {
            return SacqReturnCODE.sacqReturnOK;
        }

        public virtual SacqReturnCODE VerifyTrigger(AbortHandler abortHandler)
        {
            return SacqReturnCODE.sacqReturnOK;
        }

        public virtual SacqReturnCODE VerifyNextTrigger(AbortHandler abortHandler, int loopCount)
        {
            return SacqReturnCODE.sacqReturnOK;
        }

        public virtual SacqReturnCODE WaitForAcquisitionComplete(AbortHandler abortHandler, int loopCount)
        {
            return SacqReturnCODE.sacqReturnOK;
        }

        public virtual bool AutoRetrieval(AbortHandler abortHandler)
        {
            return true;
        }

        public virtual bool PostAcquire()
        {
            return true;
        }

        public virtual SacqReturnCODE StopLastAcquisition(AbortHandler abortHandler, int loopCount)
        {
            return SacqReturnCODE.sacqReturnOK;
        }

        public virtual bool DoneWithHw()
        {
            return true;
        }

        public virtual bool FinalPostProcess()
        {
            return true;
        }
            
        public virtual bool PreviewSetupData(SacqBaseConfig config, SacqBaseResult result)
        {
            return true;
        }
        
        /// <summary>
        /// ClearAlignments and ClearDetectors have no default effect.
        /// </summary>
        public virtual void ClearAlignments()
        {
        }

        public virtual bool NextConfigureBeforeSignalPathSetup(SacqBaseConfig config, int loopCount)
        {
            return true;
        }

        public virtual void ClearDetectors(AbortHandler abortHandler)
        {
        }
        #endregion
    }
}
