/*
 * Holds one task action argument, either a definition or a scene target, with value equality and
 * network serialization. The implicit conversions build the definition-only or target-only form.
 * The public constructor builds a target-only value. Serialization writes a bool, then either the
 * definition or the target's scene id. Deserialize rebuilds the value by looking that id up among
 * scene objects.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Rock.Quests
{
    public struct TaskActionArgument : IEquatable<TaskActionArgument>
    {
        public readonly Definition Definition;
        public readonly ITrainTarget Target;

        private TaskActionArgument(Definition definition, ITrainTarget target)
        {
            Definition = definition;
            Target = target;
        }

        public TaskActionArgument(ITrainTarget target)
            : this(null, target)
        { }
        
        public override bool Equals(object obj)
        {
            return obj is TaskActionArgument argument && Equals(argument);
        }

        public bool Equals(TaskActionArgument other)
        {
            return 
                Definition == other.Definition && 
                Target == other.Target;
        }

        public override int GetHashCode()
        {
            // Hashes the definition when set, else the target's scene id, else 0; equal values
            // share both fields, so they hash the same.
            return Definition ? Definition.GetHashCode() : Target == null ? 0 : Target.SceneId.GetHashCode();
        }

        public bool TryGetIcon(out Sprite icon)
        {
            icon = Definition ? Definition.GetIcon() : null;
            return icon != null;
        }

        public void Serialize(NetworkWriter writer)
        {
            // True whenever Target is null, so the default value also takes the definition branch,
            // with a null definition written.
            var definitionOrTarget = Target == null;
            writer.WriteBool(definitionOrTarget);
            
            if (definitionOrTarget)
            {
                writer.SerializeDefinition(Definition);
            }
            else
            {
                writer.WriteGuid(Target.SceneId);
            }
        }

        public void Deserialize(NetworkReader reader)
        {
            if (reader.ReadBool())
            {
                // Goes through the implicit conversion from Definition, which leaves Target null.
                this = (TaskActionArgument) reader.DeserializeDefinition();
            }
            else
            {
                var sceneId = reader.ReadGuid();
                // An unknown scene id, or an object without ITrainTarget, gives a value whose
                // fields are both null.
                this = new TaskActionArgument(SceneObjectRuntimeIds.Lookup.TryGetValue(sceneId, out var sceneObject) && sceneObject.TryGetComponent<ITrainTarget>(out var target) ? target : null);
            }
        }

        public static implicit operator TaskActionArgument(Definition definition) => new TaskActionArgument(definition, null);

        public static implicit operator TaskActionArgument(LandingSite site) => new TaskActionArgument(null, site);

        public static implicit operator TaskActionArgument(IslandLevelLink link) => new TaskActionArgument(null, link);
        
        public static bool operator==(TaskActionArgument left, TaskActionArgument right) => left.Equals(right);
        
        public static bool operator!=(TaskActionArgument left, TaskActionArgument right) => !(left == right);
    }
}
