/*
 * While the run moves and no popup shows, each update adds Speed.y to a private offset; Start
 * resets the shared Speed to zero, and RollBack lowers the offset by one.
 */
using UnityEngine;

public class RollingBackground : MonoBehaviour
{
    public static bool InMainMenu;
    public static Vector3 Speed;

    private float m_fOffset;

    public void Start()
    {
        Speed = Vector3.zero;
    }

    public void Update()
    {
        if (MainLogic.StartMoving && !PopupManager.IsShowing())
        {
            m_fOffset += Speed.y;
        }
    }

    public void RollBack()
    {
        m_fOffset--;
    }
}
