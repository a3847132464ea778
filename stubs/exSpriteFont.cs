// Stands in for exSpriteFont, the sprite text component of the ex2D sprite asset: text drawn in a
// bitmap font, with a top and bottom colour. Commit rebuilds the text mesh, which the stand-in has not.
using UnityEngine;

public class exSpriteFont : MonoBehaviour
{
    public string text = "";
    public Color topColor = Color.white;
    public Color botColor = Color.white;

    public void Commit()
    {
    }
}
