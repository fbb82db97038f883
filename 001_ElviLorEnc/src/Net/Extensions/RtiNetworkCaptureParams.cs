/*
 * A fluent wrapper over NetworkCaptureParams. Its properties read and write the wrapped object
 * directly, and it converts implicitly to that object for RtiNetworkCapture.
 */
using Rti.Utility;
using System.Collections.Generic;
using System.Linq;

namespace ElviLor.Enc.Net.Extensions
{
    public class RtiNetworkCaptureParams
    {
        public IList<string>? Transports
        {
            get => _params.Transports;
            set => _params.Transports = value;
        }
        public ContentKind DroppedContent
        {
            get => _params.DroppedContent;
            set => _params.DroppedContent = value;
        }
        public TrafficKind Traffic
        {
            get => _params.Traffic;
            set => _params.Traffic = value;
        }
        public bool ParseEncryptedContent
        {
            get => _params.ParseEncryptedContent;
            set => _params.ParseEncryptedContent = value;
        }
        public int FrameQueueSize
        {
            get => _params.FrameQueueSize;
            set => _params.FrameQueueSize = value;
        }

        private NetworkCaptureParams _params = new NetworkCaptureParams();
        public RtiNetworkCaptureParams()
        {
            // This replaces the instance created by the field initializer, so each wrapper ends up
            // holding one fresh NetworkCaptureParams.
            _params = new NetworkCaptureParams();
        }

        public RtiNetworkCaptureParams WithTransports(params string[] transports)
        {
            // The array is copied into a new list, and returning this allows chained calls.
            Transports = transports.ToList();
            return this;
        }

        public static implicit operator NetworkCaptureParams(RtiNetworkCaptureParams parameter)
        {
            // Returns the wrapped object itself, so later changes made through this wrapper still
            // reach it. A null wrapper throws NullReferenceException here.
            return parameter._params;
        }
    }
}
