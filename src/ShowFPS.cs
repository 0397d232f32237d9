using UnityEngine;

/// <summary>
/// Считает кадры в секунду по немасштабированному времени, раз в полсекунды.
/// </summary>
public class ShowFPS : MonoBehaviour
{
	private int m_Frames;
	private float m_Time;

	public int CurrentFPS { get; private set; }

	private void Update()
	{
		m_Frames++;
		m_Time += Time.unscaledDeltaTime;
		if (m_Time >= 0.5f)
		{
			CurrentFPS = Mathf.RoundToInt(m_Frames / m_Time);
			m_Frames = 0;
			m_Time = 0f;
		}
	}
}
