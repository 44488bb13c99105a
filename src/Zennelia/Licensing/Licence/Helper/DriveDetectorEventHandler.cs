/*
 * Internal handler signature for drive detector events, passing DriveDetectorEventArgs.
 */
namespace Zennelia.Licensing.Licence.Helper
{
    internal delegate void DriveDetectorEventHandler(object sender, DriveDetectorEventArgs e);
}
