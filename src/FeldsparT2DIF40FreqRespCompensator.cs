/*
 * Runs frequency-response compensation for a receiver IF path whose compensator states are the
 * steps of an IF variable attenuator, fetched as "Dif40VarAttenuator". Each state index maps to an
 * attenuation of state times step plus minimum. SetupHardwareFromState applies that attenuation,
 * then points the receiver calibration at its single STEPCAL path with reversed frequency. The
 * string and hardware methods convert between states, "ATTEN-x.x" labels and the attenuator's
 * current setting. Bind must run before Init, because Init takes the state count from the
 * attenuator, and step-cal filters for most states are rebuilt from four reference states by
 * complex weighting with the interpolation table.
 */
using System;
using Agilent.CommonBaseband;
using Agilent.CommonBaseband.Adapter;
using Agilent.CommonBaseband.DspLib;
using Agilent.CommonBaseband.Interfaces;
using Agilent.CommonBaseband.HWControl;
using Agilent.CommonBaseband.Signal;
using Agilent.Physics;
using Agilent.Physics.CommonAbortHandling;
using Agilent.Physics.NativeWrapper;
using Agilent.Physics.SpectralCal;
using Agilent.Physics.DataAcquisition;
using Agilent.PhysicsServices.SigAcq;
using Agilent.Physics.RFModel;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.DSPSignal;
using Agilent.SAPhysics.Interfaces;
using Agilent.SAPhysics.UnitScale;
using Agilent.SAPhysics;
using Agilent.SAPhysics.MechanicalAttenuatorDriver;
using Agilent.Physics.HardwareManager;

namespace HADS
{
	public class FeldsparT2DIF40FreqRespCompensator : FeldsparT2FreqRespCompensator
	{
		/// <summary>
		/// Reference states for the interpolation. ProcessAlignmentValues reads their filters as
		/// inputs and skips them in its loop, so their own filters are never overwritten.
		/// </summary>
		private const int MAGICSTATE1 = 31;
		private const int MAGICSTATE2 = 46;
		//
		Gain m_AifVarAtten;
		/// <summary>
		/// Per-state complex weights, laid out as [state, reference, re/im]. The references are
		/// states 0, MAGICSTATE1 and MAGICSTATE2, and the weight for the last state is derived as
		/// one minus their sum. Row 0 and the rows at 31 and 46 hold a single 1 weight, so a
		/// measured state reproduces itself.
		/// </summary>
		double[,,] m_InterpolationTable = new double[,,]
		{
    		{{1.000000000000000, 0.000000000000000},
			 {-0.000000000000000, -0.000000000000000},
			 {0.000000000000000, 0.000000000000000}},
			{{0.977048329410140, 0.022463160888676},
			 {0.022726107548881, -0.103712176436899},
			 {-0.000099385413139, 0.083414977041106}},
			{{0.909837482380670, 0.011436907365403},
			 {0.237861157187238, -0.024597088955088},
			 {-0.195620254606182, -0.071903873073915}},
			{{0.891583966929816, 0.030882323846038},
			 {0.244533418744711, -0.114634702290950},
			 {-0.183119218918618, 0.017022608424745}},
			{{0.897666448824070, 0.048394567998191},
			 {0.219957452258752, -0.189456047007633},
			 {-0.147417342157249, 0.046133418145720}},
			{{0.885890636364255, 0.062900683997095},
			 {0.226092670503904, -0.255735690328958},
			 {-0.146272634840094, 0.107683043534929}},
			{{0.801386198610860, 0.054498820206021},
			 {0.486542376184385, -0.164316633596233},
			 {-0.384653087670817, -0.029581164897927}},
			{{0.786187343525203, 0.069650187667913},
			 {0.480504836951567, -0.228450094989694},
			 {-0.364878205160166, 0.055715055653016}},
			{{0.787340869364307, 0.085420651508155},
			 {0.461083446612125, -0.281037526832282},
			 {-0.331602991245127, 0.091280827365132}},
			{{0.773298306440387, 0.098444478684215},
			 {0.460747212967597, -0.332927920118479},
			 {-0.316578295224071, 0.161541514552913}},
			{{0.951626863738281, 0.047425255242423},
			 {0.182411357186517, -0.391502915574531},
			 {-0.113049908663192, -0.076098233146860}},
			{{0.938673209830946, 0.061730285469977},
			 {0.170569102259692, -0.441133074428686},
			 {-0.085129389271682, 0.000352780197556}},
			{{0.937074057936887, 0.078672215533626},
			 {0.154938165766073, -0.481012517619720},
			 {-0.048385596969352, 0.029131307995745}},
			{{0.929923826278951, 0.086521322494448},
			 {0.147716270045409, -0.512478132274675},
			 {-0.037704202717237, 0.082315862794612}},
			{{0.760091780543439, 0.058919822710754},
			 {0.196477266604606, -0.406473776835845},
			 {0.001268688878980, 0.102322760641709}},
			{{0.663945965798552, 0.066942290454861},
			 {0.485781469833359, -0.308310177693695},
			 {-0.247734678782081, -0.000162969050390}},
			{{0.606541313726039, 0.045266654422755},
			 {0.552738909629231, -0.364078494090866},
			 {-0.084083983072061, 0.107928876791158}},
			{{0.594349161539253, 0.058898610484378},
			 {0.542162737128282, -0.406030419395701},
			 {-0.054507796949954, 0.181793231321454}},
			{{0.454537431233670, 0.041545379411168},
			 {0.585306489605799, -0.310755453086305},
			 {-0.014942666129619, 0.183866107317861}},
			{{0.454145887146808, 0.046169322215077},
			 {0.571373025853746, -0.331660422910270},
			 {-0.006192633168715, 0.218793037902365}},
			{{0.357454769963115, 0.027681011996788},
			 {0.537266261384608, -0.252658698218566},
			 {0.038275882133270, 0.221146784769835}},
			{{0.358826416829519, 0.039981601291340},
			 {0.522124578141553, -0.281544019318282},
			 {0.057001925133007, 0.253754135503559}},
			{{0.249759442361296, 0.027062273291730},
			 {0.558471105114637, -0.201691014805543},
			 {0.091535410966276, 0.244986456515838}},
			{{0.248827094478809, 0.010577788984176},
			 {0.667766652313503, -0.104999922141740},
			 {-0.018192292579513, 0.052548767430102}},
			{{0.236725954471014, 0.011809149862608},
			 {0.808211337856935, -0.243926465421019},
			 {0.092367145746587, 0.154435766042619}},
			{{0.240570921087789, 0.026357979858848},
			 {0.793206277237332, -0.281724454673385},
			 {0.112562449794553, 0.192510258995227}},
			{{0.136921320217100, 0.016851548765086},
			 {0.837152148169145, -0.193678610257408},
			 {0.143519214216144, 0.177793155966157}},
			{{0.143201986331427, 0.030578571777613},
			 {0.817479613713173, -0.213442470629994},
			 {0.165095906094542, 0.189905319675111}},
			{{0.079843215864005, 0.009208808874369},
			 {0.813150257712693, -0.130492342349696},
			 {0.164432478995603, 0.166033591717105}},
			{{0.073016942967315, 0.017800988242751},
			 {0.799571646774886, -0.143518796945295},
			 {0.186272239455805, 0.214696735055454}},
			{{0.005985843961802, 0.003769843000901},
			 {0.819788731824252, -0.067821370056911},
			 {0.187723369686232, 0.174964736354661}},
			{{0.000000000000000, -0.000000000000000},
			 {1.000000000000000, 0.000000000000000},
			 {0.000000000000000, -0.000000000000000}},
			{{0.088320518842554, -0.003327880649619},
			 {0.428761821337235, -0.204039757548356},
			 {0.053521954268772, 0.313420625187986}},
			{{0.090159752856098, 0.015069735761354},
			 {0.401787545565640, -0.229369998129099},
			 {0.094806198634721, 0.349031890744384}},
			{{0.013783559152609, 0.008046869255969},
			 {0.438424673378062, -0.157769911829428},
			 {0.110122074122932, 0.330428606917304}},
			{{0.014359229390132, 0.018788041024894},
			 {0.433084590712710, -0.170642990128517},
			 {0.124769624874953, 0.352683437935118}},
			{{-0.047621148497970, 0.007002106518512},
			 {0.431626640768139, -0.119558046133130},
			 {0.151641116595347, 0.360921455702537}},
			{{-0.031712295902337, 0.013627307795354},
			 {0.415723044435330, -0.117105639362330},
			 {0.144816059798936, 0.358225270758357}},
			{{-0.087124287354369, -0.025289187247962},
			 {0.451844913881622, -0.041627194624827},
			 {0.086540528635957, 0.357596369176822}},
			{{0.130250810078412, -0.058860599860273},
			 {-0.315168695724568, -0.047768125297567},
			 {0.812071639997911, 0.125746356137450}},
			{{0.159851201640593, -0.051909460969211},
			 {-0.097439535176317, -0.187573049604690},
			 {0.896914407960161, 0.138918768723293}},
			{{0.142547666581652, -0.036512788400154},
			 {-0.098587680269072, -0.210585929168681},
			 {0.939402990373376, 0.194863094865276}},
			{{0.081201788503993, -0.029843809878685},
			 {-0.043336861303349, -0.131735862899765},
			 {0.945364437021553, 0.124423446048525}},
			{{0.082232880968180, -0.021245257637311},
			 {-0.032029689164740, -0.123904597345427},
			 {0.956540012929944, 0.127702538913007}},
			{{0.045880212889748, -0.043456886676320},
			 {0.004194437624598, -0.031501432047956},
			 {0.910830993090544, 0.073377201793698}},
			{{0.043449182082020, -0.018274665282266},
			 {-0.024060507564393, -0.067056068184438},
			 {0.967032509925100, 0.087050505966244}},
			{{-0.000000000000000, -0.000000000000000},
			 {0.000000000000000, 0.000000000000000},
			 {1.000000000000000, 0.000000000000000}},
			{{-0.059139497193748, 0.002216217204018},
			 {0.391832232521449, 0.049867889677200},
			 {0.584566284175848, -0.030561146154908}},
			{{0.008038969316187, 0.031838523650941},
			 {0.359894664157273, -0.103249038093749},
			 {0.696772245270878, 0.039842900704625}},
			{{-0.020566695956403, 0.010728902397886},
			 {0.350096959716597, -0.114356621601221},
			 {0.692165573159099, 0.153693604666821}},
			{{-0.066434811474485, -0.006564334937806},
			 {0.380218601733226, -0.031742121328126},
			 {0.663690152837338, 0.102965410479478}},
			{{-0.048886755434875, 0.022401687886105},
			 {0.375772761506400, -0.034030447801101},
			 {0.695914284252486, 0.051047715711982}},
			{{-0.107187371752896, 0.007471700307199},
			 {0.398235245144481, 0.040209090660475},
			 {0.700095476714248, 0.055670199586108}},
			{{-0.093145572651298, -0.030556622385628},
			 {0.408569304039961, 0.087960648409599},
			 {0.605406173159995, 0.081264832471485}},
			{{-0.120862344088668, -0.006307778739595},
			 {0.395504946668733, 0.117450714432097},
			 {0.656590029150245, -0.009053909997098}},
			{{-0.109890864468206, 0.020488169155211},
			 {0.523356914786296, 0.216291203579047},
			 {0.548871015671836, -0.232928687558222}},
			{{-0.014510958307959, 0.005729154725022},
			 {0.605210070904035, 0.050610416961479},
			 {0.491773916891516, -0.221892455824133}},
			{{-0.043176333846376, 0.041086782125949},
			 {0.628699845132445, 0.011385697741579},
			 {0.574399233698933, -0.161704067119420}},
			{{-0.136925809072089, 0.022126395399374},
			 {0.722802222704862, 0.070298765150532},
			 {0.556670653359987, -0.086443138517282}},
			{{-0.098612848307085, 0.056836245025263},
			 {0.674745420324100, 0.056629150274695},
			 {0.579824248153445, -0.165984955484477}},
			{{-0.122151808798595, 0.019033834851865},
			 {0.760575327241639, 0.180528445495561},
			 {0.488502384208794, -0.217859705551318}},
			{{-0.142984195774585, 0.019730309429643},
			 {0.800129788525691, 0.149945243063179},
			 {0.465661589169456, -0.139769252280718}},
			{{-0.192660036818501, -0.033384019548852},
			 {0.848065547182665, 0.201909211804268},
			 {0.368818190681056, -0.110422280307683}},
			{{-0.138986760685185, 0.022477955364073},
			 {0.974191304409626, 0.245123919182688},
			 {0.214839969966187, -0.387556089154720}},
			{{-0.000000000000000, -0.000000000000000},
			 {0.000000000000000, -0.000000000000000},
			 {-0.000000000000000, 0.000000000000000}}
		};	
		
		//
	    public FeldsparT2DIF40FreqRespCompensator()
	    {
	    	// Step-cal sample rate of 200 MHz; the compensation band reported below runs from -20
	    	// MHz to +20 MHz.
	    	m_stepCalSampleRate=200.0e6;
	    }
		/// <summary>
		/// Sets the attenuator before calling base.Bind, so both this field and the receiver
		/// objects bound by the base are in place before Init reads the attenuator. The field is
		/// null if the named hardware is not a Gain.
		/// </summary>
		public override void Bind(HardwareManager hwMgr)
		{
			m_AifVarAtten = hwMgr.GetHardware("Dif40VarAttenuator") as Gain;
			base.Bind(hwMgr);
		}
		public override void Init()
		{
			// The state count is taken from the attenuator's step count and set before base.Init,
			// so the base initialization runs with it already in place. Bind must have run first
			// or m_AifVarAtten is null here.
			m_compensatorStates = m_AifVarAtten.NumberOfAttenuatorSteps;
	        base.Init();
		}
		public override double SetupHardwareFromState(int state)
		{
			// States outside 0 to m_compensatorStates - 1 touch no hardware and report a zero
			// wait.
			double microSec = 0.0;

			if ((state >= 0) && (state < m_compensatorStates))
			{
				// IF Variable Attenuator		
				//--------------------------------------------------------------------
				m_AifVarAtten.CurrentValueInDB = state * m_AifVarAtten.StepValueInDB+ m_AifVarAtten.MinValueInDB;
				
				// The attenuator gets state times step plus minimum, so state 10 with a 0.5 dB
				// step and 0 dB minimum gives 5.0 dB. The value passed to ChangeMechAtten leaves
				// out the minimum and is only the offset from the lowest setting. Its return value
				// becomes this method's wait time in microseconds.
				double iReceiverVAtten;
				iReceiverVAtten = state*m_AifVarAtten.StepValueInDB; 
				//
				microSec = ChangeMechAtten(iReceiverVAtten); // let Get/Set wait for value
				//--------------------------------------------------------------------
				if (m_ReceiverApi != null)
				{
					// Expects the receiver's calibration to be a Dif40Calibration; the as-cast
					// yields null otherwise, and setting Path on it would then throw.
					Dif40Calibration DC = m_ReceiverApi.ReceiverApi.Calibration as Dif40Calibration; // DIF40
				    DC.Path = Dif40Calibration.Paths.STEPCAL1; // There is only one STEPCAL path for the DIF40, use it for both Data Acq and Step cals

					//--------------------------------------------------------------------
					DC.ReverseFrequency = true; // receiver has spectral inversion
					//--------------------------------------------------------------------

				}
			}
			
			return microSec;
		}
	
		/// <summary>
		/// Builds the label that GetStateFromString parses back, so state 10 with a 0.5 dB step and
		/// 0 dB minimum gives "ATTEN-5.0". F1 keeps one decimal and uses the current culture's
		/// separator, which Double.Parse on the reverse path also uses.
		/// </summary>
		public override string GenerateStringFromState(int state)
		{
			string ret;

			if ((state>=0) && (state < m_compensatorStates))
			{
				double comp_atten=state*m_AifVarAtten.StepValueInDB+ m_AifVarAtten.MinValueInDB;
				ret = string.Format("ATTEN-{0:F1}", comp_atten);
			}
			else
			{
			    // This label has no "ATTEN-" in it, so GetStateFromString maps it back to -1.
			    ret = "Not Defined";				
			}

			return ret;		
		}

		/// <summary>
		/// Returns -1 for a string without "ATTEN-" (matched without regard to case), for a value
		/// that fails to parse, and for a value outside the attenuator's min/max range.
		/// </summary>
		public override int GetStateFromString(string state)
		{
			int retIndex, indexOfAtten;

			indexOfAtten = state.IndexOf("ATTEN-", StringComparison.InvariantCultureIgnoreCase);
			retIndex = -1;
			
			if (indexOfAtten != -1)
			{
			    // Skips the six characters of "ATTEN-". Everything after them, up to the end of
			    // the string, must parse as a number, so trailing text makes Double.Parse throw
			    // and the result stays -1.
			    indexOfAtten += 6;

			    try
			    {
			    	double compensatorVAtten; // double
			    	
					compensatorVAtten = Double.Parse(state.Substring(indexOfAtten));
					//
					if ((compensatorVAtten >= m_AifVarAtten.MinValueInDB) && (compensatorVAtten <= m_AifVarAtten.MaxValueInDB))
					{
						// The cast truncates toward zero: with a 0 dB minimum and a 0.5 dB step,
						// "ATTEN-5.0" and "ATTEN-5.4" both give state 10.
						retIndex = (int)((compensatorVAtten - m_AifVarAtten.MinValueInDB) / m_AifVarAtten.StepValueInDB); // compensator step
					}

			    }
			    catch(Exception)
			    {
			    }
			}

			return retIndex;
		}

		public override int GetStateFromHardware()
		{
			int state;
			// Uses the same truncating conversion as GetStateFromString, applied to the
			// attenuator's current setting, so 5.0 dB with a 0 dB minimum and 0.5 dB step gives
			// state 10.
			state= (int)((m_AifVarAtten.CurrentValueInDB- m_AifVarAtten.MinValueInDB) / m_AifVarAtten.StepValueInDB);
			
			// compensator state,,,						
			if (state >= m_compensatorStates)
			{
			    // Settings beyond the last compensator state report -1, the same not-found value
			    // that GetStateFromString uses.
			    state = -1;
			}
			return (state);
		}

		/// <summary>
		/// The band is the same for every state: a 40 MHz span centred on zero.
		/// </summary>
		public override double GetFilterStartFrequency(int state)
		{
			return (-20.0E6);
		}
		
		public override double GetFilterStopFrequency(int state)
		{
			return (20.0E6);
		}


		/// <summary>
		/// Replaces the step-cal filter of each state strictly between 0 and the last state, except
		/// MAGICSTATE1 and MAGICSTATE2, with a tap-by-tap complex-weighted sum of the four
		/// reference filters. Those four filters must already hold data and be at least s0.Length
		/// long. The table must also have a row for every state up to m_compensatorStates - 2.
		/// </summary>
		private void ProcessAlignmentValues()
		{

			Agilent.CommonBaseband.DspLib.Complex[] s0, s32, s48;
			//					
			s0 = StepCalFilter(0).Coefficients;
			s32 = StepCalFilter(MAGICSTATE1).Coefficients;
			s48 = StepCalFilter(MAGICSTATE2).Coefficients;

			StepCalComplexResult s80data;
			Agilent.CommonBaseband.DspLib.Complex[] s80;
			//
			s80data = StepCalFilter(m_compensatorStates - 1);
			s80    = s80data.Coefficients;

			double csmag;
			int csdelay;
			csmag   = s80data.StepMagnitude;
			csdelay = s80data.Delay;
			
			// The loop bounds leave out state 0 and the last state, so those two keep their own
			// filters.
			for (int i = 1; i < m_compensatorStates- 1 ; i++)
			{//

				Agilent.CommonBaseband.DspLib.Complex r0, r32, r48, r80;
				//
				int j;
				if ((i == MAGICSTATE1) || (i == MAGICSTATE2))
				{// skip them, continue;
					continue; 
				}
				r0  = new Agilent.CommonBaseband.DspLib.Complex(m_InterpolationTable[i, 0, 0], m_InterpolationTable[i, 0, 1]);
				r32 = new Agilent.CommonBaseband.DspLib.Complex(m_InterpolationTable[i, 1, 0], m_InterpolationTable[i, 1, 1]);
				r48 = new Agilent.CommonBaseband.DspLib.Complex(m_InterpolationTable[i, 2, 0], m_InterpolationTable[i, 2, 1]);
				// The fourth weight makes the four weights sum to one. For state 1, the real parts
				// give 0.977048 + 0.022726 - 0.000099 = 0.999675 and the imaginary parts give
				// 0.022463 - 0.103712 + 0.083415 = 0.002166. That makes r80 about 0.000325 -
				// 0.002166i.
				r80 = 1.0 - r0 - r32 - r48;
				//
				Agilent.CommonBaseband.DspLib.Complex[] co = new Agilent.CommonBaseband.DspLib.Complex[s0.Length];
				//
				for (j = 0; j < s0.Length; j++)
				{
					// Each tap is weighted on its own. A new array is built for each state, so no
					// two interpolated filters share storage.
					co[j] =  (r0 * s0[j]) + (r32 * s32[j]) + (r48 * s48[j]) + (r80 * s80[j]);
				}
				//
				StepCalFilter(i, new StepCalComplexResult(co, csmag, csdelay));
			} // 
		}
		

		private int[] GetReducedStates()
		{
			// These are the same four states that ProcessAlignmentValues uses as references, in
			// table-column order with the derived last state at the end.
			return new int[] { 0, MAGICSTATE1, MAGICSTATE2, m_compensatorStates - 1 };
		}

		/// <summary>
		/// As a side effect, switches the calibration path to STEPCAL1 before copying ncor into
		/// passbandValidationPoints and N into requiredAdjustmentTerms. Like
		/// SetupHardwareFromState, it needs a non-null m_ReceiverApi whose calibration is a
		/// Dif40Calibration.
		/// </summary>
		private void GetAdjustmentParams(ref int passbandValidationPoints, ref int requiredAdjustmentTerms)
		{
			Dif40Calibration DC = m_ReceiverApi.ReceiverApi.Calibration as Dif40Calibration;
			DC.Path = Dif40Calibration.Paths.STEPCAL1;
			
			passbandValidationPoints = DC.ncor;
			requiredAdjustmentTerms = DC.N;
		} 
	}
}
