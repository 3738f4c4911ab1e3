/*
 * Moves keyboard focus through the fields array with Tab. Update records which field is focused
 * each frame, or -1 when none is, and CycleInputFields steps to the next field, wrapping around.
 */
using UnityEngine;
using TMPro;

public class TabSwitchFormField : MonoBehaviour
{
	public TMP_InputField[] fields;
	private int currentFieldIndex = -1;

	void Start()
	{
		currentFieldIndex = -1;
	}

	void Update()
	{
		if(fields.Length == 0) { return; }

		bool allFieldsUnfocused = true;

		for (int i = 0; i < fields.Length; i++)
		{
			if (fields[i].isFocused)
			{
				currentFieldIndex = i;
				allFieldsUnfocused = false;
				break;
			}
		}

		if (allFieldsUnfocused)
		{
			currentFieldIndex = -1;
		}
		
		if (Input.GetKeyDown(KeyCode.Tab))
		{
			CycleInputFields();
		}

	}

	void CycleInputFields()
	{
		if (currentFieldIndex == -1)
		{
			FocusOnFieldAtIndex(0);
		}
		else
		{
			currentFieldIndex++;

			// With three fields, Tab on index 2 gives 3, which wraps to 0.
			if (currentFieldIndex >= fields.Length)
			{
				currentFieldIndex = 0;
			}

			FocusOnFieldAtIndex(currentFieldIndex);
		}
	}

	void FocusOnFieldAtIndex(int index)
	{
		fields[index].Select();
		fields[index].ActivateInputField();
		currentFieldIndex = index;
	}
}
