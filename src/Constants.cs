namespace Tetra.FeatureRepository
{
    /// <summary>
    /// Support of feature repository class constant keys.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The softkey feature name of repository ID.
        /// </summary>
        public static readonly string HaspID = "__Functional_SellingFeature_HaspRepository_ID";

        /// <summary>
        /// The softkey feature name of repository version.
        /// </summary>
        public static readonly string HaspVersion = "__Functional_SellingFeature_HaspRepository_Version";

        /// <summary>
        /// The softkey feature name of repository create date.
        /// </summary>
        public static readonly string HaspCreateDate = "__Functional_SellingFeature_HaspRepository_CreateDate";

        /// <summary>
        /// The softkey feature name of repository type.
        /// </summary>
        public static readonly string HaspType = "__Functional_SellingFeature_HaspRepository_Type";

        /// <summary>
        /// The softkey feature name of repository contens.
        /// </summary>
        public static readonly string HaspCof = "__Functional_SellingFeature_HaspRepository_Cof";
    }
}
