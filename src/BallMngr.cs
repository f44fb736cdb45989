/*
 * Drives the ball: each contact removes a block and reports the hit, asks for an item drop from
 * item blocks, reports floor contact, or speeds the ball up by 1% off the paddle. Start looks up
 * the game manager, rigidbody and transform that the other methods use, so it must run before any
 * collision or resize.
 */
using UnityEngine;

public class BallMngr : MonoBehaviour
{
    GameMngr gm;

    Rigidbody2D rb_ball;
    Transform tf_ball;
    /// <summary>
    /// Size step, clamped to -2..2; the default 0 gives the base size.
    /// </summary>
    int ball_size;

    // Start is called before the first frame update
    void Start()
    {
        gm = GameObject.FindWithTag("GameController").GetComponent<GameMngr>();
        rb_ball = GetComponent<Rigidbody2D>();
        tf_ball = this.transform;
    }

    public void Stop()
    {
        rb_ball.velocity = new Vector2(0, 0);
    }
    public void SetBallSize(int d_size)
    {
        ball_size += d_size;
        if (ball_size > 2)
        {
            ball_size = 2;
        }
        else if (ball_size < -2)
        {
            ball_size = -2;
        }
        // Each step doubles the width and quadruples the mass, so mass follows area: at step 2,
        // scale 4 gives width 0.8 and mass 0.16.
        float scale = Mathf.Pow(2, ball_size);
        rb_ball.mass = 0.01f * scale * scale;
        tf_ball.localScale = new Vector3(0.2f * scale, 0.2f * scale);
    }
    public void OnCollisionEnter2D(Collision2D collision)
    {
        string tag = collision.gameObject.tag;
        switch (tag)
        {
            case "tag_block":
                Destroy(collision.gameObject);
                gm.HitBlock();
                break;
            case "tag_block_item":
                Destroy(collision.gameObject);
                gm.HitBlock();
                gm.InstItem(transform.position);
                break;
            case "tag_floor":
                gm.DropBall();
                break;
            case "tag_paddle":
                // The 1% gain compounds with every paddle hit, so the ball keeps getting faster
                // over a round.
                rb_ball.velocity *= 1.01f;
                break;
        }
    }
}
