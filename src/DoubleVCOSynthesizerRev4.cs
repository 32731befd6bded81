/*
 * Extends the Rev3 synthesizer with LO power and tune-voltage readings that both report zero, and
 * rebinds its calibration tables. The first instance to bind subscribes change handlers on five
 * calibration files, also storing each handler in a shared static field.
 */
namespace HADS 
{
	using Agilent.CommonBaseband.SystemBuilding;
	using Agilent.Physics;
	using Agilent.Physics.SAManagementLayer.AbortHandler;
	using Agilent.Physics.SAManagementLayer.Agm;
	using Agilent.SAPhysics.AlignData;
	using Agilent.SAPhysics.AlignData.CalFiles;

	/// <summary>
	/// Summary description for DoubleVCOSynthesizerRev4.
	/// </summary>
	public class DoubleVCOSynthesizerRev4 : DoubleVCOSynthesizerRev3
	{
	
		public virtual double LOPower
		{
			get
			{
				return 0.0;
			}
		}
	
		public virtual double FirstLOTuneVoltage		
		{
			get
			{
				return 0.0;
			}
		}

		protected override void BindTables()
		{
			// The static connecter acts as a once-only guard: after the first call sets it to this
			// instance, later calls on any instance skip every subscription.
			if ( sm_DataTableEventsConnecter == null ) 
			{
				sm_DataTableEventsConnecter = this;

				BasicCalFile narrowBandBreaksFile = AlignDataFactory.Instance.GetCalFile("DoubleVCOModularNarrowIFBandBreaks") as BasicCalFile;

				if ( narrowBandBreaksFile != null ) 
				{
					// The chained assignment stores the new handler in the static field and
					// subscribes that same delegate, so the field holds the exact handler
					// attached.
					narrowBandBreaksFile.ItemChanged 
						+= DoubleVCOSynthesizer.sm_NarrowIFBandBreaks
						= new BasicCalFile.ItemChangedEventHandler(NarrowBandBreaksRowChanged);
				}

				BasicCalFile synthBandBreaksLOFreq = AlignDataFactory.Instance.GetCalFile("DoubleVCOSynthBandBreaksLOFreq") as BasicCalFile;

				if ( synthBandBreaksLOFreq != null ) 
				{
					synthBandBreaksLOFreq.ItemChanged 
						+= DoubleVCOSynthesizer.sm_SynthBandBreaksLOFreq
						= new BasicCalFile.ItemChangedEventHandler(LOBandBreaksRowChanged);
				}
				
				BasicCalFile sweptResidualsFile = AlignDataFactory.Instance.GetCalFile("ModuleSweptResidualsFreq") as BasicCalFile;
				if ( sweptResidualsFile != null ) 
				{
					sweptResidualsFile.ItemChanged 
						+= DoubleVCOBaseSynthesizer.sm_EconUWSweptResidualsFreq
						= new BasicCalFile.ItemChangedEventHandler(EconUWSweptResidualsFreqRowChanged);
				}

				BasicCalFile fftResidualsFile = AlignDataFactory.Instance.GetCalFile("ModuleFftResidualsFreq") as BasicCalFile;
				if ( fftResidualsFile != null ) 
				{
					fftResidualsFile.ItemChanged 
						+= DoubleVCOBaseSynthesizer.sm_EconUWFftResidualsFreq
						= new BasicCalFile.ItemChangedEventHandler(EconUWFftResidualsFreqRowChanged);
				}
	
				// This file is cast to SynthCalFile rather than BasicCalFile, so it uses that
				// type's own ItemChangedEventHandler delegate.
				SynthCalFile synthInternalFactorsFile = AlignDataFactory.Instance.GetCalFile("DoubleVCOSynthInternalFactors") as SynthCalFile;
				if ( synthInternalFactorsFile != null ) 
				{
					synthInternalFactorsFile.ItemChanged 
						+= DoubleVCOSynthesizer.sm_SynthInternalFactors
						= new SynthCalFile.ItemChangedEventHandler(SynthInternalFactorsRowChanged);
				}
			}
		}
	}
}
