using System.Text;
using UnityEngine;

// Writes the value of a property (item stats and the like) into a text, using the given format.
public abstract class PropertyFormatter : ScriptableObject
{
    public abstract void Format(PropertyValue value, string format, StringBuilder output);
}
