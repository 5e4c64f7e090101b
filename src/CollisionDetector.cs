/*
 * Counts open collision contacts from Enter and Exit messages, never going below zero; InCollision
 * is true while any contact is open, and trigger contacts are not counted.
 */
using UnityEngine;

public class CollisionDetector : MonoBehaviour
{
    private int m_nContacts;

    public void OnCollisionEnter2D(Collision2D collision)
    {
        m_nContacts++;
    }

    public void OnCollisionExit2D(Collision2D collision)
    {
        if (m_nContacts > 0)
        {
            m_nContacts--;
        }
    }

    public bool InCollision()
    {
        return m_nContacts > 0;
    }
}
