/*
 * Keeps a UI element over a world object during tutorial steps. On each OnBeforeTutorialItemShow
 * event it finds the level camera and the object tagged TargetObjectTag, projects the object to
 * viewport coordinates and maps them onto an 800x600 reference layout plus Offset.
 */
using Assets.Scripts.Helpers;
using UnityEngine;

[ExecuteInEditMode]
public class WorldToScreenPositionHelper : MonoBehaviour
{
    public string TargetObjectTag;
    public Vector2 Offset;

    private Camera _levelCamera;
    private GameObject _targetObject;
    private Transform _targetObjectTransform;

    private void Awake()
    {
        EventBus.OnBeforeTutorialItemShow += AlignUiElement;
    }

    void AlignUiElement()
    {
        if (!_levelCamera)
        {
            _levelCamera = GameObject.FindGameObjectWithTag("level-camera").GetComponent<Camera>();
        }

        // The lookup repeats on each event until a tagged object exists, and is cached once found.
        if (_targetObject == null)
        {
            _targetObject = GameObject.FindGameObjectWithTag(TargetObjectTag);
            _targetObjectTransform = _targetObject != null ? _targetObject.GetComponent<Transform>() : null;
        }

        //it should be exact for 4:3 reslolution . but use CanvasScaler component for best result.
        if (_targetObjectTransform != null && _levelCamera != null)
        {
            var camPosition = _levelCamera.WorldToViewportPoint(_targetObjectTransform.position);
            // x is scaled by the screen aspect relative to 4:3; e.g. 16:9 gives about 1.333, so
            // viewport x 0.5 maps to about 533 instead of 400.
            var transformedX = (((float)Screen.width / Screen.height) / (4f / 3f)) * camPosition.x;


            GetComponent<RectTransform>().anchoredPosition = new Vector2((transformedX * 800) + Offset.x,
                (camPosition.y * 600) + Offset.y);
        }
    }

    private void OnDestroy()
    {
        EventBus.OnBeforeTutorialItemShow -= AlignUiElement;
    }
}
