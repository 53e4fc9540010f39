// Stand-in for Unity's UIElements: src/ only imports the namespace, so it holds the element base and nothing more.
namespace UnityEngine.UIElements
{
    public class VisualElement { }
}
