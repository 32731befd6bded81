/*
 * Supplies system-gain, gain-temperature and preamp-gain figures for sweeps whose front end sends
 * the signal through the low-noise preamp, and hands every other route to SAGainCompensator. Bind
 * subscribes three handlers to cal-file item changes. Each handler copies a changed row's value
 * into the field chosen by its row index, and some rows also record the AIF path gain delta in
 * effect at that moment. SetupSystemGain later reads those fields, choosing by frequency band,
 * preselector route, preamp route and IF type. For preselected RF low-band segments it replaces
 * the gain with an RF-preselector figure plus a per-band filter delta. Init puts every gain back
 * to 0 dB and every temperature to 25 C, and GetPreampGain needs the input switch that Bind looks
 * up.
 */
using System;
using Agilent.Physics;
using Agilent.PhysicsServices;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.Service;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.AlignData.CalFileItem;
using CalFile = Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile;

namespace HADS
{
   public class LowNoiseSAGainCompensator : SAGainCompensator
   {
      #region Low Band Low Noise Preamp flatness compensation variable
      /// <summary>
      /// Low-band (RFBand0) gains used for Standard, DualWideBand and Undefined IF. Row 1 of
      /// LowNoisePreampPathSystemGain or of RFPreselLowBandLowNoisePreampSystemGain sets the first,
      /// and row 2 of LowNoisePreampPathSystemGain sets the second.
      /// </summary>
      protected double  m_lowBandLowNoisePreampSystGainInDB;
      protected double  m_lowBandLowNoiseAndFrontEndPreampSystGainInDB;
      /// <summary>
      /// AIF path gain delta recorded with the low-band gains. Rows 1 and 2 both write it, so
      /// whichever of them changed last sets the delta handed out for both low-band routes.
      /// </summary>
      protected double  m_LowBandLowNoisePreampSysGainAifPathGainDelta;
      #endregion
      
      #region High Band Low Noise Preamp flatness compensation variables
      /// <summary>
      /// High-band gains through the preselector for Standard, DualWideBand and Undefined IF, set
      /// by rows 9 and 10 of LowNoisePreampPathSystemGain.
      /// </summary>
      protected double m_highBandLowNoisePreampSystGainInDB;
      protected double m_highBandLowNoiseAndFrontEndPreampSystGainInDB;
      /// <summary>
      /// One delta shared by rows 9 and 10. It is also the delta returned for the preselected
      /// high-band low-noise plus front-end route.
      /// </summary>
      protected double m_highBandLowNoisePreampSysGainAifPathGainDelta;
      #endregion

      #region Multi-bin low band low noise preamp variables
      /// <summary>
      /// Multi-band IF gains: low band from rows 3 and 4, high band from rows 11 and 12. Row 2 of
      /// the RF preselector file also sets the first.
      /// </summary>
      protected double m_MBIF_lowBandLowNoisePreampSystGainInDB;
      protected double m_MBIF_lowBandLowNoiseAndFrontEndPreampSystGainInDB;
      protected double m_MBIF_highBandLowNoisePreampSystGainInDB;
      protected double m_MBIF_highBandLowNoiseAndFrontEndPreampSystGainInDB;
      #endregion

      #region Wide Band using External Mixer low noise preamp variables
      /// <summary>
      /// Wide-band IF gains: low band from rows 5 and 6, high band from rows 13 and 14. Row 3 of
      /// the RF preselector file also sets the first.
      /// </summary>
      protected double m_WBIF_lowBandLowNoisePreampSystGainInDB;
      protected double m_WBIF_lowBandLowNoiseAndFrontEndPreampSystGainInDB;
      protected double m_WBIF_highBandLowNoisePreampSystGainInDB;
      protected double m_WBIF_highBandLowNoiseAndFrontEndPreampSystGainInDB;
      #endregion

      #region Dual Wide Band IF using External Mixer low noise preamp variables
      /// <summary>
      /// Dual wide-band IF gains, set by rows 7, 8, 15 and 16 of LowNoisePreampPathSystemGain.
      /// </summary>
      protected double  m_DualWBIF_lowBandLowNoisePreampSystGainInDB;
      protected double  m_DualWBIF_lowBandLowNoiseAndFrontEndPreampSystGainInDB;
      protected double  m_DualWBIF_highBandLowNoisePreampSystGainInDB;
      protected double  m_DualWBIF_highBandLowNoiseAndFrontEndPreampSystGainInDB;
      #endregion

      #region Low Noise IN path parameters
      /// <summary>
      /// Looked up in Bind, and null if the hardware manager has no LowNoiseInputSwitch of this
      /// type. GetPreampGain dereferences it without a check.
      /// </summary>
      private LowNoiseInputSwitch   m_lowNoiseInputSwitch = null;
      #endregion
      #region High Band Low Noise Preamp bypass fEB compensation variables
      /// <summary>
      /// Preselector-bypass high-band low-noise preamp gain and its AIF delta, both written by row
      /// 1 of LowNoisePreampPreselBypassSystemGain.
      /// </summary>
      protected double m_highBandLowNoisePreampPreselBypassSystemGaininDB;
      protected double m_highBandLowNoisePreampPreselBypassSysGainAifPathGainDelta;
      #endregion

      #region High Band Low Noise and Front End Preamp bypass fEB compensation variables
      /// <summary>
      /// Same pair for the low-noise plus front-end route, written by row 2 of the bypass file.
      /// Unlike the preselected case, this route keeps its own delta.
      /// </summary>
      protected double m_highBandLowNoiseAndFrontEndPreampPreselBypassSystemGaininDB;
      protected double m_highBandLowNoiseAndFrontEndPreampPreselBypassSysGainAifPathGainDelta;
      #endregion

      #region Multi Band Low Noise preamp preselector bypass variables
      /// <summary>
      /// Multi-band IF bypass gains from rows 3 and 4 of the bypass file; no delta is recorded for
      /// them.
      /// </summary>
      protected double m_MBIF_highBandLowNoisePreampPreselBypassSystemGaininDB;
      protected double m_MBIF_highBandLowNoiseAndFrontEndPreampPreselBypassSystemGaininDB;
      #endregion

      #region WideBand Low noisable IF preamp preselector bypass variables
      /// <summary>
      /// Wide-band IF bypass gains from rows 5 and 6 of the bypass file.
      /// </summary>
      protected double m_WBIF_highBandLowNoisePreampPreselBypassSystemGaininDB;
      protected double m_WBIF_highBandLowNoiseAndFrontEndPreampPreselBypassSystemGaininDB;
      #endregion

      #region Dual Wide Band IF using External Mixer low noise preamp variables
      /// <summary>
      /// Dual wide-band IF bypass gains from rows 7 and 8 of the bypass file.
      /// </summary>
      protected double m_DualWBIF_highBandLowNoisePreampPreselBypassSystemGaininDB;
      protected double m_DualWBIF_highBandLowNoiseAndFrontEndPreampPreselBypassSystemGaininDB;
      #endregion

      /// <summary>
      /// Calls the base Bind first, then attaches one handler per cal file. A file that is missing
      /// or not a BasicCalFile gets no handler, so its fields keep the values Init gave them.
      /// </summary>
      public override void Bind(HardwareManager hwMgr)
      {
          base.Bind(hwMgr);

          CalFile lnPathSysGain = AlignDataFactory.Instance.GetCalFile("LowNoisePreampPathSystemGain") as CalFile;
          if (lnPathSysGain != null)
          {
              lnPathSysGain.ItemChanged += new CalFile.ItemChangedEventHandler(LowNoisePreampPathSystemGainRowChanged);
          }

          lnPathSysGain = AlignDataFactory.Instance.GetCalFile("LowNoisePreampPreselBypassSystemGain") as CalFile;
          if (lnPathSysGain != null)
          {
              lnPathSysGain.ItemChanged += new CalFile.ItemChangedEventHandler(LowNoisePreampPreselBypassPathSystemGainRowChanged);
          }

          lnPathSysGain = AlignDataFactory.Instance.GetCalFile("RFPreselLowBandLowNoisePreampSystemGain") as CalFile;
          if (lnPathSysGain != null)
          {
              lnPathSysGain.ItemChanged += new CalFile.ItemChangedEventHandler(RFPreselLowBandLowNoisePreampPathSystemGainRowChanged);
          }

          // The as cast leaves the field null instead of throwing when the hardware is absent or
          // of another type.
          m_lowNoiseInputSwitch = hwMgr.GetHardware("LowNoiseInputSwitch") as LowNoiseInputSwitch;
      }

      /// <summary>
      /// Resets every stored gain and AIF delta to 0.0 dB and the three inherited gain temperatures
      /// to 25.0 C. Any values delivered by row-change events before this call are overwritten.
      /// </summary>
      public override void Init()
      {
         base.Init();
         m_tempLowBandLowNoisePreampSystGainInC      = 25.0;
         m_tempHighBandLowNoisePreampSystGainInC     = 25.0;
         m_tempHighBandLowNoisePreampPreselBypassSystGainInC = 25.0;
         m_LowBandLowNoisePreampSysGainAifPathGainDelta = 0.0;
         m_lowBandLowNoisePreampSystGainInDB         = 0.0;
         m_lowBandLowNoiseAndFrontEndPreampSystGainInDB = 0.0;
         m_highBandLowNoisePreampSystGainInDB        = 0.0;
         m_highBandLowNoiseAndFrontEndPreampSystGainInDB = 0.0;
         m_highBandLowNoisePreampSysGainAifPathGainDelta = 0.0;
         m_MBIF_lowBandLowNoisePreampSystGainInDB     = 0.0;
         m_MBIF_lowBandLowNoiseAndFrontEndPreampSystGainInDB = 0.0;
         m_MBIF_highBandLowNoisePreampSystGainInDB    = 0.0;
         m_MBIF_highBandLowNoiseAndFrontEndPreampSystGainInDB = 0.0;
         m_WBIF_lowBandLowNoisePreampSystGainInDB     = 0.0;
         m_WBIF_lowBandLowNoiseAndFrontEndPreampSystGainInDB = 0.0;
         m_WBIF_highBandLowNoisePreampSystGainInDB    = 0.0;
         m_WBIF_highBandLowNoiseAndFrontEndPreampSystGainInDB = 0.0;
         m_DualWBIF_lowBandLowNoisePreampSystGainInDB = 0.0;
         m_DualWBIF_lowBandLowNoiseAndFrontEndPreampSystGainInDB = 0.0;
         m_DualWBIF_highBandLowNoisePreampSystGainInDB = 0.0;
         m_DualWBIF_highBandLowNoiseAndFrontEndPreampSystGainInDB = 0.0;
         m_highBandLowNoisePreampPreselBypassSystemGaininDB = 0.0;
         m_highBandLowNoisePreampPreselBypassSysGainAifPathGainDelta = 0.0;
         m_highBandLowNoiseAndFrontEndPreampPreselBypassSystemGaininDB = 0.0;
         m_highBandLowNoiseAndFrontEndPreampPreselBypassSysGainAifPathGainDelta = 0.0;
         m_MBIF_highBandLowNoisePreampPreselBypassSystemGaininDB = 0.0;
         m_MBIF_highBandLowNoiseAndFrontEndPreampPreselBypassSystemGaininDB = 0.0;
         m_WBIF_highBandLowNoisePreampPreselBypassSystemGaininDB        = 0.0;
         m_WBIF_highBandLowNoiseAndFrontEndPreampPreselBypassSystemGaininDB            = 0.0;
         m_DualWBIF_highBandLowNoisePreampPreselBypassSystemGaininDB    = 0.0;
         m_DualWBIF_highBandLowNoiseAndFrontEndPreampPreselBypassSystemGaininDB     = 0.0;
      }

      #region Properties
      /// <summary>
      /// Read-only views of the inherited temperature fields, which SetupSystemGain copies into
      /// m_CurrentSystemGainTempInC.
      /// </summary>
      protected double TempLowBandLowNoiseSystGainInC
      {
         get
         {
            return m_tempLowBandLowNoisePreampSystGainInC; 
         }
      }
      protected double TempHighBandLowNoiseSystGainInC
      {
         get
         {
            return m_tempHighBandLowNoisePreampSystGainInC;
         }
      }
      protected double TempHighBandLowNoisePreselBypassSystGainInC
      {
          get
          {
              return m_tempHighBandLowNoisePreampPreselBypassSystGainInC;
          }
      }
      #endregion
      #region CalFile read and update methods
      /// <summary>
      /// Handler for LowNoisePreampPreselBypassSystemGain rows. Index 0, negative indices and
      /// indices above 8 change nothing, and rows 1 to 8 each overwrite one bypass field. For
      /// example, row 2 carrying -3.5 sets the low-noise plus front-end bypass gain to -3.5 dB and
      /// records the AIF delta current at that moment; rows 3 to 8 store only the value.
      /// </summary>
      protected void LowNoisePreampPreselBypassPathSystemGainRowChanged(object sender, CalFileChangedEventArgs e)
      {
          int index = e.Index;
          double value = e.Value;
          if (0 < index)
          {
              switch (index)
              {
                  case 1: // Case for High Band Low Noise Preamp: Ln Predelector bypass
                      m_highBandLowNoisePreampPreselBypassSystemGaininDB = value;
                      // Records the AIF path gain delta at the moment the gain arrives, so
                      // SetupSystemGain can return the gain together with the delta it was stored
                      // under.
                      m_highBandLowNoisePreampPreselBypassSysGainAifPathGainDelta = (double)this.m_CurrentAifPathGainDelta.Value;
                      break;
                  case 2: // Case for High Band Low Noise + Front End Preamp: Ln Predelector bypass
                      m_highBandLowNoiseAndFrontEndPreampPreselBypassSystemGaininDB = value;
                      m_highBandLowNoiseAndFrontEndPreampPreselBypassSysGainAifPathGainDelta = (double)this.m_CurrentAifPathGainDelta.Value;
                      break;
                  case 3: // Case for Multi-Band IF:High Band Low Noise Preamp system gain: PreselBypass
                      m_MBIF_highBandLowNoisePreampPreselBypassSystemGaininDB = value;
                      break;
                  case 4:// Case for Multi-Band IF: High Band Low Noise + Front End Preamp system gain: PreselBypass
                      m_MBIF_highBandLowNoiseAndFrontEndPreampPreselBypassSystemGaininDB = value;
                      break;
                  case 5: //Case for Wide Band IF:High Band Low Noise Preamp system gain: PreselBypass
                      m_WBIF_highBandLowNoisePreampPreselBypassSystemGaininDB = value;
                      break;
                  case 6: //Case for Wide Band IF: High Band Low Noise + Front End Preamp system gain: PreselBypass
                      m_WBIF_highBandLowNoiseAndFrontEndPreampPreselBypassSystemGaininDB = value;
                      break;
                  case 7: // Case for Dual Wide Band IF :High Band Low Noise Preamp system gain: PreselBypass
                      m_DualWBIF_highBandLowNoisePreampPreselBypassSystemGaininDB = value;
                      break;
                  case 8: // Case for Dual Wide Band IF IF:High Band Low Noise + Front End Preamp system gain:PreselBypass
                      m_DualWBIF_highBandLowNoiseAndFrontEndPreampPreselBypassSystemGaininDB = value;
                      break;
                  default:
                      break;
              }
          }
      }
      /// <summary>
      /// Handler for LowNoisePreampPathSystemGain. Rows 1 to 8 are low band and rows 9 to 16 are
      /// high band. Within each half the order is standard, multi-band, wide-band, dual wide-band,
      /// with odd rows for the low-noise preamp alone and even rows for low-noise plus front-end.
      /// Indices below 1 or above 16 change nothing.
      /// </summary>
      protected void LowNoisePreampPathSystemGainRowChanged(object sender, CalFileChangedEventArgs e)
      {          
          int index = e.Index;
          double value = e.Value;
          if (0 < index)
          {
              switch (index)
              {
                  case 1: // Case for Low Band Low Noise Preamp
                      m_lowBandLowNoisePreampSystGainInDB = value;
                      m_LowBandLowNoisePreampSysGainAifPathGainDelta = (double) this.m_CurrentAifPathGainDelta.Value;
                      break;
                  case 2: // Case for Low Band Low Noise + Front End Preamp 
                      m_lowBandLowNoiseAndFrontEndPreampSystGainInDB = value;
                      m_LowBandLowNoisePreampSysGainAifPathGainDelta = (double)this.m_CurrentAifPathGainDelta.Value;
                      break;
                  case 3: // Case for Multi-Band IF:Low Band Low Noise Preamp system gain
                      m_MBIF_lowBandLowNoisePreampSystGainInDB = value;
                      break;
                  case 4: // Case for Multi-Band IF: Low Band Low Noise + Front End Preamp system gain
                      m_MBIF_lowBandLowNoiseAndFrontEndPreampSystGainInDB = value;
                      break;
                  case 5: // Case for Wide Band IF: Low Band Low Noise Preamp system gain
                      m_WBIF_lowBandLowNoisePreampSystGainInDB = value;
                      break;
                  case 6: // Case for Wide Band IF: Low Band Low Noise + Front End Preamp system gain
                      m_WBIF_lowBandLowNoiseAndFrontEndPreampSystGainInDB = value;
                      break;
                  case 7: // Case for Dual Wide Band IF : Low Band Low Noise Preamp system gain
                      m_DualWBIF_lowBandLowNoisePreampSystGainInDB = value;
                      break;
                  case 8: // Case for Dual Wide Band IF : Low Band Low Noise + Front End Preamp system gain
                      m_DualWBIF_lowBandLowNoiseAndFrontEndPreampSystGainInDB = value;
                      break;
                  case 9: // Case for High Band Low Noise Preamp
                      m_highBandLowNoisePreampSystGainInDB = value;
                      m_highBandLowNoisePreampSysGainAifPathGainDelta = (double)this.m_CurrentAifPathGainDelta.Value;
                      break;
                  case 10: // Case for High Band Low Noise + Front End Preamp 
                      m_highBandLowNoiseAndFrontEndPreampSystGainInDB = value;
                      m_highBandLowNoisePreampSysGainAifPathGainDelta = (double)this.m_CurrentAifPathGainDelta.Value;
                      break;
                  case 11: // Case for Multi-Band IF:High Band Low Noise Preamp system gain
                      m_MBIF_highBandLowNoisePreampSystGainInDB = value;
                      break;
                  case 12: // Case for Multi-Band IF: High Band Low Noise + Front End Preamp system gain
                      m_MBIF_highBandLowNoiseAndFrontEndPreampSystGainInDB = value;
                      break;
                  case 13: // Case for Wide Band IF: High Band Low Noise Preamp system gain
                      m_WBIF_highBandLowNoisePreampSystGainInDB = value;
                      break;
                  case 14: // Case for Wide Band IF: High Band Low Noise + Front End Preamp system gain
                      m_WBIF_highBandLowNoiseAndFrontEndPreampSystGainInDB = value;
                      break;
                  case 15: // Case for Dual Wide Band IF : High Band Low Noise Preamp system gain
                      m_DualWBIF_highBandLowNoisePreampSystGainInDB = value;
                      break;
                  case 16: // Case for Dual Wide Band IF : High Band Low Noise + Front End Preamp system gain
                      m_DualWBIF_highBandLowNoiseAndFrontEndPreampSystGainInDB = value;
                      break;
                  default:
                      break;
              }
          }
      }
      /// <summary>
      /// Handler for RFPreselLowBandLowNoisePreampSystemGain. Rows 1, 2 and 3 write the same
      /// low-band fields as rows 1, 3 and 5 of LowNoisePreampPathSystemGain, so whichever file's
      /// event fires last decides the stored value. Other indices are ignored.
      /// </summary>
      protected void RFPreselLowBandLowNoisePreampPathSystemGainRowChanged(object sender, CalFileChangedEventArgs e)
      {
          int index = e.Index;
          double value = e.Value;
          if (0 < index)
          {
              switch (index)
              {
                  case 1: // Case for Low Band Low Noise Preamp
                      m_lowBandLowNoisePreampSystGainInDB = value;
                      m_LowBandLowNoisePreampSysGainAifPathGainDelta = (double)this.m_CurrentAifPathGainDelta.Value;
                      break;
                  case 2: // Case for Multi-Band IF:Low Band Low Noise Preamp system gain
                      m_MBIF_lowBandLowNoisePreampSystGainInDB = value;
                      break;
                  case 3: // Case for Wide Band IF: Low Band Low Noise Preamp system gain
                      m_WBIF_lowBandLowNoisePreampSystGainInDB = value;
                      break;
                  default:
                      break;
              }
          }
      }
      /// <summary>
      /// Picks the low-band low-noise preamp gain for the RF preselector path. Wide-band and
      /// multi-band IF get their own fields. Every other IF type, including any not named here,
      /// falls through default to the standard field.
      /// </summary>
      protected double RFPreselLowBandLowNoisePreampSystemGainInDB(IFTypes ifType)
      {
          switch (ifType)
          {
              case IFTypes.WideBand:
                  return m_WBIF_lowBandLowNoisePreampSystGainInDB;
              case IFTypes.MultiBand:
                  return m_MBIF_lowBandLowNoisePreampSystGainInDB;
              case IFTypes.DualWideBand:
              case IFTypes.Undefined:
              default:
                  return m_lowBandLowNoisePreampSystGainInDB;
          }
      }
      #endregion
      #region Compensation methods & handling

      /// <summary>
      /// Fills m_CurrentSystemGainInDB, m_CurrentSystemGainTempInC and
      /// m_CurrentSysGainAifPathGainDelta for the segment when either low-noise preamp route is
      /// selected. For instance, high band with the preselector bypassed, the low-noise preamp
      /// alone and wide-band IF gives the wide-band bypass gain, the bypass temperature and the
      /// row-1 bypass delta.
      /// </summary>
      protected override void SetupSystemGain(SweepSegmentInfo segment)
      {
         FESignalRoute.PreampRouteSelectEnum preampRouteSelection = m_FESignalRoute.PreampRoute;
         FESignalRoute.ElecAttenRouteSelectEnum elecAttenRouteSelection = m_FESignalRoute.ElecAttenRoute;
         // Without a preselector, the high band is treated as preselected.
         Preselector.PreselectorRouteSelectEnum preselectorState = Preselector.PreselectorRouteSelectEnum.Presel;
         if (m_Preselector != null)
         {
             preselectorState = m_Preselector.PreselectorRoute;
         }
         else
         {
             preselectorState = Preselector.PreselectorRouteSelectEnum.Presel;
         }

         if ((preampRouteSelection == FESignalRoute.PreampRouteSelectEnum.LowNoiseAndFrontEndPreamp) || (preampRouteSelection == FESignalRoute.PreampRouteSelectEnum.LowNoisePreamp))
         {
            // RFBand0 is the low band; every other mixer band takes the high-band branch below.
            if (m_FESignalRoute.MixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0)
            {
               if (preampRouteSelection == FESignalRoute.PreampRouteSelectEnum.LowNoisePreamp)
               {
                  m_CurrentSystemGainInDB               =  LowBandLowNoisePreamp(m_IFType);
                  m_CurrentSystemGainTempInC            =  TempLowBandLowNoiseSystGainInC;
                  m_CurrentSysGainAifPathGainDelta      =  m_LowBandLowNoisePreampSysGainAifPathGainDelta;
               }
               else if (preampRouteSelection == FESignalRoute.PreampRouteSelectEnum.LowNoiseAndFrontEndPreamp)
               {
                  m_CurrentSystemGainInDB               = LowBandLowNoiseAndFrontEndPreamp(m_IFType);
                  m_CurrentSystemGainTempInC            = TempLowBandLowNoiseSystGainInC;
                  m_CurrentSysGainAifPathGainDelta      = m_LowBandLowNoisePreampSysGainAifPathGainDelta;
               }
                
              // For a preselected RF low-band sweep with compensation on, the gain just chosen is
              // replaced by the RF preselector figure for the first RF preselector segment.
              // Temperature and delta stay as set above, and with no segments the table gain
              // stands.
              if ((m_RFPreselector != null) && (CompensationState)&& (m_RFPreselector.RFPreselectorRoute == RFPreselector.RFPreselectorRouteSelectEnum.Preselected))
               {
                  if (segment.RFPreselectorSegments.Count > 0)
                  {
                     bool preamp = false;
                     bool eAtten = false;
                     // Always true here, so GetRFPreselSystemGainInDBPerPath takes its low-noise
                     // branch.
                     bool lowNoisePreamp = true;

                     RFPreselectorSegment rfpreselSeg = (RFPreselectorSegment)segment.RFPreselectorSegments[0];

                     // Electronic attenuation takes precedence over the segment's preamp mode.
                     // When attenuation is in the route, preamp stays false even if the segment
                     // asks for the preamp.
                     if (elecAttenRouteSelection == FESignalRoute.ElecAttenRouteSelectEnum.ElecAtten)
                     {
                        eAtten = true;
                     }
                     else
                     {
                        if (rfpreselSeg.RFPreselPreampMode == true)
                        {
                           preamp = true;
                        }
                     }
          
                     m_CurrentSystemGainInDB = this.GetRFPreselSystemGainInDBPerPath(preamp, eAtten, lowNoisePreamp, rfpreselSeg.Band, this.m_IFType);
                  }
               }
            }
            else
            {
                // In the high band, the preselected and bypassed routes read separate gain,
                // temperature and delta fields.
                if (preselectorState == Preselector.PreselectorRouteSelectEnum.Presel)
                {
                    if (preampRouteSelection == FESignalRoute.PreampRouteSelectEnum.LowNoisePreamp)
                    {
                        m_CurrentSystemGainInDB = HiBandLowNoisePreamp(m_IFType);
                        m_CurrentSystemGainTempInC = TempHighBandLowNoiseSystGainInC;
                        m_CurrentSysGainAifPathGainDelta = m_highBandLowNoisePreampSysGainAifPathGainDelta;
                    }
                    else if(preampRouteSelection == FESignalRoute.PreampRouteSelectEnum.LowNoiseAndFrontEndPreamp)
                    {
                        m_CurrentSystemGainInDB = HiBandLowNoiseAndFrontEndPreamp(m_IFType);
                        m_CurrentSystemGainTempInC = TempHighBandLowNoiseSystGainInC;
                        m_CurrentSysGainAifPathGainDelta = m_highBandLowNoisePreampSysGainAifPathGainDelta;
                    }
                }
                else
                {
                    if (preampRouteSelection == FESignalRoute.PreampRouteSelectEnum.LowNoisePreamp)
                    {
                        m_CurrentSystemGainInDB = HiBandLowNoisePreampPreselBypass(m_IFType);
                        m_CurrentSystemGainTempInC = TempHighBandLowNoisePreselBypassSystGainInC;
                        m_CurrentSysGainAifPathGainDelta = m_highBandLowNoisePreampPreselBypassSysGainAifPathGainDelta;
                    }
                    else if (preampRouteSelection == FESignalRoute.PreampRouteSelectEnum.LowNoiseAndFrontEndPreamp)
                    {
                        m_CurrentSystemGainInDB = HihBandLowNoiseAndFrontEndPreampPreselBypass(m_IFType);
                        m_CurrentSystemGainTempInC = TempHighBandLowNoisePreselBypassSystGainInC;
                        m_CurrentSysGainAifPathGainDelta = m_highBandLowNoiseAndFrontEndPreampPreselBypassSysGainAifPathGainDelta;
                    }
                }
            }
         }
         else
         {
            // Any other preamp route is handled entirely by SAGainCompensator.
            base.SetupSystemGain(segment);
         } 
      }
      #region Routine to return the calFile value per IF type in High Band Low Noise Preamp Path
      /// <summary>
      /// Returns the high-band low-noise preamp bypass gain for an IF type. DualWideBand, Standard
      /// and Undefined share one field, and any IF value not listed returns 0.0.
      /// </summary>
      protected double HiBandLowNoisePreampPreselBypass(IFTypes ifType)
      {
          double tmpSystemGaindB = 0.0;
          switch (ifType)
          {
              case IFTypes.DualWideBand:
              case IFTypes.Standard:
              case IFTypes.Undefined:
                  tmpSystemGaindB = m_highBandLowNoisePreampPreselBypassSystemGaininDB;
                  break;
              case IFTypes.MultiBand:
                  tmpSystemGaindB = m_MBIF_highBandLowNoisePreampPreselBypassSystemGaininDB;
                  break;
              case IFTypes.WideBand:
                  tmpSystemGaindB = m_WBIF_highBandLowNoisePreampPreselBypassSystemGaininDB;
                  break;

          }        
          return tmpSystemGaindB;
      }
      #endregion

      #region Routine to return the calFile value per IF type in High Band Low Noise and Front End Preamp Path
      /// <summary>
      /// Same selection and 0.0 fallback, applied to the low-noise plus front-end bypass gains.
      /// </summary>
      protected double HihBandLowNoiseAndFrontEndPreampPreselBypass(IFTypes ifType)
      {
          double tmpSystemGaindB = 0.0;
          switch (ifType)
          {
              case IFTypes.DualWideBand:
              case IFTypes.Standard:
              case IFTypes.Undefined:
                  tmpSystemGaindB = m_highBandLowNoiseAndFrontEndPreampPreselBypassSystemGaininDB;
                  break;
              case IFTypes.MultiBand:
                  tmpSystemGaindB = m_MBIF_highBandLowNoiseAndFrontEndPreampPreselBypassSystemGaininDB;
                  break;
              case IFTypes.WideBand:
                  tmpSystemGaindB = m_WBIF_highBandLowNoiseAndFrontEndPreampPreselBypassSystemGaininDB;
                  break;
          }       
          return tmpSystemGaindB;
      }
      #endregion
      
      #region Routine to return the calFile value per IF type in Low Band Low Noise Preamp Path
      /// <summary>
      /// Low-band low-noise preamp gain per IF type, with the same grouping and 0.0 fallback as the
      /// bypass selectors. Unlike RFPreselLowBandLowNoisePreampSystemGainInDB, an unlisted IF type
      /// does not get the standard value.
      /// </summary>
      protected double LowBandLowNoisePreamp(IFTypes ifType)
      {
         double tmpSystemGaindB = 0.0;
         switch (ifType)
         {
            case IFTypes.DualWideBand:
            case IFTypes.Standard:
            case IFTypes.Undefined:
               tmpSystemGaindB = m_lowBandLowNoisePreampSystGainInDB;
               break;
            case IFTypes.MultiBand:
               tmpSystemGaindB = m_MBIF_lowBandLowNoisePreampSystGainInDB;
               break;
            case IFTypes.WideBand:
                tmpSystemGaindB = m_WBIF_lowBandLowNoisePreampSystGainInDB;
               break;

         }        
         return tmpSystemGaindB;
      }
      #endregion

      #region Routine to return the calFile value per IF type in High Band Low Noise Preamp Path
      /// <summary>
      /// High-band preselected low-noise preamp gain per IF type, grouped the same way.
      /// </summary>
      protected double HiBandLowNoisePreamp(IFTypes ifType)
      {
         double tmpSystemGaindB = 0.0;
         switch (ifType)
         {
            case IFTypes.DualWideBand:
            case IFTypes.Standard:
            case IFTypes.Undefined:
               tmpSystemGaindB = m_highBandLowNoisePreampSystGainInDB;
               break;
             case IFTypes.MultiBand:
               tmpSystemGaindB = m_MBIF_highBandLowNoisePreampSystGainInDB;
               break;
            case IFTypes.WideBand:
                tmpSystemGaindB = m_WBIF_highBandLowNoisePreampSystGainInDB;
               break;
         }        
         return tmpSystemGaindB;
      }
      #endregion

      #region Routine to return the calFile value per IF type in Low Band Low Noise and Front End Preamp Path
      /// <summary>
      /// Low-band low-noise plus front-end gain per IF type, grouped the same way.
      /// </summary>
      protected double LowBandLowNoiseAndFrontEndPreamp(IFTypes ifType)
      {
         double tmpSystemGaindB = 0.0;
         switch (ifType)
         {
            case IFTypes.DualWideBand:
            case IFTypes.Standard:
            case IFTypes.Undefined:
               tmpSystemGaindB = m_lowBandLowNoiseAndFrontEndPreampSystGainInDB;
               break;
             case IFTypes.MultiBand:
               tmpSystemGaindB = m_MBIF_lowBandLowNoiseAndFrontEndPreampSystGainInDB;
               break;
            case IFTypes.WideBand:
               tmpSystemGaindB = m_WBIF_lowBandLowNoiseAndFrontEndPreampSystGainInDB;
               break;
         }
         return tmpSystemGaindB;
      }
      #endregion

      #region Routine to return the calFile value per IF type in High Band Low Noise and Front End Preamp Path
      /// <summary>
      /// High-band preselected low-noise plus front-end gain per IF type, grouped the same way.
      /// </summary>
      protected double HiBandLowNoiseAndFrontEndPreamp(IFTypes ifType)
      {
         double tmpSystemGaindB = 0.0;
         switch (ifType)
         {
            case IFTypes.DualWideBand:
            case IFTypes.Standard:
            case IFTypes.Undefined:
               tmpSystemGaindB = m_highBandLowNoiseAndFrontEndPreampSystGainInDB;
               break;
             case IFTypes.MultiBand:
               tmpSystemGaindB = m_MBIF_highBandLowNoiseAndFrontEndPreampSystGainInDB;
               break;
            case IFTypes.WideBand:
               tmpSystemGaindB = m_WBIF_highBandLowNoiseAndFrontEndPreampSystGainInDB;
               break;
         }
         return tmpSystemGaindB;
      }
      #endregion

      /// <summary>
      /// Sums the switch's route gains. The low band counts only the low-noise preamp route gain,
      /// while other bands add the preamp route gain as well. With a preamp route gain of 10 and a
      /// low-noise route gain of 20, RFBand0 returns 20 and any other band 30. Requires Bind to
      /// have found a LowNoiseInputSwitch.
      /// </summary>
      protected override double GetPreampGain()
      {
         double defLnPreampGain = 0.0;
         if(m_FESignalRoute.MixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0)
         {
             defLnPreampGain += m_lowNoiseInputSwitch.LowNoisePreampRouteGain;
         }
         else
         {
             defLnPreampGain += m_lowNoiseInputSwitch.PreampRouteGain;
             defLnPreampGain += m_lowNoiseInputSwitch.LowNoisePreampRouteGain;
         }

         return defLnPreampGain;
      }


      /// <summary>
      /// With lowNoisePreamp true, adds a per-band filter delta, looked up by the band's enum name,
      /// to a base gain. If preamp is true, it uses the P1 table with the low-noise preamp gain.
      /// Otherwise, with electronic attenuation, it uses the EAtten P0 table with the inherited
      /// elec-atten gain; failing both, it uses the P0 table with the low-noise preamp gain. Preamp
      /// is tested first, so preamp and eAtten both true take the P1 path. For example, a P1 delta
      /// of 1.2 with a multi-band low-noise gain of -4.0 gives -2.8 dB.
      /// </summary>
      public override double GetRFPreselSystemGainInDBPerPath(bool preamp, bool eAtten, bool lowNoisePreamp, RFPresel_BandLockEnum rfpreselBand, IFTypes ifType)
      {
          double response = 0.0;
          double rfpreselAdjInDB = 0.0;

          if (lowNoisePreamp == true)
          {
              if (preamp == true)
              {
                  rfpreselAdjInDB = System.Convert.ToDouble(m_RFPFilterDeltaP1Ht[rfpreselBand.ToString()]);
                  response = this.RFPreselLowBandLowNoisePreampSystemGainInDB(ifType) + rfpreselAdjInDB;
              }
              else
              {
                  if (eAtten == true)
                  {
                      rfpreselAdjInDB = System.Convert.ToDouble(m_RFPFilterDeltaEAttenP0Ht[rfpreselBand.ToString()]);
                      // This branch ignores ifType, since the elec-atten gain is a single
                      // inherited value.
                      response = this.RFPreselLowBandElecAttenSystemGainInDB + rfpreselAdjInDB;
                  }
                  else
                  {
                      rfpreselAdjInDB = System.Convert.ToDouble(m_RFPFilterDeltaP0Ht[rfpreselBand.ToString()]);
                      response = this.RFPreselLowBandLowNoisePreampSystemGainInDB(ifType) + rfpreselAdjInDB;
                  }
              }
          }
          else
          {
              response = base.GetRFPreselSystemGainInDBPerPath(preamp, eAtten, lowNoisePreamp, rfpreselBand, ifType);
          }

          return response;
      }
      /// <summary>
      /// When the flatness config has the low-noise preamp enabled, returns the temperature
      /// recorded for the matching gain. Low band gives the low-band temperature. A high band with
      /// a preselector that is fitted but not in use gives the bypass temperature, and a selected
      /// or absent preselector gives the high-band temperature. Otherwise the base class answers.
      /// </summary>
      public override double GetTemperatureOfSystemGain(FlatnessSignalRouteConfig flatnessSignalPathConfig,MixFreqBandRouteSelectEnum band , bool preamp
                                                      , bool preselector, bool preselectorAbsent)
      {
          bool enalbeLNPreamp = flatnessSignalPathConfig.UlnpEnabled;

          double response = 0.0;
          if (enalbeLNPreamp == true)
          {

              if (band == MixFreqBandRouteSelectEnum.RFBand0) 
              {
                  response = m_tempLowBandLowNoisePreampSystGainInC;
              }
              else if (preselector == false && preselectorAbsent == false) //Preselector bypass.
              {
                  response = m_tempHighBandLowNoisePreampPreselBypassSystGainInC;
              }
              else
              {
                  response = m_tempHighBandLowNoisePreampSystGainInC;
              }
              
          }
          else
          {
              response = base.GetTemperatureOfSystemGain(flatnessSignalPathConfig, band, preamp, preselector, preselectorAbsent);
          }

          return response;

      }
      #endregion

   }
}
