/*
 * Log levels numbered 0 to 3 in declared order; Info precedes Debug.
 */
namespace Zennelia.Webservice.Controller.Helper
{
    public enum LogType
    {
        Info,
        Debug,
        Warn,
        Error
    }
}
