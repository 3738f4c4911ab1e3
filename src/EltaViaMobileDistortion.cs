/*
 * Each frame, raises the x and lowers the y of the material's _WaveAndDistance vector by a random
 * step scaled by frame time and the vector's w.
 */
using UnityEngine;

public class EltaViaMobileDistortion : MonoBehaviour
{
	private Material Material;
	void Start()
	{
		Material = GetComponent<Renderer>().material;
	}
	void Update()
	{
		Vector4 waveAndDistance = Material.GetVector("_WaveAndDistance");
		float offset = waveAndDistance.w;

		float speed = Time.deltaTime * 0.1f * offset * UnityEngine.Random.value;
		waveAndDistance.x += speed;
		waveAndDistance.y -= speed;
		Material.SetVector("_WaveAndDistance", waveAndDistance);
	}
}
