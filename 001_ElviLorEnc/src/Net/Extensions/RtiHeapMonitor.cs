/*
 * Wraps the library heap monitor. Construction enables the monitor and takes its shared instance,
 * snapshots go to a named or random file, and Dispose pauses the monitor before disposing it.
 */
using Rti.Utility;
using System;
using System.IO;

namespace ElviLor.Enc.Net.Extensions
{
    public class RtiHeapMonitor : IDisposable
    {
        private HeapMonitor heapMonitor;
        public RtiHeapMonitor() {
            HeapMonitor.Enable();
            heapMonitor = HeapMonitor.Instance;
        }

        public HeapMonitor.Snapshot TakeSnapshot(string fileName = "", bool printDetails = false)
        {
            // A null or empty name is replaced by a random name from Path.GetRandomFileName.
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = Path.GetRandomFileName();
            }
            return heapMonitor.TakeSnapshot(fileName, printDetails);
        }

        public void Pause()
        {
            heapMonitor.Pause();
        }
        public void Resume()
        {
            heapMonitor.Resume();
        }
        public void Dispose()
        {
            heapMonitor.Pause();
            heapMonitor.Dispose();
        }
    }
}
