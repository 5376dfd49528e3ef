// Stand-in for the NGUI UI library's input camera (UICamera, UIFilter); no NGUI on this machine.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Decides which objects may get input while it is UICamera.currentFilter.
/// </summary>
public class UIFilter : MonoBehaviour
{
    public virtual bool Accept(GameObject go)
    {
        return true;
    }
}

/// <summary>
/// Marks a camera as one that sends input events to the objects on its eventReceiverMask layers.
/// There is no raycasting: events reach objects through Notify.
/// </summary>
public class UICamera : MonoBehaviour
{
    public static List<UICamera> allUICameras = new List<UICamera>();

    /// <summary>
    /// When set, only the objects it accepts get events.
    /// </summary>
    public static UIFilter currentFilter;

    public LayerMask eventReceiverMask = -1;
    public bool useMouse = true;
    public bool useTouch = true;
    public bool useKeyboard = true;

    /// <summary>
    /// A locked camera sends no events.
    /// </summary>
    public bool locked;

    /// <summary>
    /// The first active and enabled UI camera, the one that handles events.
    /// </summary>
    public static UICamera eventHandler
    {
        get
        {
            foreach (UICamera cam in allUICameras)
            {
                if (cam != null && cam.enabled && cam.gameObject.activeInHierarchy)
                {
                    return cam;
                }
            }
            return null;
        }
    }

    public Camera cachedCamera
    {
        get { return GetComponent<Camera>(); }
    }

    /// <summary>
    /// The UI camera that draws the given layer.
    /// </summary>
    public static UICamera FindCameraForLayer(int layer)
    {
        int layerMask = 1 << layer;
        foreach (UICamera cam in allUICameras)
        {
            Camera uc = (cam != null) ? cam.cachedCamera : null;
            if (uc != null && (uc.cullingMask & layerMask) != 0)
            {
                return cam;
            }
        }
        return null;
    }

    /// <summary>
    /// Sends an event to an object (funcName with obj as its parameter, when it has a receiver),
    /// as a touch would. Nothing is sent while the current filter refuses the object, or when every
    /// UI camera listening to the object's layer is locked.
    /// </summary>
    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go == null)
        {
            return;
        }
        if (currentFilter != null && !currentFilter.Accept(go))
        {
            return;
        }
        bool listened = false;
        bool unlocked = false;
        foreach (UICamera cam in allUICameras)
        {
            if (cam != null && (cam.eventReceiverMask.value & (1 << go.layer)) != 0)
            {
                listened = true;
                unlocked |= !cam.locked;
            }
        }
        if (listened && !unlocked)
        {
            return;
        }
        go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
    }

    void Awake()
    {
        allUICameras.Add(this);
    }

    void OnDestroy()
    {
        allUICameras.Remove(this);
    }
}
