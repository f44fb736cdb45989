/*
 * Moves the cart-and-pole paddle. A coroutine samples the base position and the pole angle every
 * Controller.dt and hands them to the Controller. The Controller sets a clamped horizontal force,
 * which FixedUpdate applies to the base on every physics step. If TryConnect fails in Start, no
 * samples are sent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerMngr : MonoBehaviour
{
    //Force
    float input_force;
    const float MAX_INPUT = 100.0f;

    //Rigidbody of elements
    Rigidbody2D rb_base;
    Rigidbody2D rb_pole;
    Rigidbody2D rb_paddle;

    //Transforms of elements
    Transform tf_paddle;

    //Controller
    Controller controller;

    int paddle_size;

    public float INPUT_FORCE
    {
        set
        {
            // Limits values from the built-in law or the network to ±100; 250 becomes 100.
            input_force = Mathf.Clamp(value, -MAX_INPUT, MAX_INPUT);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        Rigidbody2D[] components = GetComponentsInChildren<Rigidbody2D>();
        // Relies on the child rigidbodies coming back in the order base, pole, paddle.
        rb_base = components[0];
        rb_pole = components[1];
        rb_paddle = components[2];

        tf_paddle = GameObject.Find("Paddle").GetComponent<Transform>();

        controller = GameObject.FindWithTag("tag_controller").GetComponent<Controller>();
        if (!controller.TryConnect(GetComponent<PlayerMngr>()))
        {
            return;
        }

        input_force = 0;

        StartCoroutine(Comm());
    }

    public void SetPaddleScale(int d_size)
    {
        paddle_size += d_size;
        if (paddle_size > 2)
        {
            paddle_size = 2;
        }
        else if (paddle_size < -2)
        {
            paddle_size = -2;
        }
        float scale = Mathf.Pow(2, paddle_size);
        // Width and mass both double per step: at step -2 the paddle is 2.5 wide with mass 0.025.
        rb_paddle.mass = 0.1f * scale;
        tf_paddle.localScale = new Vector3(10 * scale, 0.1f);
    }
    IEnumerator Comm()
    {
        while(true)
        {
            controller.SendData(rb_base.position.x, Angle180(rb_pole.transform.localEulerAngles.z));
            yield return new WaitForSeconds(Controller.dt);
        }
    }

    float Angle180(float a)
    {
        // Maps Unity's 0..360 Euler angle to -180..180, so 350 becomes -10 and a small lean either
        // way stays small.
        return a < 180 ? a : a - 360;
    }

    // Use FixedUpdate() because Rigidbody's motion is based on the physics engine here
    void FixedUpdate()
    {
        rb_base.AddForce(new Vector2(input_force, 0));
    }
}
