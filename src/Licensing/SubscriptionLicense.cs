/*
 * Describes a subscription license: owner and assignee, bound machine, type, status, root domain
 * and lifecycle dates, with expiry figures derived from ExpiryDate; a second type pairs an expired
 * license with its failed payment.
 */
using System;

namespace Dalrotix.Common.Licensing
{
    public class SubscriptionLicense
    {
        public int Id { get; set; }

        public int? SubscriptionId { get; set; }

        public int OwnerUserId { get; set; }

        public string OwnerEmail { get; set; }

        public int? AssignedUserId { get; set; }

        public string AssignedEmail { get; set; }

        public string MachineId { get; set; }

        public string MachineName { get; set; }

        public LicenseType Type { get; set; }

        public LicenseStatus Status { get; set; }

        public string IpAddress { get; set; }

        public string RootDomain { get; set; }

        public DateTime? RootDomainLastChanged { get; set; }

        public bool Cancelled { get; set; }

        public bool Expired { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime? ExpiryDate { get; set; }

        public DateTime? ActivatedDate { get; set; }

        public DateTime? RevokedDate { get; set; }

        public DateTime? DeactivatedDate { get; set; }

        /// <summary>
        /// Measured from today's midnight, so an expiry at noon three days ahead gives 3.5; past
        /// expiry is negative, and no ExpiryDate gives 0, which HasExpired does not treat as
        /// expired.
        /// </summary>
        public double DaysToExpire
        {
            get
            {
                return ExpiryDate.HasValue 
                    ? (ExpiryDate.Value - DateTime.Today).TotalDays 
                    : 0;
            }
        }

        /// <summary>
        /// Compares against midnight today and ignores the Expired flag; an ExpiryDate of today at
        /// 00:00 counts as expired, but today at noon does not until the next day.
        /// </summary>
        public bool HasExpired
        {
            get { return ExpiryDate.HasValue && DateTime.Today >= ExpiryDate.Value; }
        }

        public bool? Activated { get; set; }
    }

    public class ExpiredLicenseWithFailedPayment
    {
        public int LicenseId { get; set; }

        public int SubscriptionId { get; set; }

        public SubscriptionLicense License { get; set; }

        public SubscriptionPaymentFailure PaymentFailure { get; set; }
    }
}
