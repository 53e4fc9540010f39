using System;

/// <summary>
/// When a use condition is tested: Enable (is the object usable at all), Access (may this user use it now),
/// Server (only the server can tell). A test mask picks which conditions run.
/// </summary>
[Flags]
public enum UseConditionMode
{
    Enable = 1,
    Access = 2,
    Server = 4,
    All = Enable | Access | Server,
}
