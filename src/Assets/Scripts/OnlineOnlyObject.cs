/*
 * Declares no members and does nothing on its own.
 */
using UnityEngine;

public class OnlineOnlyObject : MonoBehaviour
{
}
