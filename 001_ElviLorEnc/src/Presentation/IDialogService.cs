/*
 * Maps host type names to window types, either generically or by Type, and creates a popup context
 * for a view model.
 */
namespace ElviLor.Enc.Presentation {
    using System.ComponentModel;

    public interface IDialogService {
        void Register<TWindow>(string hostType) where TWindow : PopupWindow;
        void Register(string hostType, System.Type targetType);
        IPopupContext CreateDialog(INotifyPropertyChanged viewModel, PopupOption options);
    }
}
