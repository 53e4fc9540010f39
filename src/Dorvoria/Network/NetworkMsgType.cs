/// <summary>
/// Defines the game's custom network message type numbers. The static constructor builds a 256-slot
/// table from number to constant name once, by reflecting over the class's short constants.
/// NetProfilerDebugOutput uses the table to label types above the built-in range.
/// </summary>
public static class NetworkMsgType
{
    public const short GameSettings = 48;

    /// <summary>
    /// SpawnMessage shares 49 with SpawnTool, and OtherMessage shares 69 with InventoryControl, so
    /// those names compete for one slot in the table.
    /// </summary>
    const short SpawnMessage = 49;
    const short OtherMessage = 69;
    public const short SpawnTool = 49;
    public const short SpawnPrefab = 50;
    public const short SpawnPooledEffect = 51;
    public const short SpawnModule = 52;
    public const short SpawnSubpart = 53;
    public const short SpawnWagons = 54;
    public const short AddWagon = 55;
    public const short SpawnParts = 56;
    public const short SpawnPooledPrefab = 57;

    public const short InventoryControl = 69;
    public const short WorldUpdate = 70;
    public const short WorldUpdateAck = 71;
    public const short UseActionCommand = 72;
    public const short UseActionResponse = 73;
    public const short UseActionRpc = 74;
    public const short WeaponEffectRpc = 75;
    public const short PlayerInputCommands = 76;
    public const short PlayerMovementState = 77;
    public const short EntityInterpolation = 78;
    public const short EntityInterpolationEnd = 79;
    public const short UserLogo = 81;
    public const short Chat = 82;
    public const short WeaponInput = 83;
    public const short Quests = 84;
    public const short Achievement = 85;
    public const short PaintPalette = 86;
    public const short PaintSegment = 87;

    // Used for GUI
    public static readonly ArrayReader<string> Names;

    #region Static Constructor

    static NetworkMsgType()
    {
        var names = new ArrayStore<string>(256);
        foreach ((var info, var value) in typeof(NetworkMsgType).GetConstants<short>())
        {
            // Every value must be below 256 to fit the table, and a repeated value replaces the
            // name already in its slot.
            names[value] = info.Name;
        }
        Names = names.Data;
    }

    #endregion Static Constructor
}
