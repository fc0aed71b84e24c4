/*
 * Relays integer-typed events with an object payload to every handler subscribed on the shared
 * Instance. A per-object filter can turn single event types off. Types never added to the filter
 * always pass.
 */
using System.Collections.Generic;

namespace OLP_CommBase
{
    public class EventHandle
    {
        public delegate void delegate_Event(int eType, object data);

        public event delegate_Event InvokeEvent;

        private Dictionary<int, bool> m_FilterEventList { get; set; }

        private static EventHandle m_Instance { get; set; }

        public static EventHandle Instance
        {
            get 
            { 
                // The instance is created lazily and without a lock.
                if(m_Instance == null)
                {
                    m_Instance = new EventHandle();
                }
                return m_Instance; 
            }
        }

        public EventHandle()
        {
            m_FilterEventList = new Dictionary<int, bool>();
        }

        public void Invoke(int eType, object data)
        {
            // Only an entry set to false blocks a type. A missing entry or an entry set to true
            // lets it through.
            if (m_FilterEventList.ContainsKey(eType) && (!m_FilterEventList[eType]))
            {
                return;
            }

            // Handlers always come from the shared Instance, even when Invoke runs on another
            // object, while the filter checked above belongs to the object that was called.
            if (Instance.InvokeEvent != null)
            {
                Instance.InvokeEvent(eType, data);
            }
        }

        /// <summary>
        /// Adding or overwriting an entry both work, so calling this again for the same type just
        /// changes its setting.
        /// </summary>
        public void SetFilterEvent(int eType, bool enable)
        {
            if (m_FilterEventList.ContainsKey(eType))
            {
                m_FilterEventList[eType] = enable;
            }
            else
            {
                m_FilterEventList.Add(eType, enable);
            }
        }

        public void ClearFilterEvent()
        {
            m_FilterEventList.Clear();
        }
    }
}
