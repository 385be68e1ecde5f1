using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Square region quadtree over GPUBoid positions; each node keeps up to six boids itself and pushes
/// overflow into four child quadrants.
/// </summary>
public class GPUQuadTree
{
    public List<GPUBoid> boids;
    public List<GPUQuadTree> subRegions;
    // Cx, Cy, halfwidth
    private Vector3 region;
    private int capacity;

    public GPUQuadTree(Vector3 _region) {
        // Setup region
        region = _region;

        // Capacity of points held in each initialy region
        capacity = 6;

        // List of boids held at current level
        boids = new List<GPUBoid>(capacity);

        // Darray of 4 sub regions
        subRegions = new List<GPUQuadTree>(4);
    }

    // Add a boid to the QuadTree
    public bool Add(GPUBoid boid) {
        // Check the boid falls within the current region
        if (!InsideRegion(boid.pos, region)) {
            // A boid outside this node is rejected so the parent can try the next sibling
            // quadrant.
            return false;
        }

        // Check if our current Darray of points MINUS the point we're about to add
        // Evaluates to less than 0, we know we have availible space to add the point
        if (boids.Count < capacity) {
            boids.Add(boid);
            return true;
        }

        // No space availible!
        // Check if we have subdivided yet, if not lets do that now!
        if (subRegions.Count == 0) {
            // Subdivides lazily on the first overflow, so a node has either zero or exactly four
            // children.
            Subdivide();
        }

        // Add the boid to any suitible subregion
        if (subRegions[0].Add(boid) ||
            subRegions[1].Add(boid) ||
            subRegions[2].Add(boid) ||
            subRegions[3].Add(boid)) {
            return true;
        }

        // Reached when the point lies exactly on an inner split line: the strict bounds in
        // InsideRegion make every child reject it.
        return false;
    }

    // Query boids in an inputted region
    public List<GPUBoid> Query(Vector3 region) {
        // The query region uses the same layout as the node: centre x, centre y, half-width in z.
        List<GPUBoid> results = new List<GPUBoid>();

        // Check if this area intersects out Quadtree region
        if (!Intersects(region)) {
            return results;
        }

        // If this region is not empty ...
        foreach (GPUBoid boid in boids) {
            if (InsideRegion(boid.pos, region)) {
                results.Add(boid);
            }
        }

        // If this region has sub regions we need to check if they
        // Intersect out region and if so execute this function
        if (subRegions.Count != 0) {
            results.AddRange(subRegions[0].Query(region));
            results.AddRange(subRegions[1].Query(region));
            results.AddRange(subRegions[2].Query(region));
            results.AddRange(subRegions[3].Query(region));
        }

        return results;
    }

    public void Subdivide() {
        // Child half-width is half of ours; e.g. centre (0,0) half-width 8 gives children at
        // (±4,±4) with half-width 4.
        float halfDist = region.z / 2.0f;

        // Nortwest
        subRegions.Add(new GPUQuadTree(new Vector3(region.x - halfDist, region.y + halfDist, region.z / 2)));
        // Northeast
        subRegions.Add(new GPUQuadTree(new Vector3(region.x + halfDist, region.y + halfDist, region.z / 2)));
        // Southwest
        subRegions.Add(new GPUQuadTree(new Vector3(region.x - halfDist, region.y - halfDist, region.z / 2)));
        // Southeast
        subRegions.Add(new GPUQuadTree(new Vector3(region.x + halfDist, region.y - halfDist, region.z / 2)));
    }

    /// <summary>
    /// Strict comparisons make the border exclusive, so a point exactly on an edge is outside.
    /// </summary>
    public bool InsideRegion(Vector2 point, Vector3 region) {
        return (point.x < region.x + region.z) &&
            (point.x > region.x - region.z) &&
            (point.y < region.y + region.z) &&
            (point.y > region.y - region.z);
    }

    public bool InsideRadius(Vector2 point, Vector2 centre, float radius) {
        return Vector2.Distance(point, centre) <= radius;
    }

    /// <summary>
    /// Separating-axis test on two squares; touching edges still count as intersecting, unlike
    /// InsideRegion.
    /// </summary>
    public bool Intersects(Vector3 region) {
        if (region.x - region.z > this.region.x + this.region.z) return false;
        if (region.x + region.z < this.region.x - this.region.z) return false;
        if (region.y - region.z > this.region.y + this.region.z) return false;
        if (region.y + region.z < this.region.y - this.region.z) return false;

        return true;
    }

    /// <summary>
    /// Only leaf squares are drawn, which together tile the root area.
    /// </summary>
    public void Visualise() {
        if (subRegions.Count > 0) {
            for (int i = 0; i < subRegions.Count; i++)
                subRegions[i].Visualise();
        } else {
            DrawOutline(region, Color.green);
        }
    }

    /// <summary>
    /// The tree's y axis is drawn along world z, just above the ground at height 0.1.
    /// </summary>
    public void DrawOutline(Vector3 region, Color col) {
        Debug.DrawLine(new Vector3(region.x - region.z, 0.1f, region.y + region.z), new Vector3(region.x + region.z, 0.1f, region.y + region.z), col);
        Debug.DrawLine(new Vector3(region.x + region.z, 0.1f, region.y + region.z), new Vector3(region.x + region.z, 0.1f, region.y - region.z), col);
        Debug.DrawLine(new Vector3(region.x + region.z, 0.1f, region.y - region.z), new Vector3(region.x - region.z, 0.1f, region.y - region.z), col);
        Debug.DrawLine(new Vector3(region.x - region.z, 0.1f, region.y - region.z), new Vector3(region.x - region.z, 0.1f, region.y + region.z), col);
    }
}
