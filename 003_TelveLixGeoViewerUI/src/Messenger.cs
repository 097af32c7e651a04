/*
 * Static helpers that show modal message, warning, error and confirmation dialogs. Overloads
 * without a parent window use Application.Current.MainWindow. Each message overload goes through
 * ShowMessage, which picks LargeMessageDialog only for LargeError, sets the optional detail text
 * and blocks in ShowDialog. Fatal shows an error and then ends the process with exit code 1 once
 * the dialog closes. Confirmations return the dialog's response, or Cancel when none was given.
 */
using System;
using System.Windows;

namespace TelveLix.GeoViewer.UI {

  /// <summary>
  /// Boilerplate.  Simplifies error/warning/message
  /// responses.
  /// </summary>
  public static class Messenger {

    /// <summary>
    /// isLarge chooses the dialog class; details is null unless an Error overload passes one.
    /// </summary>
    private static void ShowMessage(MessageDialog.Level level, Window parent, string title, string text, bool isLarge, string details = null) {
      MessageDialog dlg;
      if (isLarge) {
        dlg = new LargeMessageDialog(level, parent, title, text);
      }
      else {
        dlg = new MessageDialog(level, parent, title, text);
      }
      dlg.DetailText = details;
      dlg.ShowDialog();
    }

    public static void Message(string title, string text) {
      ShowMessage(MessageDialog.Level.Message, Application.Current.MainWindow, title, text, false);
    }

    public static void Message(Window parent, string title, string text) {
      ShowMessage(MessageDialog.Level.Message, parent, title, text, false);
    }

    public static void Warning(string title, string text) {
      ShowMessage(MessageDialog.Level.Warning, Application.Current.MainWindow, title, text, false);
    }

    public static void Warning(Window parent, string title, string text) {
      ShowMessage(MessageDialog.Level.Warning, parent, title, text, false);
    }

    public static void Error(string title, string text) {
      Error(Application.Current.MainWindow, title, text);
    }

    public static void Error(Window parent, string title, string text) {
      ShowMessage(MessageDialog.Level.Error, parent, title, text, false);
    }

    public static void Error(string title, string text, string details) {
      Error(Application.Current.MainWindow, title, text, details);
    }

    public static void Error(Window parent, string title, string text, string details) {
      ShowMessage(MessageDialog.Level.Error, parent, title, text, false, details);
    }

    public static void LargeError(Window parent, string title, string text) {
      ShowMessage(MessageDialog.Level.Error, parent, title, text, true);
    }

    public static void Fatal(string title, string text) {
      ShowMessage(MessageDialog.Level.Error, Application.Current.MainWindow, title, text, false);

      // Runs only after the modal dialog is dismissed, so the user sees the message before the
      // process exits.
      Environment.Exit(1);
    }

    public static void Fatal(Window parent, string title, string text) {
      ShowMessage(MessageDialog.Level.Error, parent, title, text, false);

      Environment.Exit(1);
    }

    /// <summary>
    /// A dialog closed without choosing a button leaves Response null, which is reported as Cancel.
    /// </summary>
    private static ConfirmationDialog.Result ShowConfirmation(Window parent, string title, string text, string button1, string button2, string button3) {
      var confirmDlg = new ConfirmationDialog(parent, title, text, button1, button2, button3, null);
      confirmDlg.ShowDialog();
      return confirmDlg.Response ?? ConfirmationDialog.Result.Cancel;
    }

    /// <summary>
    /// The current neverShowAgain value goes to the dialog. If the dialog already has a response
    /// right after it is built, it is not shown and the flag is left unchanged. Otherwise the flag
    /// is updated from the dialog, with null treated as false.
    /// </summary>
    private static ConfirmationDialog.Result ShowConfirmation(Window parent, string title, string text, string button1, string button2, string button3, ref bool neverShowAgain) {
      var confirmDlg = new ConfirmationDialog(parent, title, text, button1, button2, button3, neverShowAgain);
      if (!confirmDlg.Response.HasValue) {
        confirmDlg.ShowDialog();
        neverShowAgain = confirmDlg.NeverShowAgain ?? false;
      }
      return confirmDlg.Response ?? ConfirmationDialog.Result.Cancel;
    }

    public static ConfirmationDialog.Result Confirmation(string title, string text, string buttonYesLabel, string buttonNoLabel, string buttonCancelLabel) {
      return Confirmation(Application.Current.MainWindow, title, text, buttonYesLabel, buttonNoLabel, buttonCancelLabel);
    }

    public static ConfirmationDialog.Result Confirmation(Window parent, string title, string text, string buttonYesLabel, string buttonNoLabel, string buttonCancelLabel) {
      return ShowConfirmation(parent, title, text, buttonYesLabel, buttonNoLabel, buttonCancelLabel);
    }

    /// <summary>
    /// neverShowAgain is passed by ref so the caller can keep the user's choice for later calls.
    /// </summary>
    public static ConfirmationDialog.Result Confirmation(string title, string text, string buttonYesLabel, string buttonNoLabel, string buttonCancelLabel, ref bool neverShowAgain) {
      return Confirmation(Application.Current.MainWindow, title, text, buttonYesLabel, buttonNoLabel, buttonCancelLabel, ref neverShowAgain);
    }

    public static ConfirmationDialog.Result Confirmation(Window parent, string title, string text, string buttonYesLabel, string buttonNoLabel, string buttonCancelLabel, ref bool neverShowAgain) {
      return ShowConfirmation(parent, title, text, buttonYesLabel, buttonNoLabel, buttonCancelLabel, ref neverShowAgain);
    }
  }
}
