/*
 * Runs the stage-clear screen: on the first frame it saves a lower time as the stage's best, shows
 * it, plays a salute with a smile and drops 60 coins, then accepts a click after one second to
 * return to the title.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ClearScript : MonoBehaviour {
    public GameObject clearCoin;
    public Text scoreText;
    public static Material pm;
    public MeshRenderer planeRenderer;
    public Material lastSky;

    float st;
    Animator anim;
    bool first = true;
    float t = 0;
    
    void Start () {
        anim = GetComponent<Animator>();

        if (Player.stage > 0) {
            planeRenderer.sharedMaterial = pm;
        }
        if (Player.stage == 2) {
            RenderSettings.skybox = lastSky;
        }
    }
    
    void Update () {
        if (first) {
            first = false;

            string s = Player.GetTimeString(Player.score);
            // The score is a time, so lower wins: a score of 65 against a best of 70 is saved and
            // adds the banner.
            if (Player.score < Player.GetHiscore(Player.stage)) {
                Player.SetHiscore(Player.stage, Player.score);
                s += "\n<size=70><color=#FFFF88FF>New Record!</color></size>";
            }

            scoreText.text += s;

            anim.Play("Salute");
            GetComponent<UnityChan.FaceUpdate>().OnCallChangeFace("smile2@sd_hmd");
            for (int i = 0; i < 60; i++) {
                float x = Random.Range(-6,6);
                float y = Random.Range(5,10);
                float z = Random.Range(-2,5);
                float qx = Random.Range(0,360);
                float qy = Random.Range(0,360);
                float qz = Random.Range(0,360);
                Instantiate(clearCoin, new Vector3(x,y,z), Quaternion.Euler(qx, qy,qz));
            }

            st = Time.realtimeSinceStartup;
        }

        // Real time ignores timeScale, so the one-second wait still passes if the game is paused.
        if (Time.realtimeSinceStartup > st + 1 && Input.GetMouseButton(0)) {
            SceneManager.LoadScene("title");
        }

        if (Player.stage == 2) {
            t += Time.deltaTime;
            // a swings between 0 and 1 about every 12.6 seconds, fading the tint between white and
            // red.
            float a = (Mathf.Sin(t * 0.5f) + 1.0f) / 2.0f;
            Color setCol = new Color(1.0f, a, a);
            RenderSettings.skybox.SetColor("_Tint", setCol);
        }
    }
}
