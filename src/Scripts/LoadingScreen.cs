/*
 * Drives scene loading behind a persistent progress screen. StartLoad or StartLoadAtPath mutes
 * audio, starts game data loading, begins the async scene load, hooks its completion to restore
 * time scale and volume, and raises SceneLoadingStarted. InstantiateFor then creates a screen
 * bound to that operation and kept across loads. Each frame, the screen reports progress, which
 * blends data and scene progress when data was still loading as it was enabled. Once progress
 * reaches 1, it waits a few more frames, then destroys itself and restores audio.
 */
using System;
using System.IO;
using Rock.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingScreen : LocalizedBehaviour
{
	[SerializeField] private TextMeshProUGUI m_progressText;
	[SerializeField] private Slider m_progressBar;
	[SerializeField] private Image m_background;

	[SerializeField] private LocalizedString m_textFormat = LocalizedString.Null;

	/// <summary>
	/// Extra frames the screen stays up after progress reaches 1; counted down inside Update.
	/// </summary>
	[SerializeField] private int m_postLoadFrameDelay = 2;

	/// <summary>
	/// Sprite this screen created itself and must destroy, together with its texture, when replaced
	/// or disabled.
	/// </summary>
	private Sprite m_destroySprite;
	private object m_loadObject;
	private AsyncOperation m_loadOperation;
	private bool m_progressWithData;

	public static event Action<Scene, AsyncOperation> SceneLoadingStarted;

	public float Progress => CalculateProgress();

	public object LoadObject => m_loadObject;

	public AsyncOperation LoadOperation => m_loadOperation;

	private void OnEnable()
	{
		// Decided once on enable: if data was already fully loaded, progress tracks only the
		// scene.
		m_progressWithData = GameDataLoader.Progress < 1.0f;
	}

	private void OnDisable()
	{
		if (m_destroySprite != null)
		{
			DestroyImmediate(m_destroySprite.texture, true);
			DestroyImmediate(m_destroySprite, true);
		}
	}

	private void Update()
	{
		var progress = CalculateProgress();

		// The counter is decremented only once progress reaches 1, because of short-circuiting;
		// with 2 it stays up for two such frames and closes on the third.
		if (progress < 1.0f || m_postLoadFrameDelay-- > 0)
		{
			m_progressBar.normalizedValue = progress;
			m_progressText.text = string.Format(m_textFormat.Text, Mathf.RoundToInt(progress * 100));
			// Re-muted every frame so nothing becomes audible while the screen is still showing.
			AudioListener.volume = 0.0f;
		}
		else
		{
			gameObject.SetActive(false);
			Destroy(gameObject);
			OnLoadingFinished();
		}
	}

	private static void OnBeforeLoading()
	{
		AudioListener.volume = 0.0f;
		GameDataLoader.StartLoadingData();
	}

	private static void OnAfterLoading(Scene scene, AsyncOperation operation)
	{
		// Registered before listeners see the event, so time scale and volume are restored even if
		// no screen is instantiated.
		operation.completed += _ => { OnLoadingFinished(); };
		SceneLoadingStarted?.Invoke(scene, operation);
	}

	private static void OnLoadingFinished()
	{
		Time.timeScale = 1.0f;
		AudioListener.volume = Options.Instance.Volume;
	}

	public static AsyncOperation StartLoadAtPath(string scenePath, out Scene scene)
	{
		OnBeforeLoading();

		var prevCount = SceneManager.sceneCount;

		var op = EditorUtils.LoadSceneAtPathAsync(scenePath, default(LoadSceneParameters));
		// Reads the scene at index prevCount, the slot just past the scenes counted before the
		// load started.
		scene = SceneManager.GetSceneAt(prevCount);
		OnAfterLoading(scene, op);
		return op;
	}

	public static AsyncOperation StartLoad(string sceneName, out Scene scene)
	{
		OnBeforeLoading();

		var prevCount = SceneManager.sceneCount;

		var op = EditorUtils.LoadSceneAsync(sceneName, default(LoadSceneParameters));
		scene = SceneManager.GetSceneAt(prevCount);
		OnAfterLoading(scene, op);
		return op;
	}

	public static LoadingScreen InstantiateFor(object loadObject, AsyncOperation operation,
		LoadingScreen prefab = null)
	{
		if (prefab == null)
		{
			prefab = GlobalConfig<LoadingScreen>.Value;
		}

		// With no prefab passed and none configured, nothing is shown and null is returned, though
		// loading still proceeds.
		if (prefab != null)
		{
			var screen = Instantiate(prefab);
			screen.m_loadObject = loadObject;
			screen.m_loadOperation = operation;
			DontDestroyOnLoad(screen.gameObject);
			return screen;
		}

		return null;
	}

	public static LoadingScreen Show(string sceneName, Action<AsyncOperation> onSceneLoaded = null,
		LoadingScreen prefab = null)
	{
		var operation = StartLoad(sceneName, out var scene);
		if (onSceneLoaded != null)
		{
			operation.completed += onSceneLoaded;
		}

		return InstantiateFor(scene, operation, prefab);
	}

	public void SetBackground(string streamingAssetName)
	{
		if (string.IsNullOrEmpty(streamingAssetName))
		{
			return;
		}

		var path = Path.Combine(Application.streamingAssetsPath, streamingAssetName);
		if (File.Exists(path))
		{
			var data = File.ReadAllBytes(path);

			// The 2x2 size is a placeholder; LoadImage resizes the texture to the file's
			// dimensions and marks it non-readable.
			var texture = new Texture2D(2, 2, TextureFormat.BGRA32, false);
			texture.name = "LoadingScreenBackground_" + streamingAssetName;
			texture.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
			texture.LoadImage(data, true);

			var dst = new Vector2(texture.width, texture.height);

			// Pixels per unit equal the larger side, so the sprite measures one unit along its
			// longest edge.
			var sprite = Sprite.Create(texture, new Rect(Vector2.zero, dst), new Vector2(0.5f, 0.5f),
				Mathf.Max(texture.width, texture.height));
			sprite.name = texture.name;
			sprite.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;

			// Ownership passes to this screen so the texture and sprite are freed later. A missing
			// file or empty name leaves the background unchanged.
			SetBackground(sprite, true);
		}
	}

	public void SetBackground(Sprite background, bool autoDestroy = false)
	{
		// Frees the previously owned sprite before it is replaced.
		if (m_destroySprite != null)
		{
			DestroyImmediate(m_destroySprite.texture, true);
			DestroyImmediate(m_destroySprite, true);
		}

		m_background.sprite = background;

		if (autoDestroy)
		{
			m_destroySprite = background;
		}
	}

	private float CalculateProgress()
	{
		// Capped below 1 until isDone so the bar cannot finish early; for example, data 0.4 and
		// scene 0.9 blend to 0.2 + 0.45 = 0.65.
		var sceneProgress = m_loadOperation.isDone ? 1.0f : Mathf.Min(m_loadOperation.progress, 0.999f);

		if (m_progressWithData)
		{
			return Mathf.Clamp01(GameDataLoader.Progress) * 0.5f + sceneProgress * 0.5f;
		}

		return sceneProgress;
	}

	protected override void Localize(LocalizationProcessor handler)
	{
		// The localized format receives the rounded percentage as its first argument.
		handler.Process(ref m_textFormat);
	}
}
