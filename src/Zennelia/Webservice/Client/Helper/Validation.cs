/*
 * Match outcomes numbered from 0, so default(Validation) is Unknown.
 */
using Zennelia.Webservice.Controller;

namespace Zennelia.Webservice.Client.Helper
{
    public enum Validation
    {
        Unknown,
        NoMatch,
        Match,
        CustomerNoMatch
    }
}
