using UnityEngine;

// Shows the control panel
public class ShowControls : MonoBehaviour
{
    // serialized
    [SerializeField] private GameObject m_controlsPrompt = null, m_controlsPanel = null;

    // activates new canvas and deactivates itself
    private void Awake()
    {
        // If either panel is unassigned the component switches itself off, so Update never touches
        // a missing object.
        if (!m_controlsPanel || !m_controlsPrompt)
        {
            this.gameObject.SetActive(false);
            return;
        }

        m_controlsPrompt.SetActive(true);
        m_controlsPanel.SetActive(false);
    }

    // detects c, displays panel
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.C))
        {
            SwapPanels();
        }
    }

    // hides and swaps the panels
    private void SwapPanels()
    {
        // The two panels are always in opposite states, so the prompt's state decides both; C
        // toggles between them.
        bool active = m_controlsPrompt.activeInHierarchy;
        m_controlsPrompt.SetActive(!active);
        m_controlsPanel.SetActive(active);
    }
}
