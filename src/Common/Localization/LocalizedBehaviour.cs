using System.Reflection;
using UnityEngine;

/// <summary>Component with texts to localize: localized when it awakes and again whenever the language changes.</summary>
public abstract class LocalizedBehaviour : MonoBehaviour, ILocalizable
{
    protected virtual void Awake() => LocalizationManager.Register(this);

    protected virtual void OnDestroy() => LocalizationManager.Unregister(this);

    protected abstract void Localize(LocalizationProcessor handler);

    void ILocalizable.Localize(LocalizationProcessor handler) => Localize(handler);
}

/// <summary>Asset with texts to localize: localized while it is loaded and again whenever the language changes.</summary>
public abstract class LocalizedScriptableObject : ScriptableObject, ILocalizable
{
    protected virtual void OnEnable() => LocalizationManager.Register(this);

    protected virtual void OnDisable() => LocalizationManager.Unregister(this);

    protected virtual void Localize(LocalizationProcessor handler) { }

    void ILocalizable.Localize(LocalizationProcessor handler) => Localize(handler);

    /// <summary>Gives each localized string field with a key format its key and comment ({0}: the asset name).</summary>
    protected void GenerateLocalizationInfo()
    {
        for (var type = GetType(); type != typeof(LocalizedScriptableObject); type = type.BaseType)
        {
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                var format = field.GetCustomAttribute<LocalizedStringFormatAttribute>();
                if (field.FieldType != typeof(LocalizedString) || format?.Format == null)
                    continue;
                var text = (LocalizedString)field.GetValue(this);
                field.SetValue(this, new LocalizedString(string.Format(format.Format, name), text.OriginalText, string.Format(format.Description ?? string.Empty, name)));
            }
        }
        LocalizationManager.Localize(this);
    }
}
