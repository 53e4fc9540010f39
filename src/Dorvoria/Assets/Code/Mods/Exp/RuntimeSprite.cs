/*
 * Holds one texture and one sprite whose pixels can be reloaded at runtime from encoded image
 * bytes or a file, falling back to a default texture's pixels. Both objects are created once and
 * reused, so references to Sprite stay valid across reloads. Load records the bytes and a content
 * hash; Reset clears both.
 */
using System;
using System.IO;
using Unity.Collections;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.Rendering;

public class RuntimeSprite
{
	public readonly Texture2D DefaultTexture;
	public byte[] Bytes;
	public Hash128 ContentHash;
	public Texture2D Texture;
	public Sprite Sprite;

	public RuntimeSprite(Texture2D defaultTexture, string name)
	{
		DefaultTexture = defaultTexture;
		Texture = new Texture2D(DefaultTexture.width, DefaultTexture.height, TextureFormat.ARGB32, true);
		Texture.name = name;
		Texture.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
		Sprite = Sprite.Create(Texture, new Rect(0f, 0f, DefaultTexture.width, DefaultTexture.height), new Vector2(0.5f, 0.5f), 1024f, 0, SpriteMeshType.FullRect, Vector4.zero, false);
		Sprite.name = name;
		Sprite.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
		GC.KeepAlive(Sprite.uv);
	}

	public void Load(byte[] bytes)
	{
		try
		{
			// LoadImage can change the texture size, so the sprite UVs are reset to the full 0–1
			// square afterwards; if anything throws, Bytes and ContentHash keep their previous
			// values.
			Texture.LoadImage(bytes);
			UpdateSpriteGeometry();
			Bytes = bytes;
			ContentHash = default;
			HashUtilities.ComputeHash128(bytes, ref ContentHash);
		}
		catch (Exception exception)
		{
			Debug.LogException(new ApplicationException("Error reloading runtime sprite", exception));
		}
	}

	public void Load(string path)
	{
		try
		{
			if (File.Exists(path))
			{
				Load(File.ReadAllBytes(path));
			}
			else
			{
				// A missing file restores the default image instead of keeping the last loaded
				// one.
				Reset();
			}
		}
		catch (Exception exception)
		{
			Debug.LogException(new ApplicationException("Error reading image data when reloading runtime sprite", exception));
		}
	}
	
	public void Reset()
	{
		Bytes = null;
		ContentHash = default;
		Texture.Reinitialize(DefaultTexture.width, DefaultTexture.height);
		Texture.SetPixels(DefaultTexture.GetPixels());
		Texture.Apply(true, false);
		UpdateSpriteGeometry();
	}

	private void UpdateSpriteGeometry()
	{
		using (var geometry = new NativeArray<Vector2>(4, Allocator.Temp))
		{
			// Corners in the order top-left, top-right, bottom-left, bottom-right cover the whole
			// texture whatever its pixel size.
			geometry[0] = new Vector2(0f, 1f);
			geometry[1] = new Vector2(1f, 1f);
			geometry[2] = new Vector2(0f, 0f);
			geometry[3] = new Vector2(1f, 0f);
			Sprite.SetVertexAttribute(VertexAttribute.TexCoord0, geometry);
		}
	}
}
