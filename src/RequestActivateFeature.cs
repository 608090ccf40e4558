/*
 * Value type that groups a feature's number, name, activation and permanence flags, expiry date,
 * activated count and date-keyed license amounts.
 */
using System;
using System.Collections.Generic;

namespace Tetra.FeatureRepository
{
    public struct RequestActivateFeature
    {
        public int FeatureID { get; set; }
        public string FeatureName { get; set; }
        public bool IsActivated { get; set; }
        public bool IsPermanent { get; set; }

        public DateTime ExpiryDate { get; set; }
        public long ActivatedCount { get; set; }
        public Dictionary<DateTime, long> TimeBasedLicense { get; set; }
    }
}
