/*
 * Shows a value between 0 and 1 as a bar by scaling m_lengthTr along x, and tints m_sr with the
 * chosen color.
 */
using UnityEngine;

public class SpriteSlider : MonoBehaviour
{
    [SerializeField, Range(0, 1)] private float m_value;
    [SerializeField] private Color m_color;
    [SerializeField] private Transform m_lengthTr;
    [SerializeField] private SpriteRenderer m_sr;

    public float Value
    {
        get => m_value;
        set
        {
            // The value is clamped before the scale is applied, so a ratio of 1.2 shows as a full
            // bar and -0.5 as an empty one.
            m_value = value;
            if (m_value < 0)
                m_value = 0;
            else if (m_value > 1) m_value = 1;

            UpdateValue();
        }
    }

    public Color Color
    {
        get => m_color;
        set
        {
            m_color = value;
            m_sr.color = Color;
        }
    }

    void Start()
    {
        m_sr.color = Color;
        UpdateValue();
    }

    private void UpdateValue()
    {
        m_lengthTr.localScale = new Vector3(m_value, 1, 1);
    }
}
