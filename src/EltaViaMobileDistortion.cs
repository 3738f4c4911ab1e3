using UnityEngine;

public class EltaViaMobileDistortion : MonoBehaviour
{
	private Material Material;
	void Start()
	{
		// .material gives this renderer its own copy, so the shared material is left unchanged.
		Material = GetComponent<Renderer>().material;
	}
	void Update()
	{
		Vector4 waveAndDistance1 = Material.GetVector("_WaveAndDistance");
		float offset = waveAndDistance1.w;

		// The step scales with w and a random factor, so w = 0 freezes the ripple. x rises and y
		// falls by the same amount.
		float speed = Time.deltaTime * 0.1f * offset * UnityEngine.Random.value;
		waveAndDistance1.x += speed;
		waveAndDistance1.y -= speed;
		Material.SetVector("_WaveAndDistance", new Vector4(waveAndDistance1.x, waveAndDistance1.y, waveAndDistance1.z, waveAndDistance1.w));
	}
}
