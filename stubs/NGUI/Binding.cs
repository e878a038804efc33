// Stand-in for NGUI's PropertyBinding and PropertyReference: copies a named field or property of one component to another.
using System.Reflection;
using UnityEngine;

public class PropertyReference
{
    const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    public Component target;
    public string name;

    internal object Get()
    {
        PropertyInfo p = target.GetType().GetProperty(name, Flags);
        if (p != null) return p.GetValue(target, null);
        FieldInfo f = target.GetType().GetField(name, Flags);
        return f == null ? null : f.GetValue(target);
    }

    internal void Set(object value)
    {
        PropertyInfo p = target.GetType().GetProperty(name, Flags);
        if (p != null)
        {
            p.SetValue(target, value, null);
            return;
        }
        FieldInfo f = target.GetType().GetField(name, Flags);
        if (f != null) f.SetValue(target, value);
    }
}

/// <summary>
/// Copies only when UpdateTarget is called, whereas NGUI's binding also copies on its own each
/// frame, according to its update setting.
/// </summary>
public class PropertyBinding : MonoBehaviour
{
    public PropertyReference source;
    public PropertyReference target;

    public void UpdateTarget()
    {
        if (source == null || target == null || source.target == null || target.target == null) return;
        target.Set(source.Get());
    }
}
