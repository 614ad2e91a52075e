/*
 * A named first-in-first-out queue of arbitrary objects that several threads can share, with every
 * list access held under one lock. Producers append with PushMsg and consumers take the oldest
 * entry with PopMsg, which hands it back through a ref parameter. Dispose empties and drops the
 * list and sets the exiting flag, and Initialize builds a fresh empty list.
 */
using System;
using System.Collections.Generic;
using USBInterface;


namespace USBInterface
{
    public class MsgQueue :IDisposable
    {
        private List<Object> m_msgList;
        private object m_syncQueueObj = new object();
        private string m_queueName = string.Empty;
        private bool m_bExiting;

        private object m_syncExitObj = new object();
        /// <summary>
        /// Guarded by its own lock object, separate from the list lock, so Dispose can set it while
        /// already holding m_syncQueueObj.
        /// </summary>
        private bool Exiting
        {
            get
            {
                bool bRet;
                lock (m_syncExitObj)
                {
                    bRet = m_bExiting;
                }
                return bRet;
            }
            set
            {
                lock (m_syncExitObj)
                {
                    m_bExiting = value;
                }
            }
        }

        public MsgQueue(string name)
        {
            m_queueName = name;
            Initialize();
        }

        ~MsgQueue()
        {

        }

        public void Initialize()
        {
            m_msgList = new List<Object>();
            Exiting = false;
        }

        public int Count()
        {
            int iRet = -1;
            lock (m_syncQueueObj)
            {
                iRet = m_msgList.Count;
            }
            return iRet;
        }

        /// <summary>
        /// After Dispose the list is null, so the message is silently dropped; any exception is
        /// swallowed.
        /// </summary>
        public void PushMsg(Object msg)
        {
            try
            {
                lock (m_syncQueueObj)
                {
                    if (m_msgList != null)
                    {
                        m_msgList.Add(msg);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Taking index 0 returns messages in push order; on an empty queue the indexer throws, the
        /// catch swallows it, and msg keeps whatever value the caller passed in.
        /// </summary>
        public void PopMsg(ref Object msg)
        {
            try
            {
                lock (m_syncQueueObj)
                {
                    msg = m_msgList[0];
                    m_msgList.RemoveAt(0);
                }
            }
            catch (Exception)
            {

            }
        }

        #region IDisposable Members
        public void Dispose()
        {
            try
            {
                lock (m_syncQueueObj)
                {
                    if (m_msgList != null)
                    {
                        m_msgList.Clear();
                        // Nulling the list is what turns later PushMsg calls into no-ops until
                        // Initialize runs.
                        m_msgList = null;
                    }
                    Exiting = true;
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion  IDisposable    Members
    }
}
