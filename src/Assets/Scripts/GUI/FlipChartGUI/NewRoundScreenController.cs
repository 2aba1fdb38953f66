using UnityEngine;

// the screen the animator shows when a new round begins.
public class NewRoundScreenController : MonoBehaviour
{
}
