/*
 * Keeps a stack of undo actions for changes made to loaded content: each helper applies a change
 * and pushes an action that restores the earlier state. RevertLast undoes the newest change, and
 * RevertAll unwinds every change newest first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class ContentPatch {
    // ReSharper disable once MemberCanBePrivate.Global
    public delegate ref T ReferenceGetter<T>();

    private static readonly List<Action> m_stack = new List<Action>( 32 );
    public static ListReader<Action> ActivePatches => m_stack;

    public static void RevertLast() {
        if ( m_stack.TryPop( out var revert ) ) {
            revert();
        }
    }

    public static void RevertAll() {
        while ( m_stack.TryPop( out var revert ) ) {
            revert();
        }
    }

    public static void Push( Action revertAction ) {
        m_stack.Add( revertAction );
    }

    /// <summary>
    /// Captures value now and pushes a restore of it without changing anything; the caller makes
    /// the change itself.
    /// </summary>
    public static void PushValue<T>(T value, Action<T> setter) {
        Push(() => setter(value));
    }

    public static void SetValue<T>( T value, Func<T> getter, Action<T> setter ) {
        SetValue( value, getter(), setter );
    }
    
    public static void SetValue<T>( T value, T originalValue, Action<T> setter ) {
        setter( value );
        Push( () => setter( originalValue ) );
    }
    
    /// <summary>
    /// The getter is called again when reverting, so the old value is written to whichever location
    /// it returns at that time.
    /// </summary>
    public static void SetValue<T>( T value, ReferenceGetter<T> refGetter ) {
        ref T reference = ref refGetter();
        T oldValue = reference;
        reference = value;
        Push( () => refGetter() = oldValue );
    }

    public static Component AddComponent( GameObject prefab, Type componentType ) {
        Component component = prefab.AddComponent( componentType );
        // DestroyImmediate with allowDestroyingAssets true is needed because the prefab is an
        // asset; the undo removes this exact component instance.
        Push( () => UnityEngine.Object.DestroyImmediate( component, true ) );
        return component;
    }

    public static T AddComponent<T>( GameObject prefab ) where T : Component {
        T component = prefab.AddComponent<T>();
        Push( () => UnityEngine.Object.DestroyImmediate( component, true ) );
        return component;
    }
}
