/*
 * Routes trigger output requests to one of up to four router devices looked up by name, and
 * records the last request for each output. The data type in a request picks the router for
 * trigger 1 and 2, while the PXI request always goes to the Toronado router. Each router reference
 * may be null after Bind, in which case the settings are not sent but the request is still
 * recorded. Bind must run before any Setup call, or every router is null.
 */
namespace HADS
{
    /// <summary>
	/// The TriggerOutManager class is used to configure the optional trigger output(s) through
	/// the Physics HALS layer, which interacts with the Front Panel and SCPI to make adjustments
	/// and then interacts with the Backus control layer to configure the specific trigger hardware.
	/// </summary>
    public class TriggerOutManager : LogicalMeasHW
    {
        /// <summary>
        /// These three objects live as long as the manager; Setup calls overwrite their contents
        /// with copyFrom and keep the same instances, so callers holding them see later changes.
        /// </summary>
        private TriggerOutConfig m_CurrentTrigger1OutConfig;
        private TriggerOutConfig m_CurrentTrigger2OutConfig;
        private TriggerOutConfig m_CurrentPxiTriggerOutConfig;

        /// <summary>
        /// Typed as the abstract router, so only the virtual members it defines can be set; on
        /// routers that don't override a member, the base no-op applies.
        /// </summary>
        private TriggerOutRouter ToronadoTriggerOutRouter;
        private TriggerOutRouter B2TriggerOutRouter;
        private TriggerOutRouter WBDIFTriggerOutRouter;
        private TriggerOutRouter T2TriggerOutRouter;
        public TriggerOutManager()
        {
            m_CurrentTrigger1OutConfig = new TriggerOutConfig();
            m_CurrentTrigger2OutConfig = new TriggerOutConfig();
            m_CurrentPxiTriggerOutConfig = new TriggerOutConfig();
        }

        public TriggerOutConfig CurrentTrigger1OutConfig
        {
            get {return (m_CurrentTrigger1OutConfig);}
        }
        public TriggerOutConfig CurrentTrigger2OutConfig
        {
            get { return (m_CurrentTrigger2OutConfig); }
        }
        public TriggerOutConfig CurrentPxiTriggerOutConfig
        {
            get { return (m_CurrentPxiTriggerOutConfig); }
        }

        //-------------------------------------------------------------------
        public override void Bind(HardwareManager hwMgr)
        {
            // Each lookup uses an as-cast, so an absent or mismatched device leaves that field
            // null.
            ToronadoTriggerOutRouter = hwMgr.GetHardware("ToronadoTriggerOutRouter") as TriggerOutRouter;
            B2TriggerOutRouter = hwMgr.GetHardware("B2TriggerOutRouter") as TriggerOutRouter;
            WBDIFTriggerOutRouter = hwMgr.GetHardware("FeldsparWBDIFTriggerOutRouter") as TriggerOutRouter;
            T2TriggerOutRouter = hwMgr.GetHardware("FeldsparT2TriggerOutRouter") as TriggerOutRouter;
        }

        public override bool ReBind(HardwareManager hardwareManager)
        {
            // Only the WBDIF router is looked up again; the other three keep their references from
            // Bind.
            WBDIFTriggerOutRouter = hardwareManager.GetHardware("FeldsparWBDIFTriggerOutRouter") as TriggerOutRouter;

            return base.ReBind(hardwareManager);   
        }
        //-------------------------------------------------------------------
        public override void Init()
        {

        }

        public void SetupTrigger1Out(TriggerOutConfig arg)
        {
            // arg must not be null, since its data type is read here before copyFrom's null check.
            // BBIQ goes to B2, WBIQ to WBDIF, IQPairs to T2 if present or else Toronado, and every
            // other type to Toronado.
            switch (arg.TriggerOutDataSetting)
            {
                case TriggerOutConfig.TriggerOutDataType.BBIQ:
                    if (B2TriggerOutRouter != null)
                    {
                        // Source is written before the output type and polarity on every router.
                        B2TriggerOutRouter.Trigger1Source = arg.TriggerSourceSetting;
                        B2TriggerOutRouter.Trigger1Out = arg.TriggerOutSetting;
                        B2TriggerOutRouter.Trigger1OutPolarity = arg.TriggerOutPolaritySetting;
                    }
                    break;

                case TriggerOutConfig.TriggerOutDataType.WBIQ:
                    if (WBDIFTriggerOutRouter != null)
                    {
                        WBDIFTriggerOutRouter.Trigger1Source = arg.TriggerSourceSetting;
                        WBDIFTriggerOutRouter.Trigger1Out = arg.TriggerOutSetting;
                        WBDIFTriggerOutRouter.Trigger1OutPolarity = arg.TriggerOutPolaritySetting;
                    }
                    break;

                case TriggerOutConfig.TriggerOutDataType.IQPairs:
                    // IQPairs prefers T2; Toronado is used only when T2 is null.
                    if (T2TriggerOutRouter != null)
                    {
                        T2TriggerOutRouter.Trigger1Source = arg.TriggerSourceSetting;
                        T2TriggerOutRouter.Trigger1Out = arg.TriggerOutSetting;
                        T2TriggerOutRouter.Trigger1OutPolarity = arg.TriggerOutPolaritySetting;
                    }
                    else if (ToronadoTriggerOutRouter != null)
                    {
                        ToronadoTriggerOutRouter.Trigger1Source = arg.TriggerSourceSetting;
                        ToronadoTriggerOutRouter.Trigger1Out = arg.TriggerOutSetting;
                        ToronadoTriggerOutRouter.Trigger1OutPolarity = arg.TriggerOutPolaritySetting;
                    }
                    break;

                // FreqCount and ListSequence have no case of their own, so they also fall to
                // Toronado.
                case TriggerOutConfig.TriggerOutDataType.SweptBuckets:
                default:
                    if (ToronadoTriggerOutRouter != null)
                    {
                        ToronadoTriggerOutRouter.Trigger1Source = arg.TriggerSourceSetting;
                        ToronadoTriggerOutRouter.Trigger1Out = arg.TriggerOutSetting;
                        ToronadoTriggerOutRouter.Trigger1OutPolarity = arg.TriggerOutPolaritySetting;
                    }
                    break;
            }
            // Recorded even when no router took the settings.
            m_CurrentTrigger1OutConfig.copyFrom(arg);
        }

        /// <summary>
        /// Same routing as SetupTrigger1Out, applied to the trigger 2 members.
        /// </summary>
        public void SetupTrigger2Out(TriggerOutConfig arg)
        {
            switch (arg.TriggerOutDataSetting)
            {
                case TriggerOutConfig.TriggerOutDataType.BBIQ:
                    if (B2TriggerOutRouter != null)
                    {
                        B2TriggerOutRouter.Trigger2Source = arg.TriggerSourceSetting;
                        B2TriggerOutRouter.Trigger2Out = arg.TriggerOutSetting;
                        B2TriggerOutRouter.Trigger2OutPolarity = arg.TriggerOutPolaritySetting;
                    }
                    break;

                case TriggerOutConfig.TriggerOutDataType.WBIQ:
                    if (WBDIFTriggerOutRouter != null)
                    {
                        WBDIFTriggerOutRouter.Trigger2Source = arg.TriggerSourceSetting;
                        WBDIFTriggerOutRouter.Trigger2Out = arg.TriggerOutSetting;
                        WBDIFTriggerOutRouter.Trigger2OutPolarity = arg.TriggerOutPolaritySetting;
                    }
                    break;

                case TriggerOutConfig.TriggerOutDataType.IQPairs:
                    if (T2TriggerOutRouter != null)
                    {
                        T2TriggerOutRouter.Trigger2Source = arg.TriggerSourceSetting;
                        T2TriggerOutRouter.Trigger2Out = arg.TriggerOutSetting;
                        T2TriggerOutRouter.Trigger2OutPolarity = arg.TriggerOutPolaritySetting;
                    }
                    else if (ToronadoTriggerOutRouter != null)
                    {
                        ToronadoTriggerOutRouter.Trigger2Source = arg.TriggerSourceSetting;
                        ToronadoTriggerOutRouter.Trigger2Out = arg.TriggerOutSetting;
                        ToronadoTriggerOutRouter.Trigger2OutPolarity = arg.TriggerOutPolaritySetting;
                    }
                    break;

                case TriggerOutConfig.TriggerOutDataType.SweptBuckets:
                default:
                    if (ToronadoTriggerOutRouter != null)
                    {
                        ToronadoTriggerOutRouter.Trigger2Source = arg.TriggerSourceSetting;
                        ToronadoTriggerOutRouter.Trigger2Out = arg.TriggerOutSetting;
                        ToronadoTriggerOutRouter.Trigger2OutPolarity = arg.TriggerOutPolaritySetting;
                    }
                    break;
            }
            m_CurrentTrigger2OutConfig.copyFrom(arg);
        }

        public void SetupPxiTriggerOut(TriggerOutConfig arg)
        {
            if (ToronadoTriggerOutRouter != null)
            {
                // The output type is written first so the enable it sets is in place when the
                // index write below recomputes the PXI enable; the Toronado router ignores all
                // three while PXI is unsupported.
                ToronadoTriggerOutRouter.PxiTriggerOut = arg.TriggerOutSetting;
                ToronadoTriggerOutRouter.PxiTriggerOutPolarity = arg.TriggerOutPolaritySetting;
                ToronadoTriggerOutRouter.PxiTriggerOutMux = arg.PxiTriggerOutputIndex;
            }
            // Recorded whether or not the Toronado router exists.
            m_CurrentPxiTriggerOutConfig.copyFrom(arg);
        }
    }
}
