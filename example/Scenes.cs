// The host's part, as Unity's editor would hold it: the scenes "Top" and "GameMain" and their
// prefabs, built in code.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public static class Scenes
{
    public static void Register()
    {
        // The indexer overwrites entries, so calling Register again, as every TitleTests.Title
        // call does, is harmless.
        SceneManager.builders["Top"] = BuildTop;
        SceneManager.builders["GameMain"] = BuildGameMain;
    }

    static void BuildTop()
    {
        Make("Controller", "tag_controller", typeof(Controller));
        var tm = Make("TitleMngr", "Untagged", typeof(TitleMngr)).GetComponent<TitleMngr>();
        // The fields must exist before the next lines, which read btn_start, sl_cont and
        // btn_connect from them.
        MakeFields(tm);
        tm.btn_start.interactable = false;
        // The slider's new value is ignored; DispControllerSetting is called on every change.
        tm.sl_cont.onValueChanged = v => tm.DispControllerSetting();
        tm.btn_connect.onClick = tm.OnConnectClicked;
        tm.btn_start.onClick = tm.OnStartClicked;
        tm.player_prefab = MakePlayer();
    }

    static void BuildGameMain()
    {
        var gm = Make("GameMngr", "GameController", typeof(GameMngr)).GetComponent<GameMngr>();
        MakeFields(gm);
        Make("btn_return", "Untagged", typeof(Button)).GetComponent<Button>().onClick = gm.OnReturnBtnClicked;
        // Five blocks at x = -2..2, y = 3: even i (0, 2, 4) gives three tag_block and odd i gives
        // two tag_block_item.
        for (int i = 0; i < 5; i++)
        {
            Make("Block", i % 2 == 0 ? "tag_block" : "tag_block_item").transform.position = new Vector3(i - 2, 3);
        }
        Make("Floor", "tag_floor").transform.position = new Vector3(0, -2.5f);
        gm.player_prefab = MakePlayer();
        // The ball is 0.2 by 0.2 with mass 0.01, and the items below share these numbers.
        gm.ball_prefab = Body(Make("Ball", "tag_ball", typeof(BallMngr)), 0.01f, 0.2f, 0.2f).AsPrefab();
        gm.wide_prefab = MakeItem("Wide");
        gm.short_prefab = MakeItem("Short");
        gm.big_prefab = MakeItem("Big");
        gm.small_prefab = MakeItem("Small");
    }

    // The cart-pole: PlayerMngr takes its children's bodies in the order cart, pole, paddle.
    static GameObject MakePlayer()
    {
        GameObject player = Make("Player", "Player", typeof(PlayerMngr));
        player.children.Add(Body(Make("Cart", "Untagged"), 1, 1, 0.5f));
        player.children.Add(Body(Make("Pole", "Untagged"), 0.1f, 0.1f, 1));
        player.children.Add(Body(Make("Paddle", "tag_paddle"), 0.1f, 10, 0.1f));
        // AsPrefab takes the whole tree out of the scene, so GameObject.Find("Cart") only sees
        // copies made by Instantiate.
        return player.AsPrefab();
    }

    static GameObject MakeItem(string name) => Body(Make(name, "Untagged", typeof(ItemMngr)), 0.01f, 0.2f, 0.2f).AsPrefab();

    /// <summary>
    /// The object initializer sets the tag after the constructor has already added the object to
    /// the scene.
    /// </summary>
    static GameObject Make(string name, string tag, params Type[] components) => new GameObject(name, components) { tag = tag };

    static GameObject Body(GameObject g, float mass, float width, float height)
    {
        g.AddComponent(typeof(Rigidbody2D));
        g.GetComponent<Rigidbody2D>().mass = mass;
        g.transform.localScale = new Vector3(width, height);
        return g;
    }

    // Each UI field of a script gets an object of its own, named after the field.
    static void MakeFields(MonoBehaviour script)
    {
        // Only public fields are found; GameObject fields such as the prefabs are skipped because
        // GameObject does not derive from Component.
        foreach (FieldInfo f in script.GetType().GetFields())
        {
            if (f.FieldType.IsSubclassOf(typeof(Component)))
            {
                // Naming the object after the field is what lets GameObject.Find("if_pos_gain")
                // and similar lookups reach the component.
                f.SetValue(script, new GameObject(f.Name).AddComponent(f.FieldType));
            }
        }
    }
}
