// Stand-in for Daikon Forge GUI: controls that keep their visibility, place, text and colour.
using UnityEngine;

public class dfControl : MonoBehaviour
{
	public bool IsVisible = true;
	public Vector3 Position;
}

public class dfLabel : dfControl
{
	public string Text = "";
	public Color Color = Color.white;
}

public class dfFontBase : MonoBehaviour { }
