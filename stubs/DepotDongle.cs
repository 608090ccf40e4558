// Stand-in for the depot dongle, a licence check: no dongle is ever ready, so the check stays in
// force.
namespace Tetra.Depot.Security
{
    public class DepotDongleChecker
    {
        public bool isDeopotDongleReady()
        {
            return false;
        }
    }
}
