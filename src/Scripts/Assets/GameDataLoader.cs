/*
 * Loads game data asset bundles in two phases that share the static bundle list and two flags.
 * Init stores the bundles and starts each one's async load. StartLoadingData blocks until those
 * loads end, then starts asset loading in every bundle. Each bundle's assets are registered when
 * its request completes, and each completion re-checks whether every bundle is done. The last
 * check runs every bundle's InitAssets and raises DataLoadingFinished once. Reset clears the state
 * and all event subscribers so a new Init can start over.
 */
using System;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class GameDataLoader
{
    public static event Action DataLoadingStarted;
    public static event Action DataLoadingFinished;

    private static ListReader<AssetBundleInfo> m_bundles = null;

    private static bool m_hasDataLoadingStarted = false;
    private static bool m_hasDataLoadingFinished = false;

    /// <summary>
    /// True as soon as Init has assigned bundles, whereas HasDataLoadingStarted only turns true
    /// inside StartLoadingData.
    /// </summary>
    public static bool HasLoadingStarted => !m_bundles.IsNull;
    public static bool HasDataLoadingStarted => m_hasDataLoadingStarted;
    public static float Progress => m_hasDataLoadingFinished ? 1 : CalculateProgress();
    public static bool IsCompleted => m_hasDataLoadingFinished;

    public static ListReader<AssetBundleInfo> Bundles => m_bundles;

    static float CalculateProgress()
    {
        if (m_hasDataLoadingStarted == false) return 0;

        float progress = 0;
        int count = 0;
        
        foreach (var bundle in m_bundles)
        {
            // Bundles that failed to load (null Bundle) and streamed-scene bundles are left out of
            // both the sum and the count.
            if (bundle.Bundle != null && bundle.Bundle.isStreamedSceneAssetBundle == false)
            {
                ++count;
                // A bundle with no request counts as done; a running request is capped at 0.999 so
                // the average stays below 1 until IsCompleted takes over, e.g. one bundle done (1)
                // and one at 0.5 gives 0.75.
                progress += bundle.LoadAssetsRequest == null ? 1 : Mathf.Clamp(bundle.LoadAssetsRequest.progress, 0, 0.999f);
            }
        }
        
        // With no countable bundle the progress is 1 rather than a division by zero.
        return count == 0 ? 1 : progress / count;
    }

    static void UpdateCompleted()
    {
        // Returns before StartLoadingData has run and after the finish step has run once, so
        // InitAssets and the event are not repeated.
        if (m_hasDataLoadingStarted == false || m_hasDataLoadingFinished) return;
		
        foreach (var b in m_bundles)
        {
            // Leaves as soon as any bundle is still loading; that bundle's completion callback
            // calls this method again.
            if (b.IsLoadingAssets) return;
        }

        Debug.Log($"{DateTime.UtcNow:HH:mm:ss.fff} Game data bundles asset loading finished");
        
        foreach (var b in m_bundles)
        {
            foreach (var resource in b.InitAssets)
            {
                resource.Init();
            }
        }
		
        Debug.Log($"{DateTime.UtcNow:HH:mm:ss.fff} Game data bundles configs loaded and applied");

        // The event fires before the flag is set, so handlers still see IsCompleted as false.
        DataLoadingFinished?.Invoke();
        m_hasDataLoadingFinished = true;
    }

    public static void Reset()
    {
        m_bundles = null;
        m_hasDataLoadingStarted = false;
        m_hasDataLoadingFinished = false;
        
        // Subscribers are dropped as well, so listeners must subscribe again after a Reset.
        DataLoadingStarted = null;
        DataLoadingFinished = null;
    }

    public static void Init(ListReader<AssetBundleInfo> dataBundles)
    {
        // Clearing the flags lets a second Init load a new bundle set through the same steps.
        m_hasDataLoadingStarted = false;
        m_hasDataLoadingFinished = false;
        
        var timer = TimeOffset.Now;
        m_bundles = dataBundles;

        foreach (var bundle in m_bundles)
            bundle.LoadAsync();
        
        Debug.Log($"{DateTime.UtcNow:HH:mm:ss.fff} Game data bundles set in {timer.Elapsed.Milliseconds:0.} ms, bundle paths:\r\n    " + m_bundles.Select(s => s.Path).JoinStringOrDefault("\r\n    "));
    }
    
    public static void StartLoadingData()
    {
        if (m_bundles.IsNull || m_hasDataLoadingStarted) return;
        m_hasDataLoadingStarted = true;
        var timer = TimeOffset.Now;

        foreach (var bundle in m_bundles)
        {
            // Polls every 10 ms and blocks the calling thread until each bundle's own async load
            // has ended, since asset loading needs the loaded bundle.
            while (bundle.IsLoading)
                Thread.Sleep(10);
        }
        
        Debug.Log($"{DateTime.UtcNow:HH:mm:ss.fff} Game data bundles wait for loading completed in {timer.Elapsed.Milliseconds:0.} ms");
        timer = TimeOffset.Now;

        foreach (var bundle in m_bundles)
        {
            bundle.LoadAssetsAsync();
            
            if (bundle.LoadAssetsRequest != null)
            {
                // Registration waits for the request's completed callback, which also runs the
                // finish check.
                bundle.LoadAssetsRequest.completed += _ => OnBundleAssetsLoaded(bundle, true);
            }
            else
            {
                // Without a request the assets are added at once; the finish check is skipped here
                // because the call after the loop covers it.
                OnBundleAssetsLoaded(bundle, false);
            }
        }
        
        Debug.Log($"{DateTime.UtcNow:HH:mm:ss.fff} Game data bundles asset loading started asynchronously in {timer.Elapsed.Milliseconds:0.} ms");
            
        // Raised before the first finish check, so when no request is pending DataLoadingStarted
        // still fires before DataLoadingFinished.
        DataLoadingStarted?.Invoke();
        UpdateCompleted();
    }

    private static void OnBundleAssetsLoaded(AssetBundleInfo bundle, bool updateCompleted)
    {
        string source = bundle.Bundle != null ? bundle.Bundle.name + " - " + bundle.Path : bundle.Path;
        Debug.Log($"Adding {bundle.Assets.Count} assets from bundle {source}");
        
        // When the bundle failed to load nothing is registered, but the finish check still runs.
        if (bundle.Bundle != null)
        {
            // Only bundles marked local also register their assets with NetworkDefinitions.
            if (bundle.IsLocal)
                NetworkDefinitions.AddLocalAssets(bundle.Assets);

            foreach (var asset in bundle.Assets)
                RuntimeAssetDatabase.Add(asset);
        }

        if(updateCompleted)
            UpdateCompleted();
    }
}
