/*
 * Replaces ObjectInfo's report with a glass plate: the contents summary followed by the glass's
 * pour hint, using the Glass found on this object or its parent in Awake.
 */
using UnityEngine;
using UnityEngine.InputSystem;

// Info plate for a glass: its contents plus the pour hint.
public class GlassInfoPlate : ObjectInfo
{
    private Glass _glass;

    private void Awake()
    {
        _glass = GetComponent<Glass>();
        if (_glass == null)
            _glass = GetComponentInParent<Glass>();
    }

    public override string Build()
    {
        if (_glass == null)
            return "Стакан\n(нет Glass)";

        string contents = _glass.BuildContentsSummary();
        // An empty hint adds nothing; otherwise it goes on its own line.
        string hint = string.IsNullOrEmpty(_glass.pourHint) ? "" : "\n" + _glass.pourHint;
        return "Стакан\n" + contents + hint;
    }
}
