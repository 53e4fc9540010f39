/*
 * Links a component to the PaintPalette found on its own object or a parent, registering with it
 * while enabled and unregistering when disabled. Palette reads null whenever not registered, and
 * subclasses get palette changes through NotifyPaletteChanged.
 */
using UnityEngine;
using UnityEngine.Networking;

[ExecuteAlways]
public abstract class PaintContainer : NetworkBehaviour
{
    [Display(15)]
    public PaintPalette Palette
    {
        get
        {
            if (!m_registered)
            {
                return null;
            }
            return m_palette;
        }
    }

    private PaintPalette m_palette;
    private bool m_registered;

    public abstract void NotifyPaletteChanged(BitField32 changedPatternMask);

    protected virtual void Awake()
    {
        m_palette = GetComponentInParent<PaintPalette>();
    }

    protected virtual void OnEnable()
    {
        if (m_palette != null)
        {
            m_palette.Register(this);
            m_registered = true;
            // Passing the full mask makes the subclass treat every pattern as changed on each
            // enable.
            NotifyPaletteChanged(BitField32.Full);
        }
    }

    protected virtual void OnDisable()
    {
        if (m_palette != null)
        {
            m_palette.Unregister(this);
            m_registered = false;
        }
    }
}
