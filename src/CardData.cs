/*
 * Loads card art cached on disk. Each method looks up a file path stored in PlayerPrefs under a
 * key prefix plus the card id, reads the bytes, decodes them into a texture, compresses it and
 * wraps it as a sprite. Only getThumbSprite catches failures and returns null; the others let an
 * unreadable file or bad image throw to the caller. The ForNormalSprite variants differ only in
 * pivot: they place it at the sprite centre instead of the bottom-left corner.
 */
using UnityEngine;
using System;
using System.IO;

public static class CardData {

    //カード画像
    public static Sprite getSprite(string card_id) {
        //byte配列の作成
        byte[] bufferNormal = File.ReadAllBytes(PlayerPrefs.GetString("MCardNormal" + card_id));

        //Textureにキャッシュされているキャラ絵。
        Texture2D textureNormal = new Texture2D(1024, 1536, TextureFormat.ARGB4444, false);
        // LoadImage replaces the texture's size and format with those of the decoded image, so the
        // 1024 by 1536 given above and the Rect below agree only when the file has those
        // dimensions.
        textureNormal.LoadImage(bufferNormal);
        textureNormal.filterMode = FilterMode.Point;
        // Compress(false) picks the faster, lower-quality compression; Point filtering keeps
        // pixels unsmoothed when the sprite is scaled.
        textureNormal.Compress(false);

        //最後にSpriteを作成して返してあげる
        Sprite normal = Sprite.Create(textureNormal, new Rect(0, 0, 1024, 1536), Vector2.zero);
        
        return normal;
    }
    //詳細用アルファスプライト（きら）
    public static Sprite getAlphaSprite(string card_id) {
        //byte配列の作成
        byte[] bufferAlpha = File.ReadAllBytes(PlayerPrefs.GetString("MCardAlpha" + card_id));

        //Textureにキャッシュされているキャラ絵。
        Texture2D textureAlpha = new Texture2D(1280, 1920, TextureFormat.ARGB4444, false);
        textureAlpha.LoadImage(bufferAlpha);
        textureAlpha.filterMode = FilterMode.Point;
        textureAlpha.Compress(false);

        //最後にSpriteを作成して返してあげる
        Sprite alpha = Sprite.Create(textureAlpha, new Rect(0, 0, 1280, 1920), Vector2.zero);

        return alpha;
    }
    //カード画像（サムネイル）
    public static Sprite getThumbSprite(string card_id) {
        try {
            //byte配列の作成
            byte[] bufferThumb = File.ReadAllBytes(PlayerPrefs.GetString("MCardThumb" + card_id));

            //Textureにキャッシュされているキャラ絵。
            Texture2D textureThumb = new Texture2D(192, 192, TextureFormat.ARGB4444, false);
            textureThumb.LoadImage(bufferThumb);
            textureThumb.filterMode = FilterMode.Point;
            textureThumb.Compress(false);

            //最後にSpriteを作成して返してあげる
            Sprite thumb = Sprite.Create(textureThumb, new Rect(0, 0, 192, 192), Vector2.zero);

            return thumb;
        } catch(Exception e) {
            // Any failure, such as an unreadable file or an undecodable image, is logged and turns
            // into a null sprite. Callers assign that null directly.
            Debug.Log(e.ToString());
            return null; 
        }
    }

    /////////////////////////////////
    //Unityに閉じて利用する用////////
    /////////////////////////////////
    public static Sprite getSpriteForNormalSprite(string card_id) {
        //byte配列の作成
        byte[] bufferNormal = File.ReadAllBytes(PlayerPrefs.GetString("MCardNormal" + card_id));

        //Textureにキャッシュされているキャラ絵。
        Texture2D textureNormal = new Texture2D(1024, 1536, TextureFormat.ARGB4444, false);
        textureNormal.LoadImage(bufferNormal);
        textureNormal.filterMode = FilterMode.Point;
        textureNormal.Compress(false);

        //最後にSpriteを作成して返してあげる
        Sprite normal = Sprite.Create(textureNormal, new Rect(0, 0, 1024, 1536), new Vector2(0.5f, 0.5f));

        return normal;
    }
    public static Sprite getThumbSpriteForNormalSprite(string card_id) {
        //byte配列の作成
        byte[] bufferThumb = File.ReadAllBytes(PlayerPrefs.GetString("MCardThumb" + card_id));

        //Textureにキャッシュされているキャラ絵。
        Texture2D textureThumb = new Texture2D(192, 192, TextureFormat.ARGB4444, false);
        textureThumb.LoadImage(bufferThumb);
        textureThumb.filterMode = FilterMode.Point;
        textureThumb.Compress(false);

        //最後にSpriteを作成して返してあげる
        Sprite thumb = Sprite.Create(textureThumb, new Rect(0, 0, 192, 192), new Vector2(0.5f, 0.5f));

        return thumb;
    }
}
