namespace ElviLor.Enc.Net;

/// <summary>
/// Provides control over the connection state of a device or transport, enabling establishment and termination
/// of connections to remote endpoints.
/// </summary>
public interface IConnectable : IBindable
{
    /// <summary>
    /// Connect targets a remote endpoint; Disconnect ends that connection.
    /// </summary>
    bool IsConnected { get; }

    void Connect(System.Net.EndPoint remoteEp);

    void Disconnect();
}
