/*
 * Declares one method that takes an array of 2D vertices and returns an int array.
 */
using UnityEngine;

public interface IRageTriangulator
{
    int[] Triangulate(Vector2[] verts);
}
