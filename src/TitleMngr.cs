/*
 * Runs the title screen. Saved settings are restored into the UI, and the panel for the chosen
 * controller type is shown. On Connect, the typed settings go to the persistent Controller and a
 * test paddle rig is spawned, and the start button is enabled only after that succeeds. The start
 * button loads the game scene, where the Controller still holds these settings.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class TitleMngr : MonoBehaviour
{
    //UI
    public Slider sl_cont;
    public Button btn_connect;
    public Button btn_start;

    public Canvas canvas_external;
    public Slider sl_protocol;
    public InputField if_ip_addr;
    public InputField if_port_pend;
    public InputField if_port_cont;

    public Canvas canvas_builtin;
    public InputField if_pos_gain;
    public InputField if_disp_int_gain;
    public InputField if_vel_gain;
    public InputField if_ang_gain;
    public InputField if_ang_vel_gain;

    //Instantiate
    public GameObject player_prefab;

    GameObject player_instance;
    Controller controller;

    // Start is called before the first frame update
    void Start()
    {
        controller = GameObject.FindWithTag("tag_controller").GetComponent<Controller>();
        LoadPlayerPrefs();
        DispControllerSetting();
    }

    void LoadPlayerPrefs()
    {
        // Controller slider 0 means external and 1 means built-in; protocol 1 means TCP and any
        // other value UDP. The defaults apply when nothing has been saved yet.
        sl_cont.value = PlayerPrefs.GetInt("select_controller", 0);
        sl_protocol.value = PlayerPrefs.GetInt("select_protocol", 0);
        if_ip_addr.text = PlayerPrefs.GetString("ip_address", "127.0.0.1");
        if_port_pend.text = PlayerPrefs.GetString("port_pendulum", "7000");
        if_port_cont.text = PlayerPrefs.GetString("port_controller", "7001");
        if_pos_gain.text = PlayerPrefs.GetString("position_gain", "1.0");
        if_disp_int_gain.text = PlayerPrefs.GetString("displacment_integral_gain", "0.01");
        if_vel_gain.text = PlayerPrefs.GetString("velocity_gain", "2.0");
        if_ang_gain.text = PlayerPrefs.GetString("angle_gain", "1.5");
        if_ang_vel_gain.text = PlayerPrefs.GetString("angular_velocity_gain", "5.5");
    }

    void SavePlayerPrefs()
    {
        PlayerPrefs.SetInt("select_controller", (int)sl_cont.value);
        PlayerPrefs.SetInt("select_protocol", (int)sl_protocol.value);
        PlayerPrefs.SetString("ip_address", if_ip_addr.text);
        PlayerPrefs.SetString("port_pendulum", if_port_pend.text);
        PlayerPrefs.SetString("port_controller", if_port_cont.text);
        PlayerPrefs.SetString("position_gain", if_pos_gain.text);
        PlayerPrefs.SetString("displacment_integral_gain", if_disp_int_gain.text);
        PlayerPrefs.SetString("velocity_gain", if_vel_gain.text);
        PlayerPrefs.SetString("angle_gain", if_ang_gain.text);
        PlayerPrefs.SetString("angular_velocity_gain", if_ang_vel_gain.text);
    }

    public void DispControllerSetting()
    {
        // Slider values other than 0 or 1 leave both panels as they are.
        switch (sl_cont.value)
        {
            case 0:
                canvas_external.enabled = true;
                canvas_builtin.enabled = false;
                break;
            case 1:
                canvas_external.enabled = false;
                canvas_builtin.enabled = true;
                break;
        }
    }

    public void OnConnectClicked()
    {
        // The start button stays disabled if parsing fails, because the method returns before
        // re-enabling it.
        btn_start.interactable = false;
        if(player_instance != null)
        {
            // The new rig's PlayerMngr.Start calls TryConnect, which closes any socket left from
            // the previous attempt.
            Destroy(player_instance);
        }
        switch(sl_cont.value)
        {
            case 0:
                if (!controller.TryParseExternalSettings((int)sl_protocol.value, if_ip_addr.text, if_port_pend.text, if_port_cont.text)) return;
                break;
            case 1:
                if (!controller.TryParseBuiltinSettings(if_pos_gain.text, if_disp_int_gain.text, if_vel_gain.text, if_ang_gain.text, if_ang_vel_gain.text)) return;
                break;
        }
        // Settings are saved only after they parse, so text that failed to parse is not stored.
        SavePlayerPrefs();
        player_instance = Instantiate(player_prefab, new Vector2(0, -1.75f), Quaternion.identity);
        // This reflects parsing only; the connection is attempted in the new rig's
        // PlayerMngr.Start after this method returns, and in TCP mode that blocks for up to about
        // 15 seconds.
        btn_start.interactable = true;
    }

    public void OnStartClicked()
    {
        SceneManager.LoadScene("GameMain");
    }
}
