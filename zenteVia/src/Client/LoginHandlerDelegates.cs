/*
 * Declares parameterless callback types for login and logout notifications.
 */
namespace zenteVia.Client {
    internal delegate void LoginHandlerDelegate();
    internal delegate void LogoutHandlerDelegate();

}
