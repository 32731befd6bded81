/*
 * Process-wide registry of USB device information tables, each keyed by an object the caller
 * chooses and reached through a lazily created singleton. Instance uses double-checked locking on
 * a volatile field, so only one instance is built even under concurrent first access. Add, remove
 * and snapshot all lock on one static object, so they run one at a time across threads. The
 * snapshot hands out copies of the stored tables rather than the tables themselves.
 */
using System;
using System.Collections;

namespace HADS
{
    /// <summary>
    /// Usb Devices Info class.
    /// </summary>
    public class UsbDevicesContainer
    {
        #region init and singleton methods

        private UsbDevicesContainer()
        {
            m_Devices = new Hashtable();
        }
        // singleton accessor    
        public static UsbDevicesContainer Instance
        {
            get
            {
                // The unlocked first check skips locking once the instance exists; the second
                // check inside the lock stops two threads from both constructing it.
                if (m_Instance == null)
                {
                    lock (m_SyncRoot)
                    {
                        if (m_Instance == null)
                        {
                            m_Instance = new UsbDevicesContainer();
                        }
                    }
                }
                return m_Instance;
            }
        }

        #endregion

        #region public methods

        public void AddUsbDevicesInfo(object key, Hashtable deviceInfo)
        {
            lock (m_UsbDevicesLock)
            {
                // Null keys and keys already present are ignored without error, so the first table
                // stored for a key stays until it is removed. A null deviceInfo can be stored, but
                // GetUsbDevicesInfo skips it.
                if (key != null && m_Devices.ContainsKey(key) == false)
                {
                    m_Devices.Add(key, deviceInfo);
                }
            }
        }

        public void RemoveUsbDevicesInfo(object key)
        {
            lock (m_UsbDevicesLock)
            {
                // Removing an unknown or null key does nothing.
                if (key != null && m_Devices.ContainsKey(key) == true)
                {
                    m_Devices.Remove(key);
                }
            }
        }

        public Hashtable[] GetUsbDevicesInfo()
        {
            int count = 0;

            lock (m_UsbDevicesLock)
            {
                // The array is sized to all stored entries, but null or empty ones are skipped,
                // which leaves null slots at the end. For example, three entries with one empty
                // give two tables followed by one null.
                Hashtable[] deviceInfo = new Hashtable[m_Devices.Count];
                foreach (Hashtable entry in m_Devices.Values)
                {
                    if (entry != null && entry.Count > 0)
                    {
                        // Hashtable.Clone is a shallow copy, so callers can add or remove keys
                        // without touching the registry, but the values inside are still shared.
                        deviceInfo[count] = entry.Clone() as Hashtable;
                        count++;
                    }
                }
                return deviceInfo;
            }

        }
        #endregion

        #region private members

        private static volatile UsbDevicesContainer m_Instance;
        private static object m_SyncRoot = new Object();
        private static object m_UsbDevicesLock = new object();
        private Hashtable m_Devices;
        #endregion

    }

}
