using System.Collections.Generic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class WorldTests
{
    // J1: the host makes 81 chunks around (0,0) from the seed, each a 33 x 33-vertex mesh; one seed, one world
    [Fact]
    public void WorldIsGeneratedFromTheSeed()
    {
        GameHost host = new GameHost(42);
        World world = host.scene.world;
        Assert.Equal(42, world.seed);
        Assert.Equal(81, world.chunks.Count);
        Chunk chunk = world.GetChunkFromCoord(new ChunkCoord(4, -4)).GetComponent<Chunk>();
        Vector3[] vertices = chunk.meshFilter.mesh.vertices;
        Assert.Equal(33 * 33, vertices.Length);
        Assert.Equal(WorldGeneration.GenerateHeight(new Vector3(128 + 5, 0, -128 + 7)), vertices[7 * 33 + 5].y);

        float[] heights = new float[] { vertices[0].y, vertices[500].y };
        host = new GameHost(42);
        vertices = host.scene.world.GetChunkFromCoord(new ChunkCoord(4, -4)).GetComponent<Chunk>().meshFilter.mesh.vertices;
        Assert.Equal(heights, new float[] { vertices[0].y, vertices[500].y });
        host = new GameHost(7);
        vertices = host.scene.world.GetChunkFromCoord(new ChunkCoord(4, -4)).GetComponent<Chunk>().meshFilter.mesh.vertices;
        Assert.NotEqual(heights, new float[] { vertices[0].y, vertices[500].y });
    }
}
