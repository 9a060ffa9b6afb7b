namespace Dalrotix.Common
{
    public class Strings
    {
    }
}
