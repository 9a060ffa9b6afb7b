/*
 * Declares an empty class that shares its namespace's name.
 */
namespace Dalrotix.Common.Strings
{
    public class Strings
    {
    }
}
