/*
 * Keeps RF preselector overload DAC calibration data for two RF inputs and turns it into a DAC
 * value for a given band, frequency and temperature. Handlers attached in Bind receive cal-file
 * row changes. They fill raw band/frequency/DAC rows, per-band temperature slopes, reference
 * temperatures and the current system temperature, and raw-row changes mark their input dirty.
 * GenerateOverloadDacValue regroups a dirty input's rows into per-band frequency/DAC lists.
 * GetInterpolatedOverloadDAC reads those lists, and CalculatedOverloadDacValueWithTempCoeff scales
 * the result by a temperature factor and clamps it to 0..255. While the second input's data is
 * flagged invalid, requests for it read the first input's tables and reference temperatures
 * instead.
 */
using System;
using System.Collections;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
   /// <summary>
   /// Every data set is held twice, once per RF input, and the Rf2 copy is read only while
   /// m_Rf2OverloadDataValid is true.
   /// </summary>
   public class RFPreselOverload : LogicalMeasHW
   {
      /// <summary>
      /// RFInput2 falls back to RFInput1 data in every lookup whenever the second input's data is
      /// flagged invalid.
      /// </summary>
      public enum InputPortSelectEnum
      {
         RFInput1 = 0,
         RFInput2 = 1
      }
      /// <summary>
      /// Reference temperatures in degrees C, set only from row 1 of their cal files; they stay 0
      /// until that row arrives. CalculatedOverloadDacValueWithTempCoeff subtracts the matching one
      /// from m_currentTemperature.
      /// </summary>
      protected double m_Rf1RadiatedTempAtTimeOfOverloadAdjustmentInDegC;
      protected double m_Rf1ConductedTempAtTimeOfOverloadAdjustmentInDegC;
      protected double m_Rf2RadiatedTempAtTimeOfOverloadAdjustmentInDegC;
      protected double m_Rf2ConductedTempAtTimeOfOverloadAdjustmentInDegC;

      /// <summary>
      /// Slopes per input, keyed by the band path strings from BandPathHashKey but read back with
      /// band.ToString(), so a band gets a slope only when the two strings are equal.
      /// </summary>
      protected Hashtable m_Rf1RFPreselOverloadTempSlopeHt;
      protected Hashtable m_Rf2RFPreselOverloadTempSlopeHt;

      private FreqRespUtility m_Evaluator = FreqRespUtility.Instance;
      /// <summary>
      /// Taken from row 2 of the system temperature file; it is 25 until that row arrives.
      /// </summary>
      protected double m_currentTemperature;
      /// <summary>
      /// Set from row 0 of the Rf2 DAC file; when it is false, every Rf2 request reads the Rf1
      /// tables, slopes and reference temperatures.
      /// </summary>
      protected bool m_Rf2OverloadDataValid;

      /// <summary>
      /// Raw rows keyed by the cal-file row index minus one, as a string ("0", "1", ...), each
      /// holding band, frequency and DAC.
      /// </summary>
      private Hashtable m_Rf1OverloadHashTable;
      private Hashtable m_Rf2OverloadHashTable;

      /// <summary>
      /// Per-band lists keyed by band enum name, rebuilt from the raw rows; these are the only
      /// tables the DAC lookups read.
      /// </summary>
      private Hashtable m_Rf1FreqDacHashTable;
      private Hashtable m_Rf2FreqDacHashTable;

      /// <summary>
      /// Set by raw-row changes and by failed lookups, and cleared only after a regroup in
      /// GenerateOverloadDacValue finishes without an exception.
      /// </summary>
      private bool m_Rf1OverloadDataChange;
      private bool m_Rf2OverloadDataChange;

      /// <summary>
      /// Starts with empty tables, both inputs clean and Rf2 data assumed valid, so a lookup made
      /// before any rows arrive ends in the catch and returns its default value.
      /// </summary>
      public RFPreselOverload()
      {
         m_Rf1OverloadDataChange = false;
         m_Rf2OverloadDataChange = false;
         m_currentTemperature = 25.0;
         m_Rf2OverloadDataValid = true;

         m_Rf1OverloadHashTable = new Hashtable();
         m_Rf2OverloadHashTable = new Hashtable();

         m_Rf1RFPreselOverloadTempSlopeHt = new Hashtable();
         m_Rf2RFPreselOverloadTempSlopeHt = new Hashtable();

         m_Rf1FreqDacHashTable = new Hashtable();
         m_Rf2FreqDacHashTable = new Hashtable();
      }
      /// <summary>
      /// True means raw Rf1 rows changed, or a lookup failed, since the last successful regroup.
      /// </summary>
      public bool Rf1OverloadDACDataChanged
      {
         get { return m_Rf1OverloadDataChange; }
      }
      public bool Rf2OverloadDACDataChanged
      {
         get { return m_Rf2OverloadDataChange; }
      }

      /// <summary>
      /// Subscribes fifteen handlers, one per cal file; a file that is not returned as a
      /// BasicCalFile is skipped without error, so its data stays at the constructor defaults. The
      /// tables fill only through these ItemChanged handlers.
      /// </summary>
      public override void Bind(HardwareManager hwMgr)
      {
         BasicCalFile file = AlignDataFactory.Instance.GetCalFile("SystemTemperature") as BasicCalFile;
         if (file != null)
         {
            file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.SystemTemperatureRowChanged);
         }

         file = AlignDataFactory.Instance.GetCalFile("RFPreselOverloadFilterPath") as BasicCalFile;
         if (file != null)
         {
            file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.RFPreselOverloadFilterPathRowChanged);
         }

         file = AlignDataFactory.Instance.GetCalFile("RFPreselOverloadFrequency") as BasicCalFile;
         if (file != null)
         {
            file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.RFPreselOverloadFrequencyRowChanged);
         }

         file = AlignDataFactory.Instance.GetCalFile("RFPreselOverloadDAC") as BasicCalFile;
         if (file != null)
         {
            file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.RFPreselOverloadDACRowChanged);
         }

         file = AlignDataFactory.Instance.GetCalFile("RFPreselConductedOverloadTempSlope") as BasicCalFile;
         if (file != null)
         {
            file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.RFPreselConductedOverloadTempSlopeRowChanged);
         }

         file = AlignDataFactory.Instance.GetCalFile("RFPreselRadiatedOverloadTempSlope") as BasicCalFile;
         if (file != null)
         {
            file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.RFPreselRadiatedOverloadTempSlopeRowChanged);
         }

         file = AlignDataFactory.Instance.GetCalFile("RFPreselConductedTempAtTimeOfOverload") as BasicCalFile;
         if (file != null)
         {
            file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.RFPreselConductedTempAtTimeOfOverloadRowChanged);
         }

         file = AlignDataFactory.Instance.GetCalFile("RFPreselRadiatedTempAtTimeOfOverload") as BasicCalFile;
         if (file != null)
         {
            file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.RFPreselRadiatedTempAtTimeOfOverloadRowChanged);
         }

         file = AlignDataFactory.Instance.GetCalFile("RFPreselRf2OverloadFilterPath") as BasicCalFile;
         if (file != null)
         {
            file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.RFPreselRf2OverloadFilterPathRowChanged);
         }

         file = AlignDataFactory.Instance.GetCalFile("RFPreselRf2OverloadFrequency") as BasicCalFile;
         if (file != null)
         {
            file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.RFPreselRf2OverloadFrequencyRowChanged);
         }

         file = AlignDataFactory.Instance.GetCalFile("RFPreselRf2OverloadDAC") as BasicCalFile;
         if (file != null)
         {
            file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.RFPreselRf2OverloadDACRowChanged);
         }

         file = AlignDataFactory.Instance.GetCalFile("RFPreselRf2ConductedOverloadTempSlope") as BasicCalFile;
         if (file != null)
         {
            file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.RFPreselRf2ConductedOverloadTempSlopeRowChanged);
         }
         file = AlignDataFactory.Instance.GetCalFile("RFPreselRf2RadiatedOverloadTempSlope") as BasicCalFile;
         if (file != null)
         {
            file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.RFPreselRf2RadiatedOverloadTempSlopeRowChanged);
         }

         file = AlignDataFactory.Instance.GetCalFile("RFPreselRf2ConductedTempAtTimeOfOverload") as BasicCalFile;
         if (file != null)
         {
            file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.RFPreselRf2ConductedTempAtTimeOfOverloadRowChanged);
         }

         file = AlignDataFactory.Instance.GetCalFile("RFPreselRf2RadiatedTempAtTimeOfOverload") as BasicCalFile;
         if (file != null)
         {
            file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.RFPreselRf2RadiatedTempAtTimeOfOverloadRowChanged);
         }
      }

      /// <summary>
      /// Nothing to prepare here, since the constructor builds all state and the handlers fill it.
      /// </summary>
      public override void Init()
      {
      }
      /// <summary>
      /// Index n from 0 to 25 gives RADIATED_(n+1), so 4 gives RADIATED_5; -1 and every other value
      /// give BANDLOCK_MIN. Being virtual, a subclass can supply another mapping.
      /// </summary>
      public virtual Agilent.Physics.RFPresel_BandLockEnum MapPhysicsEnumToFilterBand(int enumIdx)
      {
         Agilent.Physics.RFPresel_BandLockEnum returnValue =
            Agilent.Physics.RFPresel_BandLockEnum.RFPRESEL_BANDLOCK_MIN;
         switch (enumIdx)
         {
            case 0: returnValue = Agilent.Physics.RFPresel_BandLockEnum.RFPRESEL_BANDLOCK_RADIATED_1;
               break;
            case 1: returnValue = Agilent.Physics.RFPresel_BandLockEnum.RFPRESEL_BANDLOCK_RADIATED_2;
               break;
            case 2: returnValue = Agilent.Physics.RFPresel_BandLockEnum.RFPRESEL_BANDLOCK_RADIATED_3;
               break;
            case 3: returnValue = Agilent.Physics.RFPresel_BandLockEnum.RFPRESEL_BANDLOCK_RADIATED_4;
               break;
            case 4: returnValue = Agilent.Physics.RFPresel_BandLockEnum.RFPRESEL_BANDLOCK_RADIATED_5;
               break;
            case 5: returnValue = Agilent.Physics.RFPresel_BandLockEnum.RFPRESEL_BANDLOCK_RADIATED_6;
               break;
            case 6: returnValue = Agilent.Physics.RFPresel_BandLockEnum.RFPRESEL_BANDLOCK_RADIATED_7;
               break;
            case 7: returnValue = Agilent.Physics.RFPresel_BandLockEnum.RFPRESEL_BANDLOCK_RADIATED_8;
               break;
            case 8: returnValue = Agilent.Physics.RFPresel_BandLockEnum.RFPRESEL_BANDLOCK_RADIATED_9;
               break;
            case 9: returnValue = Agilent.Physics.RFPresel_BandLockEnum.RFPRESEL_BANDLOCK_RADIATED_10;
               break;
            case 10: returnValue = Agilent.Physics.RFPresel_BandLockEnum.RFPRESEL_BANDLOCK_RADIATED_11;
               break;
            case 11: returnValue = Agilent.Physics.RFPresel_BandLockEnum.RFPRESEL_BANDLOCK_RADIATED_12;
               break;
            case 12: returnValue = Agilent.Physics.RFPresel_BandLockEnum.RFPRESEL_BANDLOCK_RADIATED_13;
               break;
            case 13: returnValue = Agilent.Physics.RFPresel_BandLockEnum.RFPRESEL_BANDLOCK_RADIATED_14;
               break;
            case 14: returnValue = Agilent.Physics.RFPresel_BandLockEnum.RFPRESEL_BANDLOCK_RADIATED_15;
               break;
            case 15: returnValue = Agilent.Physics.RFPresel_BandLockEnum.RFPRESEL_BANDLOCK_RADIATED_16;
               break;
            case 16: returnValue = Agilent.Physics.RFPresel_BandLockEnum.RFPRESEL_BANDLOCK_RADIATED_17;
               break;
            case 17: returnValue = Agilent.Physics.RFPresel_BandLockEnum.RFPRESEL_BANDLOCK_RADIATED_18;
               break;
            case 18: returnValue = Agilent.Physics.RFPresel_BandLockEnum.RFPRESEL_BANDLOCK_RADIATED_19;
               break;
            case 19: returnValue = Agilent.Physics.RFPresel_BandLockEnum.RFPRESEL_BANDLOCK_RADIATED_20;
               break;
            case 20: returnValue = Agilent.Physics.RFPresel_BandLockEnum.RFPRESEL_BANDLOCK_RADIATED_21;
               break;
            case 21: returnValue = Agilent.Physics.RFPresel_BandLockEnum.RFPRESEL_BANDLOCK_RADIATED_22;
               break;
            case 22: returnValue = Agilent.Physics.RFPresel_BandLockEnum.RFPRESEL_BANDLOCK_RADIATED_23;
               break;
            case 23: returnValue = Agilent.Physics.RFPresel_BandLockEnum.RFPRESEL_BANDLOCK_RADIATED_24;
               break;
            case 24: returnValue = Agilent.Physics.RFPresel_BandLockEnum.RFPRESEL_BANDLOCK_RADIATED_25;
               break;
            case 25: returnValue = Agilent.Physics.RFPresel_BandLockEnum.RFPRESEL_BANDLOCK_RADIATED_26;
               break;
            case -1:
            default: returnValue =
               Agilent.Physics.RFPresel_BandLockEnum.RFPRESEL_BANDLOCK_MIN;
               break;
         }
         return returnValue;
      }

      /// <summary>
      /// The per-band lists are rebuilt only when the port's dirty flag is set, so repeated calls
      /// are cheap. RFInput2 with invalid data rebuilds the Rf1 lists. If the regroup throws, the
      /// flag stays set and the exception reaches the caller.
      /// </summary>
      public void GenerateOverloadDacValue(InputPortSelectEnum rfPort)
      {
         if (rfPort == InputPortSelectEnum.RFInput2 && m_Rf2OverloadDataValid)
         {
            if (!this.m_Rf2OverloadDataChange)
            {
               return;
            }
            ExtractFreqDacPairsData(m_Rf2OverloadHashTable, m_Rf2FreqDacHashTable);
            m_Rf2OverloadDataChange = false;
         }
         else
         {
            if (!this.m_Rf1OverloadDataChange)
            {
               return;
            }
            ExtractFreqDacPairsData(m_Rf1OverloadHashTable, m_Rf1FreqDacHashTable);
            m_Rf1OverloadDataChange = false;
         }

      }
      /// <summary>
      /// Reads the raw rows by the keys "0" to Count-1, so those keys must run without gaps; a gap
      /// yields a null row and the throw below. Within a band, values keep row order, not frequency
      /// order. For example, rows 0:(A,1e9,100), 1:(B,2e9,120) and 2:(A,3e9,110) give band A the
      /// frequencies [1e9,3e9] and the DACs [100,110].
      /// </summary>
      private void ExtractFreqDacPairsData(Hashtable allData, Hashtable resultPairs)
      {
         int iTableSize = allData.Count;
         // The result table is cleared before the loop, so a failure part-way leaves only the
         // bands grouped so far.
         resultPairs.Clear();
         try
         {
            for (int i = 0; i < iTableSize; i++)
            {
               // fetch the contents of the hash table
               OverloadDACData rfPreselRow = (OverloadDACData)allData[i.ToString()];
               // The key is the enum member name, the same string GetInterpolatedOverloadDAC looks
               // up with band.ToString().
               string Bandpath = rfPreselRow.RfPreselFilterBand.ToString();
               double frequency = rfPreselRow.Frequency;
               double dac = rfPreselRow.OverloadDAC;
               ArrayFreqDacPairs freqdacpairs;
               // Both lists are appended together, so index i of FrequencyArray always pairs with
               // index i of OverloadDacArray.
               if (resultPairs.Contains(Bandpath))
               {
                  freqdacpairs = (ArrayFreqDacPairs)resultPairs[Bandpath];
                  freqdacpairs.FrequencyArray.Add(frequency);
                  freqdacpairs.OverloadDacArray.Add(dac);
               }
               else
               {
                  freqdacpairs = new ArrayFreqDacPairs();
                  freqdacpairs.FrequencyArray.Add(frequency);
                  freqdacpairs.OverloadDacArray.Add(dac);
                  resultPairs[Bandpath] = freqdacpairs;
               }
            }
         }
         catch
         {
            // Any failure, such as a missing row or a value of another type, is rethrown as a
            // plain Exception that does not carry the original as its inner exception.
            throw new Exception("Exception in Extract Overload Frequency and Dac value");
         }
      }
      /// <summary>
      /// Returns an integer-valued DAC for the band. In zero span it is read at the frequency over
      /// the band's frequency-sorted points; otherwise it is the band's first stored DAC. Any
      /// failure, including an unknown band, returns defaultDacValue and marks the port dirty.
      /// </summary>
      public double GetInterpolatedOverloadDAC(Agilent.Physics.RFPresel_BandLockEnum band, double frequency, bool zeroSpan, InputPortSelectEnum rfPort, double defaultDacValue)
      {

         double returnDac = defaultDacValue;
         Hashtable allFreqDac = new Hashtable();
         try
         {
            if (rfPort == InputPortSelectEnum.RFInput2 && m_Rf2OverloadDataValid)
            {
               // Hashtable.Clone copies only the table itself; the ArrayFreqDacPairs objects
               // inside are still the live ones.
               allFreqDac = this.m_Rf2FreqDacHashTable.Clone() as Hashtable;
            }
            else
            {
               allFreqDac = this.m_Rf1FreqDacHashTable.Clone() as Hashtable;
            }

            // A band with no entry gives null here, and the next line then throws into the catch,
            // which returns the default.
            ArrayFreqDacPairs freqDacPairs = (ArrayFreqDacPairs)allFreqDac[band.ToString()];

            int numberOfItems = freqDacPairs.FrequencyArray.Count;

            if (zeroSpan)
            {
               // The lists are copied to arrays, so the sort below does not reorder the stored
               // lists.
               double[] freqs = (double[])freqDacPairs.FrequencyArray.ToArray(typeof(double));
               double[] dacs = (double[])freqDacPairs.OverloadDacArray.ToArray(typeof(double));
               SortByAccending(freqs, dacs);
               double dblDac = 0;
               // Frequencies outside the table clamp to the end points. With freqs [1e9,2e9] and
               // DACs [100,120], 3e9 gives 120, 0.5e9 gives 100, and 1.5e9 goes to DetermineValue.
               if (frequency > freqs[freqs.Length - 1])
               {
                  dblDac = dacs[freqs.Length - 1];
               }
               else if (frequency < freqs[0])
               {
                  dblDac = dacs[0];
               }
               else
               {
                  dblDac = m_Evaluator.DetermineValue(freqs, dacs, frequency);
               }
               // Math.Round rounds half to even by default, so 126.5 gives 126 and 127.5 gives
               // 128; the result is kept as a double holding a whole number.
               returnDac = (int)Math.Round(dblDac);
            }
            else
            {
               // Outside zero span the frequency is ignored, and the first DAC in row order is
               // used, not the lowest frequency's.
               returnDac = Convert.ToDouble(freqDacPairs.OverloadDacArray[0]);
            }
         }
         catch
         {
            // Marking the port dirty makes the next GenerateOverloadDacValue regroup that port's
            // rows, even if the lists were already current.
            if (rfPort == InputPortSelectEnum.RFInput2 && m_Rf2OverloadDataValid)
            {
               m_Rf2OverloadDataChange = true;
            }
            else
            {
               m_Rf1OverloadDataChange = true;
            }
            return defaultDacValue;
         }
         return returnDac;
      }
      /// <summary>
      /// Gets the band's DAC, picks the reference temperature and slope for the band type and port,
      /// and scales the DAC by 10^((current - reference) * slope). The result is rounded and
      /// clamped to 0..255, and 255 is also the fallback.
      /// </summary>
      public virtual int CalculatedOverloadDacValueWithTempCoeff(Agilent.Physics.RFPresel_BandLockEnum band, double startFrequency, double stopFrequency, InputPortSelectEnum rfPort, double rbw, Agilent.Physics.RFPresel_BandLockEnum bandlock)
      {
         double tempCoeff = 0;
         double tempOffset = 0;
         double calOverloadDac = 255;
         double coeff = 0;

         // Equal start and stop frequencies mean zero span and an interpolated DAC at that
         // frequency; any other pair uses the band's first DAC. Both calls fall back to 255.
         if (startFrequency == stopFrequency)
         {
            calOverloadDac = GetInterpolatedOverloadDAC(band, startFrequency, true, rfPort, 255);
         }
         else
         {
            calOverloadDac = GetInterpolatedOverloadDAC(band, 0, false, rfPort, 255);
         }

         string bandpath = band.ToString();

         // The band type comes from a case-insensitive substring test on the enum name. For
         // RFInput2 with invalid data, the Rf1 reference temperature is used to match the Rf1 DAC
         // lists read above.
         if (bandpath.Contains("Radiated", StringComparison.OrdinalIgnoreCase) && rfPort == InputPortSelectEnum.RFInput1)
         {
            tempOffset = m_Rf1RadiatedTempAtTimeOfOverloadAdjustmentInDegC;
         }
         else if (bandpath.Contains("Radiated", StringComparison.OrdinalIgnoreCase) && rfPort == InputPortSelectEnum.RFInput2 && m_Rf2OverloadDataValid)
         {
            tempOffset = m_Rf2RadiatedTempAtTimeOfOverloadAdjustmentInDegC;
         }
         else if (bandpath.Contains("Radiated", StringComparison.OrdinalIgnoreCase) && rfPort == InputPortSelectEnum.RFInput2 && !m_Rf2OverloadDataValid)
         {
            tempOffset = m_Rf1RadiatedTempAtTimeOfOverloadAdjustmentInDegC;
         }
         else if (bandpath.Contains("Conducted", StringComparison.OrdinalIgnoreCase) && rfPort == InputPortSelectEnum.RFInput1)
         {
            tempOffset = m_Rf1ConductedTempAtTimeOfOverloadAdjustmentInDegC;
         }
         else if (bandpath.Contains("Conducted", StringComparison.OrdinalIgnoreCase) && rfPort == InputPortSelectEnum.RFInput2 && m_Rf2OverloadDataValid)
         {
            tempOffset = m_Rf2ConductedTempAtTimeOfOverloadAdjustmentInDegC;
         }
         else if (bandpath.Contains("Conducted", StringComparison.OrdinalIgnoreCase) && rfPort == InputPortSelectEnum.RFInput2 && !m_Rf2OverloadDataValid)
         {
            tempOffset = m_Rf1ConductedTempAtTimeOfOverloadAdjustmentInDegC;
         }
         else
         {
            // A band name with neither substring gets 255, whatever DAC the lookup above found.
            return 255;
         }

         // A band with no stored slope row reads a slope of 0, so its DAC is returned
         // uncorrected. A slope row equal to -99999 is never stored, so the band keeps its
         // earlier slope or has none.
         if (rfPort == InputPortSelectEnum.RFInput2 && m_Rf2OverloadDataValid)
         {
            tempCoeff = Convert.ToDouble(m_Rf2RFPreselOverloadTempSlopeHt[bandpath]);
         }
         else
         {
            tempCoeff = Convert.ToDouble(m_Rf1RFPreselOverloadTempSlopeHt[bandpath]);
         }

         // Example: DAC 200, current 35, reference 25 and slope 0.001 give coeff 0.01; 200 *
         // 10^0.01 is about 204.66, which rounds to 205. A negative slope lowers the DAC instead.
         coeff = (m_currentTemperature - tempOffset) * tempCoeff;
         int returnValue = (int)Math.Round(calOverloadDac * Math.Pow(10, coeff));

         // Clamps the result to 0..255; for example DAC 250 with coeff 0.01 gives about 255.8,
         // which rounds to 256 and is cut to 255.
         if (returnValue > 255)
         {
            returnValue = 255;
         }
         else if (returnValue < 0)
         {
            returnValue = 0;
         }
         return returnValue;
      }
      /// <summary>
      /// Only row 2 holds the temperature; every other row of this file is ignored.
      /// </summary>
      protected void SystemTemperatureRowChanged(object sender, CalFileChangedEventArgs e)
      {
         if (e.Index == 2)
         {
            m_currentTemperature = e.Value;
         }
      }
      /// <summary>
      /// Bubble sort on freqs that moves each DAC along with its frequency, taking n-1 full passes.
      /// For example, freqs [3,1,2] with DACs [30,10,20] become [1,2,3] with [10,20,30].
      /// </summary>
      private void SortByAccending(double[] freqs, double[] dacs)
      {
         int iLen = freqs.Length;

         for (int i = 0; i < iLen - 1; i++)
         {
            for (int j = 0; j < iLen - 1; j++)
            {
               // The strict comparison keeps points with equal frequencies in their original
               // order.
               if (freqs[j] > freqs[j + 1])
               {
                  // SWAP
                  double freqSwap = freqs[j + 1];
                  freqs[j + 1] = freqs[j];
                  freqs[j] = freqSwap;

                  double dacSwap = dacs[j + 1];
                  dacs[j + 1] = dacs[j];
                  dacs[j] = dacSwap;
               }
            }
         }
      }

      /// <summary>
      /// Row 0 is ignored and row n is stored under key n-1. Only the filter-path handlers create
      /// raw rows, so a row's filter path must arrive before its frequency and DAC or those values
      /// are dropped.
      /// </summary>
      protected void RFPreselOverloadFilterPathRowChanged(object sender, CalFileChangedEventArgs e)
      {
         int index = e.Index;
         if (index <= 0) return;

         string indexkey = (index - 1).ToString();
         if (m_Rf1OverloadHashTable.Contains(indexkey))
         {
            ((OverloadDACData)m_Rf1OverloadHashTable[indexkey]).RfPreselFilterBand = MapPhysicsEnumToFilterBand((int)e.Value);
         }
         else
         {
            // The value is cast to int, truncating any fraction, before mapping; a new row holds
            // frequency 0 and DAC 0 until its other rows arrive.
            OverloadDACData rfPreselFilter = new OverloadDACData(MapPhysicsEnumToFilterBand((int)e.Value), 0, 0);
            m_Rf1OverloadHashTable[indexkey] = rfPreselFilter;
         }
         m_Rf1OverloadDataChange = true;
      }


      protected void RFPreselRf2OverloadFilterPathRowChanged(object sender, CalFileChangedEventArgs e)
      {
         int index = e.Index;
         if (index <= 0) return;

         string indexkey = (index - 1).ToString();
         if (m_Rf2OverloadHashTable.Contains(indexkey))
         {
            ((OverloadDACData)m_Rf2OverloadHashTable[indexkey]).RfPreselFilterBand = MapPhysicsEnumToFilterBand((int)e.Value);
         }
         else
         {
            OverloadDACData rfPreselFilter = new OverloadDACData(MapPhysicsEnumToFilterBand((int)e.Value), 0, 0);
            m_Rf2OverloadHashTable[indexkey] = rfPreselFilter;
         }
         m_Rf2OverloadDataChange = true;
      }

      /// <summary>
      /// A frequency for a row not yet created by its filter-path row is dropped, yet the port is
      /// still marked dirty.
      /// </summary>
      protected void RFPreselOverloadFrequencyRowChanged(object sender, CalFileChangedEventArgs e)
      {
         int index = e.Index;
         if (index <= 0) return;

         string indexkey = (index - 1).ToString();
         if (m_Rf1OverloadHashTable.Contains(indexkey))
         {
            ((OverloadDACData)m_Rf1OverloadHashTable[indexkey]).Frequency = e.Value;
         }
         m_Rf1OverloadDataChange = true;
      }

      protected void RFPreselRf2OverloadFrequencyRowChanged(object sender, CalFileChangedEventArgs e)
      {
         int index = e.Index;
         if (index <= 0) return;

         string indexkey = (index - 1).ToString();
         if (m_Rf2OverloadHashTable.Contains(indexkey))
         {
            ((OverloadDACData)m_Rf2OverloadHashTable[indexkey]).Frequency = e.Value;
         }
         m_Rf2OverloadDataChange = true;
      }

      /// <summary>
      /// Updates only an existing row's DAC, with row n stored under key n-1 as in the filter-path
      /// handler.
      /// </summary>
      protected void RFPreselOverloadDACRowChanged(object sender, CalFileChangedEventArgs e)
      {
         int index = e.Index;
         if (index <= 0) return;

         string indexkey = (index - 1).ToString();
         if (m_Rf1OverloadHashTable.Contains(indexkey))
         {
            ((OverloadDACData)m_Rf1OverloadHashTable[indexkey]).OverloadDAC = e.Value;
         }
         m_Rf1OverloadDataChange = true;
      }

      /// <summary>
      /// Row 0 is the Rf2 validity flag, where 0 means invalid and any other value means valid. It
      /// returns without marking Rf2 dirty, so a change in validity alone does not trigger a
      /// regroup. A negative index reaches the else branch but matches no key, since keys start at
      /// "0".
      /// </summary>
      protected void RFPreselRf2OverloadDACRowChanged(object sender, CalFileChangedEventArgs e)
      {
         int index = e.Index;
         if (index == 0)
         {
            m_Rf2OverloadDataValid = (e.Value == 0) ? false : true;
            return;
         }
         else
         {
            string indexkey = (index - 1).ToString();
            if (m_Rf2OverloadHashTable.Contains(indexkey))
            {
               ((OverloadDACData)m_Rf2OverloadHashTable[indexkey]).OverloadDAC = e.Value;
            }
         }
         m_Rf2OverloadDataChange = true;
      }

      /// <summary>
      /// Row n stores its slope under the conducted band key for n-1. Conducted and radiated slopes
      /// share one table per input, so they are told apart only by their key strings.
      /// </summary>
      protected void RFPreselConductedOverloadTempSlopeRowChanged(object sender, CalFileChangedEventArgs e)
      {
         int rowNumber = e.Index;
         if (rowNumber <= 0)
         {
            return;
         }
         if (e.Value == -99999)
         {
            return;
         }
         string bandpathKey = BandPathHashKey.GetConductedBandPathKey(rowNumber - 1);
         m_Rf1RFPreselOverloadTempSlopeHt[bandpathKey] = e.Value;
      }

      protected void RFPreselRf2ConductedOverloadTempSlopeRowChanged(object sender, CalFileChangedEventArgs e)
      {
         int rowNumber = e.Index;
         if (rowNumber <= 0)
         {
            return;
         }
         if (e.Value == -99999)
         {
            return;
         }
         string bandpathKey = BandPathHashKey.GetConductedBandPathKey(rowNumber - 1);
         m_Rf2RFPreselOverloadTempSlopeHt[bandpathKey] = e.Value;
      }

      /// <summary>
      /// Works like the conducted handler but takes the key from the radiated band key for n-1, and
      /// writes into the same Rf1 table.
      /// </summary>
      protected void RFPreselRadiatedOverloadTempSlopeRowChanged(object sender, CalFileChangedEventArgs e)
      {
         int rowNumber = e.Index;
         if (rowNumber <= 0)
         {
            return;
         }
         if (e.Value == -99999)
         {
            return;
         }
         string bandpathKey = BandPathHashKey.GetRadiatedBandPathKey(rowNumber - 1);
         m_Rf1RFPreselOverloadTempSlopeHt[bandpathKey] = e.Value;
      }

      protected void RFPreselRf2RadiatedOverloadTempSlopeRowChanged(object sender, CalFileChangedEventArgs e)
      {
         int rowNumber = e.Index;
         if (rowNumber <= 0)
         {
            return;
         }
         if (e.Value == -99999)
         {
            return;
         }
         string bandpathKey = BandPathHashKey.GetRadiatedBandPathKey(rowNumber - 1);
         m_Rf2RFPreselOverloadTempSlopeHt[bandpathKey] = e.Value;
      }

      /// <summary>
      /// Only row 1 carries the reference temperature; the other rows are ignored.
      /// </summary>
      protected void RFPreselConductedTempAtTimeOfOverloadRowChanged(object sender, CalFileChangedEventArgs e)
      {
         if (e.Index == 1)
         {
            m_Rf1ConductedTempAtTimeOfOverloadAdjustmentInDegC = e.Value;
         }
      }

      protected void RFPreselRf2ConductedTempAtTimeOfOverloadRowChanged(object sender, CalFileChangedEventArgs e)
      {
         if (e.Index == 1)
         {
            m_Rf2ConductedTempAtTimeOfOverloadAdjustmentInDegC = e.Value;
         }
      }

      protected void RFPreselRadiatedTempAtTimeOfOverloadRowChanged(object sender, CalFileChangedEventArgs e)
      {
         if (e.Index == 1)
         {
            m_Rf1RadiatedTempAtTimeOfOverloadAdjustmentInDegC = e.Value;
         }
      }

      protected void RFPreselRf2RadiatedTempAtTimeOfOverloadRowChanged(object sender, CalFileChangedEventArgs e)
      {
         if (e.Index == 1)
         {
            m_Rf2RadiatedTempAtTimeOfOverloadAdjustmentInDegC = e.Value;
         }
      }
   }


   /// <summary>
   /// One raw calibration row: the filter band, the frequency and the overload DAC.
   /// </summary>
   public class OverloadDACData : IComparable
   {
      public double m_Frequency;
      public double m_OverloadDAC;
      public Agilent.Physics.RFPresel_BandLockEnum m_rfpFilterBand;
      /// <summary>
      /// Frequency and DAC keep their default of 0.
      /// </summary>
      public OverloadDACData()
      {
         m_rfpFilterBand = Agilent.Physics.RFPresel_BandLockEnum.RFPRESEL_BANDLOCK_MIN;
      }
      /// <summary>
      /// The int DAC is widened to double on storage.
      /// </summary>
      public OverloadDACData(Agilent.Physics.RFPresel_BandLockEnum filterPath, double freq, int dac)
      {
         RfPreselFilterBand = filterPath;
         Frequency = freq;
         OverloadDAC = dac;
      }
      public double Frequency
      {
         get { return m_Frequency; }
         set { m_Frequency = value; }
      }
      public double OverloadDAC
      {
         get { return m_OverloadDAC; }
         set { m_OverloadDAC = value; }
      }
      public Agilent.Physics.RFPresel_BandLockEnum RfPreselFilterBand
      {
         get { return m_rfpFilterBand; }
         set { m_rfpFilterBand = value; }
      }

      /// <summary>
      /// Orders rows by frequency alone. Only an exact OverloadDACData passes the type check, so a
      /// subclass instance gets the ArgumentException and null throws NullReferenceException from
      /// GetType.
      /// </summary>
      public int CompareTo(object obj)
      {
         if (obj.GetType() == typeof(OverloadDACData))
         {
            OverloadDACData freqDac = obj as OverloadDACData;
            return this.Frequency.CompareTo(freqDac.Frequency);
         }
         throw new ArgumentException("object is not a OverloadDACData");
      }
   }

   /// <summary>
   /// Two parallel lists for one band, where element i of each belongs to the same calibration
   /// point; ExtractFreqDacPairsData keeps their lengths equal.
   /// </summary>
   public class ArrayFreqDacPairs
   {
      public ArrayList m_frequency;
      public ArrayList m_dacValue;

      public ArrayFreqDacPairs()
      {
         m_frequency = new ArrayList();
         m_dacValue = new ArrayList();
      }
      public ArrayList FrequencyArray
      {
         get { return m_frequency; }
         set { m_frequency = value; }
      }
      public ArrayList OverloadDacArray
      {
         get { return m_dacValue; }
         set { m_dacValue = value; }
      }

   }
}
