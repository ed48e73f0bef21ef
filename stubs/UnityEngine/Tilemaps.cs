// Stand-in for the Unity engine (UnityEngine.Tilemaps, Random): a tilemap renderer draws nothing
// and keeps its material.
namespace UnityEngine.Tilemaps
{
    public class TilemapRenderer : Renderer
    {
    }
}

namespace UnityEngine
{
    public static class Random
    {
    }
}
