// *** Terrain generation scripts of the World class ***

public static class WorldData
{
    // Chunk settings
    public static readonly int chunkWidth = 32;
    public static readonly int chunkHeight = 32;

    public static readonly float step = 0.5f;

    // Terrain settings
    public static float waterDepth = 21f;
    /// <summary>
    /// Unlike the readonly chunk settings, waterDepth and snowResolution are plain statics any code
    /// can reassign.
    /// </summary>
    public static int snowResolution = 1024;
}
