using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;

namespace HADS
{
	/// <summary>
	/// Holds the preselection bands read from the install XML, keeping only groups whose name
	/// matches a requirement valid for the bound hardware; empty until Bind runs.
	/// </summary>
	public class SoftwarePreselectionPolicy : LogicalMeasHW
	{
		/// <summary>
		/// The bandwidth an item describe.
		/// </summary>
		public enum SoftwarePreselectionBandwidthEnum
		{
			// Narrow preselector bandwidth
			NarrowBW = 0,

			// Wide preselector bandwidth
			WideBW = 1
		}

		/// <summary>
		/// The algorithm used to do decision.
		/// </summary>
		public enum SoftwarePreselectionAlgorithmEnum
		{
			MinSelect = 0,
			NoiseBias = 1
		}

		/// <summary>
		/// A state in the list. It presumes that preselectors are ordered
		/// so that the next better state is listed next. Easily extend to 9 later.
		/// </summary>
		public enum SoftwarePreselectionStateEnum
		{
			Normal = 0,
			AlternateMix = 1,
			Mix322_5 = 2,
			Mix9922_5 = 3,
			IFShift = 4
		}

		public class SoftwarePreselectionBand
		{
			/// <summary>
			/// MixFreqBandRouteSelectEnum is dictates the bandwidth of the policy.
			/// </summary>
			public MixFreqBandRouteSelectEnum RFBand { get; set; }
			/// <summary>
			/// Start flat line frequency of the RF band.
			/// </summary>
			public double StartFrequency { get; set; }
			/// <summary>
			/// Stop frequency of the RF band.
			/// </summary>
			public double StopFrequency { get; set; }
			/// <summary>
			/// If this item has IgnorePreselector="True" then the software preselection is ignored.
			/// </summary>
			public Boolean IgnorePreselector { get; set; }
			/// <summary>
			/// This is either Wide or narrow.
			/// </summary>
			public SoftwarePreselectionBandwidthEnum PreselectorBandwidth { get; set; }
			/// <summary>
			/// The prescribed algorithm to use.
			/// </summary>
			public SoftwarePreselectionAlgorithmEnum PreselectionAlgorithm { get; set; }
			/// <summary>
			/// This the list the lets it be know if DC line is in band.
			/// </summary>
			[XmlArray("PreselectionList")]
			[XmlArrayItem("PreselectionState")]
			public List<SoftwarePreselectionStateEnum> PreselectionList { get; set; }
		}

		/// <summary>
		/// Requirements used to select which bands apply.
		/// </summary>
		private Agilent.Physics.RequirementsFactory m_Requirements = null;
		/// <summary>
		/// List of all the bands from the XML file.
		/// </summary>
		private List<SoftwarePreselectionBand> m_Bands = null;
		/// <summary>
		/// Multipled this by average value to determine if spike in trace if yes, report than that spike.
		/// </summary>
		private double m_SigmaFactor;
		/// <value>The sigma factor for spike detection- here for MockACIN to set</value>
		public double SigmaFactor
		{
			get
			{
				return m_SigmaFactor;
			}
			set
			{
				m_SigmaFactor = value;
			}
		}

		/// <summary>
		/// Default constructor which loads various paramaters from the ini file.
		/// </summary>
		public SoftwarePreselectionPolicy()
		{
			// Assume default value if something bad happens.
			m_SigmaFactor = 3 * Math.Sqrt(2);

			// If the requirements cannot be built an error is reported and m_Requirements stays
			// null, so a later Bind call will throw.
			try
			{
				// No way to clean up this object yet, so perhaps, it should not be IDisposable.
				m_Requirements = new RequirementsFactory("SoftwarePreselection");
				m_Requirements.Build();
			}
			catch
			{
				insertError(ReportEnumType.PhysicsProgrammingError, "Can't open GenovaSoftwarePreselectionManager.xml");
			}

			// Created empty so FindBand returns null rather than throwing when Bind has not run or
			// nothing matched.
			m_Bands = new List<SoftwarePreselectionBand>();
		}

		/// <summary>
		/// Requirements must be bound to the fitted hardware before GetValidRequirements, since
		/// only bound requirements can be valid; each call appends to m_Bands without clearing it.
		/// </summary>
		public override void Bind(HardwareManager hwMgr)
		{
			// This bind the requirements, since ONLY those is able to be bond.
			m_Requirements.Bind(hwMgr.GetHardwareTypesAsStrings(), hwMgr.GetHardwareNames(),
				PathModelOptions.Instance.ProductFamily, PathModelOptions.Instance.Options);
			// No need to inform my base class- not only it doesn't know that much but i have no HwBindParams

			System.Collections.ArrayList possibles = m_Requirements.GetValidRequirements();

			// Let's go get all the bands from the XML file.
			ParsePolicies(possibles);
		}

		/// <summary>
		/// Returns the first band matching both route and bandwidth, or null if none; duplicates
		/// from several matching groups are shadowed by the earliest one loaded.
		/// </summary>
		public SoftwarePreselectionBand FindBand(MixFreqBandRouteSelectEnum bandEnum,
			SoftwarePreselectionBandwidthEnum bandwidth)
		{
			return m_Bands.Find(
				delegate(SoftwarePreselectionBand t)
				{
					return t.RFBand == bandEnum && t.PreselectorBandwidth == bandwidth;
				});
		}

		// Where the magic happens- The XML file is parsed and added to my SoftwarePreselectionBand.
		private void ParsePolicies(System.Collections.ArrayList requirementList)
		{
			XmlDocument document = new XmlDocument();
			// With no resolver, external entities and DTDs referenced by the file are not fetched.
			document.XmlResolver = null;
			document.Load(AlignDataFactory.Instance.getInstallAlignDataPath()
				+ @"..\GenovaSoftwarePreselectionManager.xml");
			// Only direct children of the root named SoftwarePreselection are considered.
			XmlNodeList nodeList = document.DocumentElement.SelectNodes("SoftwarePreselection");
			XmlSerializer policySerializer =
				new XmlSerializer(typeof(SoftwarePreselectionBand));
			// foreach top element <SoftwarePreSelection>..
			foreach (XmlNode currentNode in nodeList)
			{
				XmlElement currentElement = currentNode as XmlElement;
				// GetAttribute returns an empty string, not null, when the attribute is absent, so
				// this check always passes.
				string name = currentElement.GetAttribute("name");
				if (name != null)
				{
					// Found top element- be sure requirement was checked
					// before continuing if requirement was found then parse
					// all the <SoftwarePreselection> and add them to the my list.
					// Check for name...
					foreach (Agilent.Physics.GeneralRequirement requirement in requirementList)
					{
						// Name comparison is exact and case sensitive.
						if (requirement.Name.Equals(name))
						{
							XmlNodeList childList =
							currentNode.SelectNodes("SoftwarePreselectionBand");

							// Each band element is deserialized on its own; a malformed element
							// throws out of Bind and leaves the bands added so far in place.
							foreach (XmlNode childNode in childList)
							{
								// These child node give hints to which Cal data should be applied.
								SoftwarePreselectionBand band =
									policySerializer.Deserialize(new
									XmlNodeReader(childNode)) as SoftwarePreselectionBand;

								// add the band
								m_Bands.Add(band);

							} //foreach child
							// Found Requirement- break out loop and look for the next one.
							break;
						}
					}
				}
			}//for each node in XML file
		}  // End ParsePolicies

	}
}
