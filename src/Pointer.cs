/*
 * Each frame, copies one touch, chosen by its index m_id in Input.touches, into a position and a
 * simplified State. With fewer than m_id + 1 touches, Update returns early and the last state and
 * positions stay until Reset is called. m_prevPos takes the old m_pos before the new position is
 * read, so MoveVector is the movement since the previous frame. Phases other than the four mapped
 * ones, such as Canceled, give None.
 */
using UnityEngine;

public class Pointer : MonoBehaviour
{
    public enum State
    {
        None,
        Down,
        Held,
        Up,
        Move,
    }

    public int m_id;
    public State m_state = State.None;
    public Vector2 m_pos = Vector2.zero;
    public Vector2 m_prevPos = Vector2.zero;

    public Vector2 MoveVector
    {
        get { return m_pos - m_prevPos; }
    }

    public void Reset()
    {
        m_pos = Vector2.zero;
        m_prevPos = Vector2.zero;
        m_state = State.None;
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.touches.Length < m_id + 1)
            return;

        Touch touch = Input.GetTouch(m_id);

        m_prevPos = m_pos;
        m_pos = touch.position;

        if (touch.phase == TouchPhase.Began)
        {
            m_state = State.Down;
        }
        else if (touch.phase == TouchPhase.Stationary)
        {
            m_state = State.Held;
        }
        else if (touch.phase == TouchPhase.Ended)
        {
            m_state = State.Up;
        }
        else if (touch.phase == TouchPhase.Moved)
        {
            m_state = State.Move;
        }
        else
        {
            m_state = State.None;
        }
    }
}
