using UnityEngine.UI;

/// <summary>
/// Round icon image; used as a plain Image.
/// </summary>
public class CircleImage : Image
{
}
