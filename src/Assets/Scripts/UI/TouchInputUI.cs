/*
 * Listens to a tk2dUIItem's down, up, click and release events and re-raises them as its own
 * events, adding swipe and long-press detection. A press records its world position and resets
 * both timers. Update then adds up hold time, raises the hard-down event once after 0.4 s and
 * raises the holding event every frame until release. On up, a move that is far enough and quick
 * enough is reported as a swipe direction, and a click arriving after that swipe on the same press
 * is dropped.
 */
using UnityEngine;

public class TouchInputUI : MonoBehaviour
{
    public delegate void TouchInputDelegate(TouchInputUI input);
    public delegate void TouchInputSwipeDelegate(DIRECTION dir);
    public event TouchInputDelegate TouchInputDownCallback;
    public event TouchInputDelegate TouchInputUpCallback;
    public event TouchInputDelegate TouchInputClickCallback;
    public event TouchInputDelegate TouchInputRightClickCallback;
    public event TouchInputDelegate TouchInputReleaseCallback;
    public event TouchInputDelegate TouchInputHardDownCallback;
    public event TouchInputDelegate TouchInputHoldingDownCallback;
    public event TouchInputSwipeDelegate TouchInputSwipeCallback;

    public tk2dUIItem m_uiItem;
    private const float SWIPE_DISTANCE_THRESHOLD = 80.0f;
    private const float MAX_SWIPE_TIME = 0.3f;
    private const float MIN_HARD_TOUCH_TIME = 0.4f;
    private bool m_isTouchDown;
    private bool m_isSwiped;
    private Vector3 m_touchDownPos;
    private float m_touchDownTime;
    private float m_hardTouchTime;
    private Camera m_camera;

    private void Awake()
    {
        m_uiItem.OnDownUIItem += OnTouchInputDown;
        m_uiItem.OnUpUIItem += OnTouchInputUp;
        m_uiItem.OnClickUIItem += OnTouchInputClick;
        m_uiItem.OnReleaseUIItem += OnTouchInputRelease;

        m_camera = Camera.main;
    }

    private void Update()
    {
        if (m_isTouchDown == true)
        {
            m_touchDownTime += Time.deltaTime;
            // m_hardTouchTime is progress toward a long press (1.0 reached after 0.4 s held); -1
            // marks it as already fired, so the event fires once per press.
            if (m_hardTouchTime >= 0.0f)
            {
                m_hardTouchTime += Time.deltaTime / MIN_HARD_TOUCH_TIME;
                if (m_hardTouchTime >= 1.0f)
                {
                    if (TouchInputHardDownCallback != null) TouchInputHardDownCallback(this);
                    m_hardTouchTime = -1.0f;
                }
            }
            if (TouchInputHoldingDownCallback != null) TouchInputHoldingDownCallback(this);
        }
    }

    public void OnTouchInputDown(tk2dUIItem item)
    {
        m_touchDownPos = m_camera.ScreenToWorldPoint(Input.mousePosition);
        m_isTouchDown = true;
        m_isSwiped = false;
        m_touchDownTime = 0;
        m_hardTouchTime = 0;

        if (TouchInputDownCallback != null) TouchInputDownCallback(this);
    }

    public void OnTouchInputUp(tk2dUIItem item)
    {
        if (m_isTouchDown == true)
        {
            // Swipe check
            Vector3 touchUpPos = m_camera.ScreenToWorldPoint(Input.mousePosition);
            // A swipe needs at least 80 world units of travel (compared squared, 6400, with Z
            // ignored) within 0.3 s of the press.
            if (((Vector2)(touchUpPos - m_touchDownPos)).sqrMagnitude >= SWIPE_DISTANCE_THRESHOLD * SWIPE_DISTANCE_THRESHOLD && m_touchDownTime <= MAX_SWIPE_TIME)
            {
                // Angle in degrees from the press point to the release point, for example a
                // straight upward move gives 90.
                float angle = Mathf.Atan2(touchUpPos.y - m_touchDownPos.y, touchUpPos.x - m_touchDownPos.x) * 180.0f / Mathf.PI;
                DIRECTION dir = GameUtils.GetTouchDirectionFromAngle(angle);
                m_isSwiped = true;
                if (TouchInputSwipeCallback != null) TouchInputSwipeCallback(dir);
            }

            if (TouchInputUpCallback != null) TouchInputUpCallback(this);
        }
    }

    public void OnTouchInputClick(tk2dUIItem item)
    {
        if (gameObject.activeSelf == true)
        {
            // A swipe detected on this press blocks the click, so one gesture is not reported as
            // both.
            if (m_isSwiped == false && TouchInputClickCallback != null)
            {
                TouchInputClickCallback(this);
            }
        }
    }

    public void OnTouchInputRelease(tk2dUIItem item)
    {
        // Only release clears the pressed flag, so Update keeps raising holding events after an up
        // event until release arrives.
        m_isTouchDown = false;
        if (TouchInputReleaseCallback != null) TouchInputReleaseCallback(this);
    }
}
