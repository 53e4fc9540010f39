/// <summary>Saved state of one persistent component of a game object (see <see cref="IPersistentBehaviourBase{T}"/>).</summary>
public abstract class DataComponent : Data { }
