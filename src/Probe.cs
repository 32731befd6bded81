using System;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
	/// <summary>
	/// This class holds the fully-connected probe details
	/// </summary>
	public class Probe
	{
		/// <summary> This value signifies no calibrated probe data. </summary>
		public const int InvalidProbeOffsetDac = -99999999;

		/// <summary>
		/// Basic probe key of probe
		/// </summary>
		public ProbeParameters Key;

		/// <summary>
		/// Probe id number from SCPI instrument drivers
		/// </summary>
		public int Id;

		/// <summary>
		/// Probe name
		/// </summary>
		public string Model;

		/// <summary>
		/// Probe serial number
		/// </summary>
		public string SerialNumber;

		/// <summary>
		/// nominal attenuation of the probe only (dB)
		/// </summary>
		public double NominalAttenuation;

		/// <summary>
		/// Total attenuation of the probe (dB)
		/// </summary>
		public double Attenuation;

		/// <summary>
		/// AC or DC
		/// </summary>
		public string Coupling;

		/// <summary>
		/// Differential or not?
		/// </summary>
		public bool Differential;

		/// <summary>
		/// The input impedance
		/// </summary>
		public double Impedance;

		/// <summary>
		/// Does the probe include an offset
		/// </summary>
		public bool OffsetEnabled;

		/// <summary>
		/// The probe's added offset (V)
		/// </summary>
		public double Offset;

		/// <summary>
		/// Is there calibrated probe data
		/// </summary>
		public double Calibrated;

		/// <summary>
		/// Textual description of the probe
		/// </summary>
		public string Description;

		/// <summary>
		/// Constructor also used to convert Basic Probe to Connected Probe
		/// </summary>
		/// <param name="key"></param>
		/// <param name="id"></param>
		/// <param name="model"></param>
		/// <param name="serialNumber"></param>
		/// <param name="nominalAttenuation"></param>
		/// <param name="attenuation"></param>
		/// <param name="coupling"></param>
		/// <param name="differential"></param>
		/// <param name="impedance"></param>
		/// <param name="offsetEnabled"></param>
		/// <param name="offset"></param>
		/// <param name="calibrated"></param>
		/// <param name="description"></param>
		public Probe(ProbeParameters key, int id, string model, string serialNumber, double nominalAttenuation, double attenuation, string coupling, bool differential, double impedance, bool offsetEnabled, double offset, double calibrated, string description)
		{
			// Every field is taken as given, with no checks. Calibrated is a double even though
			// its doc reads as a yes/no value.
			this.Key = key;
			this.Id = id;
			this.Model = model;
			this.SerialNumber = serialNumber;
			this.NominalAttenuation = nominalAttenuation;
			this.Attenuation = attenuation;
			this.Coupling = coupling;
			this.Differential = differential;
			this.Impedance = impedance;
			this.OffsetEnabled = offsetEnabled;
			this.Offset = offset;
			this.Calibrated = calibrated;
			this.Description = description;
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="input"></param>
		public Probe(Probe input)
		{
			// This is a member-by-member copy. Every field is copied, including Id, Model and
			// SerialNumber, which Equals ignores.
			this.Key = input.Key;
			this.Id = input.Id;
			this.Model = input.Model;
			this.SerialNumber = input.SerialNumber;
			this.NominalAttenuation = input.NominalAttenuation;
			this.Attenuation = input.Attenuation;
			this.Coupling = input.Coupling;
			this.Differential = input.Differential;
			this.Impedance = input.Impedance;
			this.OffsetEnabled = input.OffsetEnabled;
			this.Offset = input.Offset;
			this.Calibrated = input.Calibrated;
			this.Description = input.Description;
		}

		/// <summary>
		/// Constructor for initializing probe information
		/// </summary>
		public Probe()
		{
			// Key stays null here, so this probe never compares equal when passed to Equals.
			// The "None" strings keep Coupling and Description non-null for that
			// comparison.
			this.Key = null;
			this.Id = 0;
			this.Model = "None";
			this.SerialNumber = "None";
			this.NominalAttenuation = 0;
			this.Attenuation = 0;
			this.Coupling = "None";
			this.Differential = false;
			this.Impedance = 0;
			this.OffsetEnabled = false;
			this.Offset = 0;
			this.Calibrated = 0.0;
			this.Description = "None";
		}

		/// <summary>
		/// Compares this to given Probe. Returns true if they are the same, false otherwise.
		/// </summary>
		/// <param name="input"></param>
		/// <returns></returns>
		public virtual bool Equals(Probe input)
		{
		    // Id, Model and SerialNumber are not compared, and doubles are compared exactly. If
		    // input, input.Coupling or input.Description is null, this throws. A null input.Key
		    // returns false, so passing in a default-constructed Probe returns false. This overloads
		    // Equals rather than overriding Equals(object), so code that calls Equals(object)
		    // still compares references.
		    return input.Key != null && input.Key.Equals(Key)
		           && input.NominalAttenuation == NominalAttenuation
		           && input.Attenuation == Attenuation
		           && input.Coupling.Equals(Coupling)
		           && input.Differential == Differential
		           && input.Impedance == Impedance
		           && input.OffsetEnabled == OffsetEnabled
		           && input.Offset == Offset
		           && input.Calibrated == Calibrated
		           && input.Description.Equals(Description);
		}

	}
}
