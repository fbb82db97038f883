/*
 * Single-method contract that receives an exception to handle.
 */
namespace ElviLor.Enc.Presentation {
    using System;

    public interface IErrorHandler {
        void HandleError(Exception ex);
    }
}
