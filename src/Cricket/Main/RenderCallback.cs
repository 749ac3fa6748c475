namespace Cricket.Main
{
	/// <summary>
	/// Draws a state for one frame, as GameState.ProcessVisual does (used by AnimateOut).
	/// </summary>
	public delegate void RenderCallback(float ms, float ratio);
}
