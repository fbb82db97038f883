namespace ElviLor.Enc.Net;

/// <summary>
/// Provides internal methods for completing asynchronous serial port read and write operations.
/// </summary>
internal interface ISerialTransportInternal
{
    /// <summary>
    /// Completes the asynchronous read operation for the serial port and notifies the pipeline of the received data.
    /// </summary>
    /// <remarks>
    /// This method is called internally when a data reception event occurs on the serial port.
    /// It reads the received bytes from the port, updates the receive buffer, removes the <see cref="IEventArg"/>
    /// from the pending operations collection, and signals data reception.
    /// </remarks>
    /// <param name="args">The <see cref="IEventArg"/> instance associated with the current socket event.</param>
    void FinishRead(IEventArg args);

    /// <summary>
    /// Completes the asynchronous write operation for the serial port and notifies the pipeline that writing is complete.
    /// </summary>
    /// <param name="args">The <see cref="IEventArg"/> instance associated with the pending write operation.</param>
    void FinishWrite(IEventArg args);
}
