/*
 * Checks the title scene, where the slider chooses the external or built-in controller panel,
 * Connect checks and saves the settings, and Start becomes clickable. Title, Cart and Tilt are
 * also shared with the game and device tests: Title resets the saved settings file and the static
 * Input, registers and loads Top, and runs one step so Start methods have run.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

// The engine's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class TitleTests
{
    // Loads the title scene as the host does, with no saved settings unless kept.
    public static TitleMngr Title(bool keepSettings = false)
    {
        if (!keepSettings)
        {
            // Settings are saved to PlayerPrefs.txt in the working directory; File.Delete does not
            // throw when the file is absent.
            File.Delete("PlayerPrefs.txt");
        }
        // Input is static, so keys and the mouse position left over from an earlier test would
        // otherwise leak into this one.
        Input.held.Clear();
        Input.mousePosition = new Vector3(0, 0);
        Scenes.Register();
        SceneManager.LoadScene("Top");
        Engine.Run(0);
        return Object.FindObjectsOfType<TitleMngr>()[0];
    }

    public static Rigidbody2D Cart() => GameObject.Find("Cart").GetComponent<Rigidbody2D>();

    /// <summary>
    /// The angle is set as given; Tilt(350) and Tilt(-10) are not made the same here.
    /// </summary>
    internal static void Tilt(float degrees) => GameObject.Find("Pole").transform.localEulerAngles = new Vector3(0, 0, degrees);

    [Fact]
    public void OpensWithDefaultsAndSliderSwitchesPanel()
    {
        TitleMngr tm = Title();
        Assert.Equal(0, tm.sl_cont.value);
        Assert.Equal(new[] { "127.0.0.1", "7000", "7001", "1.0", "0.01", "2.0", "1.5", "5.5" },
            new[] { tm.if_ip_addr.text, tm.if_port_pend.text, tm.if_port_cont.text, tm.if_pos_gain.text, tm.if_disp_int_gain.text, tm.if_vel_gain.text, tm.if_ang_gain.text, tm.if_ang_vel_gain.text });
        // Slider value 0 shows the external panel and hides the built-in one.
        Assert.True(tm.canvas_external.enabled && !tm.canvas_builtin.enabled);
        Assert.False(tm.btn_start.interactable);
        tm.sl_cont.value = 1;
        Assert.True(!tm.canvas_external.enabled && tm.canvas_builtin.enabled);
        tm.sl_cont.value = 0;
        Assert.True(tm.canvas_external.enabled && !tm.canvas_builtin.enabled);
    }

    [Fact]
    public void BuiltinConnectSavesAndDrivesCartTowardMouse()
    {
        TitleMngr tm = Title();
        tm.sl_cont.value = 1;
        tm.if_pos_gain.text = "3.0";
        tm.btn_connect.onClick();
        // Start becomes clickable as soon as Connect succeeds, without a step.
        Assert.True(tm.btn_start.interactable);
        Input.mousePosition = new Vector3(2, 0);
        Engine.Run(0.5f);
        Assert.True(Cart().position.x > 0 && Cart().velocity.x > 0);

        // With the mouse on the cart, a pole tilted left pushes the cart left.
        tm.btn_connect.onClick();
        Input.mousePosition = new Vector3(0, 0);
        Engine.Run(0);
        Tilt(10);
        Engine.Run(0.2f);
        Assert.True(Cart().velocity.x < 0);
        // With the force capped at 100 and a cart mass of 1, the one step of Run(0) plus the ten
        // steps of Run(0.2) give at most 100 × 0.22 = 22 of speed.
        Assert.True(Cart().velocity.x >= -100 * 0.22f);

        // The settings survive a restart.
        tm = Title(keepSettings: true);
        // The controller choice, a gain and the panel shown all come back from the saved file.
        Assert.Equal(1, tm.sl_cont.value);
        Assert.Equal("3.0", tm.if_pos_gain.text);
        Assert.True(tm.canvas_builtin.enabled);
    }

    /// <summary>
    /// The rows are a gain that is not a number, an empty gain, an IP address with an octet above
    /// 255, and a port above 65535.
    /// </summary>
    [Theory]
    [InlineData(1, "if_pos_gain", "abc")]
    [InlineData(1, "if_ang_gain", "")]
    [InlineData(0, "if_ip_addr", "300.1.2.3")]
    [InlineData(0, "if_port_pend", "99999")]
    public void BadSettingLeavesStartDisabledAndNothingSaved(int controller, string field, string text)
    {
        TitleMngr tm = Title();
        tm.sl_cont.value = controller;
        GameObject.Find(field).GetComponent<UnityEngine.UI.InputField>().text = text;
        tm.btn_connect.onClick();
        Engine.Run(0);
        Assert.False(tm.btn_start.interactable);
        // A rejected Connect neither saves the settings nor makes a preview cart.
        Assert.False(File.Exists("PlayerPrefs.txt"));
        Assert.Null(GameObject.Find("Cart"));
    }
}
