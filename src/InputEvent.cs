/// <summary>
/// A touch event that InputManager raises (click, down, up, move, held).
/// </summary>
public delegate void InputEvent(TouchInfo aTouchInfo);
