/*
 * Declares an empty Window subclass, an empty interface and two empty option classes.
 */
using System.Windows;

namespace ElviLor.Enc.Presentation;

public class PopupWindow : Window { }

public interface IPopupContext { }

public class PopupOption { }

public class FilePickerOption { }
