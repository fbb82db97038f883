namespace ElviLor.Enc.Presentation;

public interface IFilePickerService
{
    /// <summary>
    /// Opens a dialog window in which the user can select a file.
    /// </summary>
    /// <param name="option">Options to apply to the picker dialog.</param>
    /// <returns>The path of the file selected by the user, or <see langword="null"/> if no file was selected.</returns>
    string? OpenFile(FilePickerOption? option = default);

    /// <summary>
    /// Opens a dialog window in which the user can select files.
    /// </summary>
    /// <param name="option">Options to apply to the picker dialog.</param>
    /// <returns>The paths of the files selected by the user, or an empty list if no files were selected.</returns>
    IReadOnlyList<string> OpenFiles(FilePickerOption? option = default);

    /// <summary>
    /// Opens a dialog window in which the user can specify a file name.
    /// </summary>
    /// <param name="option">Options to apply to the picker dialog.</param>
    /// <returns>The path of the file specidied by the user, or <see langword="null"/> if no file was specified.</returns>
    string? SaveFile(FilePickerOption? option = default);

    /// <summary>
    /// Opens a dialog window in which the user can select a folder.
    /// </summary>
    /// <param name="option">Options to apply to the picker dialog.</param>
    /// <returns>The path of the selected folder, or <see langword="null"/> if no folder was selected.</returns>
    string? PickFolder(FilePickerOption? option = default);
}
