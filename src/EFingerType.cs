/// <summary>
/// The gestures that the tutorial finger of FingerScreen shows.
/// </summary>
public enum EFingerType
{
	PointingFinger,
	HoldingFinger,
	SpammingFinger,
	SwipingFinger
}
