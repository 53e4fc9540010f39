using UnityEngine;

/// <summary>
/// Its static constructor registers sample console variables: a damage multiplier kept in its own
/// captured value, the cog speed field, the quality level and the master volume. The empty Init,
/// run at subsystem registration, touches the class so that constructor runs at startup.
/// </summary>
public class ConsoleTest
{
    public static float CogSpeed = 1F;

    static ConsoleTest()
    {
        ConsoleStore.Register("ai.cogDamage", "Damage multiplier of the cogs", 1F);

        ConsoleStore.Register("ai.cogspeed", "Movement speed of the cogs", () => ConsoleTest.CogSpeed, (x) => ConsoleTest.CogSpeed = x);

        ConsoleStore.Register("graphics.quality", "Render quality profile, 0 = very low, 5 = ultra",
            () => QualitySettings.GetQualityLevel(), (x) => QualitySettings.SetQualityLevel(x));

        ConsoleStore.Register("volume", "Master volume", () => AudioListener.volume, (x) => AudioListener.volume = x);
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void Init()
    {
    }

}
