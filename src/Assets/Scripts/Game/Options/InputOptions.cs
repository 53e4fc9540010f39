using System;
using UnityEngine;

/// <summary>Look sensitivity per axis with the axes' inversion; <see cref="Value"/> is the signed multiplier.</summary>
[Serializable]
public struct Sensitivity
{
    public static readonly Sensitivity One = new Sensitivity(Vector2.one, false, false);

    [SerializeField] private Vector2 m_value;
    [SerializeField] private bool m_invertX;
    [SerializeField] private bool m_invertY;

    public Sensitivity(Vector2 value, bool invertX, bool invertY)
    {
        m_value = value;
        m_invertX = invertX;
        m_invertY = invertY;
    }

    public Vector2 AbsoluteValue => m_value;
    public bool InvertX => m_invertX;
    public bool InvertY => m_invertY;
    public Vector2 Value => new Vector2(m_invertX ? -m_value.x : m_value.x, m_invertY ? -m_value.y : m_value.y);

    public Sensitivity WithSensitivity(float x, float y) => new Sensitivity(new Vector2(x, y), m_invertX, m_invertY);
    public Sensitivity WithInvertX(bool invertX) => new Sensitivity(m_value, invertX, m_invertY);
    public Sensitivity WithInvertY(bool invertY) => new Sensitivity(m_value, m_invertX, invertY);
}

/// <summary>Controller stick dead zone: input below Min is ignored, from Min to Max it is rescaled to 0..1.</summary>
[Serializable]
public struct DeadZone
{
    public static readonly DeadZone Default = new DeadZone(0.15f, 0.95f);

    public float Min;
    public float Max;

    public DeadZone(float min, float max)
    {
        Min = min;
        Max = max;
    }

    /// <summary>The default dead zone when this one was never set.</summary>
    public DeadZone OrDefault() => Min == 0 && Max == 0 ? Default : this;

    public DeadZone WithMin(float min) => new DeadZone(min, Max);
    public DeadZone WithMax(float max) => new DeadZone(Min, max);
    /// <summary>The same dead zone at both ends: below deadZone and above 1 - deadZone.</summary>
    public DeadZone WithMinMax(float deadZone) => new DeadZone(deadZone, 1f - deadZone);
}

/// <summary>Which device the input hints show the bindings of.</summary>
public enum InputHintMode
{
    Auto,
    MouseKeyboard,
    Controller,
}

/// <summary>Inventories whose pickups are announced on the HUD.</summary>
[Flags]
public enum PickupNotificationsMode
{
    None = 0,
    Backpack = 1,
    Cargo = 2,
    Both = Backpack | Cargo,
}
