/*
 * Declares an empty class with no members and no data.
 */
namespace Dalrotix.Common.Licensing
{
    public class SubscriptionPaymentFailure
    {
    }
}
