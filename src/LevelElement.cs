/*
 * Each level element's component keeps its type, height and raw text. It moves by
 * RollingBackground.Speed on every update while the run is moving and no popup shows, and it sets
 * its shown text and uniform scale.
 */
using UnityEngine;

public class LevelElement : MonoBehaviour
{
    public enum ElementType
    {
        Platform,
        Coin,
        Text
    }

    public ElementType Type;
    public float Height;
    public string Text = string.Empty;

    /// <summary>
    /// Returns a new two-element array (x, y) on each read.
    /// </summary>
    public float[] Scale
    {
        get { return new[] { transform.localScale.x, transform.localScale.y }; }
    }

    public void Update()
    {
        if (MainLogic.StartMoving && !PopupManager.IsShowing())
        {
            transform.position += RollingBackground.Speed;
        }
    }

    public void UpdateText(string text)
    {
        Text = text;
        // The leading ' ' (shown) and '*' (dismissed) marks are MainLogic's, not part of the text.
        GetComponent<TextMesh>().text = text.TrimStart(' ', '*');
    }

    public void UpdateScale(float scale)
    {
        transform.localScale = new Vector3(scale, scale, 1);
    }
}
