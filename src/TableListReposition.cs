/*
 * Holds inspector-set references for a list layout: top and bottom objects, a view object and
 * camera, buttons, panels, colliders and sizes. It has no behaviour.
 */
using System.Collections.Generic;
using U3D;
using U3D.Res.Table;
using UnityEngine;

public class TableListReposition : MonoBehaviour
{

    public GameObject Bot;
    public GameObject Top;
    public GameObject ViewSite;
    public UICamera   ViewCamera;
    public float CameraOffset = 0;
    public List<UIButton> m_TargetButtn;
    public List<GameObject> m_ViewPanel;
    public List<BoxCollider> m_ButtonCollider;

    public float SizeOfButtonInSide;
}
