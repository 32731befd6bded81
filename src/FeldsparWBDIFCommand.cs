/*
 * Runs a shell command on a board in two stages. The command is written to a "hostShell-control"
 * channel on the device path, the reply names an output channel, and the first line read from that
 * channel is returned. If the control channel fails to open, construction still succeeds and
 * Execute returns null.
 */
using System;
using System.Text;

namespace HADS
{
    public class FeldsparWBDIFCommand : IDisposable
    {
        private FeldsparWBDIFIoChannel m_Channel = null;
        private string m_PathName;
        private bool m_Disposed = false;

        public FeldsparWBDIFCommand(string pathName)
        {
            m_PathName = pathName;

            try
            {
                m_Channel = new FeldsparWBDIFIoChannel(pathName, "hostShell-control");
            }
            catch
            {
                m_Channel = null;
            }
        }

        ~FeldsparWBDIFCommand() { Dispose(false); }

        public void Dispose(bool disposing)
        {
            if (!m_Disposed)
            {
                // The finalizer passes false, which only sets the flag; the channel is disposed
                // only through Dispose().
                if (disposing)
                {
                    if (m_Channel != null)
                    {
                        m_Channel.Dispose();
                    }
                }

                m_Disposed = true;
            }
        }

        // Called by the client.
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        public string Execute(string command)
        {
            byte[] cmd = Encoding.ASCII.GetBytes("open " + command);
            // A line feed followed by a null byte ends the command so the shell runs it.
            byte[] crnl = new byte[2] { 10, 0 };    // write line feed | null to run command
            byte[] response = new byte[128];        // container, 128 characters or less
            
            if (m_Channel != null)
            {
                // send command
                m_Channel.Write(cmd, 0, cmd.Length);
                m_Channel.Write(crnl, 0, crnl.Length);
                m_Channel.Flush();

                // read output channel name.
                if (m_Channel.Read(response, 0, response.Length) > 0)
                {
                    // Each reply needs a line feed within its first 128 bytes; otherwise IndexOf
                    // returns -1 and GetString throws.
                    int charCount = Array.IndexOf(response, (byte)10);                          // length is position of line feed
                    string outputPath = Encoding.ASCII.GetString(response, 0, charCount);       // channel name to open
                    
                    // The output channel is opened on the same device path and disposed after one
                    // read.
                    using (FeldsparWBDIFIoChannel outputChannel
                                              = new FeldsparWBDIFIoChannel(m_PathName, outputPath))
                    {
                        if (outputChannel.Read(response, 0, 128) > 0)
                        {
                            // return command results.
                            charCount = Array.IndexOf(response, (byte)10);
                            return Encoding.ASCII.GetString(response, 0, charCount);               // command result
                        }
                    }
                }
            }

            return null;
        }
    }
}
