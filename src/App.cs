/// <summary>
/// Holds two string constants, a class name and a display title.
/// </summary>
public struct App
{
    public const string Class = @"APPLE_KEYBOARD_BRIDGE";
    public const string Title = @"Apple Keyboard Bridge";
}
