/*
 * Collects quads into reusable vertex, UV, color and index lists and copies them into a Mesh in
 * one call, so many quads draw as a single mesh. Callers clear the batch, add quads, then upload.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.UI;
using Object=UnityEngine.Object;

namespace DorteRel.Reborn
{
    internal sealed class SoftQuadBatch062
    {
        public readonly List<Vector3> vertices = new List<Vector3>(512);
        public readonly List<Vector2> uv = new List<Vector2>(512);
        public readonly List<Color32> colors = new List<Color32>(512);
        public readonly List<int> indices = new List<int>(768);
        public void Clear() { vertices.Clear(); uv.Clear(); colors.Clear(); indices.Clear(); }
        /// <summary>
        /// right and up are half-extents, so a center at the origin with right (1,0,0) and up
        /// (0,1,0) gives a 2×2 square. Each quad adds four corners with UVs from (0,0) to (1,1) and
        /// two triangles that share the first and third corners.
        /// </summary>
        public void Quad(Vector3 center, Vector3 right, Vector3 up, Color color)
        {
            int start = vertices.Count;
            vertices.Add(center - right - up); vertices.Add(center - right + up);
            vertices.Add(center + right + up); vertices.Add(center + right - up);
            uv.Add(new Vector2(0,0)); uv.Add(new Vector2(0,1)); uv.Add(new Vector2(1,1)); uv.Add(new Vector2(1,0));
            Color32 value = color; for (int i = 0; i < 4; i++) colors.Add(value);
            indices.Add(start); indices.Add(start+1); indices.Add(start+2); indices.Add(start); indices.Add(start+2); indices.Add(start+3);
        }
        public void Upload(Mesh mesh)
        {
            // Clearing first keeps old triangles from indexing past a shorter new vertex list.
            mesh.Clear(); mesh.SetVertices(vertices); mesh.SetUVs(0,uv); mesh.SetColors(colors); mesh.SetTriangles(indices,0); mesh.RecalculateBounds();
        }
    }
}
