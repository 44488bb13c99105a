namespace Zennelia.Security
{
    /// <summary>
    /// The machine id (ZenneliaId) under the name the licensing and the webservice call it.
    /// </summary>
    public class UniqueIdentifier : Zennelia.Webservice.Client.Helper.UniqueIdentifier
    {
    }
}
