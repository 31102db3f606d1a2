/*
 * Resolves sprites and labels for treasure items. The thumbnail methods read an image file whose
 * path was stored in PlayerPrefs under a key built from series_id, zokusei and num, turn it into a
 * 192×192 sprite, and return null on any failure. getBgSprite and getColorString map the same
 * zokusei and num pair to a background resource and a text label.
 */
using UnityEngine;
using System.IO;

public static class TreasureData
{
	public static Sprite getThumbSprite(string series_id, int zokusei, int num){
		
		
		try{
			// Key example: series_id "5", zokusei 2 and num 1 give "MTreasuerThumb5zokusei2num1".
			// A key that was never set yields an empty path, so ReadAllBytes throws and the catch
			// returns null.
			byte[] readBinary = File.ReadAllBytes( PlayerPrefs.GetString ( "MTreasuerThumb" + series_id + "zokusei" + zokusei + "num" +  num) );
			Texture2D texture = new Texture2D(192, 192, TextureFormat.ARGB4444, false);
			texture.LoadImage(readBinary);
			texture.filterMode = FilterMode.Point;
			texture.Compress(false);
			
			// Pivot at the bottom-left corner; getThumbSpriteForNormalSprite is the same except
			// for its centred pivot.
			Sprite sprite = Sprite.Create(texture, new Rect(0, 0, 192, 192), Vector2.zero);
			return sprite;
		}catch( System.Exception e ){
			Debug.Log ( e.ToString() );
			return null;
		}
	}//getThumbSprite

    public static Sprite getThumbSpriteForNormalSprite(string series_id, int zokusei, int num)
    {
        try
        {           
            byte[] readBinary = File.ReadAllBytes(PlayerPrefs.GetString("MTreasuerThumb" + series_id + "zokusei" + zokusei + "num" + num));
            Texture2D texture = new Texture2D(192, 192, TextureFormat.ARGB4444, false);
            texture.LoadImage(readBinary);
            texture.filterMode = FilterMode.Point;
            texture.Compress(false);
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, 192, 192), new Vector2(0.5f, 0.5f));
            return sprite;
        }
        catch (System.Exception e)
        {
            Debug.Log(e.ToString());
            return null;
        }
    }//getThumbSpriteForNormalSprite

	/// <summary>
	/// zokusei 1 to 3 each select a pair of backgrounds. num 1 picks the first of the pair and any
	/// other num picks the second; a zokusei outside 1 to 3 returns null.
	/// </summary>
	public static Sprite getBgSprite(int zokusei, int num){
		
		if( zokusei == 1){
			if( num == 1){
				return Resources.Load<Sprite>("Images/TreasureBox/backgroundW");
			}else {
				return Resources.Load<Sprite>("Images/TreasureBox/backgroundB");
			}
		}else if(zokusei == 2){
			if( num == 1){
				return Resources.Load<Sprite>("Images/TreasureBox/backgroundC");
			}else {
				return Resources.Load<Sprite>("Images/TreasureBox/backgroundY");
			}
		}else if(zokusei == 3){
			if( num == 1){
				return Resources.Load<Sprite>("Images/TreasureBox/backgroundR");
			}else {
				return Resources.Load<Sprite>("Images/TreasureBox/backgroundG");
			}
		}
		
		return null;
	}//getBgSprite

	/// <summary>
	/// Uses the same branch layout as getBgSprite, so each pair gets the label for its background
	/// slot, and a zokusei outside 1 to 3 returns null.
	/// </summary>
	public static string getColorString(int zokusei, int num){
		
		if( zokusei == 1){
			if( num == 1){
				return "(白)";
			}else {
				return "(黒)";
			}
		}else if(zokusei == 2){
			if( num == 1){
				return "(青)";
			}else {
				return "(黄)";
			}
		}else if(zokusei == 3){
			if( num == 1){
				return "(赤)";
			}else {
				return "(緑)";
			}
		}
		
		return null;
	}//getColorString

}
