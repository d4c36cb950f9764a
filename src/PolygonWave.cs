/*
 * Builds a flat regular-polygon mesh in the XY plane and rebuilds it only when the side count,
 * outer radius or chosen part changes. LateUpdate compares the public settings with the values
 * recorded at the end of the last successful Regen. Regen fills shared vertex, index and color
 * lists from rings made by MakeRegularPolygon. ExtendApothem spaces the ring radii so that each
 * band has a fixed width measured straight across a side. Base is an opaque line band around a
 * transparent center fan; Outline and Glow are two bands that hug the line's inner and outer
 * edges.
 */
using System.Collections.Generic;
using UnityEngine;

public class PolygonWave : MonoBehaviour
{
    private const float LineWidth = 1f;
    private const float OutlineWidth = 1f;
    private const float GlowWidth = 3f;
    private const int MaxSides = 4;

    public int sides = 4;
    public float radius1 = 13.43f;
    public Part part;
    public MeshRenderer meshRenderer;
    public MeshFilter meshFilter;

    private Color _color = Color.white;
    public Color color
    {
        set
        {
            // Unchanged values are skipped, so the material is written only on a real change.
            // Because _color starts at white, setting white first leaves the material as it is.
            if (value != _color)
            {
                meshRenderer.material.color = value;
                _color = value;
            }
        }
    }


    private float currentRadius1;
    private int currentSides;
    private Part currentPart;

    private float radius0;

    private List<Vector3> vertices = new List<Vector3>(16);
    private List<int> indices = new List<int>(48);
    private List<Color> colors = new List<Color>(16);
    private List<Vector3> polygon = new List<Vector3>(4);


    private void LateUpdate()
    {
        // The recorded values start at 0 and Base, so the first frame with 3 or more sides builds
        // the mesh; after that nothing is rebuilt until a setting changes.
        if (currentSides != sides || currentRadius1 != radius1 || currentPart != part)
        {
            Regen();
        }
    }    

    private void Regen()
    {
        // Every call refills and returns the same shared list, so each result must be copied, as
        // AddRange does, before the next call. Vertex i sits at angle 2πi/sides, starting on +X:
        // with 4 sides and radius r the points are (r,0), (0,r), (-r,0) and (0,-r).
        List<Vector3> MakeRegularPolygon(int sides, float radius)
        {

            polygon.Clear();

            for (int i = 0; i < sides; i++)
            {
                var angle = ((float) i / sides) * Mathf.PI * 2;
                polygon.Add(new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius, 0));
            }

            return polygon;
        }

        // Finds the new radius given the old to make the resulting inset polygon the right size
        // See: https://math.stackexchange.com/questions/1018633/equation-of-inset-polygon
        // We're simplifying the equation, much like this guy: https://gamedev.stackexchange.com/questions/182782/how-to-simplify-the-equation-for-finding-the-resizing-apothem-of-a-regular-polyg
        float ExtendApothem(float radius, float offset)
        {
            // cos(π/sides) is a regular polygon's ratio of apothem to radius, and it reads the
            // sides field rather than a parameter. The result is radius + offset / cos(π/sides):
            // for 4 sides, 13.43 and -1 this gives 13.43 - 1.414 ≈ 12.016.
            var apothem = Mathf.Cos(Mathf.PI / sides);
            return (radius * apothem + offset) / apothem;
        }

        // With fewer than 3 sides the old mesh stays and the recorded values are not updated, so
        // LateUpdate calls Regen again every frame.
        if (sides < 3)
        {
            return;
        }

        var mesh = meshFilter.mesh;

        // Clearing first drops the old triangles, so a smaller vertex list set below cannot
        // conflict with indices from the previous build.
        mesh.Clear(false);

        vertices.Clear();
        indices.Clear();
        colors.Clear();

        // The apothem of the inner line edge is LineWidth smaller than radius1's, so the line band
        // is 1 unit wide straight across each side.
        radius0 = ExtendApothem(radius1, -LineWidth);

        var clear = new Color(1, 1, 1, 0);         

        if (part == Part.Base)
        {
            // The rings are the inner edge (0..sides-1), the outer edge (sides..2·sides-1), then a
            // copy of the inner ring, then the center. The copy lets the fan carry clear colors at
            // the same positions; 4 sides give 13 vertices and 36 indices.
            vertices.AddRange(MakeRegularPolygon(sides, radius0));
            vertices.AddRange(MakeRegularPolygon(sides, radius1));
            vertices.AddRange(MakeRegularPolygon(sides, radius0));
            vertices.Add(Vector3.zero);
            var center = vertices.Count - 1;
            var outsideOffset = sides * 2; 

            for (int i = 0; i < vertices.Count; i++)
            {
                colors.Add(i < outsideOffset ? Color.white : clear);
            }
            for (int i = 0; i < sides; i++)
            {
                indices.Add(center);
                indices.Add(outsideOffset + (i + 1) % sides);
                indices.Add(outsideOffset + (i + 0) % sides);
            }
            // Each side gets two triangles between inner vertex i and outer vertex sides+i; %
            // sides wraps the last quad back to vertex 0.
            for (int i = 0; i < sides; i++)
            {
                indices.Add((i + 0) % sides);
                indices.Add((i + 1) % sides);
                indices.Add(sides + (i + 0) % sides);
                indices.Add((i + 1) % sides);
                indices.Add(sides + (i + 1) % sides);
                indices.Add(sides + (i + 0) % sides);
            }
        }
        
        else if (part == Part.Outline || part == Part.Glow)
        {
            var width = part == Part.Outline ? OutlineWidth : GlowWidth;
            // The bands sit outside the line on both sides. With 4 sides and Glow width 3, radiusA
            // ≈ 13.43 + 4.243 = 17.673 and radiusD ≈ 12.016 - 4.243 = 7.773.
            var radiusA = ExtendApothem(radius1, width);
            var radiusD = ExtendApothem(radius0, -width);

            vertices.AddRange(MakeRegularPolygon(sides, radiusD));
            vertices.AddRange(MakeRegularPolygon(sides, radius0));
            vertices.AddRange(MakeRegularPolygon(sides, radius1));
            vertices.AddRange(MakeRegularPolygon(sides, radiusA));

            // The first band joins ring D to the radius0 ring, and the second joins radius1 to
            // ring A; the span between radius0 and radius1 is left empty.
            for (int i = 0; i < sides; i++)
            {
                indices.Add((i + 0) % sides);
                indices.Add((i + 1) % sides);
                indices.Add(sides + (i + 0) % sides);
                indices.Add((i + 1) % sides);
                indices.Add(sides + (i + 1) % sides);
                indices.Add(sides + (i + 0) % sides);
            }

            var offset2 = sides * 2;
            for (int i = 0; i < sides; i++)
            {
                indices.Add(offset2 + (i + 0) % sides);
                indices.Add(offset2 + (i + 1) % sides);
                indices.Add(offset2 + sides + (i + 0) % sides);
                indices.Add(offset2 + (i + 1) % sides);
                indices.Add(offset2 + sides + (i + 1) % sides);
                indices.Add(offset2 + sides + (i + 0) % sides);
            }
            
            if (part == Part.Outline)
            {
                for (int i = 0; i < vertices.Count; i++)
                {
                    colors.Add(Color.white);
                }
            }
            else
            {
                // Glow fades outward: the rings touching the line are white, and the far rings D
                // and A are clear.
                for (int i = 0; i < sides; i++)
                {
                    colors.Add(clear);
                }
                for (int i = 0; i < sides; i++)
                {
                    colors.Add(Color.white);
                }
                for (int i = 0; i < sides; i++)
                {
                    colors.Add(Color.white);
                }
                for (int i = 0; i < sides; i++)
                {
                    colors.Add(clear);
                }
            }
        }

        // Vertices are set before triangles so the new indices are checked against the new vertex
        // count. Recording the settings afterwards stops LateUpdate from rebuilding again.
        mesh.SetVertices(vertices);
        mesh.SetTriangles(indices, 0);
        mesh.SetColors(colors);
        currentSides = sides;
        currentRadius1 = radius1;
        currentPart = part;
    }

    public enum Part
    {
        Base,
        Outline,
        Glow,
    }
}
