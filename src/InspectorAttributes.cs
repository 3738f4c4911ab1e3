using UnityEngine;

// Attributes the inspector reads to draw fields. They only carry their settings; the drawers live
// in the editor and are not part of the game.

/// <summary>
/// Shows the field greyed out: visible in the inspector, not editable there.
/// </summary>
public class ReadOnlyAttribute : PropertyAttribute
{
}

/// <summary>
/// Shows the field only while the named field holds the given value, e.g. colour slot 3 while
/// totalMats is 3 or more.
/// </summary>
public class VariableToggleAttribute : PropertyAttribute
{
    public string variableName;
    public object value;

    public VariableToggleAttribute(string variableName, object value)
    {
        this.variableName = variableName;
        this.value = value;
    }
}

/// <summary>
/// Draws the field with buttons that step it by a value picked from the named float array.
/// </summary>
public class IncrementorAttribute : PropertyAttribute
{
    public string arrayName;
    public string label;
    public bool isRotation;

    public IncrementorAttribute(string arrayName, string label, bool isRotation)
    {
        this.arrayName = arrayName;
        this.label = label;
        this.isRotation = isRotation;
    }
}

/// <summary>
/// Draws the bool as a button with the given label; an empty label pads the inspector.
/// </summary>
public class BoolToButtonAttribute : PropertyAttribute
{
    public string label;

    public BoolToButtonAttribute(string label)
    {
        this.label = label;
    }
}

/// <summary>
/// Marks a component as the main script of its object.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Class)]
public class PrimaryObjectAttribute : System.Attribute
{
}
