// Stand-in for the UnityEditor namespace: twelve game scripts import it outside `#if UNITY_EDITOR` and use none of its
// types there (their editor code stays inside the #if), so only the namespace is declared.
namespace UnityEditor { }
