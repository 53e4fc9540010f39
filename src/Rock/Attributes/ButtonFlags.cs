using System;

/// <summary>When an inspector button (or editable field) is available and how it is drawn. The scripts of the several
/// versions of the game name the same modes differently: those names stand here as aliases.</summary>
[Flags]
public enum ButtonFlags
{
    None = 0,
    EditMode = 1 << 0,
    PlayMode = 1 << 1,
    ServerOnly = 1 << 2,
    Authority = 1 << 3,
    Active = 1 << 4,
    DynamicText = 1 << 5,
    MiddleAlign = 1 << 6,
    SpacingBefore = 1 << 7,
    Animated = 1 << 8,
    ContextMenu = 1 << 9,
    Scene = 1 << 10,
    CustomMask = 1 << 11,

    AnyMode = EditMode | PlayMode,
    All = AnyMode,
    AlwaysEnabled = AnyMode,
    EditModeOrPlayMode = AnyMode,
    InPlayOrEditMode = AnyMode,
    Button = AnyMode,
    InspectorButton = AnyMode,
    MainButton = AnyMode,
    Edit = EditMode,
    EditMenu = EditMode,
    Editor = EditMode,
    EditorButton = EditMode,
    EditorOnly = EditMode,
    ExecuteInEditMode = EditMode,
    InEditMode = EditMode,
    InEditor = EditMode,
    Play = PlayMode,
    Playmode = PlayMode,
    PlayModeOnly = PlayMode,
    PlaymodeOnly = PlayMode,
    CallInPlayMode = PlayMode,
    EnabledOnPlay = PlayMode,
    InPlayMode = PlayMode,
    PreviewInPlayMode = PlayMode,
}
