// Stands in for the maker's engine (FloodedRenderEngine): scene serialization, and the
// namespaces the game only names in using lines. Written from the game's calls only.
using System;

namespace FloodedRenderEngine.Serialization
{
    public static class SceneSerializer
    {
        /// <summary>Scene files cannot be read: the stand-in has no content readers.</summary>
        public static void DeSerializeScene(string path, SceneBase scene)
        {
            throw new NotSupportedException("The engine stand-in cannot read scene files.");
        }
    }
}

// The game imports these namespaces but uses no type from them. Each holds one placeholder type
// so that the namespace exists in the assembly.
namespace FloodedRenderEngine.Helpers
{
    public static class HelpersPlaceholder
    {
    }
}

namespace FloodedRenderEngine.ExtensionMethods
{
    public static class ExtensionMethodsPlaceholder
    {
    }
}

namespace FloodedRenderEngine.GUI
{
    public static class GUIPlaceholder
    {
    }
}

namespace FloodedRenderEngine.ScreenItems
{
    public static class ScreenItemsPlaceholder
    {
    }
}

namespace FloodedRenderEngine.Particles
{
    public static class ParticlesPlaceholder
    {
    }
}

namespace FloodedRenderEngine.InputHandling
{
    public static class InputHandlingPlaceholder
    {
    }
}

namespace FloodedRenderEngine.Tiles
{
    public static class TilesPlaceholder
    {
    }
}

namespace FloodedRenderEngine.ParticleSystem2d
{
    public static class ParticleSystem2dPlaceholder
    {
    }
}
