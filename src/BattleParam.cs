using UnityEngine;

// 変数としてバトルパラメータ管理用のクラスです。
// 任意のオブジェクトにアタッチして使用します
public class BattleParam : MonoBehaviour {

    public int attack;      // 攻撃力パラメータ
    public int hp;          // HPパラメータ

    /// <summary>
    /// The float pair is kept beside the int hp for the HP gauge, whose value is hp_float / max_hp_float.
    /// </summary>
    public float max_hp_float;
    public float hp_float;
}
