/*
 * Animates properties of one material over time. Each frame, Update samples colour gradients,
 * float curves and per-axis texture offset and scale curves at the elapsed time, then writes the
 * results to the material. Awake records each property's starting value, and OnDestroy sets every
 * property to its time-zero value before writing the recorded values back. Entries naming a
 * property the material lacks are skipped everywhere.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class AnimateShaderParametersImpl : MonoBehaviour {

    [HideInInspector]
    public Material _material;

    /// <summary>
    /// Seconds summed from Time.deltaTime since start or the last reset.
    /// </summary>
    float elapsed;

    public enum Loop {
        Not,
        Loop,
        Clamp,
        PingPong
    }

    [Serializable]
    public class Color {
        public string property;
        public Gradient colorCurve;
        public Loop loop = Loop.Loop;
        public float cycleDuration;
        
        /// <summary>
        /// Stays null unless Awake found the property on the material, and Restore skips entries
        /// where it is null.
        /// </summary>
        internal UnityEngine.Color? original;
    }

    [Serializable]
    public class Number {
        public string property;
        public AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);
        public Loop loop = Loop.Loop;
        public float cycleDuration;
        
        internal float? original;
    }

    [Serializable]
    public class Vector2 {
        public string property;

        [Serializable]
        public class Component {
            public float speed;
            public AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);
            public Loop loop = Loop.Loop;
        }

        public Component x;
        public Component y;
        
        internal UnityEngine.Vector2? original;
    }

    public List<Color> colors = new List<Color>();
    public List<Number> numbers = new List<Number>();
    public List<Vector2> texOffset = new List<Vector2>();
    public List<Vector2> texScale = new List<Vector2>();

    protected void Awake() {
        if (_material != null) {
            foreach (var p in colors.Where(p => _material.HasProperty(p.property))) {
                p.original = _material.GetColor(p.property);
            }

            foreach (var p in numbers.Where(p => _material.HasProperty(p.property))) {
                p.original = _material.GetFloat(p.property);
            }

            foreach (var p in texOffset.Where(p => _material.HasProperty(p.property))) {
                p.original = _material.GetTextureOffset(p.property);
            }

            foreach (var p in texScale.Where(p => _material.HasProperty(p.property))) {
                p.original = _material.GetTextureScale(p.property);
            }
        }
    }

    /// <summary>
    /// Maps a cycle position onto the curve's 0 to 1 range. Loop keeps the remainder, so 2.3 gives
    /// 0.3. Clamp limits the value to 0 to 1. PingPong rises from 0 to 1 and falls back over every
    /// 2 units, so 1.5 gives 0.5. Not passes the value through unchanged.
    /// </summary>
    float LoopValue(float value, Loop type) {
        switch (type) {
            case Loop.Loop:
                return value % 1;
            case Loop.Clamp:
                return Mathf.Clamp(value, 0, 1);
            case Loop.PingPong:
                return 1 - Mathf.Abs((value % 2) - 1);
            default:
                return value;
        }
    }

    void Restore() {
        if (_material != null) {
            foreach (var p in colors.Where(p => p.original != null && _material.HasProperty(p.property))) {
                _material.SetColor(p.property, p.original.Value);
            }

            foreach (var p in numbers.Where(p => p.original != null && _material.HasProperty(p.property))) {
                _material.SetFloat(p.property, p.original.Value);
            }

            foreach (var p in texOffset.Where(p => p.original != null && _material.HasProperty(p.property))) {
                _material.SetTextureOffset(p.property, p.original.Value);
            }

            foreach (var p in texScale.Where(p => p.original != null && _material.HasProperty(p.property))) {
                _material.SetTextureScale(p.property, p.original.Value);
            }
        }
    }

    /// <summary>
    /// Properties with a recorded original end at that value, and the rest keep their time-zero
    /// value.
    /// </summary>
    public void OnDestroy() {
        Evaluate(0);
        Restore();
    }

    /// <summary>
    /// Samples before adding deltaTime, so the first frame after start or a reset shows time zero.
    /// </summary>
    public void Update() {
        Evaluate(elapsed);
        elapsed += Time.deltaTime;
    }

    [ContextMenu("Restart")]
    public void ResetTime() {
        elapsed = 0;
    }

    void Evaluate(float t) {
        if (_material != null) {
            foreach (var p in colors.Where(p => _material.HasProperty(p.property))) {
                // Dividing time by the duration counts cycles: t 3 with duration 2 gives 1.5,
                // which Loop turns into 0.5.
                var color = p.colorCurve.Evaluate(LoopValue(t / p.cycleDuration, p.loop));
                _material.SetColor(p.property, color);
            }

            foreach (var p in numbers.Where(p => _material.HasProperty(p.property))) {
                var number = p.curve.Evaluate(LoopValue(t / p.cycleDuration, p.loop));
                _material.SetFloat(p.property, number);
            }

            foreach (var p in texOffset.Where(p => _material.HasProperty(p.property))) {
                // Texture axes multiply time by speed instead of dividing by a duration, so speed
                // is cycles per second: speed 0.5 at t 4 gives 2.
                var scaleX = p.x.curve.Evaluate(LoopValue(t == 0 ? 0 : (t * p.x.speed), p.x.loop));
                var scaleY = p.y.curve.Evaluate(LoopValue(t == 0 ? 0 : (t * p.y.speed), p.y.loop));

                _material.SetTextureOffset(p.property, new UnityEngine.Vector2(scaleX, scaleY));
            }

            foreach (var p in texScale.Where(p => _material.HasProperty(p.property))) {
                var scaleX = p.x.curve.Evaluate(LoopValue(t == 0 ? 0 : (t * p.x.speed), p.x.loop));
                var scaleY = p.y.curve.Evaluate(LoopValue(t == 0 ? 0 : (t * p.y.speed), p.y.loop));

                _material.SetTextureScale(p.property, new UnityEngine.Vector2(scaleX, scaleY));
            }
        }
    }
}

public class AnimateShaderParameters : AnimateShaderParametersImpl
{
    public Material material;

    /// <summary>
    /// Hides the base Awake and copies the public material into _material first, because the base
    /// Awake records originals only when _material is set.
    /// </summary>
    void Awake() {
        _material = material;
        base.Awake();
    }
}
