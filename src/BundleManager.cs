/*
 * Tracks asset bundles by name with a reference count and a list of dependency names, and pumps a
 * list of load jobs each frame. Releasing a bundle decrements its count and unloads it at zero,
 * then does the same for the dependencies still listed on its entry. A bundle counts as available
 * through GetBundle only while every dependency it names is also loaded.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Handles loading and decoupling Unity asset bundles. It maintains a list of loaded bundles
/// and tracks their dependencies.
/// </summary>
public class BundleManager : MonoSingleton<BundleManager>
{
	private Dictionary<string, BundleDef> loaded = new Dictionary<string, BundleDef>();
	/// <summary>
	/// Pending jobs, polled by Update each frame and dropped once their Update returns false.
	/// </summary>
	private List<LoadOp> jobs = new List<LoadOp>();

	public abstract class LoadOp
	{
		public abstract bool Update();
		public abstract bool IsDone { get; }
	}

	public abstract class LoadAssetOp : LoadOp
    {
        public abstract T GetAsset<T>() where T : UnityEngine.Object;
        public virtual UnityEngine.Object Asset { get; protected set; }        
    }

    /// <summary>
    /// Wraps an asset already in hand: IsDone is true from the start and Update returns false, so
    /// the job list would drop it on its first poll.
    /// </summary>
    public class MockLoadAssetOp : LoadAssetOp
    {
        public MockLoadAssetOp(UnityEngine.Object asset)
        {
            Asset = asset;
        }

        public override T GetAsset<T>()
        {
            return this.Asset as T;
        }

        public override bool Update()
        {
            return false;
        }

        public override bool IsDone
        {
            get { return true; }
        }
    }

	/// <summary>
	/// A loaded bundle, its count of holders starting at 1, and the names of the bundles it depends
	/// on.
	/// </summary>
	private class BundleDef
    {
        public AssetBundle bundle;
        public int refCount;        
        public event System.Action unload;
        public List<string> dependencies = new List<string>();
            
        public BundleDef(AssetBundle assetBundle)
        {
            this.bundle = assetBundle;
            this.refCount = 1;
        }

        /// <summary>
        /// Unload(false) frees the bundle's data but keeps objects already loaded from it alive;
        /// listeners on unload are told afterwards.
        /// </summary>
        public void OnUnload()
        {
            bundle.Unload(false);
            if (unload != null)
            {
                unload();
            }
        }
	}

	void Update()
	{
		for(int i = 0; i < jobs.Count; ++i)
		{
			LoadOp job = jobs[i];
			if(!job.Update())
			{
				// Stepping i back after RemoveAt keeps the job that slid into this slot from being
				// skipped.
				jobs.RemoveAt(i--);
			}
		}
	}

    public static void LoadBundle(string bundleName)
    {
        MonoSingleton<BundleManager>.Instance.Load(bundleName);
    }

    public static void LoadBundledAssetAsync(string bundleName, string assetName, IAssetLoader<LoadAssetOp> loader)
    {
        MonoSingleton<BundleManager>.Instance.LoadAssetAsync(bundleName, assetName, loader);
    }
  
    public static bool IsLoaded(string bundleName)
    {
        return MonoSingleton<BundleManager>.Instance.loaded.ContainsKey(bundleName);
    }
    private void Load(string bundleName)
    {
		Debug.Log("Loading bundle '" + bundleName + "'");
    }

    private void Unload(string bundleName)
    {
        UnloadInternal(bundleName);        
        UnloadDependencies(bundleName);
    }

    /// <summary>
    /// Returns null if the bundle, or any dependency it names, is not in loaded; error is always
    /// left empty.
    /// </summary>
    private BundleDef GetBundle(string bundleName, out string error)
    {
        BundleDef bundle = null;

        error = string.Empty;
        loaded.TryGetValue(bundleName, out bundle);
        if (bundle != null && bundle.dependencies.Count > 0)
        {
            foreach (var dependantBundleName in bundle.dependencies)
            {
                BundleDef dependantBundle = null;
                loaded.TryGetValue(dependantBundleName, out dependantBundle);
                if (dependantBundle == null)
                {
                    return null;
                }                                    
            }
        }
        return bundle;
    }

    private void UnloadDependencies(string bundleName)
    {
        BundleDef bundle = null;
        if (loaded.TryGetValue(bundleName, out bundle))
        {
            for (int i = 0; i < bundle.dependencies.Count; ++i )
            {                
                UnloadInternal(bundle.dependencies[i]);
            }
            // Clearing the names keeps a later call from decrementing the same dependencies again.
            bundle.dependencies.Clear();
        }
    }

    /// <summary>
    /// A count of 2 needs two calls before OnUnload runs and the entry leaves loaded; a null from
    /// GetBundle leaves the count unchanged.
    /// </summary>
    private void UnloadInternal(string bundleName)
    {
        string error;
        var bundle = GetBundle(bundleName, out error);
        if (bundle != null)
        {
            if (--bundle.refCount == 0)
            {
                bundle.OnUnload();
                loaded.Remove(bundleName);
				Debug.Log("Unloaded bundle '" + bundleName + "'");
            }
        }
    }

    private void LoadAssetAsync(string bundleName, string assetName, IAssetLoader<LoadAssetOp> loader)
    {	
		Debug.Log("Loading '" + assetName + "' from '" + bundleName + "' bundle");
    }
}
