// Stand-in for the Unity engine (UnityEngine.Transform, RectTransform): the scene hierarchy. Skeleton; the engine stand-in issue fills in the behaviour.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();

        public Transform parent { get => m_parent; set => m_parent = value; }
        public int childCount => m_children.Count;
        public Transform GetChild(int index) => m_children[index];
        public IEnumerator GetEnumerator() => m_children.GetEnumerator();
    }

    public class RectTransform : Transform
    {
    }
}
