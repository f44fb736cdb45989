// The host's loop: loads "Top", then takes a user's commands from standard input, one a line,
// and after each runs one step and prints what the screen would show.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

// LoadScene looks the name up in SceneManager.builders, so Register has to run first; the single
// step of Run(0) then calls the new scene's Start methods before the first screen is printed.
Scenes.Register();
SceneManager.LoadScene("Top");
Engine.Run(0);
Console.WriteLine(Screen());
// Reading stops at end of input or at the word quit; any other line is one command, and an unknown
// or empty command still gets a step and a screen.
for (string line; (line = Console.ReadLine()) != null && line != "quit";)
{
    // A count of 3 leaves the rest of the line in words[2] with its spaces, so a field can be set
    // to text containing spaces, and "set if_pos_gain" with no value sets that field to an empty
    // string.
    string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    string arg = words.Length > 1 ? words[1] : "";
    try
    {
        switch (words.FirstOrDefault())
        {
            case "set":
                // A slider is tried first, and an input field otherwise; an unknown name reaches
                // the else branch with a null object and its exception is printed by the catch
                // below.
                var slider = GameObject.Find(arg)?.GetComponent<Slider>();
                if (slider != null) slider.value = float.Parse(words[2]);
                else GameObject.Find(arg).GetComponent<InputField>().text = words.Length > 2 ? words[2] : "";
                break;
            case "click":
                var button = GameObject.Find(arg).GetComponent<Button>();
                // A click on a button that is not interactable, such as Start before a successful
                // Connect, does nothing.
                if (button.interactable) button.onClick();
                break;
            case "mouse":
                // Only x is taken; y stays 0.
                Input.mousePosition = new Vector3(float.Parse(arg), 0);
                break;
            case "key":
                var key = Enum.Parse<KeyCode>(arg);
                // Each key command toggles that key: Remove returns false when it was not held, so
                // it is added, and "key W" twice releases W.
                if (!Input.held.Remove(key)) Input.held.Add(key);
                break;
            case "tilt":
                // Unity keeps Euler angles in 0..360.
                GameObject.Find("Pole").transform.localEulerAngles = new Vector3(0, 0, (float.Parse(arg) % 360 + 360) % 360);
                break;
            case "run":
                // The run command steps for that many seconds of real time and gets no extra step
                // below.
                Engine.Run(float.Parse(arg));
                break;
            // What the physics engine would detect: the ball, or the first falling item, meets an object.
            case "hit":
                Engine.Collide(GameObject.FindWithTag("tag_ball"), GameObject.FindWithTag(arg));
                break;
            case "catch":
            case "miss":
                // Index 0 throws when no item exists, and its message is printed.
                Engine.Collide(Object.FindObjectsOfType<ItemMngr>()[0].gameObject, GameObject.FindWithTag(words[0] == "catch" ? "tag_paddle" : "tag_floor"));
                break;
        }
    }
    catch (Exception e)
    {
        // A failed command still gets its step and screen below.
        Console.WriteLine(e.Message);
    }
    // Every other command gets exactly one step, so Destroy calls and scene loads that it caused
    // take effect before the screen is printed.
    if (words.FirstOrDefault() != "run") Engine.Run(0);
    Console.WriteLine(Screen());
}

// The title screen is shown whenever a TitleMngr exists, and the GameMain screen otherwise.
static string Screen()
{
    // Before Connect the title scene has no cart, so the player part reads "no cart".
    var cart = GameObject.Find("Cart")?.GetComponent<Rigidbody2D>();
    string player = cart == null ? "no cart" : $"cart x={cart.position.x:F2} v={cart.velocity.x:F2}";
    var tm = Object.FindObjectsOfType<TitleMngr>().FirstOrDefault();
    if (tm != null)
    {
        // Only the input fields of the panel that the external canvas selects are listed.
        string[] panel = tm.canvas_external.enabled ? new[] { "if_ip_addr", "if_port_pend", "if_port_cont" } : new[] { "if_pos_gain", "if_disp_int_gain", "if_vel_gain", "if_ang_gain", "if_ang_vel_gain" };
        return $"Top: sl_cont={tm.sl_cont.value} sl_protocol={tm.sl_protocol.value} panel={(tm.canvas_external.enabled ? "external" : "builtin")} "
            + string.Join(" ", panel.Select(n => n + "=" + GameObject.Find(n).GetComponent<InputField>().text))
            + $" start={(tm.btn_start.interactable ? "on" : "off")} {player}";
    }
    // Here the ball, paddle and GameMngr are looked up by tag, name and type with no null checks.
    var ball = GameObject.FindWithTag("tag_ball").GetComponent<Rigidbody2D>();
    var paddle = GameObject.Find("Paddle").GetComponent<Rigidbody2D>();
    var items = Object.FindObjectsOfType<ItemMngr>().Select(i => $" item {i.ID} at y={i.transform.position.y:F2} v={i.GetComponent<Rigidbody2D>().velocity.y:F2}");
    return $"GameMain: {Object.FindObjectsOfType<GameMngr>()[0].tx_Score.text} | {player} paddle width={paddle.transform.localScale.x} mass={paddle.mass}"
        + $" | ball scale={ball.transform.localScale.x} mass={ball.mass} v=({ball.velocity.x:F3}, {ball.velocity.y:F3}) speed={ball.velocity.magnitude:F3} |" + string.Concat(items);
}
