// Stand-in for Unity's UI module (UnityEngine.UI): the graphics that a position indicator may
// show, with nothing drawn.
namespace UnityEngine.UI;

public class Graphic : Behaviour
{
}

public sealed class Image : Graphic
{
    public Sprite sprite { get; set; }
}
