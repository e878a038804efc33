using System;
using UnityEngine;

namespace InGame.Utils
{
    public static class MathUtils
    {
        public static float Sqr(float value)
        {
            return value * value;
        }

        // Float form of NGUIMath.SpringDampen: decays the momentum and returns the distance it covers in deltaTime.
        public static float SpringDampen(ref float momentum, float strength, float deltaTime)
        {
            float decay = (float)Math.Exp(-strength * Math.Min(deltaTime, 1f));
            float moved = strength > 0f ? momentum * ((1f - decay) * 60f / strength) : momentum * (deltaTime * 60f);
            momentum *= decay;
            return moved;
        }

        // Where the line through start1-end1 meets the line through start2-end2; end1 when the lines are parallel.
        public static Vector2 LineIntersectionPoint(Vector2 start1, Vector2 end1, Vector2 start2, Vector2 end2)
        {
            float a1 = end1.y - start1.y, b1 = start1.x - end1.x, c1 = a1 * start1.x + b1 * start1.y;
            float a2 = end2.y - start2.y, b2 = start2.x - end2.x, c2 = a2 * start2.x + b2 * start2.y;
            float det = a1 * b2 - a2 * b1;
            if (Math.Abs(det) < 1e-6f)
            {
                return end1;
            }
            return new Vector2((b2 * c1 - b1 * c2) / det, (a1 * c2 - a2 * c1) / det);
        }

        // Number of points where the two circles meet (0, 1 or 2); with none, both points are NaN.
        public static int FindCircleCircleIntersections(float cx0, float cy0, float radius0, float cx1, float cy1, float radius1,
            out Vector2 intersection1, out Vector2 intersection2)
        {
            intersection1 = intersection2 = new Vector2(float.NaN, float.NaN);
            float dx = cx1 - cx0, dy = cy1 - cy0;
            float dist = (float)Math.Sqrt(dx * dx + dy * dy);
            if (dist > radius0 + radius1 || dist < Math.Abs(radius0 - radius1) || dist == 0f)
            {
                return 0;
            }
            float a = (radius0 * radius0 - radius1 * radius1 + dist * dist) / (2f * dist);
            float h = (float)Math.Sqrt(Math.Max(0f, radius0 * radius0 - a * a));
            float mx = cx0 + a * dx / dist, my = cy0 + a * dy / dist;
            intersection1 = new Vector2(mx + h * dy / dist, my - h * dx / dist);
            intersection2 = new Vector2(mx - h * dy / dist, my + h * dx / dist);
            return h == 0f ? 1 : 2;
        }
    }
}
