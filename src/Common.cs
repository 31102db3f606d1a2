/*
 * Refills the stored HP over real time and shows the status-point button. hpCheck runs at Awake
 * and then every 30th frame. It adds kaifuku HP for each whole minute elapsed since
 * LastHpChargeTime, capped at muser_hp.
 */
using UnityEngine;
using System;

public class Common : MonoBehaviour {
    void Awake() {
        hpCheck();
    }

    void Start() {
        GameObject statusButton = GameObject.Find("ButtonStatusDivide");
        GameObject dividestatus = GameObject.Find("dividestatus");
        if(statusButton != null) {
            int point = PlayerPrefs.GetInt("NEXT_LEVEL_UP_POINT");
            // With no points left, both the button and its counter are hidden.
            if(point <= 0) {
                GameObject.Find("ButtonStatusDivide").SetActive(false);
                dividestatus.SetActive(false);
            } else {
                statusButton.SetActive(true);
                dividestatus.SetActive(true);
                dividestatus.GetComponent<UILabel>().text = point.ToString();
            }
        }
    }

    void Update() {
        if(Time.frameCount % 30 == 0) {
            hpCheck();
        }
    }

    private void hpCheck() {
        // All three values must already be stored as integer strings, because int.Parse throws
        // otherwise.
        int maxHp = int.Parse(PlayerPrefs.GetString("muser_hp"));
        int nowHp = int.Parse(PlayerPrefs.GetString("NOW_HP"));
        int kaifuku = int.Parse(PlayerPrefs.GetString("muser_kaifuku"));
        string lastChargeTime = PlayerPrefs.GetString("LastHpChargeTime");

        if(lastChargeTime != string.Empty) {
            //最後にログイン（チャージ）した時間
            DateTime beforeCharge = DateTime.Parse(lastChargeTime);
            TimeSpan ts = DateTime.Now - beforeCharge;
            // Counts whole minutes elapsed: 1 day, 2 hours and 5 minutes gives 1440 + 120 + 5 =
            // 1565.
            int minute = (ts.Days * 24 * 60) + (ts.Hours * 60) + ts.Minutes;
            int hp = nowHp + (minute * kaifuku);
            // With nowHp 10, kaifuku 2 and 7 minutes, hp is 24, and a cap of 20 stores 20. If the
            // clock reads earlier than the stored time, nothing changes.
            if(0 < minute) {
                if(hp < maxHp) {
                    PlayerPrefs.SetString("NOW_HP", hp.ToString());
                } else {
                    PlayerPrefs.SetString("NOW_HP", maxHp.ToString());
                }
                // Advancing the stored time by whole minutes, not setting it to now, keeps the
                // leftover seconds counting toward the next minute.
                PlayerPrefs.SetString("LastHpChargeTime", beforeCharge.AddMinutes(minute).ToString());
            }
        } else {
            PlayerPrefs.SetString("LastHpChargeTime", DateTime.Now.ToString());
        }
    }

    public void statusClick() {
        int point = PlayerPrefs.GetInt("NEXT_LEVEL_UP_POINT");
        if(point > 0) {
            Application.LoadLevel("StatusDivide");
        }
    }
}
