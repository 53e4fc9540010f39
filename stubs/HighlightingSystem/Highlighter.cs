// Stand-in for HighlightingSystem (Highlighter component): keeps the highlight state the game sets; nothing is drawn.
using UnityEngine;

namespace HighlightingSystem
{
    public class Highlighter : MonoBehaviour
    {
        public bool SeeThrough { get; set; }
        public bool ConstantHighlighting { get; private set; }
        public Color ConstantColor { get; private set; }

        public void ConstantOn(Color color)
        {
            ConstantColor = color;
            ConstantHighlighting = true;
        }

        public void ConstantOnImmediate(Color color) => ConstantOn(color);
    }
}
