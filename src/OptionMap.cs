/*
 * Holds per-option values in plain auto-properties with no validation: doubles for the Max entries
 * and FSA, and booleans for BBA and LNP. Nothing in the class reads hardware, and Bind does
 * nothing, so every value stays at its default until something sets it.
 */
using Agilent.Physics;

namespace HADS
{
	/// <summary>
	/// Class that holds installed option data
	/// </summary>
	public class OptionMap : LogicalMeasHW
	{
		/// <summary>
		/// An unset value reads 0.0, and any double can be stored, including negative values or
		/// NaN.
		/// </summary>
		public double Max503
        {
			get;
			set;
		}
		public double Max504
        {
			get;
			set;
		}
		public double Max506
        {
			get;
			set;
		}
		public double Max507
        {
			get;
			set;
		}
		public double Max508
        {
			get;
			set;
		}
		public double Max513
        {
			get;
			set;
		}
		public double Max526
        {
			get;
			set;
		}
		public double Max532
        {
			get;
			set;
		}
		public double Max540
        {
			get;
			set;
		}
		public double Max543
        {
			get;
			set;
		}
		public double Max544
        {
			get;
			set;
		}
		public double Max550
        {
			get;
			set;
		}
		public double Max590
        {
			get;
			set;
		}
		public double Max5CX
        {
			get;
			set;
		}
		public double MaxHCX
        {
			get;
			set;
		}
		public double MaxB25
        {
			get;
			set;
		}
		public double MaxB40
        {
			get;
			set;
		}
		public double MaxP03
        {
			get;
			set;
		}
		public double MaxP06
        {
			get;
			set;
		}
		public double MaxP07
        {
			get;
			set;
		}
		public double MaxP08
        {
			get;
			set;
		}
		public double MaxP13
        {
			get;
			set;
		}
		public double MaxP26
        {
			get;
			set;
		}
		public double MaxP32
        {
			get;
			set;
		}
		public double MaxP40
        {
			get;
			set;
		}
		public double MaxP43
        {
			get;
			set;
		}
		public double MaxP44
        {
			get;
			set;
		}
		public double MaxP50
        {
			get;
			set;
		}
		public double MaxR13
        {
			get;
			set;
		}
		public double MaxEA3
        {
			get;
			set;
		}
		public double MaxS40
        {
			get;
			set;
		}
		/// <summary>
		/// FSA is a double like the Max entries and defaults to 0.0.
		/// </summary>
		public double FSA
        {
			get;
			set;
		}

		/// <summary>
		/// The boolean options default to false.
		/// </summary>
		public bool BBA
        {
			get;
			set;
		}

		public bool LNP
        {
			get;
			set;
		}
        /// <summary>
        /// Binding loads nothing, so the values depend only on what callers assign.
        /// </summary>
        public override void Bind(HardwareManager hardwareManager)
        {
			//No Calibration data to load.
		}
	}
}
