/*
 * Controls a network capture session. Each static Start overload enables capture, starts a session
 * with or without a participant and custom parameters, and wraps the session. Pause, Resume and
 * Dispose forward to that session.
 */
using ElviLor.Enc.Net.Transport.Channels.internals;
using Rti.Utility;
using System;

namespace ElviLor.Enc.Net.Extensions
{
    public class RtiNetworkCapture : IDisposable
    {
        private readonly NetworkCapture _capture;

        /// <summary>
        /// The constructor is internal, so instances come only from Start. The null-conditional
        /// calls below let a null session pass without error.
        /// </summary>
        internal RtiNetworkCapture(NetworkCapture capture) {
            _capture = capture;
        }

        public void Pause() { 
            _capture?.Pause();
        }
        public void Resume() { 
            _capture?.Resume();
        }

        public void Dispose() {
            _capture?.Dispose();
            // Capture is disabled through the static call after the session is disposed, not
            // through the session object.
            NetworkCapture.Disable();
        }

        public static void SetDefaultParams(RtiNetworkCaptureParams parameters)
        {
            // The wrapper is turned into NetworkCaptureParams by its implicit conversion operator.
            NetworkCapture.SetDefaultParams(parameters);
        }

        public static RtiNetworkCapture Start(DomainParticipantInstance participant, string fileName)
        {
            NetworkCapture.Enable();
            return new RtiNetworkCapture(NetworkCapture.Start(participant, fileName));
        }

        public static RtiNetworkCapture Start(DomainParticipantInstance participant, string fileName, RtiNetworkCaptureParams parameters)
        {
            NetworkCapture.Enable();
            return new RtiNetworkCapture(NetworkCapture.Start(participant, fileName, parameters));
        }

        public static RtiNetworkCapture Start(string fileName)
        {
            NetworkCapture.Enable();
            return new RtiNetworkCapture(NetworkCapture.Start(fileName));
        }

        public static RtiNetworkCapture Start(string fileName, RtiNetworkCaptureParams parameters)
        {
            NetworkCapture.Enable();
            return new RtiNetworkCapture(NetworkCapture.Start(fileName, parameters));
        }
    }
}
