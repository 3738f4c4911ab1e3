/*
 * Writes messages to the Unity console and draws gizmos for one channel, each gated by an
 * inspector toggle. Instance Raise overloads first check m_enableDebugMessages. They then build a
 * string from an optional bold tag, which is either a given name or the caller's runtime type
 * tinted with the channel color, plus the message or messages. Severity picks Debug.Log,
 * LogWarning or LogError. Static OverrideRaise overloads build the same strings with no channel,
 * so they always log and take their color as an argument or use none. DrawGizmo methods check
 * m_enableDebugGizmos and set the shared Gizmos.color before drawing.
 */
using UnityEngine;

/// <summary>
/// Debug channel scriptable that allows control of what gets shown in the debugging console for easy filtering.
/// For example people might want to see AI message soup, but not Audio spam, etc, etc
/// Make more specific channels than mine if you need to.
/// </summary>
[CreateAssetMenu(fileName = "New Debug Channel", menuName = "Scriptables/Debug Channel")]
public class DebugChannelSO : ScriptableObject
{
    /// <summary>
    /// Message severity.
    /// </summary>
    public enum Severity { Log, Warning, Error };

    //============
    // datamembers
    //============

    #region datamembers
    [Header("Console Messages")]
    [SerializeField] private bool m_enableDebugMessages = false;
    [SerializeField] private bool m_enableErrorBreakPoints = false;

    /// <summary>
    /// m_channelDisplayColor tints the bracketed tag in every instance Raise overload that takes a
    /// tag or an Object. It is also the gizmo color whenever a draw call is given no color of its
    /// own.
    /// </summary>
    [Header("Visuals")]
    [SerializeField] private Color m_channelDisplayColor = Color.black;
    /// <summary>
    /// Gates all five DrawGizmo methods. It is off by default, so a new channel asset draws nothing
    /// until it is ticked in the inspector.
    /// </summary>
    [SerializeField] private bool m_enableDebugGizmos = false;
    #endregion

    //====================
    // public: properties
    //====================

    #region properties
    public bool DebugMessagesEnabled
    {
        get { return m_enableDebugMessages; }
    }
    public bool ErrorBreakPointsEnabled
    {
        get { return m_enableErrorBreakPoints; }
    }
    public bool DebugGizmosEnabled
    {
        get { return m_enableDebugGizmos; }
    }
    public Color ChannelDisplayColor
    {
        get { return m_channelDisplayColor; }
    }
    #endregion

    //=================
    // public: methods
    //=================

    #region raise
    //===============================
    #region raise without custom tag

    public void Raise(string _message, Severity _severity = Severity.Log)
    {
        // Every instance Raise overload returns here before building any string when messages are
        // off, so a disabled channel costs only this check. The field defaults to false, so new
        // assets are silent.
        if (!m_enableDebugMessages)
            return;

        // The trailing newline and space add a blank-looking line under the message in the
        // console. For example, "Ready" is logged as "Ready\n ".
        _message += "\n ";
        // Each defined Severity maps to one Debug call. A value cast from an int outside the enum
        // reaches default and logs nothing.
        switch (_severity)
        {
            case Severity.Log:
                Debug.Log(_message);
                break;
            case Severity.Warning:
                Debug.LogWarning(_message);
                break;
            case Severity.Error:
                Debug.LogError(_message);
                break;
            default:
                break;
        }

    }


    public void Raise(string[] _messages, Severity _severity = Severity.Log)
    {
        if (!m_enableDebugMessages)
            return;

        // Each message is followed by "\n", so { "a", "b" } becomes "a\nb\n". An empty array logs
        // an empty string, and a null array throws NullReferenceException in the foreach.
        string l_finalString = "";
        foreach (var message in _messages)
            l_finalString += message + "\n";
        switch (_severity)
        {
            case Severity.Log:
                Debug.Log(l_finalString);
                break;
            case Severity.Warning:
                Debug.LogWarning(l_finalString);
                break;
            case Severity.Error:
                Debug.LogError(l_finalString);
                break;
            default:
                break;
        }

    }

    #endregion
    //===============================
    #region raise with tag

    public void Raise(string _sourceType, string _message, Severity _severity = Severity.Log)
    {
        if (!m_enableDebugMessages)
            return;

        // ToHtmlStringRGBA gives eight hex digits, with alpha last. With a black channel color,
        // tag "AI" and message "hi", this yields "<b>[<color=#000000FF>AI</color>]</b> hi\n ".
        string l_finalString = "<b>[<color=#" + ColorUtility.ToHtmlStringRGBA(m_channelDisplayColor) + ">" + _sourceType + "</color>]</b> " + _message + "\n ";
        switch (_severity)
        {
            case Severity.Log:
                Debug.Log(l_finalString);
                break;
            case Severity.Warning:
                Debug.LogWarning(l_finalString);
                break;
            case Severity.Error:
                Debug.LogError(l_finalString);
                break;
            default:
                break;
        }

    }


    public void Raise(string _sourceType, string[] _messages, Severity _severity = Severity.Log)
    {
        if (!m_enableDebugMessages)
            return;

        // The header has no newline, so the first message sits on the tag's line and each later
        // message starts on a new line. An empty array logs only the tag.
        string l_finalString = "<b>[<color=#" + ColorUtility.ToHtmlStringRGBA(m_channelDisplayColor) + ">" + _sourceType + "</color>]</b> ";
        foreach (var message in _messages)
            l_finalString += message + "\n";
        switch (_severity)
        {
            case Severity.Log:
                Debug.Log(l_finalString);
                break;
            case Severity.Warning:
                Debug.LogWarning(l_finalString);
                break;
            case Severity.Error:
                Debug.LogError(l_finalString);
                break;
            default:
                break;
        }

    }

    #endregion
    //===============================
    #region raise with object behind


    public void Raise(Object _sourceType, string _message, Severity _severity = Severity.Log)
    {
        if (!m_enableDebugMessages)
            return;

        // The tag is the runtime type's full name, which includes its namespace if it has one, so
        // a subclass shows its own name rather than Object. A null _sourceType throws
        // NullReferenceException on GetType before anything is logged.
        string l_finalString = "<b>[<color=#" + ColorUtility.ToHtmlStringRGBA(m_channelDisplayColor) + ">" + _sourceType.GetType().ToString() + "</color>]</b> " + _message + "\n ";
        switch (_severity)
        {
            case Severity.Log:
                Debug.Log(l_finalString);
                break;
            case Severity.Warning:
                Debug.LogWarning(l_finalString);
                break;
            case Severity.Error:
                Debug.LogError(l_finalString);
                break;
            default:
                break;
        }

    }


    public void Raise(Object _sourceType, string[] _messages, Severity _severity = Severity.Log)
    {
        if (!m_enableDebugMessages)
            return;

        // Same tag as the single-message Object overload, followed by each message and a newline,
        // with no trailing space.
        string l_finalString = "<b>[<color=#" + ColorUtility.ToHtmlStringRGBA(m_channelDisplayColor) + ">" + _sourceType.GetType().ToString() + "</color>]</b> ";
        foreach (var message in _messages)
            l_finalString += message + "\n";
        switch (_severity)
        {
            case Severity.Log:
                Debug.Log(l_finalString);
                break;
            case Severity.Warning:
                Debug.LogWarning(l_finalString);
                break;
            case Severity.Error:
                Debug.LogError(l_finalString);
                break;
            default:
                break;
        }

    }

    #endregion
    //===============================
    #region raise 2.0

    public static void OverrideRaise(string _sourceType, string _message, Color _color, Severity _severity = Severity.Log)
    {
        // Static, so no channel's toggles or color apply: this always logs, with the tag tinted by
        // _color. Black with alpha 1, for instance, gives "#000000FF".
        string l_finalString = "<b>[<color=#" + ColorUtility.ToHtmlStringRGBA(_color) + ">" + _sourceType + "</color>]</b> " + _message + "\n ";
        switch (_severity)
        {
            case Severity.Log:
                Debug.Log(l_finalString);
                break;
            case Severity.Warning:
                Debug.LogWarning(l_finalString);
                break;
            case Severity.Error:
                Debug.LogError(l_finalString);
                break;
            default:
                break;
        }

    }


    public static void OverrideRaise(string _sourceType, string _message, Severity _severity = Severity.Log)
    {
        // With no color argument the tag has no color markup, only bold brackets, for example
        // "<b>[AI]</b> hi\n ".
        string l_finalString = "<b>[" + _sourceType + "]</b> " + _message + "\n ";
        switch (_severity)
        {
            case Severity.Log:
                Debug.Log(l_finalString);
                break;
            case Severity.Warning:
                Debug.LogWarning(l_finalString);
                break;
            case Severity.Error:
                Debug.LogError(l_finalString);
                break;
            default:
                break;
        }

    }


    public static void OverrideRaise(string _sourceType, string[] _messages, Severity _severity = Severity.Log)
    {
        // Plain bold tag followed by each message and a newline. A null array throws in the loop.
        string l_finalString = "<b>[" + _sourceType + "]</b> ";
        foreach (var message in _messages)
            l_finalString += message + "\n";
        switch (_severity)
        {
            case Severity.Log:
                Debug.Log(l_finalString);
                break;
            case Severity.Warning:
                Debug.LogWarning(l_finalString);
                break;
            case Severity.Error:
                Debug.LogError(l_finalString);
                break;
            default:
                break;
        }

    }


    public static void OverrideRaise(string _sourceType, string[] _messages, Color _color, Severity _severity = Severity.Log)
    {
        // Colored tag from _color, then each message on its own line, the first on the tag's line.
        string l_finalString = "<b>[<color=#" + ColorUtility.ToHtmlStringRGBA(_color) + ">" + _sourceType + "</color>]</b> ";
        foreach (var message in _messages)
            l_finalString += message + "\n";
        switch (_severity)
        {
            case Severity.Log:
                Debug.Log(l_finalString);
                break;
            case Severity.Warning:
                Debug.LogWarning(l_finalString);
                break;
            case Severity.Error:
                Debug.LogError(l_finalString);
                break;
            default:
                break;
        }

    }
    #endregion
    //===============================
    #region raise 2.0 with object behind


    public static void OverrideRaise(Object _sourceType, string _message, Color _color, Severity _severity = Severity.Log)
    {
        // Uses the runtime type name of _sourceType as the tag, tinted with _color. Null throws on
        // GetType.
        string l_finalString = "<b>[<color=#" + ColorUtility.ToHtmlStringRGBA(_color) + ">" + _sourceType.GetType().ToString() + "</color>]</b> " + _message + "\n ";
        switch (_severity)
        {
            case Severity.Log:
                Debug.Log(l_finalString);
                break;
            case Severity.Warning:
                Debug.LogWarning(l_finalString);
                break;
            case Severity.Error:
                Debug.LogError(l_finalString);
                break;
            default:
                break;
        }

    }


    public static void OverrideRaise(Object _sourceType, string _message, Severity _severity = Severity.Log)
    {
        // Untinted bold tag holding the object's runtime type name.
        string l_finalString = "<b>[" + _sourceType.GetType().ToString() + "]</b> " + _message + "\n ";
        switch (_severity)
        {
            case Severity.Log:
                Debug.Log(l_finalString);
                break;
            case Severity.Warning:
                Debug.LogWarning(l_finalString);
                break;
            case Severity.Error:
                Debug.LogError(l_finalString);
                break;
            default:
                break;
        }

    }


    public static void OverrideRaise(Object _sourceType, string[] _messages, Severity _severity = Severity.Log)
    {
        // Untinted type-name tag, then each message followed by a newline.
        string l_finalString = "<b>[" + _sourceType.GetType().ToString() + "]</b> ";
        foreach (var message in _messages)
            l_finalString += message + "\n";
        switch (_severity)
        {
            case Severity.Log:
                Debug.Log(l_finalString);
                break;
            case Severity.Warning:
                Debug.LogWarning(l_finalString);
                break;
            case Severity.Error:
                Debug.LogError(l_finalString);
                break;
            default:
                break;
        }

    }


    public static void OverrideRaise(Object _sourceType, string[] _messages, Color _color, Severity _severity = Severity.Log)
    {
        // Type-name tag tinted with _color, then each message followed by a newline.
        string l_finalString = "<b>[<color=#" + ColorUtility.ToHtmlStringRGBA(_color) + ">" + _sourceType.GetType().ToString() + "</color>]</b> ";
        foreach (var message in _messages)
            l_finalString += message + "\n";
        switch (_severity)
        {
            case Severity.Log:
                Debug.Log(l_finalString);
                break;
            case Severity.Warning:
                Debug.LogWarning(l_finalString);
                break;
            case Severity.Error:
                Debug.LogError(l_finalString);
                break;
            default:
                break;
        }

    }
    #endregion
    #endregion
    //===============================
    #region gizmos

    public void DrawGizmoRay(Vector3 _origin, Vector3 _normal, float _length = 1.0f)
    {
        // Each gizmo method returns here when gizmos are off, so callers can call it
        // unconditionally from their gizmo drawing.
        if (!m_enableDebugGizmos)
            return;

        // Gizmos.color is global state that stays set, so later gizmo calls by other code also
        // inherit the channel color.
        Gizmos.color = m_channelDisplayColor;
        // The direction is normalized before scaling, so only _length sets the size. For example,
        // normal (0,2,0) with length 3 ends at origin + (0,3,0), and a zero normal draws a
        // zero-length line.
        Gizmos.DrawLine(_origin, _origin + _normal.normalized * _length);
    }

    public void DrawGizmoRay(Vector3 _origin, Vector3 _normal, Color _color, float _length = 1.0f)
    {
        if (!m_enableDebugGizmos)
            return;

        // Same ray as the other overload, but the given color replaces the channel color and stays
        // set for later gizmo calls.
        Gizmos.color = _color;
        Gizmos.DrawLine(_origin, _origin + _normal.normalized * _length);
    }

    public void DrawGizmoSphere(Vector3 _origin, float _radius = 1.0f)
    {
        if (!m_enableDebugGizmos)
            return;

        Gizmos.color = m_channelDisplayColor;
        // Draws a solid sphere of _radius world units centered on _origin, in the channel color.
        Gizmos.DrawSphere(_origin, _radius);
    }

    public void DrawGizmoSphere(Vector3 _origin, Color _color, float _radius = 1.0f)
    {
        if (!m_enableDebugGizmos)
            return;

        Gizmos.color = _color;
        // The given color replaces the channel color for this sphere and for any later gizmos
        // drawn without setting a color.
        Gizmos.DrawSphere(_origin, _radius);
    }

    public void DrawGizmoIcon(Vector3 _origin, string _name)
    {
        if (!m_enableDebugGizmos)
            return;

        Gizmos.color = m_channelDisplayColor;
        // _name is an icon image file name, which Unity looks up in the project's Gizmos folder.
        // The false argument keeps the icon a fixed screen size instead of scaling with distance.
        Gizmos.DrawIcon(_origin, _name, false);
    }
    #endregion
} //eof class
