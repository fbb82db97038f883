// Stands in for the RTI Connext .NET API (in-process, for this repo's builds and tests).

namespace Omg.Dds.Core {
    public class DdsException : Exception {
        public DdsException(string message) : base(message) { }

        public DdsException(string message, Exception innerException) : base(message, innerException) { }
    }
}

namespace Omg.Dds.Subscription {
    /// <summary>Sample states a query condition selects; only "any state" is used here.</summary>
    public enum DataState {
        Any
    }
}
