// Stand-in for the physics library: the settings the game assigns. The stand-in reads none of them.
namespace FarseerPhysics
{
    public static class Settings
    {
        public static bool EnableDiagnostics;
        public static int VelocityIterations;
        public static int PositionIterations;
    }
}
