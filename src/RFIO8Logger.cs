/*
 * Writes messages both to PhysicsTrace and to a text file, holding one lock object so that
 * concurrent calls do not interleave. CreateLog picks the file and writes a timestamped header,
 * either truncating the file or appending to it. Write appends one line per message. Every failure
 * is traced and swallowed, so logging never throws to the caller.
 */
using System;
using System.IO;
using System.Threading;
using Agilent.Physics.Logging;

namespace HADS
{
    public class RFIO8Logger
    {
        private string m_filename;
        private object m_SyncObject;

        public RFIO8Logger()
        {
            m_SyncObject = new object();
            // This default file is used until CreateLog replaces it.
            m_filename = @"e:\log.txt";
        }

        public void Write(string message, System.Diagnostics.TraceEventType traceLevel)
        {
            // The trace call and the file write run under the same lock, so a message's two
            // outputs stay together and file writes are serialized.
            Monitor.Enter(m_SyncObject);
            try
            {
                PhysicsTrace.Trace(traceLevel, message);

                WriteLog(message, true);
            }
            catch (Exception ex)
            {
                PhysicsTrace.TraceException("RFIO8Logger:Write", ex);
            }
            finally
            {
                Monitor.Exit(m_SyncObject);
            }
        }

        public void CreateLog(string fullnameAndPath, bool append)
        {
            Monitor.Enter(m_SyncObject);
            try
            {
                m_filename = fullnameAndPath;
                // With append false the StreamWriter truncates the file, so this header becomes
                // its first line.
                WriteLog(String.Format("Log at: {0}", DateTime.Now.ToString()), append);
            }
            catch (Exception ex)
            {
                PhysicsTrace.TraceException("RFIO8Logger:CreateLog", ex);
            }
            finally
            {
                Monitor.Exit(m_SyncObject);
            }
        }

        private void WriteLog(string message, bool append)
        {
            StreamWriter sw = null;
            try
            {
                // The file is opened and closed for every message, so no handle is held between
                // calls and each line is flushed before the next one.
                sw = new StreamWriter(m_filename, append);
                sw.WriteLine(message);
                sw.Flush();

            }
            catch (Exception ex)
            {
                PhysicsTrace.TraceException("RFIO8Logger:WriteLog", ex);
            }
            finally
            {
                if (sw != null)
                    sw.Close();
            }
        }

    }
}
