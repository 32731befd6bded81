/*
 * Lets a caller hold a DriverPort exclusively inside a using block. Each constructor takes the
 * port's mutex and, depending on the overload, also installs an abort handler and one kind of
 * overlap info. It records what it installed in m_thisContext. Dispose reads that record, sets
 * each installed item back to null and releases the mutex last. The context has to be disposed on
 * the thread that created it, because that thread holds the mutex.
 */
using System;
using Agilent.CommonBaseband.HWControl;

namespace HADS
{
    /// <summary>
    /// This class is used for synchronizing a DriverPort's mutex, AbortHandler, and overlap, if any
    /// </summary>
    public class DriverPortContext : IDisposable
    {
        private enum ContextType{locked, setAbortHandler, setReadOverlap, setWriteOverlap, setEventOverlap};

        public enum OverlapType { writeOverlap, readOverlap, eventOverlap };
        
        private DriverPort m_port;
        private ContextType m_thisContext;
        private bool m_disposed = false;
        
        public DriverPortContext(DriverPort portIn)
        {
            m_port = portIn;
            m_thisContext = ContextType.locked;
            // Port calls made inside the context take the same mutex again from this thread, so
            // they go ahead while other threads wait.
            m_port.Mutex.WaitOne();
        }

        public DriverPortContext(DriverPort portIn, Agilent.Physics.AbortHandler abortIn)
        {
            m_port = portIn;
            m_thisContext = ContextType.setAbortHandler;
            m_port.Mutex.WaitOne();
            m_port.SetAbortHandler(abortIn);
        }

        public DriverPortContext(DriverPort portIn, Agilent.Physics.AbortHandler abortIn, HwMgr.OverlapInfoBase overlapIn, OverlapType which)
        {
            m_port = portIn;
            m_port.Mutex.WaitOne();
            m_port.SetAbortHandler(abortIn);
            // Each context installs only one overlap kind. A value outside the three cases
            // installs none and leaves m_thisContext at its default, locked, so Dispose then only
            // releases the mutex.
            switch (which)
            {
                case OverlapType.writeOverlap:
                    m_thisContext = ContextType.setWriteOverlap;
                    m_port.SetWriteOverlapInfo(overlapIn);
                    break;
                case OverlapType.readOverlap:
                    m_thisContext = ContextType.setReadOverlap;
                    m_port.SetReadOverlapInfo(overlapIn);
                    break;
                case OverlapType.eventOverlap:
                    m_thisContext = ContextType.setEventOverlap;
                    m_port.SetEventOverlapInfo(overlapIn);
                    break;
            }
        }

        public void Dispose()
        {
            // The flag turns a second Dispose into a no-op, so the mutex is released once per
            // acquisition.
            if (!this.m_disposed)
            {
                Dispose(true);
                System.GC.SuppressFinalize(this);
                m_disposed = true;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Abort handler and overlap info are cleared before the release, so the next
                // thread that acquires the port does not run with this context's settings.
                switch (this.m_thisContext)
                {
                    case ContextType.setWriteOverlap:
                        m_port.SetAbortHandler(null);
                        m_port.SetWriteOverlapInfo(null); 
                        m_port.Mutex.ReleaseMutex(); 
                        break;
                    case ContextType.setReadOverlap:
                        m_port.SetAbortHandler(null);
                        m_port.SetReadOverlapInfo(null); 
                        m_port.Mutex.ReleaseMutex(); 
                        break;
                    case ContextType.setEventOverlap:
                        m_port.SetAbortHandler(null);
                        m_port.SetEventOverlapInfo(null);
                        m_port.Mutex.ReleaseMutex();
                        break;
                    case ContextType.setAbortHandler:
                        m_port.SetAbortHandler(null);
                        m_port.Mutex.ReleaseMutex(); 
                        break;
                    case ContextType.locked:
                        m_port.Mutex.ReleaseMutex();
                        break;
            }
            }
        }
    }

}
