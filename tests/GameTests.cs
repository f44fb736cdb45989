/*
 * Plays the GameMain scene through the cart-pole and game managers, with xUnit building a fresh
 * instance, and so a fresh round, for each test. The constructor goes from the title scene with
 * the built-in controller through Connect and Start, stepping once after each, and keeps the
 * GameMngr and ball. Hit and ItemsMeet stand in for the physics engine by calling Engine.Collide
 * and then step once so Destroy calls take effect. The tests check the score text, the ball's
 * launch, item drops and their clamped effects, floor and paddle hits, and the return to the title
 * scene.
 */
using System;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Each round is played after Connect (built-in controller) and Start from the title scene.
public class GameTests
{
    readonly GameMngr gm;
    readonly Rigidbody2D ball;

    public GameTests()
    {
        TitleMngr tm = TitleTests.Title();
        // A slider value of 1 selects the built-in controller, so no device is needed.
        tm.sl_cont.value = 1;
        tm.btn_connect.onClick();
        Engine.Run(0);
        tm.btn_start.onClick();
        // This step runs the Start methods of GameMain after the scene load, so the ball is
        // already launched when it is read below.
        Engine.Run(0);
        gm = Object.FindObjectsOfType<GameMngr>()[0];
        ball = GameObject.FindWithTag("tag_ball").GetComponent<Rigidbody2D>();
    }

    // What the physics engine would detect: the ball meets the first object with the tag.
    void Hit(string tag)
    {
        Engine.Collide(ball.gameObject, GameObject.FindWithTag(tag));
        Engine.Run(0);
    }

    // Items of the id, one after another, fall onto the object with the tag and are gone.
    void ItemsMeet(int id, int count, string tag = "tag_paddle")
    {
        for (int i = 0; i < count; i++)
        {
            // Each item is met and destroyed before the next is made, so index 0 is always the new
            // item.
            gm.InstItem(new Vector2(0, 0));
            ItemMngr item = Object.FindObjectsOfType<ItemMngr>()[0];
            item.ID = id;
            Engine.Collide(item.gameObject, GameObject.FindWithTag(tag));
            Engine.Run(0);
            Assert.Empty(Object.FindObjectsOfType<ItemMngr>());
        }
    }

    [Fact]
    public void RoundStartsWithBlocksCountedAndBallLaunched()
    {
        // The 5 comes from the five blocks that Scenes.BuildGameMain places.
        Assert.Equal("SCORE: 0 / 5 blks remain", gm.tx_Score.text);
        Assert.Equal(4, ball.velocity.magnitude, 4);
        // Atan2(x, y) measures the angle from straight up, so the launch lies within 60 degrees of
        // vertical.
        Assert.InRange(Math.Atan2(ball.velocity.x, ball.velocity.y), -Math.PI / 3, Math.PI / 3);
    }

    [Fact]
    public void BlocksScoreAndTheLastClears()
    {
        Hit("tag_block");
        Assert.Equal("SCORE: 1 / 4 blks remain", gm.tx_Score.text);
        // Of the three tag_block blocks, the first one hit is gone.
        Assert.Equal(2, GameObject.FindGameObjectsWithTag("tag_block").Length);
        Hit("tag_block");
        Hit("tag_block");
        Hit("tag_block_item");
        // After four of five blocks the ball still moves; the fifth hit clears the round and stops
        // it.
        Assert.NotEqual(0, ball.velocity.magnitude);
        Hit("tag_block_item");
        Assert.Equal("SCORE: 5 / 0 blks remain CLEARED!", gm.tx_Score.text);
        Assert.Equal(0, ball.velocity.magnitude);
    }

    [Fact]
    public void ItemBlockDropsAFallingItem()
    {
        Hit("tag_block_item");
        Assert.Equal("SCORE: 1 / 4 blks remain", gm.tx_Score.text);
        ItemMngr item = Assert.Single(Object.FindObjectsOfType<ItemMngr>());
        Assert.InRange(item.ID, 1, 4);
        Assert.Equal(new Vector2(0, -2), item.GetComponent<Rigidbody2D>().velocity);
    }

    [Fact]
    public void CaughtItemsTakeEffectClampedAndMissedOnesNone()
    {
        Rigidbody2D paddle = GameObject.Find("Paddle").GetComponent<Rigidbody2D>();
        // A missed item changes nothing: the paddle keeps its built width of 10.
        ItemsMeet(1, 1, "tag_floor");
        Assert.Equal(10, paddle.transform.localScale.x);
        ItemsMeet(1, 1);
        // Item 1 doubles the paddle's width and mass, from 10 and 0.1; two more stop at 40 and
        // 0.4, not 80, which shows the cap.
        Assert.Equal((20, 0.2f), (paddle.transform.localScale.x, paddle.mass));
        ItemsMeet(1, 2);
        Assert.Equal((40, 0.4f), (paddle.transform.localScale.x, paddle.mass));
        ItemsMeet(2, 5);
        // Item 2 halves them: four halvings take 40 to 2.5 and 0.4 to 0.025, and the fifth leaves
        // them at that floor.
        Assert.Equal((2.5f, 0.025f), (paddle.transform.localScale.x, paddle.mass));
        ItemsMeet(3, 3);
        // Item 3 doubles the ball's scale, 0.2 to 0.8 after two, with the third capped; mass goes
        // with the square, 0.01 times 16 = 0.16.
        Assert.Equal((0.8f, 0.16f), (ball.transform.localScale.x, ball.mass));
        ItemsMeet(4, 5);
        // Item 4 halves the scale four times, 0.8 to 0.05, and the mass 0.16 / 256 = 0.000625.
        Assert.Equal((0.05f, 0.000625f), (ball.transform.localScale.x, ball.mass));
    }

    [Fact]
    public void FloorTakesAPointAndPaddleSpeedsTheBall()
    {
        Vector2 v = ball.velocity;
        Hit("tag_floor");
        Assert.Equal("SCORE: -1 / 5 blks remain", gm.tx_Score.text);
        // A floor hit costs a point but leaves the ball's velocity unchanged.
        Assert.Equal(v, ball.velocity);
        Hit("tag_paddle");
        // A paddle hit raises the speed by 1%, from 4 to 4.04.
        Assert.Equal(4 * 1.01f, ball.velocity.magnitude, 4);
    }

    [Fact]
    public void ReturnKeepsTheControllerAndPlaysAgain()
    {
        Controller kept = GameObject.FindWithTag("tag_controller").GetComponent<Controller>();
        GameObject.Find("btn_return").GetComponent<UnityEngine.UI.Button>().onClick();
        Engine.Run(0);
        TitleMngr tm = Assert.Single(Object.FindObjectsOfType<TitleMngr>());
        // The same Controller instance outlives the scene change, while the title scene is
        // rebuilt.
        Assert.Same(kept, Assert.Single(Object.FindObjectsOfType<Controller>()));
        tm.btn_connect.onClick();
        // No step is needed between Connect and Start here; the mouse at x = 2 then drives the
        // cart to the right in GameMain.
        tm.btn_start.onClick();
        Input.mousePosition = new Vector3(2, 0);
        Engine.Run(0.3f);
        Assert.True(TitleTests.Cart().velocity.x > 0);
        Assert.NotEmpty(Object.FindObjectsOfType<GameMngr>());
    }
}
