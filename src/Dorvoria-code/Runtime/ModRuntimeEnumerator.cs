/*
 * Flattens the runtimes of a list of mods into one sequence of GameMod, walking each mod's
 * Runtimes list in turn. The struct is its own enumerable, and GetEnumerator returns a copy of
 * itself, so each foreach walks from the current position; Reset is not supported.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public struct ModRuntimeEnumerator : IEnumerable<GameMod>, IEnumerator<GameMod> {
    private List<Mod>.Enumerator m_modEnumerator;
    private List<GameMod>.Enumerator m_runtimeEnumerator;

    public GameMod Current => m_runtimeEnumerator.Current;
    object IEnumerator.Current => Current;

    public ModRuntimeEnumerator(List<Mod>.Enumerator modEnumerator) {
        m_modEnumerator = modEnumerator;
        m_runtimeEnumerator = ListReader<GameMod>.Empty.GetEnumerator();
    }

    public bool MoveNext() {
        // Starting on an empty list makes the first call fetch the first mod at once, and the loop
        // skips mods with no runtimes until one yields an item or the mods run out.
        while (!m_runtimeEnumerator.MoveNext()) {
            if (m_modEnumerator.MoveNext()) {
                m_runtimeEnumerator = m_modEnumerator.Current.Runtimes.GetEnumerator();
            } else {
                return false;
            }
        }

        return true;
    }

    void IDisposable.Dispose() { }

    void IEnumerator.Reset() {
        throw new System.NotSupportedException();
    }

    public ModRuntimeEnumerator GetEnumerator() {
        return this;
    }

    IEnumerator<GameMod> IEnumerable<GameMod>.GetEnumerator() {
        return GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() {
        return GetEnumerator();
    }
}
