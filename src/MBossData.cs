/*
 * Builds a boss sprite from the image file whose path is stored in PlayerPrefs under "MBossImage"
 * plus the id. It decodes and compresses the image and wraps it with a 1280 by 1600 rect; the two
 * methods differ only in pivot.
 */
using UnityEngine;
using System.IO;

public static class MBossData {
    //ボス画像
    public static Sprite getSprite(int id) {
        //byte配列の作成
        byte[] bufferNormal = File.ReadAllBytes(PlayerPrefs.GetString("MBossImage" + id));

        //Textureにキャッシュされているキャラ絵。
        Texture2D textureNormal = new Texture2D(1280, 1600, TextureFormat.ARGB4444, false);
        textureNormal.LoadImage(bufferNormal);
        textureNormal.filterMode = FilterMode.Point;
        textureNormal.Compress(false);

        //最後にSpriteを作成して返してあげる
        Sprite normal = Sprite.Create(textureNormal, new Rect(0, 0, 1280, 1600), Vector2.zero);

        return normal;
    }

    public static Sprite getSpriteForNormalSprite(int id) {
        //byte配列の作成
        byte[] bufferNormal = File.ReadAllBytes(PlayerPrefs.GetString("MBossImage" + id));

        //Textureにキャッシュされているキャラ絵。
        Texture2D textureNormal = new Texture2D(1280, 1600, TextureFormat.ARGB4444, false);
        textureNormal.LoadImage(bufferNormal);
        textureNormal.filterMode = FilterMode.Point;
        textureNormal.Compress(false);

        //最後にSpriteを作成して返してあげる
        Sprite normal = Sprite.Create(textureNormal, new Rect(0, 0, 1280, 1600), new Vector2(0.5f, 0.5f));

        return normal;
    }

}
