/*
 * Three-way share kind; None is zero and so the default value.
 */
namespace Zennelia.FileSystem
{
    public enum ShareType
    {
        None,
        Network,
        Local
    }
}
