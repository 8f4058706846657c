/*
 * Each frame, after Update has run, clamps this object's world Y position, so an object above 620
 * or below -670 is pulled back to that limit.
 */
using UnityEngine;

public class AnchorConstraint : MonoBehaviour
{
    public const float IPHONE_X_UPPER_LIMIT = 620.0f;
    public const float IPHONE_X_LOWER_LIMIT = -670.0f;

    private void LateUpdate()
    {
        if (transform.position.y > IPHONE_X_UPPER_LIMIT)
        {
            UIUtils.SetPositionY(transform, IPHONE_X_UPPER_LIMIT);
        }
        else if (transform.position.y < IPHONE_X_LOWER_LIMIT)
        {
            UIUtils.SetPositionY(transform, IPHONE_X_LOWER_LIMIT);
        }
    }
}
