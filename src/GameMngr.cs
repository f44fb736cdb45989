/*
 * Runs one round: Start counts both kinds of block, spawns the paddle rig and the ball, and
 * launches the ball upward. The ball then reports hits and floor contacts here, which update the
 * score text, and item blocks ask for a falling item. When the last block goes, the ball stops and
 * the text shows a cleared message.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GameMngr : MonoBehaviour
{

    //Prefabs
    public GameObject player_prefab;
    public GameObject ball_prefab;
    public GameObject wide_prefab;
    public GameObject short_prefab;
    public GameObject big_prefab;
    public GameObject small_prefab;

    //UI elements
    public Text tx_Score;

    PlayerMngr pm;
    BallMngr bm;
    int score;
    int blks_remain;

    // Start is called before the first frame update
    void Start()
    {
        GameObject player_instance;
        GameObject ball_instance;

        score = 0;
        GameObject[] blocks = GameObject.FindGameObjectsWithTag("tag_block");
        // Blocks are counted only once; after that the count only falls through HitBlock, so
        // blocks must carry one of the two tags when Start runs.
        blks_remain = blocks.Length;
        blocks = GameObject.FindGameObjectsWithTag("tag_block_item");
        blks_remain += blocks.Length;
        UpdateScore();
        player_instance = Instantiate(player_prefab, new Vector2(0, -1.75f), Quaternion.identity);
        ball_instance = Instantiate(ball_prefab, new Vector2(0, -1.5f), Quaternion.identity);
        // The launch angle lies within 60 degrees either side of straight up, at speed 4; theta 0
        // gives velocity (0, 4).
        float theta = Random.Range(-Mathf.PI/3, Mathf.PI/3);
        ball_instance.GetComponent<Rigidbody2D>().velocity = new Vector2(4 * Mathf.Sin(theta), 4 * Mathf.Cos(theta));

        pm = player_instance.GetComponent<PlayerMngr>();
        bm = ball_instance.GetComponent<BallMngr>();
    }

    private void UpdateScore()
    {
        tx_Score.text = "SCORE: " + score.ToString() + " / " + blks_remain.ToString() + " blks remain";
    }

    public void HitBlock()
    {
        score += 1;
        blks_remain -= 1;
        UpdateScore();
        if (blks_remain == 0)
        {
            bm.Stop();
            tx_Score.text += " CLEARED!";
        }
    }

    public void DropBall()
    {
        // A floor contact costs a point, so the score can drop below zero.
        score -= 1;
        UpdateScore();
    }

    public void InstItem(Vector2 pos)
    {
        GameObject item_instance = null;
        // The integer Random.Range excludes its upper bound, so ids run from 1 to 4, matching
        // these cases and ItemMngr's effects.
        int item_id = Random.Range(1, 5);
        switch (item_id)
        {
            case 1:
                item_instance = Instantiate(wide_prefab, pos, Quaternion.identity);
                break;
            case 2:
                item_instance = Instantiate(short_prefab, pos, Quaternion.identity);
                break;
            case 3:
                item_instance = Instantiate(big_prefab, pos, Quaternion.identity);
                break;
            case 4:
                item_instance = Instantiate(small_prefab, pos, Quaternion.identity);
                break;
        }
        item_instance.GetComponent<Rigidbody2D>().velocity = new Vector2(0, -2);
        // ItemMngr reads this id on paddle contact to choose its effect.
        item_instance.GetComponent<ItemMngr>().ID = item_id;
    }

    public void OnReturnBtnClicked()
    {
        SceneManager.LoadScene("Top");
    }
}
