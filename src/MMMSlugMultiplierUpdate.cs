namespace HADS
{
   using System;
   using System.IO;
   using Agilent.SAPhysics;

    /// <summary>
    /// Reprogram MMM slug multiplier.
    /// </summary>
    public class MMMSlugMultiplierUpdate : FPGAUpdate
    {
        public EepromLatch m_MultibootHeaderConfig;
        public EepromLatch m_DefaultImage;

        /// <summary>
        /// Constructor
        /// </summary>
        public MMMSlugMultiplierUpdate() : base()
        {
        }

        /// <summary>
        /// Bind JTAG, FPGA version, multiboot header and default image.
        /// </summary>
        /// <param name="hardwareManager">Hardware manager</param>
        public override void Bind(HardwareManager hardwareManager)
        {
            m_JTAGPort.Bind(hardwareManager);
            m_FPGAVersion.Bind(hardwareManager);
            m_MultibootHeaderConfig.Bind(hardwareManager);
            m_DefaultImage.Bind(hardwareManager);
        }

        /// <summary>
        /// Gets whether or not the assembly is programmable.
        /// </summary>
        /// <returns>
        /// True if FPGA is programmable, otherwise false.
        /// </returns>
        public override bool IsProgramable()
        {
            // Programmable only when a bound JTAG port exists; multiboot header and default image
            // writes check their own latches.
            bool programable = false;

            if (m_JTAGPort != null && m_JTAGPort.Bound)
            {
                programable = true;
            }

            return programable;
        }

        public override ushort ControlCodeVersion
        {
            get
            {
                // Reads 0 when the version latch is missing or unbound.
                ushort version = 0;

                if (m_FPGAVersion != null && m_FPGAVersion.Bound)
                {
                    m_FPGAVersion.Get(ref version);
                }

                return version;
            }
        }

        /// <summary>
        /// Updates the FPGA with a new assembly file.
        /// </summary>
        /// <param name="srcFile">The new assembly file.</param>
        public override void UpdateAssembly(string srcFile)
        {
            if (IsProgramable())
            {
                // File read errors are outside the try and reach the caller; errors from the
                // JTAG write are caught and rethrown to the caller.
                byte[] BitFileData = File.ReadAllBytes(srcFile);

                int BitFileLength = BitFileData.Length;

                try
                {
                    m_JTAGPort.Set(BitFileLength, BitFileData, 0);
                }
                catch(Exception ex)
                {
                    ex.Message.ToString();
                    throw;
                }
            }
        }

        /// <summary>
        /// Writes the whole file to the multiboot header EEPROM; nothing happens when that latch is
        /// missing or unbound.
        /// </summary>
        public void UpdateMultibootHeader(string srcFile)
        {
            if ((m_MultibootHeaderConfig != null) && m_MultibootHeaderConfig.Bound)
            {
                byte[] BitFileData = File.ReadAllBytes(srcFile);

                int BitFileLength = BitFileData.Length;

                try
                {
                    m_MultibootHeaderConfig.Set(BitFileLength, BitFileData, 0);
                }
                catch(Exception ex)
                {
                    ex.Message.ToString();
                    throw;
                }
            }
        }

        /// <summary>
        /// Same as the header write, but the file goes to the default image EEPROM.
        /// </summary>
        public void UpdateDefaultImage(string srcFile)
        {
            if ((m_DefaultImage != null) && m_DefaultImage.Bound)
            {
                byte[] BitFileData = File.ReadAllBytes(srcFile);

                int BitFileLength = BitFileData.Length;

                try
                {
                    m_DefaultImage.Set(BitFileLength, BitFileData, 0);
                }
                catch(Exception ex)
                {
                    ex.Message.ToString();
                    throw;
                }
            }
        }

        public override string UpdateFormat()
        {
            return ("bit");
        }
    }
}
