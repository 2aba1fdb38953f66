using UnityEngine;

// a pane the animator lays over the FlipChart.
public class GlassPaneController : MonoBehaviour
{
}
