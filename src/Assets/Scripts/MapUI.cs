/*
 * Empty MonoBehaviour with no fields or methods; it adds no behavior.
 */
using UnityEngine;

public class MapUI : MonoBehaviour {

}
