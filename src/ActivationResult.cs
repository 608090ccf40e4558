/*
 * Records per-feature activation outcomes keyed by integer feature id: a success flag, any
 * exception and the request object, plus license bytes. All three tables start empty, and the
 * setters replace whole dictionaries rather than merging.
 */
using System;

namespace Tetra.FeatureRepository
{
    public class ActivationResult
    {
        private System.Collections.Generic.Dictionary<int, bool> featureActivationTable = new System.Collections.Generic.Dictionary<int, bool>();
        private System.Collections.Generic.Dictionary<int, Exception> featureActivationExceptionTable = new System.Collections.Generic.Dictionary<int, Exception>();
        private System.Collections.Generic.Dictionary<int, RequestActivateFeature> requestFeatureStatus = new System.Collections.Generic.Dictionary<int, RequestActivateFeature>();

        public System.Collections.Generic.Dictionary<int, RequestActivateFeature> RequestActivateFeature
        {
            get { return this.requestFeatureStatus; }
            set { this.requestFeatureStatus = value; }
        }

        public System.Collections.Generic.Dictionary<int, bool> FeatureActivationTable
        {
            get { return this.featureActivationTable; }
            set { this.featureActivationTable = value; }
        }

        public System.Collections.Generic.Dictionary<int, Exception> FeatureActivationExceptionTable
        {
            get { return this.featureActivationExceptionTable; }
            set { this.featureActivationExceptionTable = value; }
        }

        /// <summary>
        /// Has no initializer, so it stays null until a caller assigns it.
        /// </summary>
        public byte[] LicenseBinary { get; set; }

        public bool GetFeatureActivatStatus(int featureId)
        {
            // An id missing from the table returns false, just like an entry stored as false, so
            // here "not attempted" and "failed" look the same.
            return FeatureActivationTable.ContainsKey(featureId) && FeatureActivationTable[featureId];
        }
    }
}
