using UnityEngine;

namespace Host
{
    /// <summary>The GameObjects that the scene builders make: children, widgets, buttons and inactive holders.</summary>
    public static class SceneObjects
    {
        public static GameObject Child(string name, GameObject parent)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        public static T Widget<T>(string name, GameObject parent) where T : Component
        {
            return Child(name, parent).AddComponent<T>();
        }

        // A GameObject built inactive, so that its components wake once their references are set, as in a scene.
        public static GameObject Inactive(string name, GameObject parent)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            if (parent != null)
            {
                go.transform.SetParent(parent.transform, false);
            }
            return go;
        }

        /// <summary>A clickable button; a click calls target's method when one is given.</summary>
        public static UIButton Button(string name, GameObject parent, MonoBehaviour target, string method)
        {
            GameObject go = Child(name, parent);
            go.AddComponent<BoxCollider>();
            UIButton button = go.AddComponent<UIButton>();
            if (target != null)
            {
                button.onClick.Add(new EventDelegate(target, method));
            }
            return button;
        }
    }
}
