/// <summary>Saved state of an object of the scene, found again on load by its <see cref="SceneObjectIdentifier"/> (the object id).</summary>
public class DataSceneObject : DataGameObject { }
