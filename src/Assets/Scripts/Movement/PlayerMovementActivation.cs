/// <summary>
/// Subclass of AliveActivation that adds nothing, giving player movement its own activation type.
/// </summary>
public class PlayerMovementActivation : AliveActivation { }
