/*
 * Creates its own SollaNo instance, separate from ComponentLoader's, and runs its support check
 * without keeping the result.
 */
using SOLLANO;

namespace API_Service
{
    internal static class Service
    {
        static SOLLANO.SollaNo winpe = null;

        internal static void initFunction()
        {
            winpe = new SOLLANO.SollaNo();
            CheckisSupoport();
        }

        static bool CheckisSupoport()
        {
            return winpe.SupportCheckAndInitial();
        }
    }
}
