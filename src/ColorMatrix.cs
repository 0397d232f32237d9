using UnityEngine;

/// <summary>
/// Цветокоррекция графики: яркость, насыщенность и сдвиг тона (0 — без изменений).
/// </summary>
public class ColorMatrix : MonoBehaviour
{
	public float Brightness;
	public float Saturation;
	public float Hue;
}
