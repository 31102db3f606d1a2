/*
 * Loads the image file whose path PlayerPrefs holds under "MZakoImage" + id and wraps it as a
 * centre-pivoted 640×800 sprite; read failures are not caught.
 */
using System.IO;

using UnityEngine;
 
public static class MZakoData
{
	public static Sprite getSprite(int id)
	{
		byte[] readBinary = File.ReadAllBytes(PlayerPrefs.GetString("MZakoImage" + id));
		Texture2D texture = new Texture2D(640, 800, TextureFormat.ARGB4444, false);
		texture.LoadImage(readBinary);
		texture.filterMode = FilterMode.Point;
		texture.Compress(false);
		
		Sprite sprite = Sprite.Create(texture, new Rect(0, 0, 640, 800), new Vector2(0.5f, 0.5f));
		
		return sprite;
	}
}
