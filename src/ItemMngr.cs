/*
 * Falling pickup: touching the paddle applies the effect chosen by its id and removes the item,
 * and touching the floor just removes it. Ids 1 and 2 widen or shorten the paddle, and 3 and 4
 * enlarge or shrink the ball.
 */
using UnityEngine;

public class ItemMngr : MonoBehaviour
{
    int id;
    public int ID
    {
        get
        {
            return id;
        }
        set
        {
            id = value;
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        string tag = collision.gameObject.tag;
        if (tag == "tag_paddle")
        {
            // An id outside 1 to 4 applies nothing, but the item is still destroyed.
            switch (id)
            {
                case 1:
                    GameObject.FindWithTag("Player").GetComponent<PlayerMngr>().SetPaddleScale(1);
                    break;
                case 2:
                    GameObject.FindWithTag("Player").GetComponent<PlayerMngr>().SetPaddleScale(-1);
                    break;
                case 3:
                    GameObject.FindWithTag("tag_ball").GetComponent<BallMngr>().SetBallSize(1);
                    break;
                case 4:
                    GameObject.FindWithTag("tag_ball").GetComponent<BallMngr>().SetBallSize(-1);
                    break;
            }
            Destroy(gameObject);
        }
        else if(tag == "tag_floor")
        {
            Destroy(gameObject);
        }
    }
}
