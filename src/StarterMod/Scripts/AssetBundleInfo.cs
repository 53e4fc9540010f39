/*
 * Tracks one asset bundle through two stages: first opening the bundle file, then loading all its
 * assets, each of which can run synchronously or asynchronously. A load method starts nothing once
 * its stage is done or in flight, and asset loading needs an open bundle first. Async completions
 * store the result and clear the request, and IsLoading and IsLoadingAssets report that request.
 * Whenever assets are set, any BundleInitAsset among them is collected into InitAssets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AssetBundleInfo {
    public readonly string Path;
    public readonly bool IsLocal;
    
    /// <summary>
    /// Non-null only while an async open is pending; OnLoadCompleted clears it.
    /// </summary>
    private AssetBundleCreateRequest m_load;
    private AssetBundle m_bundle;
    public AssetBundle Bundle => m_bundle;
    
    private AssetBundleRequest m_assetLoad;
    private UnityEngine.Object[] m_assets;
    public ArrayReader<UnityEngine.Object> Assets => m_assets;
    
    private List<BundleInitAsset> m_initAssets = new List<BundleInitAsset>();
    public ListReader<BundleInitAsset> InitAssets => m_initAssets;

    public AssetBundleCreateRequest LoadRequest => m_load;
    public AssetBundleRequest LoadAssetsRequest => m_assetLoad;
    
    public bool IsLoading => m_load != null;
    public bool IsLoadingAssets => m_assetLoad != null;

    public AssetBundleInfo( string path, bool isLocal ) {
        Path = path;
        IsLocal = isLocal;
    }

    public AssetBundleInfo( string path, bool isLocal, AssetBundle bundle ) : this( path, isLocal ) {
        m_bundle = bundle;
    }

    public AssetBundleInfo( string path, bool isLocal, AssetBundle bundle, UnityEngine.Object[] assets ) : this( path, isLocal, bundle ) {
        SetAssets( assets );
    }

    public void Load() {
        // Skipped if assets are present, an async open is pending or the bundle is open, so
        // calling Load while LoadAsync is still pending leaves Bundle null until completion.
        if ( m_assets == null && m_load == null && m_bundle == null ) {
            ThrowEditorException();
            m_bundle = AssetBundle.LoadFromFile( Path );
        }
    }

    public void LoadAsync() {
        if ( m_assets == null && m_load == null && m_bundle == null ) {
            ThrowEditorException();
            m_load = AssetBundle.LoadFromFileAsync( Path );
            m_load.completed += OnLoadCompleted;
        }
    }

    private void OnLoadCompleted( AsyncOperation obj ) {
        m_bundle = m_load.assetBundle;
        m_load = null;
    }

    public void LoadAssets() {
        // Scene bundles are excluded because Unity cannot load their assets with LoadAllAssets;
        // without an open bundle this does nothing.
        if ( m_assets == null && m_bundle != null && !m_bundle.isStreamedSceneAssetBundle && m_assetLoad == null ) {
            ThrowEditorException();
            SetAssets( m_bundle.LoadAllAssets() );
        }
    }

    public void LoadAssetsAsync() {
        if ( m_assets == null && m_bundle != null && !m_bundle.isStreamedSceneAssetBundle && m_assetLoad == null ) {
            ThrowEditorException();
            m_assetLoad = m_bundle.LoadAllAssetsAsync();
            m_assetLoad.completed += OnAssetLoadCompleted;
        }
    }

    private void ThrowEditorException() {
    }
    
    private void OnAssetLoadCompleted( AsyncOperation obj ) {
        SetAssets( m_assetLoad.allAssets );
        m_assetLoad = null;
    }

    /// <summary>
    /// Callers must pass a non-null array; each BundleInitAsset found is appended to the existing
    /// list.
    /// </summary>
    private void SetAssets( UnityEngine.Object[] assets ) {
        m_assets = assets;

        foreach ( var asset in assets ) {
            if (asset is BundleInitAsset initAsset ) {
                m_initAssets.Add( initAsset );
            }
        }
    }
}
