/*
 * Checks the three selling-feature repositories and the factory that picks between them. The
 * catalogue repository maps CPS feature ids to numeric ITM ids and names to ids, refuses direct
 * count changes and loads entitlements; the depot repository gives a fixed count for each known
 * feature; the key-backed repository keeps counts that charging and fetching change. The
 * repositories are shared singletons, so the tests set counts before use or put roles, counts and
 * the entitlement cache back afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CMT.Base;
using Xunit;

namespace Tetra.FeatureRepository.Tests
{
    public class RepositoryTests
    {
        /// <summary>
        /// SF_LEGACY_STATUS is absent: the catalogue leaves it out of Items and its ITM lookup
        /// gives 0.
        /// </summary>
        private static readonly string[] CatalogueIds =
            { "SF_AIR_ENCRYPTION", "SF_DMO_GATEWAY", "SF_MAN_DOWN", "SF_GPS_LOCATION", "SF_PACKET_DATA" };

        [Fact]
        public void CatalogueListsItsFeaturesLessTheObsoleteOne()
        {
            SellFeatureItem[] items = FlexeraFeatureRepository.Repository.Items;

            // Both sides are sorted so the check does not depend on catalogue order.
            Assert.Equal(CatalogueIds.OrderBy(id => id), items.Select(i => i.ID).OrderBy(id => id));
            SellFeatureItem encryption = items.Single(i => i.ID == "SF_AIR_ENCRYPTION");
            Assert.Equal("Air Interface Encryption", encryption.Name);
            Assert.Equal(101, encryption.ItmFeatureID);
            Assert.True(encryption.IsValid);
            // A default SellFeatureItem is not valid, so IsValid tells a found item apart from an
            // empty default value.
            Assert.False(default(SellFeatureItem).IsValid);
        }

        [Fact]
        public void CatalogueMapsCpsAndItmIds()
        {
            FlexeraFeatureRepository repository = FlexeraFeatureRepository.Repository;

            // The lookup trims and ignores case, so "  sf_dmo_Gateway " finds 102; an unknown or
            // dropped id gives 0, and an unknown ITM id gives an empty string.
            Assert.Equal(102, repository.GetiTMFeatureIDByCPSFeatureID("  sf_dmo_Gateway "));
            Assert.Equal(0, repository.GetiTMFeatureIDByCPSFeatureID("SF_UNKNOWN"));
            Assert.Equal(0, repository.GetiTMFeatureIDByCPSFeatureID("SF_LEGACY_STATUS"));
            Assert.Equal("SF_MAN_DOWN", repository.GetCPSFeatureIDByiTMId(103));
            Assert.Equal(string.Empty, repository.GetCPSFeatureIDByiTMId(999));
        }

        [Fact]
        public void CatalogueConvertsNamesAndIdsWithoutDuplicates()
        {
            FlexeraFeatureRepository repository = FlexeraFeatureRepository.Repository;

            // Names are matched by the number at their end: "GPS Location 104" and "Feature 104"
            // both give SF_GPS_LOCATION, kept once, and "Encryption_101" gives SF_AIR_ENCRYPTION;
            // an unknown number or no number is skipped, and results keep the order of first
            // appearance.
            Assert.Equal(new[] { "SF_GPS_LOCATION", "SF_AIR_ENCRYPTION" }, repository.ConvertFlexeraFeatureNameToCPSFeatureIDs(
                new List<string> { "GPS Location 104", "Encryption_101", "Feature 104", "Unknown 999", "NoNumber" }));
            // Ids differing only in case count once and unknown ids are dropped, giving 105 then
            // 101 in input order.
            Assert.Equal(new[] { 105, 101 }, repository.ConvertFearureIDtoItmFeatureIDList(
                new List<string> { "SF_PACKET_DATA", "sf_packet_data", "SF_UNKNOWN", "SF_AIR_ENCRYPTION" }));
        }

        [Fact]
        public void FlexeraCountsChangeOnlyByEntitlements()
        {
            FlexeraFeatureRepository repository = FlexeraFeatureRepository.Repository;

            // Counts here change only through entitlements: fetch, charge and reset all throw
            // NotSupportedException, and no repository information is reported.
            Assert.Throws<NotSupportedException>(() => repository.Fetch("SF_MAN_DOWN"));
            Assert.Throws<NotSupportedException>(() => repository.Charge("SF_MAN_DOWN", 1));
            Assert.Throws<NotSupportedException>(() => repository.Reset("SF_MAN_DOWN", 1));
            Assert.Empty(repository.RepositoryInformation);
        }

        [Fact]
        public void FactoryPicksTheRepositoryByRole()
        {
            // With no role the factory returns the catalogue repository; adding Depot switches it
            // to the depot repository, and the role is removed in finally because the role set is
            // static and shared.
            Assert.Same(FlexeraFeatureRepository.Repository, SellFeatureRepositoryFactory.GetSellFeatureRepository());

            TetraCPSRolesManagerSingleton.Roles.Add("Depot");
            try
            {
                Assert.Same(SellFeatureDepotRepository.Repository, SellFeatureRepositoryFactory.GetSellFeatureRepository());
            }
            finally
            {
                TetraCPSRolesManagerSingleton.Roles.Remove("Depot");
            }
        }

        [Fact]
        public void RefusedEntitlementLeavesNoCounts()
        {
            FlexeraFeatureRepository repository = FlexeraFeatureRepository.Repository;

            // A padded id and null are both refused; neither leaves a loaded entry or a feature
            // count, and the tips text is the localized "no entitlement loaded" message.
            Assert.False(repository.LoadEntitlement(" 0f1e2d3c-4b5a-6978-8a9b-acbdcedf0011 "));
            Assert.False(repository.LoadEntitlement(null));
            Assert.Empty(repository.LoadedEntitlementList);
            Assert.Equal(0, repository.GetFeatureCount("SF_AIR_ENCRYPTION"));
            Assert.Equal(TestSupport.Text("__Flexera_License_NoEntitlementLoaded"), repository.LoadedEntitlementTips);
        }

        [Fact]
        public void DepotHasUnlimitedCountsForKnownFeatures()
        {
            SellFeatureDepotRepository repository = SellFeatureDepotRepository.Repository;

            // Known features report 65534, and fetch and charge succeed; an unknown feature, a
            // charge of 0 or a reset to -1 throws ArgumentOutOfRangeException.
            Assert.Equal(65534, repository.GetFeatureCount("SF_MAN_DOWN"));
            Assert.True(repository.Fetch("SF_MAN_DOWN"));
            Assert.True(repository.Charge("SF_MAN_DOWN", 1));
            Assert.Throws<ArgumentOutOfRangeException>(() => repository.GetFeatureCount("SF_UNKNOWN"));
            Assert.Throws<ArgumentOutOfRangeException>(() => repository.Charge("SF_MAN_DOWN", 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => repository.Reset("SF_MAN_DOWN", -1));
            // Unlike the key-backed repository, the depot maps CPS ids to ITM ids, trimming and
            // ignoring case.
            Assert.Equal(103, repository.GetiTMFeatureIDByCPSFeatureID(" sf_man_down"));
        }

        [Fact]
        public void DepotDescribesItsKey()
        {
            Dictionary<string, object> information = SellFeatureDepotRepository.Repository.RepositoryInformation;

            // Keys are sorted ordinally so the check does not depend on dictionary order; the
            // version must be exactly four upper-case hex digits.
            Assert.Equal(new[] { Constants.HaspCof, Constants.HaspCreateDate, Constants.HaspID, Constants.HaspType, Constants.HaspVersion },
                information.Keys.OrderBy(k => k, StringComparer.Ordinal));
            Assert.Matches("^[0-9A-F]{4}$", (string)information[Constants.HaspVersion]);
        }

        [Fact]
        public void HaspKeyChargesAndFetchesCounts()
        {
            SellFeatureHaspHLRepository repository = SellFeatureHaspHLRepository.Repository;
            // Counts live in a shared singleton, so the feature is first set to 0.
            repository.Reset("SF_GPS_LOCATION", 0);

            // Charging 3 and fetching once leaves 2, as each fetch takes one; two more fetches
            // reach 0 and the next fetch returns false rather than going below zero.
            // SF_PACKET_DATA, not charged here, reads 0.
            Assert.True(repository.Charge("SF_GPS_LOCATION", 3));
            Assert.True(repository.Fetch("SF_GPS_LOCATION"));
            Assert.Equal(2, repository.GetFeatureCount("SF_GPS_LOCATION"));
            Assert.True(repository.Fetch("SF_GPS_LOCATION"));
            Assert.True(repository.Fetch("SF_GPS_LOCATION"));
            Assert.False(repository.Fetch("SF_GPS_LOCATION"));
            Assert.Equal(0, repository.GetFeatureCount("SF_GPS_LOCATION"));
            Assert.Equal(0, repository.GetFeatureCount("SF_PACKET_DATA"));
        }

        [Fact]
        public void HaspKeyRejectsBadChargesAndItmLookups()
        {
            SellFeatureHaspHLRepository repository = SellFeatureHaspHLRepository.Repository;
            // Starting from int.MaxValue, a charge of -1 throws ArgumentOutOfRangeException and a
            // charge of 1 throws OverflowException, and the count stays at int.MaxValue, so a
            // failed charge leaves the stored count unchanged.
            repository.Reset("SF_MAN_DOWN", int.MaxValue);

            Assert.Throws<ArgumentOutOfRangeException>(() => repository.Charge("SF_MAN_DOWN", -1));
            Assert.Throws<OverflowException>(() => repository.Charge("SF_MAN_DOWN", 1));
            Assert.Equal(int.MaxValue, repository.GetFeatureCount("SF_MAN_DOWN"));
            // SF_LEGACY_STATUS is unknown to this repository, and ITM lookups are refused in both
            // directions.
            Assert.Throws<ArgumentOutOfRangeException>(() => repository.Fetch("SF_LEGACY_STATUS"));
            Assert.Throws<NotSupportedException>(() => repository.GetiTMFeatureIDByCPSFeatureID("SF_MAN_DOWN"));
            Assert.Throws<NotSupportedException>(() => repository.GetCPSFeatureIDByiTMId(103));
            // The count goes back to 0 so the maximum does not carry into other tests that use the
            // same singleton.
            repository.Reset("SF_MAN_DOWN", 0);
        }

        [Fact]
        public void EntitlementCacheIsClearedOnModeRules()
        {
            FlexeraFeatureRepository repository = FlexeraFeatureRepository.Repository;
            // The list stays empty throughout, so no entitlement counts as removed and only the
            // change of mode decides whether the cache is cleared.
            List<string> automaticList = new List<string>();

            // Automatic mode after a manual load clears the cache.
            repository.AllFeatureInfoCountList.Add(new TetraSellingFeatureInfo());
            repository.IsLastAutomaticLoadedEntitlements = false;
            TetraLicenseUtil.CheckClearEntilementCache(repository, true, automaticList);
            Assert.Empty(repository.AllFeatureInfoCountList);

            // Automatic after automatic, with nothing removed, keeps it.
            repository.AllFeatureInfoCountList.Add(new TetraSellingFeatureInfo());
            // The flag records the mode of the last load; with it true, a second automatic call
            // keeps the one item.
            repository.IsLastAutomaticLoadedEntitlements = true;
            TetraLicenseUtil.CheckClearEntilementCache(repository, true, automaticList);
            Assert.Single(repository.AllFeatureInfoCountList);

            // Manual after automatic clears it; manual after manual keeps it.
            TetraLicenseUtil.CheckClearEntilementCache(repository, false, automaticList);
            Assert.Empty(repository.AllFeatureInfoCountList);
            repository.AllFeatureInfoCountList.Add(new TetraSellingFeatureInfo());
            repository.IsLastAutomaticLoadedEntitlements = false;
            TetraLicenseUtil.CheckClearEntilementCache(repository, false, automaticList);
            Assert.Single(repository.AllFeatureInfoCountList);
            // Called last so the shared repository's loaded entitlement state does not carry into
            // other tests.
            repository.ResetLoadedEntitlement();
        }
    }
}
