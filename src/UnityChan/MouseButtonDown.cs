namespace UnityChan
{
	/// <summary>
	/// Values match Unity's mouse button indices 0, 1 and 2.
	/// </summary>
	enum MouseButtonDown
	{
		MBD_LEFT = 0,	// Check if left mouse button is pushed.
		MBD_RIGHT,		// Check if right mouse button is pushed.
		MBD_MIDDLE		// Check if middle mouse button is pushed.
	}
}
