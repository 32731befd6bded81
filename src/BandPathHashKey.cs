/*
 * Turns a signal-path configuration into a lookup key, either from the frequency band and option
 * flags or from a flat table index that is decoded back into the same key. Most string keys are a
 * band, filter or input name followed by a decimal option bitmask. The integer forms pack band and
 * bitmask either arithmetically (band*10+bitmask) or bitwise (band in bits 16 and up). The string
 * band decoder assumes a fixed index layout: 1–99 hold four entries per band, 100–149 and 150–199
 * hold one entry per band with bitmask 4 or 5, and 200–399 repeat those ranges with bit 8 set.
 * Product family CXA or CXA_m, read from the PathModelOptions singleton, switches to a different
 * suffix encoding, so the encoder and decoder must see the same family.
 */
using System;
using System.Text;
using Agilent.Physics;
using Keysight.Physics;

namespace HADS
{
    /// <summary>
    /// Utility class used to build a hash-key, that uniquely identified a 
    /// specific set of path components along the signal chain.  The hash key 
    /// is built from the selected frequency band, preselector preamp, 
    /// and ATTEN.
    /// This hash key will used in look-up tables to retrieve path 
    /// specific information acquired during calibration.
    /// </summary>
    public class BandPathHashKey
    {
        /// <summary>
        /// LNP relative index offset in path index list
        /// </summary>
        public const int LNPIDXOFFSET = 100;
        /// <summary>
        /// DB relative index offset in path index list
        /// </summary>
        public const int DBIDXOFFSET = 150;
        /// <summary>
        /// ULP relative index offset in path index list
        /// </summary>
        public const int ULPIDXOFFSET = 200;
        /// <summary>
        /// maximum index for the path index list
        /// </summary>
        public const int ULPIDXMAX = 400;
        /// <summary>
        /// ULPPATH flag.
        /// </summary>
        private const int ULPPATH = 8;
        /// <summary>
        /// This value is a bitmask for path options.  
        /// 
        ///  BitPosition:   3   2   1   0
        ///                ULP LBS  PA ALT
        ///  ULP - ULP path enable
        ///  LBS - Low Band switch off
        ///   PA - Preamp option
        ///  ALT - Preselector off (E Atten option in the low band)
        ///        supporting values (bitmask)
        ///          0 - no option
        ///          1 - Preselector off / E Atten option
        ///          2 - Preamp option
        ///          4 - Low Band switch off
        ///  Examples:
        ///    key = 0:   Nothing enabled
        ///    key = 1:   Preselector off (low band: E Atten enabled)
        ///    key = 2:   Preamp Enabled
        ///    key = 4:   Low Band Switch Off
        ///    key = 8:   ULP Enabled (all other options off)
        /// </summary>
        /// <param name="freqBand">Frequency band</param>
        /// <param name="preselector">State of the Preselector option</param>
        /// <param name="preamp">State of the Preamp option</param>
        /// <param name="eAtten">State of the EAttenuator option</param>
        /// <param name="lowBandSwitchOff">State of the Low Band Switch Off option</param>
        /// <param name="UlnpEnabled">State of the ULPmode option</param>
        public static string BuildBandPathHashKey(MixFreqBandRouteSelectEnum freqBand,
            bool preselector, bool preamp, bool eAtten, bool lowBandSwitchOff, bool UlnpEnabled)
        {
            // Bits are added rather than OR-ed. The preamp shuts out the eAtten and
            // low-band-switch bits through else-if, so no bit is ever added twice and the sum
            // equals the OR. Without ULP the suffix lies in 0–5; ULP adds 8.
            int bitmask = 0;

            StringBuilder hashKey = new StringBuilder();
            // ProductFamily must be non-null, because CompareTo is called on it.
            string prodFamily = PathModelOptions.Instance.ProductFamily;

            // The enum member name comes first, e.g. "UWBand3"; the numeric suffix appended below
            // completes the key.
            hashKey.Append(freqBand.ToString());
            // Families other than CXA and CXA_m encode every option bit. CXA and CXA_m encode only
            // the preamp, so the preselector, eAtten, lowBandSwitchOff and UlnpEnabled arguments
            // have no effect on their keys.
            if (prodFamily.CompareTo("CXA") != 0 && prodFamily.CompareTo("CXA_m") != 0)
            {
                // Re-design of the band hopping route logic
                if (freqBand == MixFreqBandRouteSelectEnum.RFBand0)
                {
                    // Low Band (RFBand0) options:  
                    // no compensator routed for ULP option, RF input is routed 
                    // to mixer input directly
                    //
                    // The attenuator compensation(EAttenuator) is mutually
                    // exclusive
                    if (preamp)
                        bitmask += 2;
                    else if (eAtten)
                        bitmask += 1;
                }
                else
                {
                    // All other bands options:  
                    // The RF Preamp is mutually exclusive with compensation options: 
                    // Bypass Switch, & Preselector
                    if (preamp)
                        bitmask += 2;
                    else if (lowBandSwitchOff)
                        bitmask += 4;

                    // The bit is set when the preselector is off, so a path with the preselector
                    // on contributes 0. Example: UWBand3 with lowBandSwitchOff set, preselector
                    // off and no preamp gives 4+1=5, key "UWBand35".
                    if (!preselector) // Note: this changes the logic of this bit (.\ci_test\view\PathModelOptions.cs)
                        bitmask += 1;
                }

                // Bit 8 is added for every band, RFBand0 included. ULP keys therefore fall in 8–13
                // and line up with the decoder's 200–399 index range.
                if (UlnpEnabled)
                    bitmask += ULPPATH;

                // attach suffix
                hashKey.Append(bitmask.ToString());
            }
            else
            {           
                // The CXA suffix is (bitmask+1)%4. No preamp gives (0+1)%4=1 and preamp gives
                // (2+1)%4=3, so a CXA key always ends in 1 or 3, e.g. "RFBand03" with the preamp.
                if(preamp)
                {
                    bitmask += 2;
                }
                // attach suffix
                hashKey.Append(((bitmask+1)%4).ToString());
            }

            return hashKey.ToString();
        }

        /// <summary>
        /// Decodes a flat calibration-table index into the same string key the option-based
        /// overload builds, so table rows can be enumerated by number. Example: index 7 gives band
        /// (7-1)/4=1 and bitmask (7-1)%4=2, key "UWBand12". That matches UWBand1 with the preamp on
        /// and the preselector on.
        /// </summary>
        public static string BuildBandPathHashKey(int index)
        {
            int band = 0;
            int bitmask = 0;
            StringBuilder hashKey = new StringBuilder();
            if (1 <= index && index < LNPIDXOFFSET)
            {
                string prodFamily = PathModelOptions.Instance.ProductFamily;
                if (prodFamily.CompareTo("CXA") != 0 && prodFamily.CompareTo("CXA_m") != 0)
                {   // normal band pass table
                    band = (index - 1) / 4;
                    bitmask = (index - 1) % 4;
                }
                else
                {   // special band pass table
                    // For CXA and CXA_m the remainder is taken from index rather than index-1, so
                    // indices 5 to 8 give suffixes 1, 2, 3 and 0. The encoder's CXA suffixes 1 and
                    // 3 for band 1 therefore sit at indices 5 and 7.
                    band = (index - 1) / 4;
                    bitmask = index % 4;
                }
            }
            else if (index < DBIDXOFFSET) //LNP
            {
                // Indices 100–149 hold one entry per band with suffix 4, the value the encoder
                // gives for lowBandSwitchOff with the preselector on; e.g. 103 gives "UWBand34".
                // An index of 0 or less also lands here, because the first test fails and the
                // value is below 150. That produces a negative band, which matches no case, so the
                // key is just "4".
                band = index - LNPIDXOFFSET;
                bitmask = 0x04;
            }
            else if (index < ULPIDXOFFSET) // DB
            {
                // Indices 150–199 carry suffix 5, the encoder's value for lowBandSwitchOff with
                // the preselector off; e.g. 152 gives "UWBand25".
                band = index - DBIDXOFFSET;
                bitmask = 0x05;
            }
            else if (index < ULPIDXMAX)
            {
                // Indices 200–399 repeat the three ranges at offset 200, always with the non-CXA
                // four-per-band layout. Example: 205 gives tempidx 5, band 1 and bitmask 0, which
                // becomes 8 below, key "UWBand18". Index 200 gives tempidx 0; C# truncating
                // division then yields band 0 and remainder -1, so the suffix is 7.
                int tempidx = index - ULPIDXOFFSET;

                if (tempidx < LNPIDXOFFSET)
                {
                    band = (tempidx - 1) / 4;
                    bitmask = (tempidx - 1) % 4;
                }
                else if (tempidx < DBIDXOFFSET) // LNP
                {
                    band = tempidx - LNPIDXOFFSET;
                    bitmask = 0x04;
                }
                else    // DB
                {
                    band = tempidx - DBIDXOFFSET;
                    bitmask = 0x05;
                }
                // Same bit value as ULPPATH in the encoder, so decoded ULP keys match encoded
                // ones.
                bitmask += 8;
            }

            // Only bands 0 to 10 have names. A larger band, such as index 45 (band 11), appends
            // nothing, and the key is the suffix alone. An index of 400 or more skips every branch
            // and keeps band 0 and bitmask 0, giving "RFBand00".
            switch (band)
            {
                case 0: hashKey.Append(MixFreqBandRouteSelectEnum.RFBand0.ToString()); break;
                case 1: hashKey.Append(MixFreqBandRouteSelectEnum.UWBand1.ToString()); break;
                case 2: hashKey.Append(MixFreqBandRouteSelectEnum.UWBand2.ToString()); break;
                case 3: hashKey.Append(MixFreqBandRouteSelectEnum.UWBand3.ToString()); break;
                case 4: hashKey.Append(MixFreqBandRouteSelectEnum.UWBand4.ToString()); break;
                case 5: hashKey.Append(MixFreqBandRouteSelectEnum.UWBand5.ToString()); break;
                case 6: hashKey.Append(MixFreqBandRouteSelectEnum.UWBand6.ToString()); break;
                case 7: hashKey.Append(MixFreqBandRouteSelectEnum.UWBand7.ToString()); break;
                case 8: hashKey.Append(MixFreqBandRouteSelectEnum.UWBand8.ToString()); break;
                case 9: hashKey.Append(MixFreqBandRouteSelectEnum.UWBand9.ToString()); break;
                case 10: hashKey.Append(MixFreqBandRouteSelectEnum.UWBand10.ToString()); break;
            }
            hashKey.Append(bitmask.ToString());

            return hashKey.ToString();
        }

        /// <summary>
        /// Integer counterpart of the index decoder, returning band*10+bitmask. The bitmask stays
        /// below 10, so each band owns its own block of ten. Example: index 7 gives 12, index 103
        /// gives 34 and index 152 gives 25. There is no 200–399 branch here, so any index of 200 or
        /// more returns 0.
        /// </summary>
        public static int BuildBandPathHashKeyInt(int index)
        {
            int band = 0;
            int bitmask = 0;
            if (1 <= index && index < LNPIDXOFFSET)
            {
                string prodFamily = PathModelOptions.Instance.ProductFamily;
                if (prodFamily.CompareTo("CXA") != 0 && prodFamily.CompareTo("CXA_m") != 0)
                {   // normal band pass table
                    band = (index - 1) / 4;
                    bitmask = (index - 1) % 4;
                }
                else
                {   // special band pass table
                    band = (index - 1) / 4;
                    bitmask = index % 4;
                }
            }
            else if (index < DBIDXOFFSET) //LNP
            {
                band = index - LNPIDXOFFSET;
                bitmask = 0x04;
            }
            else if (index < ULPIDXOFFSET) // DB
            {
                band = index - DBIDXOFFSET;
                bitmask = 0x05;
            }
            return band * 10 + bitmask;
        }

        /// <summary>
        /// Option-based integer key, band*10+bitmask. RFBand0 and UWBand1–UWBand6 use the same bits
        /// as the string encoder, but never add the ULP bit and ignore product family. UWBand7 and
        /// UWBand8 take 0–3 from the mixer type instead, and any other band keeps bitmask 0.
        /// </summary>
        public static int BuildBandPathHashKeyInt(MixFreqBandRouteSelectEnum freqBand,
            bool preselector, bool preamp, bool eAtten, bool lowBandSwitchOff, UserSweepTypeEnum mixerType)
        {
            int band = 0;
            int bitmask = 0;

            // The enum's underlying numeric value is used, so the key depends on the enum's
            // numbering rather than on the order of the case labels.
            band = (int)freqBand;
            switch (freqBand)
            {
                case MixFreqBandRouteSelectEnum.RFBand0:
                    if (preamp)
                        bitmask += 2;
                    else if (eAtten)
                        bitmask += 1;
                    break;
                case MixFreqBandRouteSelectEnum.UWBand1:
                case MixFreqBandRouteSelectEnum.UWBand2:
                case MixFreqBandRouteSelectEnum.UWBand3:
                case MixFreqBandRouteSelectEnum.UWBand4:
                case MixFreqBandRouteSelectEnum.UWBand5:
                case MixFreqBandRouteSelectEnum.UWBand6:
                    if (preamp)
                        bitmask += 2;
                    else if (lowBandSwitchOff)
                        bitmask += 4;

                    if (!preselector) // Note: this changes the logic of this bit (.\ci_test\view\PathModelOptions.cs)
                        bitmask += 1;
                    break;
                case MixFreqBandRouteSelectEnum.UWBand7:
                case MixFreqBandRouteSelectEnum.UWBand8:
                    // Only these four sweep types set a value. Any other type leaves bitmask 0,
                    // which is the same key as HarmonicInvIn.
                    switch (mixerType)
                    {
                        case UserSweepTypeEnum.HarmonicInvIn:
                            bitmask = 0;
                            break;
                        case UserSweepTypeEnum.HarmonicInvOut:
                            bitmask = 1;
                            break;
                        case UserSweepTypeEnum.OutOfBand:
                            bitmask = 2;
                            break;
                        case UserSweepTypeEnum.ModulatedM5:
                            bitmask = 3;
                            break;
                    }
                    break;
            }

            return band * 10 + bitmask;
        }

        /// <summary>
        /// This key is used in cases where only path index is defined e.g. 
        /// baseband calibration. Can be used to index directly into hash arrays
        /// or to build hashkey strings.
        /// </summary>
        /// <param name="freqBand">Frequency band</param>
        /// <param name="pathIndex">Path index</param>
        public static string BuildBandPathHashKey(MixFreqBandRouteSelectEnum freqBand, int pathIndex)
        {
            // Appending the enum writes its member name, and the path index follows in decimal
            // without padding; e.g. UWBand2 with 3 gives "UWBand23".
            StringBuilder hashKey = new StringBuilder();
            hashKey.Append(freqBand);
            hashKey.Append(pathIndex);
            return hashKey.ToString();
        }

        /// <summary>
        /// This builds a hash key for either the low or high band.  
        /// combination path attributes
        /// </summary>
        public static string BuildLowHighBandPathHashKey(MixFreqBandRouteSelectEnum freqBand, 
            bool preselector, bool preamp, bool eAtten, bool lowBandSwitchOff)
        {
            // Uses a "LowBand" or "HighBand" prefix instead of the band name, so every band other
            // than RFBand0 shares one set of keys. The bits match the main encoder minus ULP, and
            // product family is not consulted. Example: a high band with the preamp on and the
            // preselector off gives 2+1, "HighBand3".
            int bitmask = 0;
            StringBuilder hashKey = new StringBuilder();

            // Low band (RFBand0) options uses E Atten not Preselector, any other band uses Preselector
            if (freqBand == MixFreqBandRouteSelectEnum.RFBand0)
            {
                hashKey.Append("LowBand");
                // ULP mode is not set since we are switching out the mixer path.
                if (preamp)
                    bitmask += 2;
                else if (eAtten)
                    bitmask += 1;
            }
            else
            {
                hashKey.Append("HighBand");
                // ULP mode is not set since we are switching out the mixer path.
                if (preamp)
                    bitmask += 2;
                else if (lowBandSwitchOff)
                    bitmask += 4;

                if (!preselector) // Note: this changes the logic of this bit (.\ci_test\view\PathModelOptions.cs)
                    bitmask += 1;
            }

            // attach suffix
            hashKey.Append(bitmask.ToString());

            return hashKey.ToString();
        }

        /// <summary>
        /// This builds a hash key for the external ECal path.
        /// </summary>
        public static string BuildECalPathHashKey()
        {
            // A single fixed key; no options vary this path.
            return "ECal";
        }

        /// <summary>
        /// This builds a hash key for the RF Preselector filter combination path attributes
        /// </summary>
        public static string BuildRFPreselFilterPathHashKey(RFPresel_BandLockEnum band, bool preamp, bool eAtten)
        {
            // The preamp shuts out the eAtten bit, so the suffix is only 0, 1 or 2. These are the
            // three entries per filter that the index decoder below expects.
            int bitmask = 0;
            StringBuilder hashKey = new StringBuilder();

            hashKey.Append(band.ToString());

            if (preamp)
                bitmask += 2;
            else if (eAtten)
                bitmask += 1;

            hashKey.Append(bitmask.ToString());

            return hashKey.ToString();
        }

        public static string BuildRFPreselFilterPathHashKey(int index)
        {
            StringBuilder hashKey = new StringBuilder();
            // Three consecutive indices per filter, starting at 1. Index 5 gives band (5-1)/3=1
            // and suffix (5-1)%3=1, key "RFPreselFilter14G81". Bands 0–41 cover indices 1–126;
            // beyond that only the suffix is written. Index 0 gives band 0 and remainder -1 under
            // C# truncating division.
            int band = (index - 1) / 3;
            int bitmask = (index - 1) % 3;

            switch (band)
            {
                case 0: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter13G9.ToString()); break;
                case 1: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter14G8.ToString()); break;
                case 2: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter15G7.ToString()); break;
                case 3: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter16G0.ToString()); break;
                case 4: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter17G1.ToString()); break;
                case 5: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter18G2.ToString()); break;
                case 6: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter19G3.ToString()); break;
                case 7: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter20G4.ToString()); break;
                case 8: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter21G5.ToString()); break;
                case 9: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter22G6.ToString()); break;
                case 10: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter23G.ToString()); break;
                case 11: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter24G.ToString()); break;
                case 12: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter25G.ToString()); break;
                case 13: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter26G4.ToString()); break;
                case 14: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter27G5.ToString()); break;
                case 15: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter28G6.ToString()); break;
                case 16: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter29G7.ToString()); break;
                case 17: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter30G8.ToString()); break;
                case 18: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter31G9.ToString()); break;
                case 19: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter32G0.ToString()); break;
                case 20: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter33G1.ToString()); break;
                case 21: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter34G2.ToString()); break;
                case 22: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter35G3.ToString()); break;
                case 23: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter25G1_Clip.ToString()); break;
                case 24: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter26G1_Clip.ToString()); break;
                case 25: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter27G1_Clip.ToString()); break;
                case 26: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter28G1_Clip.ToString()); break;
                case 27: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter29G1_Clip.ToString()); break;
                case 28: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter30G1_Clip.ToString()); break;
                case 29: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter31G1_Clip.ToString()); break;
                case 30: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter32G1_Clip.ToString()); break;
                case 31: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter33G1_Clip.ToString()); break;
                case 32: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter34G1_Clip.ToString()); break;
                case 33: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter351G1_Clip.ToString()); break;
                case 34: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter352G1_Clip.ToString()); break;
                case 35: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter36G1_Clip.ToString()); break;
                case 36: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter353G1_Clip.ToString()); break;
                case 37: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter354G1_Clip.ToString()); break;
                case 38: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter355G1_Clip.ToString()); break;
                case 39: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter356G1_Clip.ToString()); break;
                case 40: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter357G1.ToString()); break;
                case 41: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter358G1.ToString()); break;
            }
            hashKey.Append(bitmask.ToString());

            return hashKey.ToString();
        }

        /// <summary>
        /// This hash key builds a string key to look up diff array pointers
        /// </summary>
        /// <param name="eAtten">State of the EAttenuator option</param>
        /// <param name="rfpSecondInput">State of the second RF preselector input option</param>
        /// <param name="UlnpEnabled">State of the ULPmode option</param>
        public static string BuildRFPreselInputPathHashKey(bool eAtten, bool rfpSecondInput, bool UlnpEnabled)
        {
            // Bit 1 marks eAtten and bit 8 marks ULP, so the suffix is 0, 1, 8 or 9; e.g. the
            // second input with eAtten and ULP gives "Input29".
            int bitmask = 0;

            StringBuilder hashKey = new StringBuilder();
            if (!rfpSecondInput)
                hashKey.Append("Input1");
            else
                hashKey.Append("Input2");

            if (eAtten)
                bitmask++;

            if (UlnpEnabled)
                bitmask += 8;

            // attach suffix
            hashKey.Append(bitmask.ToString());

            return hashKey.ToString();
        }

        public static string BuildRFPreselInputPathHashKey(int index)
        {
            StringBuilder hashKey = new StringBuilder();
            
            int intpart = 0;
            int bitmask = 0;
            // Indices 1–199 pair the two eAtten states per input: 1 gives "Input10", 2 "Input11",
            // 3 "Input20" and 4 "Input21". From index 5 on, the quotient passes 1, so no input
            // name is written and the key is just the suffix.
            if (1 <= index && index < ULPIDXOFFSET)
            {
                intpart = (index - 1) / 2;
                bitmask = (index - 1) % 2;
            }
            else if (index < ULPIDXMAX)
            {
                // Indices 200–399 repeat the pattern with 8 added: 201 gives "Input18" and 204
                // gives "Input29". An index of 0 or below also reaches this branch, because only
                // the upper bound is tested.
                int tempidx = index - ULPIDXOFFSET;
                int remainder = (tempidx - 1) % 2;
                intpart = (tempidx - 1) / 2;
                bitmask = remainder + 8;
            }

            switch (intpart)
            {
                case 0: hashKey.Append("Input1"); break;
                case 1: hashKey.Append("Input2"); break;
            }
            hashKey.Append(bitmask.ToString());

            return hashKey.ToString();
        }

        /// <summary>
        /// Fixed lookup from a position to a filter name, with no option suffix. Index 14, and any
        /// value outside 0–19, has no case and returns an empty string.
        /// </summary>
        public static string GetConductedBandPathKey(int index)
        {
            StringBuilder hashKey = new StringBuilder();

            switch (index)
            {
                case 0: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter13G9.ToString()); break;
                case 1: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter14G8.ToString()); break;
                case 2: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter24G1_Clip.ToString()); break;
                case 3: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter15G7.ToString()); break;
                case 4: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter16G0.ToString()); break;
                case 5: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter17G1.ToString()); break;
                case 6: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter18G2.ToString()); break;
                case 7: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter19G3.ToString()); break;
                case 8: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter20G4.ToString()); break;
                case 9: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter21G5.ToString()); break;
                case 10: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter22G6.ToString()); break;
                case 11: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter23G.ToString()); break;
                case 12: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter24G.ToString()); break;
                case 13: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter25G.ToString()); break;
                case 15: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter25G1_Clip.ToString()); break;

                case 16: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter26G1_Clip.ToString()); break;
                case 17: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter27G1_Clip.ToString()); break;
                case 18: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter28G1_Clip.ToString()); break;
                case 19: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter29G1_Clip.ToString()); break;
            }
            return hashKey.ToString();
        }

        /// <summary>
        /// The same kind of lookup over a different filter order; values outside 0–22 return an
        /// empty string.
        /// </summary>
        public static string GetRadiatedBandPathKey(int index)
        {
            StringBuilder hashKey = new StringBuilder();

            switch (index)
            {
                case 0: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter34G2.ToString()); break;
                case 1: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter27G5.ToString()); break;
                case 2: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter28G6.ToString()); break;
                case 3: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter29G7.ToString()); break;
                case 4: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter30G8.ToString()); break;
                case 5: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter31G9.ToString()); break;
                case 6: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter32G0.ToString()); break;
                case 7: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter33G1.ToString()); break;
                case 8: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter26G4.ToString()); break;

                case 9: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter30G1_Clip.ToString()); break;
                case 10: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter31G1_Clip.ToString()); break;
                case 11: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter32G1_Clip.ToString()); break;
                case 12: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter33G1_Clip.ToString()); break;
                case 13: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter34G1_Clip.ToString()); break;
                case 14: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter351G1_Clip.ToString()); break;
                case 15: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter352G1_Clip.ToString()); break;
                case 16: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter36G1_Clip.ToString()); break;
                case 17: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter353G1_Clip.ToString()); break;
                case 18: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter354G1_Clip.ToString()); break;
                case 19: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter355G1_Clip.ToString()); break;
                case 20: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter356G1_Clip.ToString()); break;
                case 21: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter357G1.ToString()); break;
                case 22: hashKey.Append(RFPresel_BandLockEnum.RFPreselFilter358G1.ToString()); break;
            }
            return hashKey.ToString();
        }

        public static int BuildMixingModePathHashKey(MixFreqBandRouteSelectEnum freqBand, UserSweepTypeEnum mixingMode)
        {
            // Packs the band value into bits 16 and up and ORs the mixing mode into the low bits.
            // The mode must lie in 0–65535 to keep the two apart. Example: band value 1 and mode 3
            // give 65536|3 = 65539.
            return ((int)mixingMode) | (((int)freqBand) << 16);

        }

        /// <summary>
        /// Decodes an index back to the packed form. Indices 1–8 select UWBand7 and 9–16 select
        /// UWBand8, and the slot index%8 picks one of four sweep types. Example: index 10 gives
        /// slot 2, HarmonicInvOut under UWBand8.
        /// </summary>
        public static int BuildMixingModePathHashKey(int index)
        {
            int band = -1;
            int bitmask = -1;
            int maxMixerConfigsPerBand = 8;
            if (index > 0)
            {
                if (index > 0 && index <= maxMixerConfigsPerBand)
                {
                    band = (int)MixFreqBandRouteSelectEnum.UWBand7;
                }
                else if (index > maxMixerConfigsPerBand && index <= 2 * maxMixerConfigsPerBand)
                {
                    band = (int)MixFreqBandRouteSelectEnum.UWBand8;
                }
                
                // Slots 5–7 and 0 (indices 8 and 16) set no mode. With bitmask still -1, the OR
                // below yields -1 whatever the band, and an index of 0 or less also returns -1.
                // Above 16 the band stays -1, so -1<<16 fills the upper bits and the result is
                // negative.
                switch ((index % maxMixerConfigsPerBand))
                {
                    case 1:
                        bitmask = (int)UserSweepTypeEnum.HarmonicInvIn;
                        break;
                    case 2:
                        bitmask = (int)UserSweepTypeEnum.HarmonicInvOut;
                        break;
                    case 3:
                        bitmask = (int)UserSweepTypeEnum.OutOfBand;
                        break;
                    case 4:
                        bitmask = (int)UserSweepTypeEnum.ModulatedM5;
                        break;
                }
            }

            return bitmask | (band << 16);
        }
    }
}
