/*
 * Converts strings to and from Base64 via their UTF-8 bytes, and picks padding plus a ▼ arrow for
 * sort-order labels.
 */
using System;
using System.Text;

public static class Base64 {
    public static string ToBase64( string s ) {
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
    }

	public static string FromBase64(string s){
		return Encoding.UTF8.GetString(Convert.FromBase64String(s));
	}

	/// <summary>
	/// Returns only the padding and arrow, not s; any unlisted label gets one space.
	/// </summary>
	public static string spaceandpulldown(string s){
		string padding = string.Empty;
		if(s == "最新獲得順" ){
			padding = "             ▼";
		}else if(s== "LVが高い順" || s == "LVが低い順"){
			padding = "            ▼";
		}else if(s== "攻撃力が高い順" || s == "攻撃力が低い順" || s == "防御力が高い順" || s =="防御力が低い順" || s == "レア度が高い順" || s == "レア度が低い順"){
			padding = "      ▼";
		}else{
			padding = " ▼";
		}
		return padding;
	}
}
