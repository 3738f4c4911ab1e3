/*
 * Reads the color of each material on this object's MeshRenderer into the fields color1 to
 * color20. It then replaces those materials with the single assigned material and gives every slot
 * its own color through a per-slot MaterialPropertyBlock, so one shared material can show up to 20
 * colors. PrepAndSet does the work and runs from Awake, from OnValidate while the object is
 * active, and from InitializeColorChanger. Nothing is swapped or colored unless colorChangeMat is
 * assigned and named "ColorChangerMat".
 */
using System.Collections.Generic;
using UnityEngine;

public class ColorChanger : MonoBehaviour {
	
	[HideInInspector]	//the total amount of materials on the GameObject
	public int totalMats = 1;

	//these values auto populate when you open the dropdown menu
	[HideInInspector]
	public bool getColors;
	
	[HideInInspector]
	public bool setColors;

	//this bool is used by some scripts to check if they are able to effectively turn this script off (I am still supporting deprecated legacy content, and this helps avoid certain issues)
	public bool canDrain = true;

	//determines the specific material to be changed via scripting in inspector mode
	[HideInInspector]
	public Material colorChangeMat;
	
	//these are the 20 options shown in the inspector at present
	public Color color1;
	
	/// <summary>
	/// Each color field after the first carries a VariableToggle keyed on totalMats, which
	/// PrepAndSet sets to the renderer's material count.
	/// </summary>
	[VariableToggle("totalMats", 2)]
	public Color color2;

	[VariableToggle("totalMats", 3)]
	public Color color3;

	[VariableToggle("totalMats", 4)]
	public Color color4;

	[VariableToggle("totalMats", 5)]
	public Color color5;

	[VariableToggle("totalMats", 6)]
	public Color color6;

	[VariableToggle("totalMats", 7)]
	public Color color7;

	[VariableToggle("totalMats", 8)]
	public Color color8;

	[VariableToggle("totalMats", 9)]
	public Color color9;

	[VariableToggle("totalMats", 10)]
	public Color color10;
	
	[VariableToggle("totalMats", 11)]
	public Color color11;

	[VariableToggle("totalMats", 12)]
	public Color color12;

	[VariableToggle("totalMats", 13)]
	public Color color13;

	[VariableToggle("totalMats", 14)]
	public Color color14;

	[VariableToggle("totalMats", 15)]
	public Color color15;

	[VariableToggle("totalMats", 16)]
	public Color color16;

	[VariableToggle("totalMats", 17)]
	public Color color17;

	[VariableToggle("totalMats", 18)]
	public Color color18;

	[VariableToggle("totalMats", 19)]
	public Color color19;

	[VariableToggle("totalMats", 20)]
	public Color color20;

	/// <summary>
	/// Rebuilt by ChangeColors with one entry per material slot, in slot order.
	/// </summary>
	[HideInInspector]
	public List<Color> totalColors;


	/// <summary>
	/// Cached by PrepAndSet; the other methods assume it was set, so they only run after a renderer
	/// was found.
	/// </summary>
	MeshRenderer rend;

	/// <summary>
	/// Working array of the renderer's materials; slots are replaced in it and the whole array is
	/// assigned back at once.
	/// </summary>
	Material[] sharedMaterialsCopy;

	void Awake ()
	{
		PrepAndSet();
	}

	/// <summary>
	/// Skipped on inactive objects, so color edits on a disabled object are not applied here.
	/// </summary>
	void OnValidate()
	{
		if(gameObject.activeInHierarchy)
		{
			PrepAndSet();
			DrainCheck();
		}
	}

	public void InitializeColorChanger()
    {
		PrepAndSet();
		DrainCheck();
	}

	void PrepAndSet()
	{
		// Without a MeshRenderer the method logs and returns before touching totalMats or any
		// color field.
		if (GetComponent<MeshRenderer>())
		{
			rend = GetComponent<MeshRenderer>();
		}
		else
		{
			Debug.LogError("The" + gameObject.name + " has no Mesh Renderer. The ColorChanger script will not work on an object without a Mesh Renderer. Please remove this script from the GameObject.");
			return;
		}

		// totalMats always follows the renderer; any stored value is replaced here.
		totalMats = rend.sharedMaterials.Length;

		sharedMaterialsCopy = rend.sharedMaterials;

		//conducts the search for ColorChangerMat
		GetColorChangerMat();

		// GetColorChangerMat has just cleared colorChangeMat if its name did not match, so this
		// also catches a wrongly named material.
		if (!colorChangeMat)
		{
			setColors = false;
			return;
		}
		else
		{
			setColors = true;
		}

		if (setColors && totalMats <= 20) //commence and end the process of setting material colors
		{
			for (int i = 0; i < totalMats; i++)
			{
				// Colors are harvested only from slots not yet using the shared material. Once a
				// slot is swapped, its colorN field becomes the source of its color and is not
				// overwritten on later runs, so inspector edits survive.
				if (rend.sharedMaterials[i].name != "ColorChangerMat")
				{
					// Reads from the renderer's current array, which is still unchanged because
					// the swapped array is only written back after the loop.
					GetSpecificColor(i);

					if (colorChangeMat)
					{
						sharedMaterialsCopy[i] = colorChangeMat;
					}
				}
			}

			// The edited array is assigned back in one step so the renderer takes up all replaced
			// slots.
			rend.sharedMaterials = sharedMaterialsCopy;

			// Colors are applied after the swap so each slot's property block colors the shared
			// material.
			ChangeColors();
		}
		else if (totalMats > 20)
		{
			Debug.LogError("The " + gameObject.name + " has too many materials. The ColorChanger script will not work for this GameObject because it has too many materials. Please remove this script from the GameObject.");
		}
	}

	void DrainCheck ()
    {
	}

	void GetSpecificColor(int i)
	{
		// Indices past 19 have no matching field.
		if(i > 19)
        {
			return;
        }

		// Index i maps to field color(i+1); for example slot 3 fills color4.
		if (i == 0)
			color1 = rend.sharedMaterials[i].color;
		if (i == 1)
			color2 = rend.sharedMaterials[i].color;
		if (i == 2)
			color3 = rend.sharedMaterials[i].color;
		if (i == 3)
			color4 = rend.sharedMaterials[i].color;
		if (i == 4)
			color5 = rend.sharedMaterials[i].color;
		if (i == 5)
			color6 = rend.sharedMaterials[i].color;
		if (i == 6)
			color7 = rend.sharedMaterials[i].color;
		if (i == 7)
			color8 = rend.sharedMaterials[i].color;
		if (i == 8)
			color9 = rend.sharedMaterials[i].color;
		if (i == 9)
			color10 = rend.sharedMaterials[i].color;
		if (i == 10)
			color11 = rend.sharedMaterials[i].color;
		if (i == 11)
			color12 = rend.sharedMaterials[i].color;
		if (i == 12)
			color13 = rend.sharedMaterials[i].color;
		if (i == 13)
			color14 = rend.sharedMaterials[i].color;
		if (i == 14)
			color15 = rend.sharedMaterials[i].color;
		if (i == 15)
			color16 = rend.sharedMaterials[i].color;
		if (i == 16)
			color17 = rend.sharedMaterials[i].color;
		if (i == 17)
			color18 = rend.sharedMaterials[i].color;
		if (i == 18)
			color19 = rend.sharedMaterials[i].color;
		if (i == 19)
			color20 = rend.sharedMaterials[i].color;
	}

	//this section controls the chnage that happens in the mesh renderer on start
	void ChangeColors ()
	{
		totalColors = new List<Color>();
		totalColors.Clear();

		for (int i = 0; i < rend.sharedMaterials.Length; i++)
		{
			MaterialPropertyBlock block = new MaterialPropertyBlock();
			// Fetching the slot's current block first keeps any other per-slot overrides already
			// on it, so only _Color changes.
			rend.GetPropertyBlock(block, i);

			if (i == 0)
			{
				block.SetColor("_Color", color1);
				totalColors.Add(color1);
			}
			if (i == 1)
			{
				block.SetColor("_Color", color2);
                totalColors.Add(color2);
			}
			if (i == 2)
			{
				block.SetColor("_Color", color3);
                totalColors.Add(color3);
			}
			if (i == 3)
			{
				block.SetColor("_Color", color4);
                totalColors.Add(color4);
			}
			if (i == 4)
			{
				block.SetColor("_Color", color5);
                totalColors.Add(color5);
			}
			if (i == 5)
			{
				block.SetColor("_Color", color6);
                totalColors.Add(color6);
			}
			if (i == 6)
			{
				block.SetColor("_Color", color7);
                totalColors.Add(color7);
			}
			if (i == 7)
			{
				block.SetColor("_Color", color8);
                totalColors.Add(color8);
			}
			if (i == 8)
			{
				block.SetColor("_Color", color9);
                totalColors.Add(color9);
			}
			if (i == 9)
			{
				block.SetColor("_Color", color10);
                totalColors.Add(color10);
			}
			if (i == 10)
			{
				block.SetColor("_Color", color11);
                totalColors.Add(color11);
			}
			if (i == 11)
			{
				block.SetColor("_Color", color12);
                totalColors.Add(color12);
			}
			if (i == 12)
			{
				block.SetColor("_Color", color13);
                totalColors.Add(color13);
			}
			if (i == 13)
			{
				block.SetColor("_Color", color14);
                totalColors.Add(color14);
			}
			if (i == 14)
			{
				block.SetColor("_Color", color15);
                totalColors.Add(color15);
			}
			if (i == 15)
			{
				block.SetColor("_Color", color16);
                totalColors.Add(color16);
			}
			if (i == 16)
			{
				block.SetColor("_Color", color17);
                totalColors.Add(color17);
			}
			if (i == 17)
			{
				block.SetColor("_Color", color18);
                totalColors.Add(color18);
			}
			if (i == 18)
			{
				block.SetColor("_Color", color19);
                totalColors.Add(color19);
			}
			if (i == 19)
			{
				block.SetColor("_Color", color20);
                totalColors.Add(color20);
			}

			// Writing the block back per slot index lets every slot show a different color though
			// all share one material.
			rend.SetPropertyBlock(block, i);
		}
	}

	//clears colorChangeMat unless it is the ColorChangerMat
	void GetColorChangerMat()
	{
		// Keeps colorChangeMat only when its name is exactly "ColorChangerMat"; any other material
		// is cleared, which makes PrepAndSet stop with setColors false.
		if (colorChangeMat)
		{
			if (colorChangeMat.name != "ColorChangerMat")
			{
				colorChangeMat = null;
			}
		}
	}
}
