/*
 * Builds a centre-pivoted 640 by 960 background sprite from the image file whose path is stored in
 * PlayerPrefs under "MBackgroundImage" plus the id. A failed read throws to the caller.
 */
using UnityEngine;
using System.IO;

public static class MBackgroundData {
    //背景画像
    public static Sprite getSprite(int id) {
        //byte配列の作成
        byte[] bufferNormal = File.ReadAllBytes(PlayerPrefs.GetString("MBackgroundImage" + id));

        //Textureにキャッシュされているキャラ絵。
        Texture2D textureNormal = new Texture2D(640, 960, TextureFormat.ARGB4444, false);
        textureNormal.LoadImage(bufferNormal);
        textureNormal.filterMode = FilterMode.Point;
        textureNormal.Compress(false);

        //最後にSpriteを作成して返してあげる
        Sprite normal = Sprite.Create(textureNormal, new Rect(0, 0, 640, 960), new Vector2(0.5f, 0.5f));

        return normal;
    }
}
