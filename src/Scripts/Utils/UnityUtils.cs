/*
 * Static helpers for a Unity and NGUI client. They cover reflection-based component copying, a
 * coroutine that keeps a server-seeded timestamp advancing between server resyncs, reading and
 * setting NGUI scroll positions as 0..1 fractions, a Box-Muller normal sampler, vector and
 * transform utilities, and a coroutine that spreads object creation across frames by a time
 * budget. GetDragAmount and SetDragAmount share the same bounds arithmetic, so a fraction read by
 * one maps back to the same position in the other. RandomNormal caches its second sample in a
 * static field, so consecutive calls alternate between generating a pair and returning the stored
 * value.
 */
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System;
using Common;
using ServiceMessages;
using Lanes;
using UnityEngine;
using GameObject = UnityEngine.GameObject;

namespace InGame.Utils
{
    public static class UnityUtils
    {
        /// <summary>
        /// Implemented by objects whose clock is seeded by a server message; RefreshTimes reads
        /// HaveServerTimestamp and RefreshingTime and advances ServerTimestamp.
        /// </summary>
        public interface RefreshableTimer
        {
            bool HaveServerTimestamp { get; }
            bool RefreshingTime { get; }
            void OnMsgServerTime(Message m);
            DateTime ServerTimestamp { get; set; }
        }

        /// <summary>
        /// Second value of the last Box-Muller pair, returned by the next RandomNormal call; null
        /// when none is pending.
        /// </summary>
        static float? spare_RandomNormal;

        #region copycomponents

        /// <summary>
        /// Copies the values of the instance fields, public and non-public, that GetFields returns
        /// for source's runtime type onto target; properties are not copied, and reference-type
        /// fields end up pointing at the same objects in both.
        /// </summary>
        public static void Clone<T>(T source, T target)
        {
            var fields = source.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            for (int i = 0; i < fields.Length; i++) {
                var value = fields[i].GetValue(source);
                fields[i].SetValue(target, value);
            }
        }

        /// <summary>
        /// Adds a component of comp's exact runtime type, not just T, to gameObject, then
        /// field-copies comp onto it.
        /// </summary>
        public static T CopyComponent<T>(this T comp, GameObject gameObject) where T : Behaviour
        {
            var ret = gameObject.AddComponent(comp.GetType()) as T;
            UnityUtils.Clone(comp, ret);
            return ret;
        }

        /// <summary>
        /// Unity defers Destroy to the end of the frame, so comp still exists until then alongside
        /// the copy.
        /// </summary>
        public static T MoveComponent<T>(this T comp, GameObject gameObject) where T : Behaviour
        {
            var ret = comp.CopyComponent(gameObject);
            UnityEngine.Object.Destroy(comp);
            return ret;
        }

        #endregion

        /// <summary>
        /// Coroutine that keeps ServerTimestamp ticking. Without a server time it subscribes
        /// OnMsgServerTime, sends "QuestsNow" and waits frame by frame for the reply. Then, while
        /// RefreshingTime holds, it calls onTimeUpdate every refreshTimeInClient seconds, adds the
        /// real elapsed time to the timestamp, and re-requests server time after
        /// refreshTimeFromServer accumulated seconds. It ends as soon as onTimeUpdate returns
        /// false.
        /// </summary>
        public static IEnumerator RefreshTimes(this RefreshableTimer self,
                                               System.Func<bool> onTimeUpdate,
            float refreshTimeFromServer, float refreshTimeInClient)
        {
            if (!self.HaveServerTimestamp) {
                ClientSession.instance.OnMessage += self.OnMsgServerTime;
                ClientSession.instance.Send("QuestsNow");

                while (!self.HaveServerTimestamp) yield return null;
            }
            // The stopwatch measures real time across the WaitForSeconds yield, so the timestamp
            // advances by actual elapsed time rather than the nominal wait, which can overshoot by
            // part of a frame.
            var stopWatch = new Stopwatch();
            var elapsedTime = 0f;
            var delta = 0f;
            while (self.RefreshingTime) {
                while (elapsedTime < refreshTimeFromServer) {
                    stopWatch.Start();
                    if (!onTimeUpdate.Invoke()) {
                        yield break;
                    } else {
                        yield return new WaitForSeconds(refreshTimeInClient);
                        stopWatch.Stop();
                        // Example: with refreshTimeInClient 1, a wait that really takes 1.02 s
                        // adds 1.02 s to both the timestamp and elapsedTime.
                        delta = (float)stopWatch.Elapsed.TotalSeconds;
                        self.ServerTimestamp = self.ServerTimestamp.AddSeconds(delta);
                        stopWatch.Reset();
                        elapsedTime += delta;
                    }
                }
                // Subtracting instead of zeroing keeps the overshoot: with refreshTimeFromServer
                // 10 and elapsedTime 10.3, the next cycle starts at 0.3.
                elapsedTime -= refreshTimeFromServer;
                // Requests a fresh server time; the reply reaches self through OnMsgServerTime
                // while the loop keeps counting locally.
                ClientSession.instance.OnMessage += self.OnMsgServerTime;
                ClientSession.instance.Send("QuestsNow");
            }
        }
        /// <summary>
        /// Reports the scroll position as a fraction of the scrollable range on each axis, where x
        /// 0 is the left edge and y 0 is the top edge; content with zero width or height yields
        /// 0,0.
        /// </summary>
        public static void GetDragAmount(this UIScrollView scroll, out float x, out float y)
        {
            var panel = scroll.GetComponent<UIPanel>();

            var b = scroll.bounds;
            if (b.min.x == b.max.x || b.min.y == b.max.y) {
                x = 0f;
                y = 0f;
            } else {
                // Half the clip size is inset from the content bounds, so left and right are the
                // clip-centre positions that show each content edge. Example: bounds x from -100
                // to 300 and clip width 200 give left 0 and right 200, so a clip centre of 50
                // gives x 0.25.
                Vector4 region = panel.finalClipRegion;
                float hw = region.z * 0.5f;
                float hh = region.w * 0.5f;
                float left = b.min.x + hw;
                float right = b.max.x - hw;
                float bottom = b.min.y + hh;
                float top = b.max.y - hh;

                // Soft clipping widens the range by the softness on each side, the same as in
                // SetDragAmount.
                if (panel.clipping == UIDrawCall.Clipping.SoftClip) {
                    left -= panel.clipSoftness.x;
                    right += panel.clipSoftness.x;
                    bottom -= panel.clipSoftness.y;
                    top += panel.clipSoftness.y;
                }
                // Current clip centre is the clip offset plus the base clip region centre;
                // InverseLerp clamps the result to 0..1, and y runs from top to bottom.
                Vector2 relativePos = (Vector2)panel.clipOffset + (Vector2)panel.baseClipRegion;
                x = Mathf.InverseLerp(left, right, relativePos.x);
                y = Mathf.InverseLerp(top, bottom, relativePos.y);
            }
        }

        /// <summary>
        /// With spring, animates toward the position for fractions x,y through a SpringPanel
        /// instead of jumping; otherwise it delegates to NGUI's three-argument overload.
        /// </summary>
        public static void SetDragAmount(this UIScrollView scroll, float x, float y, bool updateScrollbars, bool spring)
        {
            if (spring) {
                var panel = scroll.GetComponent<UIPanel>();
                // An existing SpringPanel is reused rather than duplicated.
                var sp = NGUITools.AddMissingComponent<SpringPanel>(scroll.gameObject);
                sp.enabled = true;
                var b = scroll.bounds;
                if (b.min.x == b.max.x || b.min.y == b.max.y)
                    return;
                Vector4 region = panel.finalClipRegion;
                float hw = region.z * 0.5f;
                float hh = region.w * 0.5f;
                float left = b.min.x + hw;
                float right = b.max.x - hw;
                float bottom = b.min.y + hh;
                float top = b.max.y - hh;

                if (panel.clipping == UIDrawCall.Clipping.SoftClip) {
                    left -= panel.clipSoftness.x;
                    right += panel.clipSoftness.x;
                    bottom -= panel.clipSoftness.y;
                    top += panel.clipSoftness.y;
                }
                // Inverts GetDragAmount's mapping to get the desired clip centre, then shifts the
                // transform by the gap from the current centre. Example: left 0, right 200 and x
                // 0.25 give px 50; with region.x 120, pos.x grows by 70.
                var px = Mathf.Lerp(left, right, x);
                var py = Mathf.Lerp(top, bottom, y);
                var pos = scroll.transform.localPosition;
                // Only axes the scroll view allows to move are changed.
                if (scroll.canMoveHorizontally)
                    pos.x += (region.x - px);
                if (scroll.canMoveVertically)
                    pos.y += (region.y - py);
                sp.target = pos;
                if (updateScrollbars)
                    scroll.UpdateScrollbars(true);
            } else
                scroll.SetDragAmount(x, y, updateScrollbars);
        }

        // for when an approximate representation of a Gaussian probability distribution is sufficient.
        public static float RandomNormal(float stdDev = 1, float mean = 0)
        {
            // The cached value is scaled with this call's stdDev and mean, not those of the call
            // that produced it.
            if (spare_RandomNormal.HasValue) {

                var r = spare_RandomNormal.Value * stdDev + mean;
                spare_RandomNormal = null;
                return r;
            }
            float u, v, S;

            // Polar method: points are drawn in the square until one lies strictly inside the unit
            // circle and off the origin, since Log(0) is undefined and S must stay below 1.
            do {
                u = 2.0f * UnityEngine.Random.value - 1.0f;
                v = 2.0f * UnityEngine.Random.value - 1.0f;
                S = u * u + v * v;
            }
            while (S >= 1.0f || S == 0f);

            // Box-Muller transform
            var fac = Mathf.Sqrt(-2.0f * Mathf.Log(S) / S);
            // haciendo una aproximacion con box muller para generar una N(0,1) => N(rMean', rDesv')
            spare_RandomNormal = v * fac;
            // u*fac and v*fac are two independent standard normals. Example: u 0.3 and v 0.4 give
            // S 0.25 and fac about 3.33, so about 1.0 is returned before scaling and 1.33 is
            // cached.
            return u * fac * stdDev + mean;
        }

        #region VectorExtensions

        // forma de multiplicacion elemento a elemento en los vectores
        // [a1,a2,a3]*[b1,b2,b3] = [a1*b1,a2*b2,a3*b3]
        public static Vector3 Multiply(this Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        // forma de division elemento a elemento en los vectores
        // [a1,a2,a3]./[b1,b2,b3] = [a1/b1,a2/b2,a3/b3]
        public static Vector3 Divide(this Vector3 a, Vector3 b)
        {
            // A zero component in b follows float rules and yields infinity or NaN instead of
            // throwing.
            return new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
        }

        // seteos de los vectores 
        public static Vector3 WithX(this Vector3 v, float x) { return new Vector3(x, v.y, v.z); }
        public static Vector3 WithY(this Vector3 v, float y) { return new Vector3(v.x, y, v.z); }
        public static Vector3 WithZ(this Vector3 v, float z) { return new Vector3(v.x, v.y, z); }

        #endregion

        #region CustomComponent

        /// <summary>
        /// offsetMin and offsetMax are added to the target's bounds relative to the panel before
        /// NGUI constrains it. A negative offsetMin and a positive offsetMax enlarge the box,
        /// adding a margin that must also stay inside. Returns what the NGUI overload returns.
        /// </summary>
        public static bool ConstrainTargetToBounds(this UIPanel self, Transform target, bool immediate, Vector3 offsetMin, Vector3 offsetMax)
        {
            Bounds b = NGUIMath.CalculateRelativeWidgetBounds(self.transform, target, true, true);
            b.min += offsetMin;
            b.max += offsetMax;
            return self.ConstrainTargetToBounds(target.transform, ref b, immediate);
        }

        #endregion

        #region Equalities

        /// <summary>
        /// Each component is compared with Mathf.Approximately separately; there is no overall
        /// distance tolerance.
        /// </summary>
        public static bool Approximately(this Vector2 v1, Vector2 v2)
        {
            return Mathf.Approximately(v1.x, v2.x) && Mathf.Approximately(v1.y, v2.y);
        }

        public static bool Approximately(this Vector3 v1, Vector3 v2)
        {
            return Mathf.Approximately(v1.x, v2.x) && Mathf.Approximately(v1.y, v2.y) && Mathf.Approximately(v1.z, v2.z);
        }
        #endregion

        /// <summary>
        /// The child gets an identity local transform and the parent's layer; with a null parent
        /// the object is left at the scene root.
        /// </summary>
        public static GameObject CreateEmptyChild(this GameObject parent, string name = "GameObject")
        {
            var go = new GameObject(name);

            if (go != null && parent != null) {
                var t = go.transform;
                t.parent = parent.transform;
                t.localPosition = Vector3.zero;
                t.localRotation = Quaternion.identity;
                t.localScale = Vector3.one;
                go.layer = parent.layer;
            }

            return go;
        }

        /// <summary>
        /// The implicit Unity bool test drops null and destroyed objects before gameObject is
        /// touched; filtering is lazy and happens on enumeration.
        /// </summary>
        public static IEnumerable<T> WhereActive<T>(this IEnumerable<T> objs) where T : MonoBehaviour
        {
            return objs.Where((o) => o && o.gameObject.activeInHierarchy);
        }

        public static IEnumerable<GameObject> WhereActive(this IEnumerable<GameObject> objs)
        {
            return objs.Where((o) => o && o.gameObject.activeInHierarchy);
        }

        #region StringParsers

        /// <summary>
        /// Parses "x;y;z" with the invariant culture. An empty string or a split into anything
        /// other than three parts returns defaultValue, while a malformed number makes float.Parse
        /// throw.
        /// </summary>
        private static Vector3 ParseVector (string value, Vector3 defaultValue)
        {
            if(value != string.Empty) {
                var split = value.Split(new char[]{';'});

                if(split.Length == 3) {
                    return new Vector3(float.Parse(split[0], System.Globalization.CultureInfo.InvariantCulture),
                                       float.Parse(split[1], System.Globalization.CultureInfo.InvariantCulture),
                                       float.Parse(split[2], System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            return defaultValue;
        }
        #endregion

        /// <summary>
        /// Index of the first direct child matching p, or -1; grandchildren are not searched.
        /// </summary>
        public static int FindChildN(this Transform t, Predicate<Transform> p)
        {
            for (int i = 0; i < t.childCount; i++) {
                var child = t.GetChild(i);
                if (p(child)) {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Same direct-child search, returning the Transform itself or null.
        /// </summary>
        public static Transform FindChild(this Transform t, Predicate<Transform> p)
        {
            for (int i = 0; i < t.childCount; i++) {
                var child = t.GetChild(i);
                if (p(child)) {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// Camera.allCameras lists only enabled cameras; returns the first whose GameObject is on
        /// the given layer, or null.
        /// </summary>
        public static Camera FindCameraInLayer(int layer)
        {
            for (int i = 0; i < Camera.allCameras.Length;  ++i) {
                var cam = Camera.allCameras[i];
                if (cam.gameObject.layer == layer) {
                    return cam;
                }
            }
            return null;
        }
        public static void SetLayerRecursively(this GameObject go, int layerNumber)
        {
            go.layer = layerNumber;

            // Passing true includes inactive descendants, and the result also contains go's own
            // Transform.
            foreach (Transform trans in go.GetComponentsInChildren<Transform>(true)) {
                trans.gameObject.layer = layerNumber;
            }
        }

        /// <summary>
        /// Coroutine that runs Init and then Create for each element of GetSource, yielding a frame
        /// once elapsedThreshold of real time has passed. Frame receives the number created in the
        /// finished slice; End receives the count of the last slice only, not the total.
        /// </summary>
        public static IEnumerator CreateOverManyFrames<T>(Action Init, Func<IEnumerable<T>> GetSource, Action<T> Create, Action<int> Frame, Action<int> End, 
                                                        System.TimeSpan elapsedThreshold)
        {
            var sw = Stopwatch.StartNew();
            sw.Start();
            Init();

            int count = 0;

            foreach (var i in GetSource()) {
                // The check comes before each Create, so every slice creates at least one item.
                // Example: with a 5 ms threshold and 2 ms per item, the check at 6 ms fires after
                // three items and Frame(3) is called.
                if (sw.Elapsed >= elapsedThreshold) {
                    sw.Reset();
                    Frame(count);
                    yield return null;
                    sw.Start();
                    count = 0;
                }

                Create(i);

                count++;
            }
            End(count);
        }


    }
}
