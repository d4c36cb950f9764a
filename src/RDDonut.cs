/*
 * Builds a flat ring mesh of sides segments between an inner and an outer radius, with the radius
 * pair chosen by mode, and also runs in edit mode. Setting shouldRecreateMesh makes the next
 * Update rebuild once. Start forces Mini mode and requests the first build.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RDDonut : MonoBehaviour
{
    public bool shouldRecreateMesh = false;
    public SubdivisionRowMode mode;

    public float miniInnerRadius = 10f, miniOuterRadius = 20f;
    public float normalInnerRadius = 10f, normalOuterRadius = 20f;

    public int sides = 50;

    void Start()
    {
        mode = SubdivisionRowMode.Mini;
        shouldRecreateMesh = true;
    }

    void Update()
    {
        if (shouldRecreateMesh)
        {
            GenerateMesh();
            shouldRecreateMesh = false;
        }
    }

    void GenerateMesh()
    {
        Mesh mesh = new Mesh();
        float innerRadius = mode == SubdivisionRowMode.Mini ? miniInnerRadius : normalInnerRadius;
        float outerRadius = mode == SubdivisionRowMode.Mini ? miniOuterRadius : normalOuterRadius;

        // Vertex 2i lies on the inner circle and 2i+1 on the outer one at the same angle, so 50
        // sides give 100 vertices and 300 indices.
        Vector3[] vertices = new Vector3[sides * 2];
        int[] triangles = new int[sides * 2 * 3];

        for (int i = 0; i < sides; i++)
        {
            float angle = i * 2 * Mathf.PI / sides;
            vertices[i * 2] = new Vector3(Mathf.Cos(angle) * innerRadius, Mathf.Sin(angle) * innerRadius, 0);
            vertices[i * 2 + 1] = new Vector3(Mathf.Cos(angle) * outerRadius, Mathf.Sin(angle) * outerRadius, 0);

            // fill the vertices pairs with triangles
            // each pair makes two triangles with the next pair

            triangles[i * 2 * 3 + 0] = (i * 2 + 0) % vertices.Length;
            triangles[i * 2 * 3 + 1] = (i * 2 + 3) % vertices.Length;
            triangles[i * 2 * 3 + 2] = (i * 2 + 1) % vertices.Length;

            // The modulo closes the ring: for 50 sides, the last segment's triangles are 98, 1, 99
            // and 98, 0, 1.
            triangles[i * 2 * 3 + 3] = (i * 2 + 0) % vertices.Length;
            triangles[i * 2 * 3 + 4] = (i * 2 + 2) % vertices.Length;
            triangles[i * 2 * 3 + 5] = (i * 2 + 3) % vertices.Length;
        }

        mesh.name = "Donut";
        mesh.vertices = vertices;
        mesh.SetIndices(triangles, MeshTopology.Triangles, 0);
        mesh.RecalculateBounds();
        GetComponent<MeshFilter>().mesh = mesh;
    }
}
