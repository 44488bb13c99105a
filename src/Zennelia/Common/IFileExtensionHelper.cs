namespace Zennelia.Common
{
    /// <summary>
    /// Helper for the cooperation of our applications.
    /// </summary>
    public interface IFileExtensionHelper
    {
        /// <summary>
        /// Gets a value indicating whether a default application for <i>extension</i> exists.
        /// </summary>
        /// <param name="extension">File extension</param>
        /// <param name="app">The name of the application that handles actually this file type. This is the creator of the file in most cases.</param>
        /// <returns>Returns true if this extensions is <i>known</i> and has a default application attached.</returns>
        bool TryGetDefaultApplicationForExtension(string extension, out string app);

        /// <summary>
        /// Gets a friendly name of the file extension. Like "UGM file" for extension <b>.ugm</b>.
        /// </summary>
        /// <param name="extension">File extension</param>
        /// <param name="appName">The <i>friendly</i> name.</param>
        /// <returns>Returns true if this extensions is <i>known</i> so the friendly document name could be retrieved.</returns>
        bool TryGetFriendlyDocNameForExtension(string extension, out string appName);

        /// <summary>
        /// Any application has a collection of <i>supported</i> commands. E.g. Pfahl 5 has the command "loadcomp". This is an information about interface commands.
        /// This is a function than help to detect if a given <i>command</i> is present for an application... represented by its file <i>extension</i>.
        /// </summary>
        /// <param name="command">Command to be tested for application associated with <i>extenstion</i>.</param>
        /// <param name="extension">File extension to determine app.</param>
        /// <returns>Return true if the given command is supported by the application, which is represented by the file extension.</returns>
        bool CanCommand(string command, string extension);
    }
}
