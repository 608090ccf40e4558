using System;
using PELRAVEL;

namespace Tetra.FeatureRepository
{
    /// <summary>
    /// Construct an instance of Tetra selling feature represents one feature in its mapping level.
    /// </summary>
    [Serializable()]
    public class TetraSellingFeatureInfo : FeatureInfoCount
    {
        /// <summary>
        /// Corresponding feature ID in ITM.
        /// </summary>
        internal int iTMFeatureID
        {
            // The Serializable type includes this auto-property's backing field when serialized.
            get;
            set;
        }
    }
}
