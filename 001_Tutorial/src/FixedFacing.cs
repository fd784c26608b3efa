/// <summary>
/// A facing quantised to the eight rows of a billboard's sprite sheet, as seen from the camera
/// (Down faces the viewer).
/// </summary>
public enum FixedFacing
{
	Down,
	DownLeft,
	Left,
	UpLeft,
	Up,
	UpRight,
	Right,
	DownRight
}
