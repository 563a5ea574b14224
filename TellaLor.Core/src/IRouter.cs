/*
 * Declares navigation to a path with attached data, returning a bool result.
 */
namespace TellaLor.Core
{
    public interface IRouter
    {
        bool Open(string path, object data);
    }
}
