/*
 * Fetches a card's normal and alpha PNGs from Const.API_URL and writes each under
 * Application.persistentDataPath. It records each written path in PlayerPrefs under "MCardNormal"
 * or "MCardAlpha" plus the card id, where CardData reads it later. The public methods decide
 * whether a download is needed and set the "MCard" flag only when every attempted download
 * succeeded. Each private download waits for its request before writing and reports success as a
 * bool.
 */
using UnityEngine;
using System;
using System.Collections;
using System.IO;

/// <summary>
/// Downloads card images and records their paths; the MCard flag marks a card's images as cached
/// (the normal one alone for a material).
/// </summary>
public class CardDownload : MonoBehaviour {
    
    public CardDownload() {
    }

    public void downloadCard(string id, string image) {
        if(PlayerPrefs.GetInt("MCard" + id) != 1 || PlayerPrefs.GetString("MCardAlpha" + id) == string.Empty) {
            //１つでも落とせない場合はDOWNLOADフラグを保存しない
            bool nextflg = true;
            // Both images are attempted even if the normal one fails. The flag is written only if
            // both succeed, so a partial result is fetched again on the next call.
            if(!DownloadNormal(image, id)) { nextflg = false; }
            if(!DownloadAlpha(image, id)) { nextflg = false; }
            
            if(nextflg) {
                PlayerPrefs.SetInt("MCard" + id, 1);
            }
        }
    }

    /// <summary>
    /// Materials need only the normal image, but they set the same flag, so downloadCard also
    /// looks for the alpha image's path.
    /// </summary>
    public void downloadCardForMaterial(string id, string image) {
        if(PlayerPrefs.GetInt("MCard" + id) != 1) {
            bool nextflg = true;
            if(!DownloadNormal(image, id)) { nextflg = false; }
            
            if(nextflg) {
                PlayerPrefs.SetInt("MCard" + id, 1);
            }
        }
    }

    private bool DownloadNormal(string filename, string cardId) {
        Debug.Log("DownloadNormal " + filename);
        //http通信を行い画像を取得
        WWW wwwNormal = new WWW(Const.API_URL + @"img/normal/" + filename + ".png");
        // Spins until the request reports done, so the code below only runs once the response or
        // error has arrived.
        while(!wwwNormal.isDone) { StartCoroutine(waitSecond()); }
        if(wwwNormal.error == null) {
            //取得されて画像をセーブパスに保存        
            string fileNormalPath = Application.persistentDataPath + "/alpha/" + filename + ".png";
            // Rejects a filename that resolves outside the folder. For example, "../x" gives a
            // full path beside the folder, not inside it, and then nothing is written or recorded.
            if(!IsInsideFolder(Application.persistentDataPath + "/alpha", fileNormalPath)) {
                Debug.Log("DownloadNormal write fail " + filename);
                return false;
            }
            Directory.CreateDirectory(Application.persistentDataPath + "/alpha");
            File.WriteAllBytes(fileNormalPath, wwwNormal.bytes);
            Debug.Log("DownloadNormal write success " + filename);
            // The path is recorded only after WriteAllBytes returns, so a stored key points at a
            // file this method wrote.
            PlayerPrefs.SetString("MCardNormal" + cardId, fileNormalPath);
            return true;
        }
        Debug.Log("DownloadNormal write fail " + filename);
        return false;
    }

    private bool DownloadAlpha(string filename, string cardId) {
        Debug.Log("DownloadAlpha " + filename);
        //http通信を行い画像を取得
        WWW www = new WWW(Const.API_URL + @"img/alpha/" + filename + ".png");
        while(!www.isDone) { StartCoroutine(waitSecond()); }
        if(www.error == null) {
            //取得されて画像をセーブパスに保存
            string fileAlphaPath = Application.persistentDataPath + "/normal/" + filename + ".png";
            if(!IsInsideFolder(Application.persistentDataPath + "/normal", fileAlphaPath)) {
                Debug.Log("DownloadAlpha write fail " + filename);
                return false;
            }
            Directory.CreateDirectory(Application.persistentDataPath + "/normal");
            File.WriteAllBytes(fileAlphaPath, www.bytes);
            Debug.Log("DownloadAlpha write success " + filename);
            PlayerPrefs.SetString("MCardAlpha" + cardId, fileAlphaPath);
            return true;
        }
        Debug.Log("DownloadAlpha write fail " + filename);
        return false;
    }

    private IEnumerator waitSecond() {
        yield return new WaitForSeconds(5);
    }

    private static bool IsInsideFolder(string folder, string path) {
        // Appending one separator after trimming makes the prefix test match whole folder names.
        // With folder /d/alpha, /d/alpha/x.png passes while /d/alphabet/x.png does not.
        string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
    }
}
