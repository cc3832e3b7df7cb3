/*
 * Holds the sensitivity factors that turn device readings into rotation angles and zoom factors.
 */
namespace SolidEdgeAddIn
{
    internal static class Constants
    {
        public static double SENSI_ROTA = 0.000007;
        public static double SENSI_ZOOM = 0.000005;
    }
}
