/// <summary>
/// An order given to an element. DoNothing is the default: on a scripted waypoint it means the
/// unit's default movement.
/// </summary>
public enum Command
{
	DoNothing,
	Move,
	MoveFast,
	Reverse,
	Hunt,
	Target,
	Hide,
	Stop,
	Disembark,
	Info,
	Unselect
}
