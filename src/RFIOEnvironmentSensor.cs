/*
 * Reads a temperature and a capacitance from a converter that has a separate ready latch and data
 * latch for each channel. Init writes a fixed set of raw codes to the mode, chop, filter,
 * excitation and capacitance latches, and Bind binds every latch that Init and both readings use.
 * Each reading polls its ready latch until it reads 0, calling SystemTimer.Tarry(0.001) between
 * polls. It throws if the converter never becomes ready, and otherwise converts the data word.
 */
using System;

using Agilent.Physics;
using Agilent.Physics.Timing;
using Agilent.SAPhysics;

namespace HADS
{
	public class RFIOEnvironmentSensor : Thermometer
	{
		#region Constructors
		public RFIOEnvironmentSensor()
		{

		}
		#endregion

		#region Data
		public Latch ml_vtEn;
		public Latch ml_vtMode;
		public Latch ml_vtExtRef;
		public Latch ml_vtShort;
		public Latch ml_vtChop;
		public Latch ml_vtFilter;
		public Latch ml_Mode;
		public Latch ml_RdyVt;
		public Latch ml_VtData;

		public Latch ml_CapEn;
		public Latch ml_CapDiff;
		public Latch ml_CapFilter;
		public Latch ml_CapData;
		public Latch ml_RdyCap;

		public Latch ml_ExcDac;
		public Latch ml_ExcEn;
		public Latch ml_ExcLevel;
		#endregion // Data

		#region Properties
		public override double TemperatureReading
		{
			get 
			{
				// The ready value starts at 1, so a poll loop that never sees 0 leaves it at 1; 0
				// means the conversion is done.
				byte u8Ready = 1;
				uint u32Temperature = 0;
				double tempCen = 0;
                
                // This Hardware implementation assumes that:
                // - only 12 bits are used (sign + 11 bits of temperature data)
                // - the sensor is ratiometric - no fixed reference is used & not filtered
				
				for (int i = 0; i < 70; i++)
				{
					ml_RdyVt.Get(ref u8Ready);
					if (u8Ready == 0)
                    {
						break;
                    }

					// There are at most 70 polls before the reading gives up.
					SystemTimer.Tarry(0.001);
				}
				if (u8Ready == 0)
				{
					ml_VtData.Get(ref u32Temperature);
                    // The value is raw/2048 - 4096, so a raw count of 8,396,800 gives 4100 - 4096
                    // = 4.0.
                    tempCen = ((double)u32Temperature / (1 << 11) - (1 << 12));
				}

				// A timeout throws instead of returning 0.
				if (u8Ready == 1)
				{
                    throw new Exception("RFIOEnvironmentSensor::TemperatureReading: conversion timed out");
				}

				return tempCen;
			}
		}

        [AnalogDebugTestpoint("RFIOHumiditySensor")]
        public double CapacitorReading
        {
            get
            {
                byte u8Ready = 1;
                uint u32Humidity = 0;
                double capacitance = 0;

                // The capacitance channel allows up to 80 polls.
                for (int i = 0; i < 80; i++)
                {
                    ml_RdyCap.Get(ref u8Ready);
                    if (u8Ready == 0)
                    {
                        break;
                    }
                    SystemTimer.Tarry(0.001);
                }

                if (u8Ready == 0)
                {
                    ml_CapData.Get(ref u32Humidity);

                    //Comalabe to 2's complement value.  Covert offset unipolar to bipolar scheme.
                    u32Humidity = u32Humidity - 0x800000;

                    // The subtraction wraps in unsigned arithmetic and the int cast makes it
                    // signed. A raw 0xC00000 gives 4194304 counts, about 4.096e-12; a raw 0x400000
                    // gives -4194304, about -4.096e-12; and 0x800000 gives 0.
                    capacitance = ((int)u32Humidity * 8.192e-12 / 8388607);

                }
                // A timeout throws, with the same message text as the temperature reading.
                if (u8Ready == 1)
                {
                    throw new Exception("RFIOEnvironmentSensor::TemperatureReading: conversion timed out");
                }

                return capacitance;
            }
        }

		#endregion // Properties

		#region Interface Methods

		public override void Bind(HardwareManager hdwMgr)
		{
			ml_vtEn.Bind(hdwMgr);
			ml_vtMode.Bind(hdwMgr);
			ml_vtExtRef.Bind(hdwMgr);
			ml_vtShort.Bind(hdwMgr);
			ml_vtChop.Bind(hdwMgr);
			ml_vtFilter.Bind(hdwMgr);
			ml_Mode.Bind(hdwMgr);
			ml_RdyVt.Bind(hdwMgr);
			ml_VtData.Bind(hdwMgr);

			ml_CapEn.Bind(hdwMgr);
			ml_CapDiff.Bind(hdwMgr);
			ml_CapFilter.Bind(hdwMgr);
			ml_CapData.Bind(hdwMgr);
			ml_RdyCap.Bind(hdwMgr);

			ml_ExcDac.Bind(hdwMgr);
			ml_ExcEn.Bind(hdwMgr);
			ml_ExcLevel.Bind(hdwMgr);


		}

		public override void Init()
		{
			// The enable latch for the temperature channel is written only after its mode, short,
			// chop and reference settings, and the capacitance enable comes last, after its filter
			// and diff settings.
			ml_vtMode.Set(0x0);
			ml_vtShort.Set(0x0);
			ml_vtChop.Set(0x1);
			ml_vtExtRef.Set(0x0);
			ml_vtEn.Set(0x1);
			ml_vtFilter.Set(0x2);
            ml_Mode.Set(0x1);
            //Excitation Current for Corrected Internal (and External) Sensor Temp.
            ml_ExcDac.Set(0x1);
            ml_ExcLevel.Set(0x2);
			ml_ExcEn.Set(0x1);
            //Excitation Current for Internal (and External) Humidity Sensor Temp.
            ml_CapFilter.Set(0x3);
			ml_CapDiff.Set(0x1);
			ml_CapEn.Set(0x1);

		}
		#endregion // Interface Methods



	}
}
