/*
 * Context contract with a single Cleanup method and no return value.
 */
namespace ElviLor.Enc.Presentation {
    public interface IDialogContext {
        void Cleanup();
    }
}
