/*
 * Shows or hides the water vignette's object; does nothing when none is assigned.
 */
using UnityEngine;

public class VignetteHandler : MonoBehaviour
{
	[SerializeField] SpriteRenderer m_waterVignette;

	public void SetWaterActive(bool _active)
	{
		if(!m_waterVignette)
			return;

		m_waterVignette.gameObject.SetActive(_active);
	}
}
