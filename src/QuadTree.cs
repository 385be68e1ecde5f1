using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Same quadtree as GPUQuadTree but storing BoidEntity and reading boid.position.
/// </summary>
public class QuadTree
{
    public List<BoidEntity> boids;
    public List<QuadTree> subRegions;
    // Cx, Cy, halfwidth
    private Vector3 region;
    private int capacity;

    public QuadTree(Vector3 _region) {
        // Setup region
        region = _region;

        // Capacity of points held in each initialy region
        capacity = 6;

        // List of boids held at current level
        boids = new List<BoidEntity>(capacity);

        // Darray of 4 sub regions
        subRegions = new List<QuadTree>(4);
    }

    // Add a boid to the QuadTree
    public bool Add(BoidEntity boid) {
        // Check the boid falls within the current region
        if (!InsideRegion(boid.position, region)) {
            // Rejection lets the parent try the next sibling quadrant.
            return false;
        }

        // Check if our current Darray of points MINUS the point we're about to add
        // Evaluates to less than 0, we know we have availible space to add the point
        if ((capacity-boids.Count) - 1 >= 0) {
            boids.Add(boid);
            return true;
        }

        // No space availible!
        // Check if we have subdivided yet, if not lets do that now!
        if (subRegions.Count == 0) {
            // Subdivides lazily on first overflow, so a node has either zero or exactly four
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

        // A point on an inner split line lies on every child's excluded border, so it ends up
        // here.
        return false;
    }

    // Query boids in an inputted region
    public List<BoidEntity> Query(Vector3 region) {
        // Query region layout: centre x, centre y, half-width in z.
        List<BoidEntity> results = new List<BoidEntity>();

        // Check if this area intersects out Quadtree region
        if (!Intersects(region)) {
            return results;
        }

        // If this region is not empty ...
        foreach (BoidEntity boid in boids) {
            if (InsideRegion(boid.position, region)) {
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
        // Example: half-width 8 at (0,0) yields four children at (±4,±4) with half-width 4.
        float halfDist = region.z / 2.0f;

        // Nortwest
        subRegions.Add(new QuadTree(new Vector3(region.x - halfDist, region.y + halfDist, region.z / 2)));
        // Northeast
        subRegions.Add(new QuadTree(new Vector3(region.x + halfDist, region.y + halfDist, region.z / 2)));
        // Southwest
        subRegions.Add(new QuadTree(new Vector3(region.x - halfDist, region.y - halfDist, region.z / 2)));
        // Southeast
        subRegions.Add(new QuadTree(new Vector3(region.x + halfDist, region.y - halfDist, region.z / 2)));
    }

    /// <summary>
    /// Strict comparisons exclude points lying exactly on the border.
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
    /// Edges that merely touch count as intersecting.
    /// </summary>
    public bool Intersects(Vector3 region) {
        if (region.x - region.z > this.region.x + this.region.z) return false;
        if (region.x + region.z < this.region.x - this.region.z) return false;
        if (region.y - region.z > this.region.y + this.region.z) return false;
        if (region.y + region.z < this.region.y - this.region.z) return false;

        return true;
    }

    public void Visualise() {
        if (subRegions.Count > 0) {
            for (int i = 0; i < subRegions.Count; i++)
                subRegions[i].Visualise();
        } else {
            DrawOutline(region, Color.green);
        }
    }

    public void DrawOutline(Vector3 region, Color col) {
        // Tree y is drawn on world z at height 0.1.
        Debug.DrawLine(new Vector3(region.x - region.z, 0.1f, region.y + region.z), new Vector3(region.x + region.z, 0.1f, region.y + region.z), col);
        Debug.DrawLine(new Vector3(region.x + region.z, 0.1f, region.y + region.z), new Vector3(region.x + region.z, 0.1f, region.y - region.z), col);
        Debug.DrawLine(new Vector3(region.x + region.z, 0.1f, region.y - region.z), new Vector3(region.x - region.z, 0.1f, region.y - region.z), col);
        Debug.DrawLine(new Vector3(region.x - region.z, 0.1f, region.y - region.z), new Vector3(region.x - region.z, 0.1f, region.y + region.z), col);
    }
}
