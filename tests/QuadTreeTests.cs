/*
 * Tests QuadTree and GPUQuadTree, each built from a Vector3 whose x and y give the centre and z
 * the half-width; each holds six points before splitting into four children.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class QuadTreeTests
{
    [Fact]
    public void QuadTree_subdivides_past_six_queries_a_square_and_draws_its_leaves()
    {
        var tree = new QuadTree(new Vector3(0, 0, 8));
        for (int i = 0; i < 6; i++)
            Assert.True(tree.Add(new BoidEntity(new Vector2(-6 + i, 3), Vector2.zero)));
        Assert.Empty(tree.subRegions);

        var seventh = new BoidEntity(new Vector2(5, -5), Vector2.zero);
        Assert.True(tree.Add(seventh));
        // The parent keeps its first six points, and only the seventh goes to a child, here the
        // fourth, which covers (5,-5).
        Assert.Equal(6, tree.boids.Count);
        Assert.Equal(4, tree.subRegions.Count);
        Assert.Same(seventh, tree.subRegions[3].boids.Single());

        // The square from x -6.5 to -4.5 and y 2 to 4 holds only the points at x -6 and -5.
        Assert.Equal(new[] { -6f, -5f }, tree.Query(new Vector3(-5.5f, 3, 1)).Select(b => b.position.x).OrderBy(x => x));
        Assert.Same(seventh, tree.Query(new Vector3(4, -4, 2)).Single());

        Debug.lines.Clear();
        tree.Visualise();
        // Four leaves give four edges each, and 2D y maps to world z at height 0.1.
        Assert.Equal(16, Debug.lines.Count);
        Assert.Contains(Debug.lines, l => l.start == new Vector3(-8, 0.1f, 8) && l.end == new Vector3(0, 0.1f, 8));
    }

    [Fact]
    public void QuadTree_borders_are_exclusive_so_points_on_them_are_refused()
    {
        var tree = new QuadTree(new Vector3(0, 0, 8));
        Assert.False(tree.Add(new BoidEntity(new Vector2(8, 0), Vector2.zero)));
        for (int i = 0; i < 6; i++)
            tree.Add(new BoidEntity(new Vector2(1, 1), Vector2.zero));
        // (0,3) lies on a border the children share, so none accepts it.
        Assert.False(tree.Add(new BoidEntity(new Vector2(0, 3), Vector2.zero)));
        // A square with zero half-width has no interior, so it finds none of the six points at
        // (1,1).
        Assert.Empty(tree.Query(new Vector3(1, 1, 0)));
    }

    [Fact]
    public void GPUQuadTree_subdivides_past_six_and_queries_a_square()
    {
        var tree = new GPUQuadTree(new Vector3(0, 0, 8));
        for (int i = 0; i < 7; i++)
            Assert.True(tree.Add(new GPUBoid { pos = new Vector2(-6 + 2 * i, -1) }));
        Assert.Equal(4, tree.subRegions.Count);
        // The square from x 3.5 to 6.5 and y -1.5 to 1.5 catches x 4 and 6.
        Assert.Equal(new[] { 4f, 6f }, tree.Query(new Vector3(5, 0, 1.5f)).Select(b => b.pos.x).OrderBy(x => x));
    }
}
