/*
 * A lazily created singleton that shows a shared connecting overlay and hides the footer during a
 * request. ShowDialog and CloseDialog set FooterNotwork to 1 and 0 and start the matching helper,
 * which switches the overlay and the footer.
 */
using UnityEngine;

public class ConnectDialog : MonoBehaviour {

    private static ConnectDialog instance;
    public GameObject dialog;
    private GameObject footerTab;

    public static ConnectDialog Instance {
        get {
            if(instance == null) {
                GameObject obj = new GameObject("ConnectDialog");
                instance = obj.AddComponent<ConnectDialog>();
                // Kept across scene loads so that one instance serves every scene.
                DontDestroyOnLoad(instance);   
            }
            return instance;
        }
    }

    // Use this for initialization
    void Start () {
    }
    
    // Update is called once per frame
    void Update () {
    }

    public void ShowDialog() {
        //フッタータブの無効化
        PlayerPrefs.SetInt("FooterNotwork", 1);
        StartCoroutine("_ShowDialog");
    }

    private void _ShowDialog() {
        if(instance.dialog == null) {
            // The prefab is instantiated once; after that it is only toggled on and off.
            instance.dialog = (GameObject)Instantiate(Resources.Load<GameObject>("Images/ConnectDialog"), new Vector3(0, 0, 0), new Quaternion(0,0,0,0));
        }

        if(!instance.dialog.activeSelf) {
            instance.dialog.SetActive(true);
        }

        // A footer destroyed by a scene change compares equal to null in Unity, so it is looked up
        // again.
        if(footerTab == null) {
            footerTab = GameObject.Find("Footer");
        }

        if(footerTab != null) {
            footerTab.SetActive(false);
        }
    }

    public void CloseDialog() {
        //フッタータブの無効化解除
        PlayerPrefs.SetInt("FooterNotwork", 0);
        StartCoroutine("_CloseDialog");
    }

    private void _CloseDialog() {
        if(instance.dialog != null && instance.dialog.activeSelf) {
            instance.dialog.SetActive(false);
        }

        if(footerTab != null) {
            footerTab.SetActive(true);
        }
    }
}
