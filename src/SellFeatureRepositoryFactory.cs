/*
 * Picks the sell feature repository for the current user: after resetting the thread culture,
 * Depot role members get the depot singleton and everyone else gets the Flexera singleton.
 */
using CMT.Base;
using CMT.ResourceManager;


namespace Tetra.FeatureRepository
{
    public static class SellFeatureRepositoryFactory
    {
        /// <summary>
        /// Gets the current sellfeature feature repository singleton
        /// </summary>
        public static ISellFeatureRepository GetSellFeatureRepository()
        {
            ResourceServiceSingleton.ResetCurrentThreadCulture();
            // Only the literal role name Depot selects the depot repository; the HaspHL repository
            // is never returned here.
            if (TetraCPSRolesManagerSingleton.IsInRole("Depot"))
            {
                return GetDepotRepository();
            }
            else
            {
                return GetCustomerRepository();
            }
        }

        private static ISellFeatureRepository GetCustomerRepository()
        {
            return FlexeraFeatureRepository.Repository;
        }

        private static ISellFeatureRepository GetDepotRepository()
        {
            return SellFeatureDepotRepository.Repository;
        }
    }
}
