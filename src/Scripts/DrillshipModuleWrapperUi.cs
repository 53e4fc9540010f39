/*
 * Shows one grid module in a list cell, using either a built-in default view or an instance of an
 * override prefab that the module's view names. SetData finds or adds the module's view component,
 * and SetView routes it to exactly one of the two UIs while hiding the other. ClearView empties
 * the cell. Disabling the cell only hides the prefab instance, while null data stops and drops
 * that instance.
 */
using UnityEngine;

public class DrillshipModuleWrapperUi : ItemElement<GridModule> {
    /// <summary>
    /// Default UI
    /// </summary>
    [SerializeField, NotNull, Tooltip("Default UI")]
    private DrillshipModuleViewUi m_defaultUi;

    
    // Module can be null
    private DrillshipModuleView m_module;
    private DrillshipModuleViewUi m_pooledUi;

    // ReSharper disable once InconsistentNaming
    private void OnDisable() {
        ClearView(false);
    }
    

    public override void SetData(in GridModule data) {
        if (data == null) {
            ClearView(true);
        }
        else if (m_module == null || m_module.gameObject != data.gameObject) {
            // A module without a view component gets one added and reset, so any non-null module
            // reaching SetView has a view.
            if (!data.TryGetComponent(out DrillshipModuleView view)) {
                view = data.gameObject.AddComponent<DrillshipModuleView>();
                view.Reset();
            }
            
            SetView(view);
        }
    }

    /// <param name="returnPooledUi">Return pooled UI to pool if true</param>
    private void ClearView(bool returnPooledUi) {
        m_module = null;
        SetDefaultUi(null);
        
        if (returnPooledUi) {
            SetPooledUi(null);
        }
        else if (m_pooledUi != null) {
            m_pooledUi.gameObject.SetActive(false);
        }
    }

    private void SetView(DrillshipModuleView module) {
        // Passing the same view twice does nothing; ClearView nulls m_module, so the first SetData
        // after a clear always rebuilds.
        if (m_module != module) {
            m_module = module;
            
            if (module.OverrideUiPrefab == null) {
                // Use default UI
                SetPooledUi(null);
                SetDefaultUi(module);
            }
            else {
                SetDefaultUi(null);
                SetPooledUi(module);
            }
        }
    }

    private void SetDefaultUi(DrillshipModuleView module) {
        m_defaultUi.Module = module;
        m_defaultUi.gameObject.SetActive(module != null);
    }

    private void SetPooledUi(DrillshipModuleView module) {
        var prefab = module != null ? module.OverrideUiPrefab : null;
        // A new instance is created only when the wanted prefab differs from the current
        // instance's prefab. With the same prefab, the existing instance is reused, pointed at the
        // new module and reactivated, since OnDisable may have hidden it.
        if ((m_pooledUi != null ? m_pooledUi.Module.OverrideUiPrefab : null) != prefab) {
            if (m_pooledUi != null) {
                m_pooledUi.Stop();
                m_pooledUi = null;
            }

            if (prefab != null) {
                m_pooledUi = (DrillshipModuleViewUi) prefab.Instantiate(transform, transform.position, transform.rotation);
                m_pooledUi.Module = module;
            }
        }
        else if (m_pooledUi != null) {
            m_pooledUi.Module = module;
            m_pooledUi.gameObject.SetActive(true);
        }
    }
}
