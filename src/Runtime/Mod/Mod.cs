/*
 * Mod holds one mod folder and its manifest, and drives startup in stages. LoadAssemblies loads
 * the DLLs, CreateRuntime creates an instance of each concrete GameMod type found in them, and
 * LoadRuntime resolves bundle paths and calls Load on each runtime. CallRuntimeInit runs the
 * static methods the manifest lists for a given load phase, and LoadDataPatches applies the
 * folder's JSON patch files. CreateRuntime reads m_assemblies and LoadRuntime iterates m_runtimes,
 * so they must come after LoadAssemblies (or the assembly constructor) and CreateRuntime
 * respectively. Per-item failures are logged, so one bad assembly, type or patch does not stop the
 * rest. ModCallbackAsset is a bundle asset base class with empty scene-event hooks.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Mod
{
	public readonly ModId Id;
	public readonly uint Version;
	public readonly bool RequiredOnClients;
	public readonly string Path;
	public readonly ModManifest Manifest;
	public readonly string PersistentDataDir;
	public readonly List<AssetBundleInfo> MenuBundles = new List<AssetBundleInfo>();
	public readonly List<AssetBundleInfo> DataBundles = new List<AssetBundleInfo>();
	/// <summary>
	/// Stays null until LoadAssemblies runs or the assembly constructor fills it. Null is the "not
	/// loaded" state.
	/// </summary>
	private List<Assembly> m_assemblies;
	private List<GameMod> m_runtimes;
	private bool m_isLoaded;


	public bool IsInitialized => m_runtimes != null;
	public bool IsLoaded => m_isLoaded;
	public ListReader<Assembly> Assemblies => m_assemblies;
	public ListReader<GameMod> Runtimes => m_runtimes;


	public Mod(ModId id, uint version, bool requiredOnClients, string path, ModManifest manifest)
	{
		Id = id;
		Version = version;
		RequiredOnClients = requiredOnClients;
		Path = path;
		Manifest = manifest;
		// Reads members of the manifest here, so the manifest must not be null.
		PersistentDataDir = ModUtils.GetPersistentDirPath(id, manifest.UniqueModId, manifest.PersistentDirName);
	}

	public Mod(ModId id, uint version, bool requiredOnClients, string path) : this(id, version, requiredOnClients, path, ModUtils.LoadManifest(path, id))
	{ }

	/// <summary>
	/// Takes assemblies that are already loaded, which turns a later LoadAssemblies call into a
	/// no-op.
	/// </summary>
	public Mod(ModId id, uint version, bool requiredOnClients, string path, ModManifest manifest, ArrayReader<Assembly> assemblies) : this(id, version, requiredOnClients, path, manifest)
	{
		m_assemblies = new List<Assembly>(assemblies);
	}


	public void LoadAssemblies()
	{
		if (m_assemblies == null)
		{
			// Manifest entries are relative to the mod folder. Without a list, every .dll in the
			// top level of the folder is loaded; subfolders are not searched.
			string[] asmPaths = Manifest.Assemblies == null ? Directory.GetFiles(Path, "*.dll") : Manifest.Assemblies.Select(s => System.IO.Path.Combine(Path, s)).ToArray();
			m_assemblies = new List<Assembly>(asmPaths.Length);
			foreach (string asmPath in asmPaths)
			{
				try
				{
					// An assembly that fails to load is logged and left out, so the list can be
					// shorter than the list of paths.
					m_assemblies.Add(Assembly.LoadFrom(asmPath));
				}
				catch (System.Exception e)
				{
					Debug.LogException(new System.InvalidOperationException($"Mod assembly load failed: {Id}, {asmPath}", e));
				}
			}
		}
	}


	public void CreateRuntime()
	{
		if (m_runtimes == null)
		{
			List<System.Type> modTypes = LoadModTypes(m_assemblies);

			m_runtimes = new List<GameMod>(modTypes.Count);
			foreach (System.Type modType in modTypes)
			{
				try
				{
					// A type whose construction throws is logged and gets no runtime.
					m_runtimes.Add(GameModInitContext.CreateInstance(this, modType));
				}
				catch (System.Exception e)
				{
					Debug.LogException(new System.InvalidOperationException($"Error creating mod runtime: {Id}, {modType.AssemblyQualifiedName}", e));
				}
			}
		}
	}

	public void LoadRuntime()
	{
		// The flag is set before the runtimes run, so bundles are added and Load is called only
		// once even if a runtime throws.
		if (!m_isLoaded)
		{
			LoadBundlePaths();
			m_isLoaded = true;
			foreach (var runtime in m_runtimes)
			{
				try
				{
					runtime.Load();
				}
				catch (System.Exception e)
				{
					Debug.LogException(new System.InvalidOperationException($"Error loading mod runtime: {Id}, {runtime.GetType().AssemblyQualifiedName}", e));
				}
			}
		}
	}


	/// <summary>
	/// Has no guard against repeat calls, so each call runs the matching entries again. Each target
	/// must be a static method with no parameters, public or not. Exceptions from Invoke are not
	/// caught here, so they reach the caller and stop the remaining entries.
	/// </summary>
	public void CallRuntimeInit(RuntimeInitializeLoadType loadType)
	{
		foreach (var loadInfo in Manifest.RuntimeInit)
		{
			if (loadInfo.LoadType != loadType)
				continue;

			System.Type type = System.Type.GetType(loadInfo.TypeName);
			if (type == null)
			{
				Debug.LogError($"Error calling mod runtime init method, type not found: {Id}, {loadInfo.TypeName}, {loadInfo.MethodName}");
				continue;
			}
			MethodInfo methodInfo = type.GetMethod(loadInfo.MethodName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, EmptyArray<ParameterModifier>.Value);
			if (methodInfo == null)
			{
				Debug.LogError($"Error calling mod runtime init method, method not found: {Id}, {loadInfo.TypeName}, {loadInfo.MethodName}");
				continue;
			}
			methodInfo.Invoke(null, EmptyArray<object>.Value);
		}
	}


	private void LoadBundlePaths()
	{
		foreach (string bundle in Manifest.MenuBundles)
		{
			AddBundle(bundle, MenuBundles);
		}
		foreach (string bundle in Manifest.DataBundles)
		{
			AddBundle(bundle, DataBundles);
		}
	}

	private void AddBundle(string bundle, List<AssetBundleInfo> result)
	{
		// Empty entries are skipped, and a missing file is logged and skipped. The bundle's local
		// flag comes from the manifest's multiplayer mode.
		if (string.IsNullOrEmpty(bundle))
		{
			return;
		}
		string bundlePath = System.IO.Path.Combine(Path, bundle);
		if (!File.Exists(bundlePath))
		{
			Debug.LogError($"Bundle not found: {Id}, {bundlePath}");
			return;
		}

		result.Add(new AssetBundleInfo(bundlePath, ModUtils.IsLocal(Manifest.MultiplayerMode)));
	}


	public void LoadDataPatches()
	{
		var patchFiles = Directory.GetFiles(Path, "*.patch.json");
		// Patches are applied in invariant-culture order of their paths, so "01_a.patch.json" runs
		// before "02_b.patch.json". A file that fails is logged, and the rest still run.
		foreach (string path in patchFiles.OrderBy(s => s, System.StringComparer.InvariantCulture))
		{
			try
			{
				string json = File.ReadAllText(path);
				PatchResults patchResult = Patcher.Apply(json);
				if (patchResult.Count > 0)
				{
					string log = string.Join("\r\n", patchResult.Select(s => $"{s.AssetId}: {s.Asset.name}"));
					Debug.Log($"Applied content patch: " + System.IO.Path.GetFileNameWithoutExtension(path) + "\r\n" + log);
				}
				else
				{
					Debug.Log($"Applied empty content patch (no changed assets): " + System.IO.Path.GetFileNameWithoutExtension(path));
				}
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
			}
		}
	}


	/// <summary>
	/// Keeps non-abstract, non-generic GameMod types with a public parameterless constructor. An
	/// exception while scanning one assembly ends that assembly's scan, keeps any types already
	/// added, and moves on to the next assembly.
	/// </summary>
	public static List<System.Type> LoadModTypes(ListReader<Assembly> assemblies)
	{
		var modTypes = new List<System.Type>();
		foreach (Assembly asm in assemblies)
		{
			try
			{
				foreach (System.Type type in asm.GetTypes().Where(s => s.Is<GameMod>() && !s.IsAbstract && !s.IsGenericType))
				{
					if (type.GetConstructor(System.Type.EmptyTypes) == null)
					{
						Debug.LogWarning("Skipping GameMod without default constructor: " + type.AssemblyQualifiedName);
						continue;
					}
					modTypes.Add(type);
				}
			}
			catch (System.Exception e)
			{
				Debug.LogException(new System.InvalidOperationException("Error enumerating GameMod types in assembly " + asm.FullName, e));
			}
		}

		return modTypes;
	}
}


public abstract class ModCallbackAsset : BundleInitAsset
{
	/// <summary>
	/// Overrides Init with an empty body, so subclasses only override the hooks they need.
	/// </summary>
	public override void Init()
	{
	}

	public virtual void OnMenuLoaded(Scene mainMenuScene)
	{

	}

	public virtual void OnGameLoading(Scene gameScene, AsyncOperation loadOperation)
	{

	}

	public virtual void OnGameLoaded(Scene gameScene)
	{

	}
}
