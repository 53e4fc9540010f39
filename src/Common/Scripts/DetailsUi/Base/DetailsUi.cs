/*
 * Abstract base for in-world details panels. Subclasses declare the component type they display
 * and fill the panel from a target and the tool input, returning whether they could. It runs in
 * edit mode too. Enabling it shows an editor preview prefab, remembered under a prefs key, under
 * its transform, and disabling it hides the preview. The renderer list can be filled by an editor
 * button and is checked by a validator.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[ExecuteAlways]
public abstract class DetailsUi : LocalizedBehaviour
{
    [NotNull, SerializeField, Tooltip("Renderers")]
    Renderer[] m_renderers = EmptyArray<Renderer>.Value;

    const string m_prefsKey = "DetailsUiPreviewPrefab";

    public abstract Type TargetType { get; }

    public abstract bool TryUpdateUi(Component target, ToolInput input);

    public ArrayReader<Renderer> Renderers {
        get => m_renderers;
        set => m_renderers = value.ToArray();
    }

    [Title("Editor"), EditorField(ButtonFlags.CustomMask)]
    protected GameObject Preview {
        get => EditorPreviewHelper.GetPrefab(m_prefsKey, "DetailsUiDefaultPreview");
        set => EditorPreviewHelper.SetPrefab(m_prefsKey, value);
    }

    void OnEnable()
    {
        EditorPreviewHelper.ShowPreview(Preview, transform);
    }

    void OnDisable()
    {
        EditorPreviewHelper.HidePreviews(transform);
    }

    /// <summary>
    /// The base class has nothing to localize. Subclasses such as TurretDetailsUi call it and then
    /// register their own strings.
    /// </summary>
    protected override void Localize(LocalizationProcessor handler)
    {
    }

    [Button(ButtonFlags.Scene | ButtonFlags.CustomMask)]
    public void FindRenderers()
    {
        m_renderers = FirstPersonUtils.FindRenderers(transform);
    }

    [Validate]
    protected ValidationErrors ValidateRenderers()
    {
        return FirstPersonUtils.ValidateRenderers(transform, m_renderers);
    }
}
