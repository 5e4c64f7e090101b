// Resources/Levels/<file>.txt holds one element a line, its height being where it meets the lane:
// "P height length" a platform, "C height x" a coin, "T height text" a text.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class Level : MonoBehaviour
{
    private const float TEXT_X = 3;

    public void Start()
    {
        // A challenge's file takes precedence over the tutorial, and the tutorial takes precedence
        // over the default level.
        string file = MainLogic.ChallengeData != null ? MainLogic.ChallengeData.File : MainLogic.TutorialMode ? "tutorial" : "level";
        List<LevelElement> texts = new List<LevelElement>();
        foreach (string line in Resources.Load<TextAsset>("Levels/" + file).text.Split('\n'))
        {
            // Splits into at most three fields so that a text keeps its spaces; lines with fewer
            // fields, blank ones included, are skipped.
            string[] values = line.Trim().Split(new[] { ' ' }, 3);
            if (values.Length < 3)
            {
                continue;
            }

            // The type is the letter's position in "PCT"; an unknown letter gives -1, which
            // matches no named type.
            LevelElement.ElementType type = (LevelElement.ElementType)"PCT".IndexOf(values[0]);
            float height = float.Parse(values[1], CultureInfo.InvariantCulture);
            float value = type == LevelElement.ElementType.Text ? TEXT_X : float.Parse(values[2], CultureInfo.InvariantCulture);
            GameObject root = new GameObject(type.ToString());
            // Height counts downward from y 5, offset by CurrentHeight: with CurrentHeight 0,
            // height 2 lands at y 3. Platforms sit at x 0, coins at their given x and texts at
            // TEXT_X.
            root.transform.position = new Vector3(type == LevelElement.ElementType.Platform ? 0 : value, 5 - height + MainLogic.CurrentHeight);
            LevelElement element = root.AddComponent<LevelElement>();
            element.Type = type;
            element.Height = height;

            if (type == LevelElement.ElementType.Text)
            {
                root.AddComponent<TextMesh>();
                root.AddComponent<MeshRenderer>();
                element.UpdateText(values[2]);
                texts.Add(element);
                continue;
            }

            bool coin = type == LevelElement.ElementType.Coin;
            BoxCollider2D box = new GameObject("Box").AddComponent<BoxCollider2D>();
            box.isTrigger = coin;
            // A platform box is 1 wide and length tall and hangs below the root with its top edge
            // at the root's y. For example, "P 2 4" gives a root at (0, 3) and a box from y -1 to
            // 3 and x -1 to 0. A coin is a 0.5 trigger centred on the root.
            box.size = coin ? new Vector2(0.5f, 0.5f) : new Vector2(1, value);
            box.transform.position = root.transform.position + (coin ? Vector3.zero : new Vector3(-0.5f, -value / 2));
            box.transform.parent = root.transform;
            if (!coin)
            {
                // The last platform in the file sets MaxHeight to its height plus its length.
                MainLogic.MaxHeight = height + value;
            }
        }

        MainLogic.TutorialTexts = texts.ToArray();
    }

    public static void GetToNearestPlatform()
    {
        // The shift that puts the character's box (y 4.5 to 5.5) wholly on a platform, least of all.
        float shift = float.MaxValue;
        foreach (LevelElement elem in FindObjectsOfType(typeof(LevelElement)))
        {
            if (elem.Type == LevelElement.ElementType.Platform)
            {
                float top = elem.transform.position.y;
                float length = elem.transform.Find("Box").GetComponent<BoxCollider2D>().size.y;
                // Clamps 0 into the range of shifts that cover the box. Top 3 and length 4 allow
                // 2.5 to 5.5, so the shift is 2.5, and a platform that already covers the box
                // gives 0. A platform shorter than 1 leaves an empty range, and Math.Clamp then
                // throws.
                float least = Math.Clamp(0, 5.5f - top, 4.5f - top + length);
                if (Math.Abs(least) < Math.Abs(shift))
                {
                    shift = least;
                }
            }
        }

        // Coins and texts move too, and CurrentHeight follows the shift, so elements placed later
        // with 5 - height + CurrentHeight line up with these.
        foreach (LevelElement elem in FindObjectsOfType(typeof(LevelElement)))
        {
            elem.transform.position += new Vector3(0, shift);
        }
        MainLogic.CurrentHeight += shift;
    }
}
