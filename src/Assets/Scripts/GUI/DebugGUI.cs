/*
 * Declares an empty MonoBehaviour component with no fields or methods.
 */
using Parse;
using Newtonsoft.Json.Linq;

public class DebugGUI : UnityEngine.MonoBehaviour {

}
