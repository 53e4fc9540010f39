/*
 * Base asset for writing task arguments as text. WriteArgumentFallback writes the definition's
 * text, in the highlight format when the format is "H", else the target's name, else a
 * missing-argument marker.
 */
using System.Text;
using UnityEngine;

namespace Rock.Quests
{
    public abstract class TaskArgumentFormatter : ScriptableObject
    {
        public abstract bool TryWriteArgument(in TaskActionArgument data, FormatArgs format, StringBuilder result);
        
        public static void WriteArgumentFallback(in TaskActionArgument data, FormatArgs format, StringBuilder result)
        {
            // The definition wins over the target when both are set.
            if (data.Definition)
            {
                if (format == "H")
                {
                    result.ConcatFormat(GlobalConfig<NumberFormatDefinition>.Value.HighlightFormat, data.Definition.ToString() ?? "-null name-");
                }
                else
                {
                    result.Append(data.Definition.ToString() ?? "-null name-");
                }
            }
            else if (data.Target != null)
            {
                result.Append(data.Target.Name ?? "-null target name-");
            }
            else
            {
                result.Append("-missing arg-");
            }
        }
    }
}
