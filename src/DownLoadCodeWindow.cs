/*
 * A single shared window that builds its own NGUI root and camera, loads a layout matched to the
 * screen shape, and shows one panel per FunctionType. Assigning a new type builds the window on
 * the first such change, then Refresh resets the progress display and switches panels. The caller
 * must call Update every frame; while the type is TypeDownLoadCode it reads the counts from
 * Coder.instance and moves the slider. Close destroys the created objects and clears the static
 * instance.
 */
using UnityEngine;
using System;

public class DownLoadCodeWindow
{
    private const int m_width_4x3 = 1280;
    private const int m_height_4x3 = 960;
    private const int m_width_16x9 = 1280;
    private const int m_height_16x9 = 720;
    /// <summary>
    /// Check4x3 compares the screen ratio against these two to pick the nearer layout.
    /// </summary>
    private const float m_ratio_4x3 = 4 / 3.0f;
    private const float m_ratio_16x9 = 16 / 9.0f;

    private UILabel m_lab_client_version = null;
    private UILabel m_lab_service_version = null;
    private UILabel m_lab_schedule = null;
    private UISlider m_slider = null;

    private GameObject m_panel_down_load = null;
    private GameObject m_panel_update = null;
    private GameObject m_panel_down_load_fail = null;
    private GameObject m_panel_lack_disk = null;
    private GameObject m_panel_net_anomaly = null;

    private GameObject m_go_progress = null;
    private GameObject m_go_slider_fore = null;
    private GameObject m_go_check = null;

    private GameObject m_win_obj = null;

    private UIRoot m_root = null;
    private GameObject m_ui_root = null;

    private FunctionType m_type = FunctionType.TypeNone;
    /// <summary>
    /// Lowest progress fraction shown while the real value is below it. It starts at 0.06, creeps
    /// upward during the download, and is reset to 0.06 by Refresh and whenever total is zero or
    /// less.
    /// </summary>
    private float m_cache_progress = 0.06f;

    public enum FunctionType
    {
        TypeNone = 0,                               //无
        TypeDownLoadCode = 1,               //下载代码
        TypeDiskFull = 2,                        //内存不足
        TypeNetAnomaly = 3,                //网络异常
        TypeParseError = 4,                 //解析错误
        TypeNone2 = 5,                             //无
    }

    /// <summary>
    /// Created eagerly. After Close it is null, so later reads of instance return null.
    /// </summary>
    static DownLoadCodeWindow ms_instance = new DownLoadCodeWindow();

    public static DownLoadCodeWindow instance
    {
        get
        {
            return ms_instance;
        }
    }

    public FunctionType type
    {
        set
        {
            // Assigning the current value does nothing. Because m_type starts as TypeNone,
            // assigning TypeNone first neither builds nor refreshes the window.
            if (m_type != value)
            {
                Logger.Debug("*************************** set down load code type = {0}", value);
                this.m_type = value;
                // The window is built before Refresh, since Refresh uses fields that
                // InitGameObject fills.
                if (m_first_create)
                    CheckCreateWindow();
                Refresh();
            }
        }
    }

    /// <summary>
    /// Has no effect unless the caller invokes it every frame.
    /// </summary>
    public void Update()
    {
        if (m_type == FunctionType.TypeDownLoadCode)
        {
            RefreshDownLoadCode();
        }
    }

    public void Close()
    {
        GameObject.Destroy(m_win_obj);
        GameObject.Destroy(m_ui_root);
        GameObject.Destroy(m_root);
        ms_instance = null;
    }

    private void Refresh()
    {
        m_lab_client_version.text = "v" + GameSetup.instance.version;
        m_lab_service_version.text = "v" + CHelper.Version();

        // Looked up by name on every refresh. The search includes inactive children.
        GameObject go_tip      = Find(m_panel_down_load, "go_tip");
        GameObject go_down_load = Find(m_panel_down_load, "spr_down_load");
        GameObject go_resource = Find(m_panel_down_load_fail, "spr_resource");
        GameObject go_client = Find(m_panel_down_load_fail, "spr_client");
        GameObject go_enter = Find(m_panel_down_load_fail, "spr_enter");
        GameObject go_reload = Find(m_panel_down_load_fail, "spr_reload");

        // Everything is hidden and the progress is zeroed, so each type change restarts the
        // progress display from the 0.06 floor.
        go_tip.SetActive(false);
        go_down_load.SetActive(false);
        m_go_progress.SetActive(false);
        m_go_slider_fore.SetActive(false);
        m_slider.sliderValue = 0;
        m_lab_schedule.text = "0";
        m_cache_progress = 0.06f;


        // TypeParseError, TypeNone and TypeNone2 fall through to default. Panels then keep their
        // previous visibility, and only the reset above applies.
        switch (m_type)
        {
            case FunctionType.TypeDownLoadCode:
                m_panel_down_load.SetActive(true);
                m_panel_update.SetActive(false);
                m_panel_down_load_fail.SetActive(false);
                m_panel_lack_disk.SetActive(false);
                m_panel_net_anomaly.SetActive(false);
                m_go_check.SetActive(false);

                go_tip.SetActive(true);
                go_down_load.SetActive(false);
                break;
            case FunctionType.TypeDiskFull:
                m_panel_down_load.SetActive(false);
                m_panel_update.SetActive(false);
                m_panel_down_load_fail.SetActive(false);
                m_panel_lack_disk.SetActive(true);
                m_panel_net_anomaly.SetActive(false);
                m_go_check.SetActive(false);
                break;
            case FunctionType.TypeNetAnomaly:
                m_panel_down_load.SetActive(false);
                m_panel_update.SetActive(false);
                m_panel_down_load_fail.SetActive(false);
                m_panel_lack_disk.SetActive(false);
                m_panel_net_anomaly.SetActive(true);
                m_go_check.SetActive(false);
                break;
            default:
                break;
        }
    }

    private void RefreshDownLoadCode()
    {
        int total = Coder.instance.total;
        int finish = Coder.instance.downloaded;
        RefreshDownLoad(total, finish);
    }

    /// <summary>
    /// hasEnd controls whether the completion foreground may appear. RefreshDownLoadCode relies on
    /// the default of true.
    /// </summary>
    private void RefreshDownLoad(int total, int finish,bool hasEnd = true)
    {
        if (total > 0)
        {
            if (!m_go_progress.activeSelf)
            {
                m_go_progress.SetActive(true);
            }
            // Gives a percentage. For example, finish 150 of total 200 gives 75.
            float progress = finish * 100.0f / total;
            // When the real percentage is below the floor, the floor is shown and grows by 0.0003
            // per call until it reaches 0.8. Going from 0.06 takes about 2467 calls. For example,
            // 10 of 200 gives 5, which is below 6, so the label shows the floor. At 75 the real
            // value is shown: slider 0.75, label "75".
            if (progress < m_cache_progress * 100)
            {
                if (m_cache_progress < 0.8f)
                {
                    m_cache_progress += 0.0003f;
                }
                m_slider.sliderValue = m_cache_progress; 
                m_lab_schedule.text = ((int)(m_cache_progress * 100)).ToString();
            }
            else
            {
                m_slider.sliderValue = progress / 100.0f;
                m_lab_schedule.text = ((int)progress).ToString();
            }


            // The activeSelf check means the object is switched on only once after reaching 100
            // percent.
            if (hasEnd && progress >= 100 && !m_go_slider_fore.activeSelf)
            {
                m_go_slider_fore.SetActive(true);
            }
        }
        else
        {
            // If total is zero or negative, the bar is hidden and the display returns to its
            // starting state.
            if (m_go_progress.activeSelf)
            {
                m_go_progress.SetActive(false);
            }
            m_lab_schedule.text = "0";
            m_slider.sliderValue = 0;
            m_cache_progress = 0.06f;
        }
    }

    /// <summary>
    /// Both error panels offer only a quit button, and each one ends the application.
    /// </summary>
    private void OnClickLackDiskQuit(GameObject go)
    {
        Application.Quit();
    }

    private void OnClickNetAnomaly(GameObject go)
    {
        Application.Quit();
    }

    /// <summary>
    /// m_win_obj must already be set here. Find(string) returns null before then, and GetComponent
    /// would then fail.
    /// </summary>
    private void InitGameObject()
    {
        m_panel_down_load      = Find("PanelDownLoad");
        m_panel_update         = Find("PanelUpdateClient");
        m_panel_down_load_fail = Find("PanelDownLoadFail");
        m_panel_lack_disk      = Find("PanelLackDiskTip");
        m_panel_net_anomaly    = Find("PanelNetAnomaly");
        m_go_check             = Find("check");

        m_go_progress          = Find(m_panel_down_load, "PanelProgress");
        m_go_slider_fore       = Find(m_panel_down_load, "foreground2");

        m_lab_client_version   = Find("lab_cin").GetComponent<UILabel>();
        m_lab_service_version  = Find("lab_sin").GetComponent<UILabel>();
        m_lab_schedule         = Find(m_panel_down_load, "lab_schedule").GetComponent<UILabel>();
        m_slider               = Find(m_panel_down_load, "Progress Bar").GetComponent<UISlider>();
    }

    private bool m_first_create = true;

    /// <summary>
    /// Runs once. The flag is cleared first, so later calls and type changes never build a second
    /// window.
    /// </summary>
    public void CheckCreateWindow()
    {
        if (!m_first_create)
        {
            return;
        }
        m_first_create = false;

        m_root = CreateUIRoot();

        string res_name = string.Empty;

        // The layout is chosen by aspect ratio, and the root height is pinned to 960 or 720. This
        // replaces the 320 minimum set in CreateUIRoot.
        if (Check4x3())
        {
            res_name = "Update_1280X960";
            m_root.minimumHeight = m_height_4x3;
            m_root.maximumHeight = m_height_4x3;
        }
        else
        {
            res_name = "Update_1280X720";
            m_root.minimumHeight = m_height_16x9;
            m_root.maximumHeight = m_height_16x9;
        }

        UnityEngine.Object obj = Resources.Load(res_name);
        GameObject node = CodeUpdate.instantie(obj);
        // The layout is kept across scene loads.
        GameObject.DontDestroyOnLoad(node); 

        // The layout is placed under the new root at its origin with unit scale.
        node.transform.parent = m_root.transform;
        node.transform.localPosition = Vector3.zero;
        node.transform.localScale = Vector3.one;
        m_win_obj = node;

        InitGameObject();
        
        // Wired after InitGameObject, because the panel fields are null until then.
        UIEventListener quit1 = Find(m_panel_lack_disk, "btn_quit").GetComponent<UIEventListener>();
        quit1.onClick = OnClickLackDiskQuit;

        UIEventListener quit2 = Find(m_panel_net_anomaly, "btn_quit").GetComponent<UIEventListener>();
        quit2.onClick = OnClickNetAnomaly;
        
    }

    /// <summary>
    /// For example, 1024x768 gives a ratio of 1.333, which matches 4:3 and returns true. 1920x1080
    /// gives 1.778 and returns false. An exact tie returns false.
    /// </summary>
    public bool Check4x3()
    {
        float ratio = (float)Screen.width / Screen.height;
        float ratio_4x3 = Mathf.Abs(m_ratio_4x3 - ratio);
        float ratio_16x9 = Mathf.Abs(m_ratio_16x9 - ratio);
        if (ratio_4x3 < ratio_16x9)
        {
            return true;
        }
        return false;
    }

    private UIRoot CreateUIRoot()
    {
        GameObject obj = new GameObject("UIRoot");
        obj.transform.position = new Vector3(-100, 0, 0);
        UIRoot uiRoot = obj.AddComponent<UIRoot>();
        uiRoot.scalingStyle = UIRoot.Scaling.PixelPerfect;
       
        // These are provisional values. CheckCreateWindow then overwrites minimumHeight and sets
        // maximumHeight.
        uiRoot.minimumHeight = uiRoot.manualHeight = 320;

        Camera cam = NGUITools.AddChild<Camera>(obj);
        // Layer 8 is used both for what the camera draws and for the UI events it receives.
        SetUICamera(cam, 8);
        cam.depth = 2;
        cam.name = "Camera2D";

        m_ui_root = obj;
        return uiRoot;
    }


    public void SetUICamera(Camera cam, int layer)
    {
        if (cam == null)
        {
            return;
        }

        // Clearing only depth lets this camera draw over any camera with a lower depth. The near
        // plane of -2 and far plane of 2 bound the slab the orthographic camera renders.
        cam.cullingMask = 1 << layer;
        cam.backgroundColor = Color.grey;
        cam.orthographicSize = 1f;
        cam.orthographic = true;
        cam.nearClipPlane = -2f;
        cam.farClipPlane = 2f;
        cam.useOcclusionCulling = false;
        cam.clearFlags = CameraClearFlags.Depth;

        UICamera uiCamera = cam.gameObject.AddComponent<UICamera>();
        uiCamera.eventReceiverMask = 1 << layer;
        uiCamera.allowMultiTouch = false;
    }

    /// <summary>
    /// Searches only within the loaded layout and returns null before CheckCreateWindow has run.
    /// </summary>
    private GameObject Find(string name)
    {
        if (m_win_obj != null)
        {
            return Find(m_win_obj, name);
        }
        return null;
    }

    /// <summary>
    /// Searches go and all its descendants, including inactive ones. The first object with a
    /// matching name in GetComponentsInChildren order wins, so duplicate names resolve to the
    /// earliest one.
    /// </summary>
    private GameObject Find(GameObject go, string name)
    {
        foreach (Transform child in go.GetComponentsInChildren<Transform>(true))
        {
            if (child.name == name)
            {
                return child.gameObject;
            }
        }
        return null;
    }
}
