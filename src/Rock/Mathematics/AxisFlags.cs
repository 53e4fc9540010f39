using System;

// Sides of a box (grid module faces), as flags. X, Y and Z are the faces of the lowest coordinate on that axis
// (a module whose exterior is X has it at its x = 0 side), AltX, AltY and AltZ the opposite faces.
[Flags]
public enum AxisFlags
{
    Undefined = 0,
    X = 1 << 0,
    Y = 1 << 1,
    Z = 1 << 2,
    AltX = 1 << 3,
    AltY = 1 << 4,
    AltZ = 1 << 5,

    Left = X,
    Top = Y,
    Up = Y,
    Back = Z,
    Right = AltX,

    All = X | Y | Z | AltX | AltY | AltZ,
}
