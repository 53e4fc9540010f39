/*
 * Holds the Mod being constructed so GameMod's constructor can read it. CreateInstance sets it
 * around Activator.CreateInstance and restores the previous value in finally, including when the
 * constructor throws.
 */
using System;

public static class GameModInitContext
{
    private static Mod m_current;

    public static Mod Current => m_current;

    public static GameMod CreateInstance(Mod owner, Type gameModType)
    {
        var prev = m_current;
        m_current = owner;
        try
        {
            return (GameMod)Activator.CreateInstance(gameModType);
        }
        finally
        {
            m_current = prev;
        }
    }
}
