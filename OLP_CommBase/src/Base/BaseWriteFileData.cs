using OLP_CommBase.Interface;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace OLP_CommBase.Base
{
    /// <summary>
    /// Base for background file writers. Data is grouped per file path, and a subclass's
    /// WriteFileData decides how each queue is written out.
    /// </summary>
    public abstract class BaseWriteFileData<T> : ICommWriteFile<T>
    {
        public BaseWriteFileData()
        {
            m_IsRunning = false;
            m_FileSuffix = "csv";
            m_RecvDataList = new Dictionary<string, ConcurrentQueue<T>>();
            m_CacheDataList = new Dictionary<string, ConcurrentQueue<T>>();
        }

        private Dictionary<string, ConcurrentQueue<T>> m_RecvDataList { get; set; }
        
        private Dictionary<string, ConcurrentQueue<T>> m_CacheDataList { get; set; }

        private Thread m_WriteFileThread { get; set; }

        private bool m_IsRunning { get; set; }

        protected string m_FileSuffix { get; set; }

        static object lockObj = new object();

        static object cacheLockObj = new object();

        protected abstract void WriteFileData(Dictionary<string, ConcurrentQueue<T>> dataList);

        public void SetFileSuffix(string extension)
        {
            if (m_FileSuffix != extension)
            {
                m_FileSuffix = extension;
            }
        }

        public void AddDataToFile(string filePath, T data)
        {
            if (string.IsNullOrEmpty(filePath) || data == null)
            {
                return;
            }

            try
            {
                // TryEnter never waits for the writer's pass over the receive dictionary. When the
                // lock is held, data goes to the cache dictionary, which the writer drains first
                // on its next pass; the cache has a lock of its own, which the writer holds while
                // it writes the cache.
                if (Monitor.TryEnter(lockObj))
                {
                    if (m_RecvDataList.ContainsKey(filePath))
                    {
                        m_RecvDataList[filePath].Enqueue(data);
                    }
                    else
                    {
                        ConcurrentQueue<T> messageList = new ConcurrentQueue<T>();
                        messageList.Enqueue(data);
                        m_RecvDataList.Add(filePath, messageList);
                    }
                    // Exit runs only after a successful TryEnter. If Enqueue or Add throws, the
                    // catch below does not release the lock.
                    Monitor.Exit(lockObj);
                }//if (Monitor.TryEnter(lockObj))
                else
                {
                    lock (cacheLockObj)
                    {
                        if (m_CacheDataList.ContainsKey(filePath))
                        {
                            m_CacheDataList[filePath].Enqueue(data);
                        }
                        else
                        {
                            ConcurrentQueue<T> messageList = new ConcurrentQueue<T>();
                            messageList.Enqueue(data);
                            m_CacheDataList.Add(filePath, messageList);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Failures are logged through Log, which itself queues onto a writer, so an error
                // here produces another AddDataToFile call.
                Log.Error("WriteFile：" + ex.Message);
            }
        }

        public virtual void Start()
        {
            if (m_IsRunning)
            {
                return;
            }

            // The flag is set before the thread starts, so a second Start call returns early and
            // never creates a second writer thread.
            m_IsRunning = true;
            lock (lockObj)
            {
                m_RecvDataList.Clear();
            }
            lock (cacheLockObj)
            {
                m_CacheDataList.Clear();
            }
            m_WriteFileThread = new Thread(BeginDataProc);
            m_WriteFileThread.IsBackground = true;
            m_WriteFileThread.Start();
        }

        public virtual void Stop()
        {
            m_IsRunning = false;
            // Any data still queued and not yet written is dropped. Stop waits for the thread to
            // exit on its next check of m_IsRunning, so a following Start runs one writer alone.
            if (m_WriteFileThread != null)
            {
                m_WriteFileThread.Join();
            }
            lock (lockObj)
            {
                m_RecvDataList.Clear();
            }
            lock (cacheLockObj)
            {
                m_CacheDataList.Clear();
            }
        }

        private void BeginDataProc()
        {
            while (m_IsRunning)
            {
                try
                {
                    // The cache dictionary is written first, under its lock, so items cannot be
                    // added between the write and Clear.
                    if (m_CacheDataList.Count > 0)
                    {
                        lock (cacheLockObj)
                        {
                            WriteFileData(m_CacheDataList);
                            m_CacheDataList.Clear();
                        }
                    }
                    else if (m_RecvDataList.Count > 0 && Monitor.TryEnter(lockObj))
                    {
                        WriteFileData(m_RecvDataList);
                        m_RecvDataList.Clear();
                        Monitor.Exit(lockObj);
                    }
                }
                catch (Exception ex)
                {
                    Log.SaveLog("WriteLogError.txt", ex.Message, LOGLEVEL.CRITICAL);
                    // This releases the lock if WriteFileData threw while the lock was held, so
                    // producers can still use the receive dictionary.
                    if (Monitor.IsEntered(lockObj))
                    {
                        Monitor.Exit(lockObj);
                    }
                }

                // Writes are batched about every 500 ms, so a file can lag its data by that much.
                Thread.Sleep(500);
            }
        }
    }
}
